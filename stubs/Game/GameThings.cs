// Stand-in for the game's items and texts: interactables and their presets, evidence, meta objects, the preset toolbox, the string table and DDS save classes.
using System.Runtime.CompilerServices;
using Il2CppSystem.Collections.Generic;
using UnityEngine;

public class RetailItemPreset : Object { }

public class EvidencePreset : Object
{
    public bool multiPage;
}

public class InteractablePreset : Object
{
    public enum OwnedPlacementRule { nonOwnedOnly, ownedOnly, prioritiseOwned, both, FromFurnitureLocationPreset }
    public string presetName;
    public bool inventoryCarryItem, requiredCarryAnimation, destroyWhenAllConsumed, takeWith, dontSaveWithSaveGames;
    public float consumableAmount, fingerprintDensity = 1f;
    public RetailItemPreset retailItem;
    public EvidencePreset spawnEvidence;
    public Object weapon;
}

public class Interactable : Il2CppSystem.Object
{
    public enum PassedVarType { none, roomID, humanID, addressID, jobID, ownedByAddress, murderWeapon }
    public class DynamicPrint : Il2CppSystem.Object { public int humanID; }

    public InteractablePreset preset;
    public Evidence evidence;
    public NewNode node;
    public Vector3 wPos, cvp, cve;
    public Human belongsTo, writer, inInventory;
    public Actor isActor;
    public FurnitureLocation furnitureParent;
    public List<DynamicPrint> df = new List<DynamicPrint>();
    public List<DynamicPrint> print = new List<DynamicPrint>();
    public int fp;
    public bool save = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetName()
    {
        if (isActor is Human h) return h.citizenName;
        return preset != null ? Strings.Get("evidence.names", preset.presetName) : "";
    }

    public void RemoveDynamicPrint(DynamicPrint print) => df.Remove(print);

    public void SetInInventory(Human newOwner)
    {
        Detach();
        inInventory = newOwner;
        newOwner.inventory.Add(this);
    }

    public void SetAsNotInventory(NewNode newNode)
    {
        Detach();
        node = newNode;
        wPos = newNode.position;
    }

    public void SafeDelete(bool removeFromCityData)
    {
        Detach();
        if (InteractableCreator.Instance != null) InteractableCreator.Instance.created.Remove(this);
        FreePointer();
    }

    // Out of any inventory and furniture, off its node.
    void Detach()
    {
        if (inInventory != null) inInventory.inventory.Remove(this);
        inInventory = null;
        if (furnitureParent != null) { furnitureParent.spawnedInteractables.Remove(this); furnitureParent.integratedInteractables.Remove(this); }
        furnitureParent = null;
        node = null;
    }

    public override string ToString() => GetName();
}

public class InteractableCreator : Il2CppSystem.Object
{
    public static InteractableCreator Instance;
    public List<Interactable> created = new List<Interactable>();

    public Interactable CreateWorldInteractable(InteractablePreset preset, Human belongsTo, Human writer, Human receiver, Vector3 position, Vector3 eulerAngle, Il2CppSystem.Object passedVariables, Il2CppSystem.Object passedObject, string loadGUID)
    {
        var it = new Interactable { preset = preset, belongsTo = belongsTo, writer = writer, wPos = position, fp = preset != null && preset.fingerprintDensity > 0f ? 1 : 0 };
        if (belongsTo != null && it.fp > 0) it.df.Add(new Interactable.DynamicPrint { humanID = belongsTo.humanID });
        if (preset?.spawnEvidence != null)
        {
            Evidence ev = preset.spawnEvidence.multiPage ? new EvidenceMultiPage() : preset.retailItem != null ? new EvidenceRetailItem() : new Evidence();
            ev.interactable = it;
            ev.interactablePreset = preset;
            ev.writer = writer;
            it.evidence = ev;
        }
        created.Add(it);
        return it;
    }
}

public class Evidence : Il2CppSystem.Object
{
    public Interactable interactable;
    public InteractablePreset interactablePreset;
    public Human writer;

    public void SetWriter(Human newWriter) => writer = newWriter;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual string GenerateName() => interactablePreset != null ? Strings.Get("evidence.names", interactablePreset.presetName) : "";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual string GetSummary() => interactablePreset != null ? Strings.GetNotes("evidence.names", interactablePreset.presetName) : "";
}

public class EvidenceRetailItem : Evidence
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string GenerateName() => base.GenerateName();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string GetSummary() => base.GetSummary();
}

public class EvidenceMultiPage : Evidence
{
    public class MultiPageContent : Il2CppSystem.Object
    {
        public int page;
        public int meta;
    }

    public List<MultiPageContent> pageContent = new List<MultiPageContent>();

    public void AddContainedMetaObjectToNewPage(MetaObject newMeta)
    {
        int page = pageContent.Count > 0 ? pageContent[pageContent.Count - 1].page + 1 : 0;
        pageContent.Add(new MultiPageContent { page = page, meta = newMeta.id });
    }
}

// A stored item with no world object of its own, kept in the city data by id.
public class MetaObject : Il2CppSystem.Object
{
    static int _nextId = 1;
    public int id;
    public string preset;
    public int owner, writer;

