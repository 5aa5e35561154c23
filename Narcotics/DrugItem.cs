/*
 * Builds a runtime-only game item for the mod's drug by cloning an existing drug-like
 * InteractablePreset, renaming it, clearing its carry, retail, weapon, fingerprint and save
 * settings, and registering it in the Toolbox preset dictionary and the "evidence.names" string
 * table. The base comes at random from a cached pool of presets whose normalized names contain a
 * DrugBaseTerms fragment and that have spawnEvidence, with a keyword-precedence scan as fallback.
 * Created presets are remembered by native pointer for IsOurDrugPreset and NameFor, while Current,
 * CurrentKey and CurrentDisplay track the latest one that CountIn, TakeOne and Rename act on.
 * ResetOnLoad clears this shared state, including the description tree id that EnsureDescTree
 * builds once. Engine calls are wrapped so failures are logged or swallowed and surface as null,
 * false or 0.
 */
using System;
using Il2CppInterop.Runtime;

namespace Narcotics
{
    /// Creates the mystery drug as a real game item by cloning an existing drug
    /// preset and swapping its name and description for our own. Runtime-only.
    internal static class DrugItem
    {
        /// <summary>
        /// Set by CreateDrug before Instantiate, so it names the chosen base even when the clone
        /// then fails.
        /// </summary>
        internal static InteractablePreset BasePreset;
        /// <summary>
        /// Latest preset made by CreateDrug; CountIn and TakeOne match against its pointer, so
        /// doses of an earlier created drug stop counting once a newer one replaces it.
        /// </summary>
        internal static InteractablePreset Current;
        internal static string CurrentKey;        // objectPresetDictionary key (internal)
        internal static string CurrentDisplay;    // displayed in-game name

        /// <summary>
        /// Shared generator for PickBase's random choice from the pool.
        /// </summary>
        static readonly Random _rng = new Random();
        // Pointers of our created presets -> display name.
        static readonly System.Collections.Generic.Dictionary<IntPtr, string> _drugNames =
            new System.Collections.Generic.Dictionary<IntPtr, string>();

        /// <summary>
        /// Used as the dds.blocks text and as the description argument of both WriteToDictionary
        /// calls.
        /// </summary>
        internal const string DrugDescription = "A mysterious new substance";
        // Base-name fragments of the drug items we may clone.
        static readonly string[] DrugBaseTerms = { "betablocker", "birthcontrol", "syringe" };
        internal static string DescTreeId;        // DDS tree id for the description (cached)
        /// <summary>
        /// Null means not searched yet; PickBase fills it once and keeps even an empty result until
        /// ResetOnLoad.
        /// </summary>
        static System.Collections.Generic.List<InteractablePreset> _basePool;

        /// True if this preset is one of our created drugs.
        internal static bool IsOurDrugPreset(InteractablePreset p)
        {
            try
            {
                // Matches by native pointer, so only the exact objects created by CreateDrug
                // count; any exception reading the pointer yields false.
                return p != null && _drugNames.ContainsKey(p.Pointer);
            }
            catch { return false; }
        }

