#pragma warning disable 1591

namespace Narcotics.Droid {
    
    
	/// <summary>
	///  Wrapper class for the R class containing sub-classes for specific resource types.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
    public partial class Resource {
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
		
		///  Wrapper class for the styleable sub-class in the R.styleable class.
		public partial class Styleable {
			private Styleable() {
			}
		}

		///  Wrapper class for the xml sub-class in the R.xml class.
		public partial class Xml {
			
			// aapt resource value: 0x7f0f0000
			public const int file_paths = 2131886080;
			
			// aapt resource value: 0x7f0f0001
			public const int image_share_filepaths = 2131886081;
			
			// aapt resource value: 0x7f0f0002
			public const int network_security_config = 2131886082;
			
			// aapt resource value: 0x7f0f0003
			public const int xamarin_essentials_fileprovider_file_paths = 2131886083;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
    }
}
#pragma warning restore 1591