    public MetaObject(InteractablePreset newPreset, Human newOwner, Human newWriter, Human newReciever, Il2CppSystem.Object passedVars)
    {
        id = _nextId++;
        preset = newPreset?.presetName;
        owner = newOwner != null ? newOwner.humanID : -1;
        writer = newWriter != null ? newWriter.humanID : -1;
        CityData.Instance?.metaObjectDictionary.Add(id, this);
    }

    public void Remove() => CityData.Instance?.metaObjectDictionary.Remove(id);
}

public class Toolbox : Il2CppSystem.Object
{
    public static Toolbox Instance;
    public Dictionary<string, InteractablePreset> objectPresetDictionary = new Dictionary<string, InteractablePreset>();
    public List<FurnitureCluster> allFurnitureClusters = new List<FurnitureCluster>();
    public Dictionary<string, DDSSaveClasses.DDSBlockSave> allDDSBlocks = new Dictionary<string, DDSSaveClasses.DDSBlockSave>();
    public Dictionary<string, DDSSaveClasses.DDSMessageSave> allDDSMessages = new Dictionary<string, DDSSaveClasses.DDSMessageSave>();
    public Dictionary<string, DDSSaveClasses.DDSTreeSave> allDDSTrees = new Dictionary<string, DDSSaveClasses.DDSTreeSave>();
}

public class Strings : Il2CppSystem.Object
{
    public class DisplayString : Il2CppSystem.Object
    {
        public int id;
        public string displayStr, alternateStr, notes;
    }

    public static Dictionary<string, Dictionary<string, DisplayString>> stringTable = new Dictionary<string, Dictionary<string, DisplayString>>();

    static DisplayString Entry(string dictionary, string key)
    {
        if (!stringTable.TryGetValue(dictionary, out var d)) stringTable[dictionary] = d = new Dictionary<string, DisplayString>();
        if (!d.TryGetValue(key, out var s)) d[key] = s = new DisplayString { id = d.Count + 1 };
        return s;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string Get(string dictionary, string key)
    {
        if (key == null) return "";
        if (dictionary != null && stringTable.TryGetValue(dictionary, out var d) && d.TryGetValue(key, out var s) && !string.IsNullOrEmpty(s.displayStr)) return s.displayStr;
        return key;
    }

    public static string GetNotes(string dictionary, string key) =>
        key != null && dictionary != null && stringTable.TryGetValue(dictionary, out var d) && d.TryGetValue(key, out var s) ? s.notes ?? "" : "";

    // Replaces every |dictionary.key| in the input with its table text.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ComposeText(string input)
    {
        if (string.IsNullOrEmpty(input)) return input ?? "";
        var parts = input.Split('|');
        for (int i = 1; i < parts.Length; i += 2)
        {
            int dot = parts[i].IndexOf('.');
            parts[i] = dot > 0 ? Get(parts[i].Substring(0, dot), parts[i].Substring(dot + 1)) : parts[i];
        }
        return string.Concat(parts);
    }

    public static void WriteToDictionary(string dictionary, string key, string notes, string display, string alternate, int suffix, bool isDynamic, string loadGUID)
    {
        var s = Entry(dictionary, key);
        s.notes = notes; s.displayStr = display; s.alternateStr = alternate;
    }

    public static void LoadIntoDictionary(string dictionary, int id, string key, string display, string alternate, int suffix, bool isDynamic, bool overwrite)
    {
        var s = Entry(dictionary, key);
        if (!overwrite && !string.IsNullOrEmpty(s.displayStr)) return;
        s.id = id; s.displayStr = display; s.alternateStr = alternate;
    }
}

public class DDSSaveClasses : Il2CppSystem.Object
{
    public enum TreeType { conversation, document, ITEM, vmail, newspaper }
    public class DDSReplacement : Il2CppSystem.Object { public string from, to; }
    public class DDSBlockCondition : Il2CppSystem.Object
    {
        public string blockID;
        public bool alwaysDisplay, useTraits;
        public int group;
        public List<string> traits = new List<string>();
    }
    public class DDSBlockSave : Il2CppSystem.Object
    {
        public string name, id;
        public List<DDSReplacement> replacements = new List<DDSReplacement>();
    }
    public class DDSMessageSave : Il2CppSystem.Object
    {
        public string name, id;
        public List<DDSBlockCondition> blocks = new List<DDSBlockCondition>();
        public void AddBlock(string newBlock) => blocks.Add(new DDSBlockCondition { blockID = newBlock });
    }
    public class DDSMessageSettings : Il2CppSystem.Object
    {
        public string msgID, instanceID, font;
        public float fontSize;
    }
    public class DDSDocument : Il2CppSystem.Object { }
    public class DDSTreeSave : Il2CppSystem.Object
    {
        public string name, id, startingMessage;
        public TreeType treeType;
        public List<DDSMessageSettings> messages = new List<DDSMessageSettings>();
        public Dictionary<string, DDSMessageSettings> messageRef = new Dictionary<string, DDSMessageSettings>();
        public DDSDocument document;
        public string AddMessage(string newMsg)
        {
            var m = new DDSMessageSettings { msgID = newMsg, instanceID = System.Guid.NewGuid().ToString("N") };
            messages.Add(m);
            messageRef[m.instanceID] = m;
            return m.instanceID;
        }
    }
}