        /// Our drug's display name for a preset, or null.
        internal static string NameFor(InteractablePreset p)
        {
            try
            {
                string n;
                // Null, unknown or unreadable presets fall through to the null return.
                if (p != null && _drugNames.TryGetValue(p.Pointer, out n)) return n;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Forgets created presets, the cached pool and the description tree id so the next
        /// CreateDrug or EnsureDescTree works against the newly loaded game; entries already
        /// written to Toolbox dictionaries are not removed.
        /// </summary>
        internal static void ResetOnLoad()
        {
            BasePreset = null; Current = null; CurrentKey = null; CurrentDisplay = null;
            _drugNames.Clear();
            _basePool = null;
            DescTreeId = null;
        }

        /// Lazily register a DDS tree holding our description as a single block.
        /// Returns the tree id, or null on failure.
        internal static string EnsureDescTree()
        {
            try
            {
                // Cached id short-circuits every later call, so the tree is built at most once per
                // load.
                if (!string.IsNullOrEmpty(DescTreeId)) return DescTreeId;
                Toolbox tb = Toolbox.Instance;
                if (tb == null) return null;

                // Format "N" gives 32 hex digits without hyphens; a fresh guid per build keeps
                // block, message and tree keys distinct from any built before a ResetOnLoad.
                string guid = System.Guid.NewGuid().ToString("N");
                string blockKey = "narc.desc.block." + guid;
                string msgName = "narc.desc.msg." + guid;
                string treeName = "narc.desc.tree." + guid;

                // 1) The text — a string table row the block references.
                try
                {
                    // Row id is one past the current "dds.blocks" row count, e.g. 40 rows gives
                    // 41; it stays 1 when the table or key is absent or the lookup throws.
                    int nextTxtId = 1;
                    try
                    {
                        var t = Strings.stringTable;
                        if (t != null && t.ContainsKey("dds.blocks"))
                            nextTxtId = t["dds.blocks"].Count + 1;
                    }
                    catch { }
                    // A failure here is only logged; the block, message and tree below are still
                    // built and registered.
                    Strings.LoadIntoDictionary("dds.blocks", nextTxtId, blockKey, DrugDescription, "", 0, false, true);
                }
                catch (Exception e) { Log("EnsureDescTree LoadIntoDictionary: " + e.Message); }

                // 2) The block: plain text, no replacements.
                DDSSaveClasses.DDSBlockSave block = new DDSSaveClasses.DDSBlockSave();
                // Name and id both use blockKey, the same key passed to AddBlock and used in
                // allDDSBlocks.
                block.name = blockKey;
                block.id = blockKey;
                try { block.replacements = new Il2CppSystem.Collections.Generic.List<DDSSaveClasses.DDSReplacement>(); }
                catch { }
                try { tb.allDDSBlocks[blockKey] = block; } catch { }

                // 3) The message holding the block, always displayed.
                DDSSaveClasses.DDSMessageSave msg = new DDSSaveClasses.DDSMessageSave();
                msg.name = msgName;
                msg.id = msgName;
                // Starts from an empty list so that index 0 below is the entry AddBlock just
                // added.
                msg.blocks = new Il2CppSystem.Collections.Generic.List<DDSSaveClasses.DDSBlockCondition>();
                try { msg.AddBlock(blockKey); } catch { }
                try
                {
                    // If AddBlock failed the list is empty, this throws, and the outer catch skips
                    // the block settings.
                    var bc = msg.blocks[0];
                    // Always displayed, group 0, traits off: the block shows unconditionally.
                    bc.alwaysDisplay = true;
                    bc.group = 0;
                    try { bc.useTraits = false; } catch { }
                    try { bc.traits = new Il2CppSystem.Collections.Generic.List<string>(); } catch { }
                }
                catch { }
                try { tb.allDDSMessages[msgName] = msg; } catch { }

                // 4) The tree (item tree type) with the message as its start.
                DDSSaveClasses.DDSTreeSave tree = new DDSSaveClasses.DDSTreeSave();
                tree.name = treeName;
                tree.id = treeName;
                try { tree.treeType = DDSSaveClasses.TreeType.ITEM; } catch { }
                tree.messages = new Il2CppSystem.Collections.Generic.List<DDSSaveClasses.DDSMessageSettings>();
                tree.messageRef = new Il2CppSystem.Collections.Generic.Dictionary<string, DDSSaveClasses.DDSMessageSettings>();
                try { tree.document = new DDSSaveClasses.DDSDocument(); } catch { }
                string msgRef = null;
                // AddMessage's return value is the reference used both as startingMessage and as
                // the messageRef key; if it throws, both stay null and the mapping below is
                // skipped.
                try { msgRef = tree.AddMessage(msgName); } catch { }
                try { tree.startingMessage = msgRef; } catch { }
                // Set font and size explicitly on the added message and map it in messageRef.
                try
                {
                    DDSSaveClasses.DDSMessageSettings ms = null;
                    try
                    {
                        // Index 0 is the only message this tree holds, the one AddMessage just
                        // added.
                        if (tree.messages != null && tree.messages.Count > 0)
                            ms = tree.messages[0];
                    }
                    catch { }
                    if (ms != null)
                    {
                        // Font name and size 11 are set explicitly on that message.
                        try { ms.font = "TruetypewriterPolyglott SDF"; } catch { }
                        try { ms.fontSize = 11f; } catch { }
                        try
                        {
                            if (tree.messageRef != null && !string.IsNullOrEmpty(msgRef))
                                tree.messageRef[msgRef] = ms;
                        }
                        catch { }
                    }
                }
                catch { }
                // Registered under treeName, the id that EnsureDescTree returns to callers.
                try { tb.allDDSTrees[treeName] = tree; } catch { }

                // Set even when inner steps failed, since each catches its own error; later calls
                // then return this id without retrying.
                DescTreeId = treeName;
                Log("registered drug description DDS tree (" + treeName + ").");
                return DescTreeId;
            }
            catch (Exception e)
            {
                // Only an error outside the inner catches lands here; DescTreeId stays unset so
                // the next call tries again.
                Log("EnsureDescTree error: " + e.Message);
                return null;
            }
        }

        /// Find the base preset to clone: prefer "beta"/"blocker", then "pill",
        /// then a medic/capsule/tablet/sedative/painkiller name.
        /// Optionally logs every plausible candidate found.
        internal static InteractablePreset FindBasePreset(bool logAll = false)
        {
            try
            {
                Toolbox tb = Toolbox.Instance;
                if (tb == null) { Log("FindBasePreset: Toolbox.Instance null"); return null; }
                var dict = tb.objectPresetDictionary;
                if (dict == null) { Log("FindBasePreset: objectPresetDictionary null"); return null; }

                // Three tiers, filled by the first matching preset in dictionary order.
                InteractablePreset beta = null, pill = null, med = null;
                int scanned = 0, hits = 0;
                foreach (var p in dict.Values)
                {
                    // Counts null entries too, so scanned equals the number of dictionary values
                    // visited.
                    scanned++;
                    if (p == null) continue;
                    string nm = SafeName(p);
                    if (string.IsNullOrEmpty(nm)) continue;
                    string l = nm.ToLowerInvariant();
                    // Used only for the logAll listing; "drug", "dose" and "narcot" never select a
                    // tier.
                    bool drugish = l.Contains("beta") || l.Contains("blocker") ||
                                   l.Contains("pill") || l.Contains("medic") ||
                                   l.Contains("drug") || l.Contains("capsule") ||
                                   l.Contains("tablet") || l.Contains("dose") ||
                                   l.Contains("sedativ") || l.Contains("painkill") ||
                                   l.Contains("narcot");
                    // hits is only incremented when logAll is set, so the summary reports 0
                    // candidates otherwise.
                    if (logAll && drugish) { hits++; Log("  candidate: '" + nm + "'  consumableAmount=" + SafeConsumable(p)); }
                    // The continue puts a preset into at most one tier: "betapill" fills beta and
                    // never pill.
                    if (beta == null && (l.Contains("beta") || l.Contains("blocker"))) { beta = p; continue; }
                    if (pill == null && l.Contains("pill")) { pill = p; continue; }
                    if (med == null && (l.Contains("medic") || l.Contains("capsule") || l.Contains("tablet") || l.Contains("sedativ") || l.Contains("painkill"))) med = p;
                }
                Log("FindBasePreset: scanned " + scanned + " presets, " + hits + " drug-ish candidates. beta=" + (beta != null) + " pill=" + (pill != null) + " med=" + (med != null));
                // Precedence beta, then pill, then med; null if no name matched any tier.
                return beta ?? pill ?? med;
            }
            catch (Exception e) { Log("FindBasePreset error: " + e.Message); return null; }
        }

        /// All drug item presets usable as a base: names matching DrugBaseTerms
        /// and having spawn evidence.
        internal static System.Collections.Generic.List<InteractablePreset> FindBasePool(bool log = true)
        {
            var list = new System.Collections.Generic.List<InteractablePreset>();
            try
            {
                Toolbox tb = Toolbox.Instance;
                var dict = tb != null ? tb.objectPresetDictionary : null;
                if (dict == null) return list;
                foreach (var p in dict.Values)
                {
                    if (p == null) continue;
                    string nm = SafeName(p);
                    if (string.IsNullOrEmpty(nm)) continue;
                    // Spaces, hyphens and underscores are stripped before matching, e.g.
                    // "Birth-Control Pill" becomes "birthcontrolpill" and matches "birthcontrol".
                    string l = nm.ToLowerInvariant().Replace(" ", "").Replace("-", "").Replace("_", "");
                    bool drug = false;
                    for (int i = 0; i < DrugBaseTerms.Length; i++)
                        if (l.Contains(DrugBaseTerms[i])) { drug = true; break; }
                    if (!drug) continue;
                    bool hasEv = false;
                    // An exception reading spawnEvidence counts as no evidence, so that preset is
                    // skipped.
                    try { hasEv = p.spawnEvidence != null; } catch { }
                    if (!hasEv) { if (log) Log("  base-pool SKIP (no evidence): '" + nm + "'"); continue; }
                    list.Add(p);
                    if (log) Log("  base-pool: '" + nm + "'");
                }
                if (log) Log("FindBasePool: " + list.Count + " drug-item base(s) for per-case photo variety.");
            }
            catch (Exception e) { Log("FindBasePool error: " + e.Message); }
            // Returned even after an exception, holding whatever was collected before it.
            return list;
        }

        /// Random base from the (cached) pool.
        internal static InteractablePreset PickBase()
        {
            try
            {
                // First call scans and caches; an empty result is cached too, so later calls go
                // straight to the fallback without rescanning.
                if (_basePool == null) _basePool = FindBasePool();
                if (_basePool != null && _basePool.Count > 0) return _basePool[_rng.Next(_basePool.Count)];
            }
            catch (Exception e) { Log("PickBase error: " + e.Message); }
            // Reached for an empty pool or after an exception.
            return FindBasePreset(); // fallback: old precedence pick
        }

        /// Clone a base preset as our mystery drug, register it under presetKey
        /// and name it displayName. forceBase: use this base instead of a random one.
        internal static InteractablePreset CreateDrug(string presetKey, string displayName, InteractablePreset forceBase = null)
        {
            try
            {
                // forceBase bypasses the pool and fallback entirely.
                InteractablePreset baseP = forceBase ?? PickBase();
                if (baseP == null)
                {
                    Log("CreateDrug: no base preset found (run the substrate dump to see item names)");
                    return null;
                }
                BasePreset = baseP;

                // Unity clone of the base, so the base preset itself is left unmodified by the
                // edits below.
                InteractablePreset p = UnityEngine.Object.Instantiate(baseP);
                if (p == null) { Log("CreateDrug: Instantiate returned null"); return null; }
                // DontDestroyOnLoad plus HideAndDontSave keep the clone across scene loads and out
                // of scene saving.
                UnityEngine.Object.DontDestroyOnLoad(p);
                try { p.hideFlags = UnityEngine.HideFlags.HideAndDontSave; } catch { }
                // name and presetName both become presetKey, so SafeName reports the key for the
                // clone.
                try { p.name = presetKey; } catch { }
                try { p.presetName = presetKey; } catch (Exception e) { Log("CreateDrug: set presetName failed: " + e.Message); }

                // Each field edit has its own try so one failing property does not block the rest;
                // only some failures are logged.
                try { p.inventoryCarryItem = false; } catch { }
                try { p.requiredCarryAnimation = false; } catch { }
                try { p.retailItem = null; } catch (Exception e) { Log("CreateDrug: clear retailItem failed: " + e.Message); }
                try { p.consumableAmount = 0f; } catch { }
                try { p.destroyWhenAllConsumed = false; } catch { }
                try { p.takeWith = false; } catch { }
                try { p.dontSaveWithSaveGames = true; } catch (Exception e) { Log("CreateDrug: set dontSaveWithSaveGames failed: " + e.Message); }
                try { p.weapon = null; } catch (Exception e) { Log("CreateDrug: clear weapon failed: " + e.Message); }
                try { p.fingerprintDensity = 0f; } catch (Exception e) { Log("CreateDrug: zero fingerprintDensity failed: " + e.Message); }
                // The indexer replaces any existing entry under presetKey, e.g. a second drug
                // created as "NarcOpDrug".
                try { Toolbox.Instance.objectPresetDictionary[presetKey] = p; }
                catch (Exception e) { Log("CreateDrug: register failed: " + e.Message); }
                // Writes displayName and the description for presetKey into "evidence.names".
                try { Strings.WriteToDictionary("evidence.names", presetKey, DrugDescription, displayName, "", 0, false, ""); }
                catch (Exception e) { Log("CreateDrug: WriteToDictionary failed: " + e.Message); }
                // Current is updated even when registration above failed.
                Current = p; CurrentKey = presetKey; CurrentDisplay = displayName;
                // Earlier pointers stay in the map, so older created drugs are still recognised by
                // IsOurDrugPreset.
                try { _drugNames[p.Pointer] = displayName; } catch { }
                Log("CreateDrug: created '" + displayName + "' (key=" + presetKey + ") from base '" + SafeName(BasePreset) + "'");
                return p;
            }
            catch (Exception e) { Log("CreateDrug error: " + e); return null; }
        }

        /// Rename the current drug's display + evidence name (creates it if missing).
        internal static void Rename(string displayName)
        {
            try
            {
                // Without a current drug, creates one under key "NarcOpDrug", named "Mystery Drug"
                // when displayName is empty.
                if (Current == null || string.IsNullOrEmpty(CurrentKey))
                {
                    CreateDrug("NarcOpDrug", string.IsNullOrEmpty(displayName) ? "Mystery Drug" : displayName);
                    return;
                }
                // With a drug already present, an empty name changes nothing.
                if (string.IsNullOrEmpty(displayName)) return;
                // Overwrites the evidence row for the existing key; the preset and _drugNames are
                // not touched, so NameFor still returns the creation-time name.
                try { Strings.WriteToDictionary("evidence.names", CurrentKey, DrugDescription, displayName, "", 0, false, ""); }
                catch (Exception e) { Log("Rename: WriteToDictionary failed: " + e.Message); }
                CurrentDisplay = displayName;
                Log("Rename: current drug is now '" + displayName + "' (key=" + CurrentKey + ").");
            }
            catch (Exception e) { Log("Rename error: " + e.Message); }
        }

        // ---- give / count / take the item ----

        internal static void GiveConsumable(Human who, InteractablePreset drug)
        {
            // A null human or drug does nothing.
            try { if (who != null && drug != null) who.AddCurrentConsumable(drug); }
            catch (Exception e) { Log("GiveConsumable error: " + e.Message); }
        }

        /// <summary>
        /// Counts list entries whose pointer equals Current's; 0 for a null human, missing list or
        /// no current drug.
        /// </summary>
        internal static int CountIn(Human who)
        {
            int n = 0;
            try
            {
                var list = who != null ? who.currentConsumables : null;
                if (list == null || Current == null) return 0;
                for (int i = 0; i < list.Count; i++)
                {
                    try { var c = list[i]; if (c != null && c.Pointer == Current.Pointer) n++; } catch { }
                }
            }
            catch { }
            return n;
        }

        /// Remove one dose of the current drug from the human's consumables.
        internal static bool TakeOne(Human who)
        {
            try
            {
                // Checks the count first so RemoveCurrentConsumable only runs when a dose is held;
                // a single call removes one dose.
                if (who != null && Current != null && CountIn(who) > 0)
                {
                    who.RemoveCurrentConsumable(Current);
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// Place a world instance of the drug at the actor's current node.
        internal static Interactable SpawnDoseAtActor(InteractablePreset drug, Human at, Human belongsTo)
        {
            try
            {
                if (drug == null || at == null) return null;
                NewGameLocation loc = at.currentGameLocation;
                if (loc == null) { Log("SpawnDoseAtActor: actor has no currentGameLocation"); return null; }
                FurnitureLocation usedFurn;
                // Places the preset in the actor's current location at the actor's current node,
                // owned by belongsTo; the used furniture output is discarded.
                return loc.PlaceObject(drug, belongsTo, null, null, out usedFurn,
                    false, 0, -1, true, 0, InteractablePreset.OwnedPlacementRule.FromFurnitureLocationPreset,
                    5, null, false, null, null, at.currentNode, "", true);
            }
            catch (Exception e) { Log("SpawnDoseAtActor error: " + e.Message); return null; }
        }

        // ---- small helpers ----

        static string SafeName(InteractablePreset p)
        {
            // Prefers presetName, falls back to the Unity object name, and returns null if that
            // read throws.
            try { if (!string.IsNullOrEmpty(p.presetName)) return p.presetName; } catch { }
            try { return p.name; } catch { return null; }
        }
        static string SafeConsumable(InteractablePreset p)
        {
            // Format "0.##" drops trailing zeros: 3 prints "3", 2.5 prints "2.5"; "?" when the
            // read throws.
            try { return p.consumableAmount.ToString("0.##"); } catch { return "?"; }
        }

        /// <summary>
        /// Prefixes every message with the item tag through the plugin's shared logger.
        /// </summary>
        static void Log(string m) { NarcoticsPlugin.Log.LogInfo("[Narcotics][item] " + m); }
    }
}
