// Stand-in for Il2CppInterop.Runtime, Il2CppSystem and Il2CppTMPro: object pointers, casts, class injection, collections.
using System;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    // Every wrapped object gets a unique non-zero Pointer for its life; a destroyed object reads zero.
    public class Il2CppObjectBase
    {
        private static long _next;
        private IntPtr _ptr;
        public Il2CppObjectBase() { NewPointer(); }
        public IntPtr Pointer => _ptr;
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
        internal void NewPointer() => _ptr = new IntPtr(Interlocked.Increment(ref _next) * 16);
        internal void FreePointer() => _ptr = IntPtr.Zero;
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        public static readonly System.Collections.Generic.HashSet<Type> Registered = new System.Collections.Generic.HashSet<Type>();
        public static void RegisterTypeInIl2Cpp<T>() where T : class => Registered.Add(typeof(T));
    }
}



namespace Il2CppTMPro
{
    public class TextMeshProUGUI : UnityEngine.Component { public string text = ""; }
}

namespace Il2CppSystem
{
    public class Object : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase { }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T> { }

    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue> { }
}
