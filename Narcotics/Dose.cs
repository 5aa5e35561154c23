/*
 * Manages drug doses as game items in three states: held in a character's inventory, lying in the
 * world, or stored as meta objects inside searchable furniture. Held doses are recorded in a
 * static list per humanID. Create, Pickup and Transfer add to it, and TakeHandle removes from it,
 * so Drop, Transfer and Destroy each act on the most recently tracked dose the character still
 * carries. Stored doses live on the first multi-page evidence found on the furniture and are
 * recognised by matching each meta object's preset against DrugItem.CurrentKey. Failures are
 * caught and logged or swallowed, so callers get null, false or a partial count instead of an
 * exception.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Narcotics
{
    /// <summary>
    /// Drug items held by characters and stored in searchable furniture. Held items are tracked per
    /// character; stored items are meta objects on the furniture's multi-page evidence.
    /// </summary>
    internal static partial class Dose
    {
        // Human.humanID -> that character's Interactables.
        private static readonly Dictionary<int, List<Interactable>> _held = new Dictionary<int, List<Interactable>>();

        /// <summary>
        /// Only forgets the tracking; the Interactables themselves stay in the world, unlike
        /// DestroyAll, which deletes them first.
        /// </summary>
        internal static void ResetOnLoad() { _held.Clear(); }

        /// <summary>Count the doses this character still holds; purge entries no longer held.</summary>
        internal static int CountIn(Human who)
        {
            int c = 0;
            try
            {
                if (who == null) return 0;
                int id = who.humanID;
                if (!_held.TryGetValue(id, out List<Interactable> l) || l == null) return 0;
                // Walks backwards so RemoveAt never shifts an entry not yet visited. For example,
                // with [a, b, c] where b is no longer carried: c is counted, b is removed, a is
                // counted, and the result is 2 with the list left as [a, c].
                for (int i = l.Count - 1; i >= 0; i--)
                {
                    if (HeldBy(l[i], id)) c++;
                    else l.RemoveAt(i);
                }
            }
            catch { }
            return c;
        }

        /// <summary>
        /// Create one drug item at the holder's node, put it into the holder's inventory and track it.
        /// </summary>
        internal static Interactable Create(Human holder)
        {
            try
            {
                InteractablePreset p = DrugItem.Current;
                // Without a current drug preset nothing is spawned, so CreateMany and
                // CollectFromBin see this as a failure.
                if (p == null || holder == null) return null;

                NewNode node = null;
                try { node = holder.currentNode; } catch { }
                // The item is spawned at the holder's node position before it moves into the
                // inventory, so a character with no node cannot receive a dose.
                if (node == null) { Log("Create: holder has no currentNode (unstreamed); skipping."); return null; }

                InteractableCreator ic = null;
                try { ic = InteractableCreator.Instance; } catch { }
                if (ic == null) { Log("Create: InteractableCreator.Instance null"); return null; }

                Interactable it = null;
                try
                {
                    it = ic.CreateWorldInteractable(p, holder, null, null, node.position, Vector3.zero, null, null, "");
                }
                catch (Exception e) { Log("CreateWorldInteractable threw: " + e.Message); }
                // A failed spawn returns before anything is tracked, so _held never gains a null
                // entry from here.
                if (it == null) { return null; }

                // A throw here is only logged and the item is still tracked; CountIn and
                // TakeHandle count it only if inInventory really names this holder.
                try { it.SetInInventory(holder); }
                catch (Exception e) { Log("SetInInventory threw: " + e.Message); }

                try { it.writer = holder; } catch { }
                try
                {
                    Evidence ev = it.evidence;
                    if (ev != null) ev.SetWriter(holder);
                }
                catch { }
                try { it.save = false; } catch { }
                ClearOwner(it);

                // Tracking comes last, after writer, save flag and owner are set, so only fully
                // prepared items enter the list.
                Track(holder, it);
                return it;
            }
            catch (Exception e) { Log("Create error: " + e.Message); return null; }
        }

        /// <summary>
        /// Called after every move into an inventory and after placement, so no dose keeps a
        /// belongsTo link.
        /// </summary>
        private static void ClearOwner(Interactable it)
        {
            try { if (it != null) it.belongsTo = null; } catch { }
        }

        /// <summary>
        /// Only Place uses this; doses created straight into an inventory keep whatever prints they
        /// were given.
        /// </summary>
        private static void StripPrints(Interactable it)
        {
            try
            {
                if (it == null) return;
                try
                {
                    var dfList = it.df;
                    if (dfList != null)
                    {
                        // Iterates from the end so that entries removed from df during the loop do
                        // not cause others to be skipped.
                        for (int i = dfList.Count - 1; i >= 0; i--)
                        {
                            try
                            {
                                var dp = dfList[i];
                                if (dp != null) it.RemoveDynamicPrint(dp);
                            }
                            catch { }
                        }
                        // Clearing afterwards leaves df empty whatever RemoveDynamicPrint did with
                        // it, and the static print list and fp count are reset below as well.
                        try { dfList.Clear(); } catch { }
                    }
                }
                catch { }
                try { var pl = it.print; if (pl != null) pl.Clear(); } catch { }
                try { it.fp = 0; } catch { }
            }
            catch (Exception e) { Log("StripPrints error: " + e.Message); }
        }

        // Places a drug item in the world at a game location, near the given node.
        internal static Interactable Place(NewGameLocation loc, NewNode near, Human owner)
        {
            try
            {
                InteractablePreset p = DrugItem.Current;
                // The log notes which of the two inputs was missing.
                if (p == null || loc == null) { Log($"Place: null preset or loc (preset={(p==null?"NULL":"ok")}, loc={(loc==null?"NULL":"ok")})"); return null; }
                string presetName = SafePresetName(p);
                FurnitureLocation fLoc;
                Interactable it = null;
                try
                {
                    // The owner is passed for both person parameters and near as the node to place
                    // by. A throw or a null result aborts with a log that names the preset.
                    it = loc.PlaceObject(
                        p, owner, owner, null, out fLoc,
                        false, default(Interactable.PassedVarType), -1,
                        true, 0, InteractablePreset.OwnedPlacementRule.both,
                        5, null, false, null,
                        null, near, "", true);
                }
                catch (Exception e) { Log($"Place: PlaceObject THREW for base-clone '{presetName}': {e.GetType().Name}: {e.Message}"); return null; }
                if (it == null) { Log($"Place: PlaceObject returned NULL for base-clone '{presetName}' at loc '{SafeLocName(loc)}' - this drug item did NOT go into the lab stash."); return null; }
                // Writer is only set when an owner is given. Unlike Create, the placed item then
                // has its prints stripped.
                if (owner != null)
                {
                    try { it.writer = owner; } catch { }
                    try
                    {
                        Evidence ev = it.evidence;
                        if (ev != null) ev.SetWriter(owner);
                    }
                    catch (Exception e) { Log("Place: SetWriter failed: " + e.Message); }
                }
                StripPrints(it);
                try { it.save = false; } catch { }
                ClearOwner(it);
                return it;
            }
            catch (Exception e) { Log("Place error: " + e.Message); return null; }
        }

        /// <summary>The first multi-page evidence on the furniture's integrated interactables, else on its
        /// spawned interactables. null = the furniture is not a searchable container.</summary>
        internal static EvidenceMultiPage FindBinPage(FurnitureLocation fl)
        {
            try
            {
                if (fl == null) { return null; }
                // Interactables are created on demand so that furniture not yet populated still
                // exposes its evidence. A throw is logged, and the search goes on over whatever
                // lists exist.
                try { if (!fl.createdInteractables) { fl.CreateInteractables(); } } catch (Exception ce) { Log("CreateInteractables threw: " + ce.Message); }
                // Pass 0 scans integrated interactables and pass 1 spawned ones, so an integrated
                // page wins over a spawned one, and within a list the lowest index wins.
                for (int s = 0; s < 2; s++)
                {
                    var ilist = s == 0 ? fl.integratedInteractables : fl.spawnedInteractables;
                    if (ilist == null) { continue; }
                    for (int i = 0; i < ilist.Count; i++)
                    {
                        var it = ilist[i];
                        if (it == null) { continue; }
                        Evidence ev = null;
                        try { ev = it.evidence; } catch { }
                        if (ev == null) { continue; }
                        EvidenceMultiPage page = null;
                        // TryCast yields null for evidence that is not multi-page, so plain
                        // evidence is skipped rather than ending the search.
                        try { page = ev.TryCast<EvidenceMultiPage>(); } catch { }
                        if (page != null) { return page; }
                    }
                }
            }
            catch (Exception e) { Log("FindBinPage error: " + e.Message); }
            return null;
        }

        /// <summary>Whether the furniture can hold stored doses.</summary>
        internal static bool CanDeposit(FurnitureLocation fl)
        {
            // Because this goes through FindBinPage, merely checking can trigger
            // CreateInteractables on the furniture.
            try { return FindBinPage(fl) != null; }
            catch { return false; }
        }

        /// <summary>Store one dose in the furniture as a new meta object page.</summary>
        internal static bool DepositToBin(FurnitureLocation fl, Human depositor)
        {
            try
            {
                InteractablePreset p = DrugItem.Current;
                if (p == null) { return false; }
                var page = FindBinPage(fl);
                if (page == null) { Log("DepositToBin: furniture is not a searchable container."); return false; }
                MetaObject m = null;
                // The depositor fills both person parameters. The dose exists only as a meta
                // object with no world Interactable, so it is never tracked in _held.
                try { m = new MetaObject(p, depositor, depositor, null, null); }
                catch (Exception e) { Log("new MetaObject threw: " + e.Message); return false; }
                if (m == null) { return false; }
                // Each deposit adds its own page, so one stored dose occupies one page entry.
                try { page.AddContainedMetaObjectToNewPage(m); }
                catch (Exception e) { Log("AddContainedMetaObjectToNewPage threw: " + e.Message); return false; }
                return true;
            }
            catch (Exception e) { Log("DepositToBin error: " + e.Message); return false; }
        }

        /// <summary>Number of our doses stored in the furniture.</summary>
        internal static int CountInBin(FurnitureLocation fl)
        {
            int n = 0;
            try
            {
                var page = FindBinPage(fl);
                if (page == null) { return 0; }
                // Entries are ours only when their meta object's preset equals this key; see
                // IsOurMeta.
                string key = DrugItem.CurrentKey;
                var content = page.pageContent;
                if (content == null) { return 0; }
                for (int i = 0; i < content.Count; i++)
                {
                    var c = content[i]; if (c == null) { continue; }
                    // An unreadable meta id stays 0, which IsOurMeta always rejects.
                    int id = 0; try { id = c.meta; } catch { }
                    if (IsOurMeta(id, key)) { n++; }
                }
            }
            catch { }
            return n;
        }

        /// <summary>Take up to max stored doses out of the furniture into the collector's inventory.</summary>
        internal static int CollectFromBin(FurnitureLocation fl, Human collector, int max)
        {
            int removed = 0;
            try
            {
                var pg = FindBinPage(fl); if (pg == null) { return 0; }
                string key = DrugItem.CurrentKey;
                var contents = pg.pageContent;
                if (contents == null) { return 0; }
                // Runs backwards so RemoveAt keeps unvisited indices valid, and stops once max is
                // reached. A max of zero or less collects nothing. For example, with three stored
                // doses and max 2, the two highest-index doses are taken and 2 is returned.
                for (int i = contents.Count - 1; i >= 0 && removed < max; i--)
                {
                    var c = contents[i]; if (c == null) { continue; }
                    int cid = 0; try { cid = c.meta; } catch { }
                    if (!IsOurMeta(cid, key)) { continue; }
                    // The held dose is created first; when Create fails (a holder with no current
                    // node) the stored dose stays in the furniture and collecting stops.
                    if (Create(collector) == null) { break; }
                    try
                    {
                        // The meta object is removed from the city data and its page entry dropped.
                        MetaObject m = CityData.Instance.FindMetaObject(cid);
                        if (m != null) { m.Remove(); }
                    }
                    catch { }
                    try { contents.RemoveAt(i); } catch { }
                    removed++;
                }
            }
            catch (Exception e) { Log("CollectFromBin error: " + e.Message); }
            return removed;
        }

        /// <summary>Remove all of our stored doses from the furniture.</summary>
        internal static int ClearBin(FurnitureLocation fl)
        {
            int removed = 0;
            try
            {
                var page = FindBinPage(fl);
                if (page == null) { return 0; }
                string key = DrugItem.CurrentKey;
                var contents = page.pageContent;
                if (contents == null) { return 0; }
                // Same scan as CollectFromBin, without a limit and without creating held doses, so
                // the stored doses simply vanish.
                for (int i = contents.Count - 1; i >= 0; i--)
                {
                    var c = contents[i]; if (c == null) { continue; }
                    int id = 0; try { id = c.meta; } catch { }
                    if (!IsOurMeta(id, key)) { continue; }
                    try
                    {
                        MetaObject m = CityData.Instance.FindMetaObject(id);
                        if (m != null) { m.Remove(); }
                    }
                    catch { }
                    try { contents.RemoveAt(i); } catch { }
                    removed++;
                }
            }
            catch { }
            return removed;
        }

        private static bool IsOurMeta(int id, string key)
        {
            // A zero id or an empty key never matches, so with no current drug key every bin
            // counts as empty.
            if (id == 0 || string.IsNullOrEmpty(key)) { return false; }
            // Each check looks the meta object up in the city data again, so a meta id whose
            // object has already been removed no longer matches.
            try { var r = CityData.Instance.FindMetaObject(id); return r != null && r.preset == key; }
            catch { return false; }
        }

        // Drops one held dose onto the given node.
        internal static Interactable Drop(Human from, NewNode node)
        {
            try
            {
                if (from == null || node == null) { return null; }
                // The dose is untracked before it is moved. If SetAsNotInventory throws, the item
                // is still returned, now owned by no list.
                Interactable first = TakeHandle(from);
                if (first == null) { return null; }
                try { first.SetAsNotInventory(node); }
                catch (Exception e) { Log("Drop SetAsNotInventory threw: " + e.Message); }
                return first;
            }
            catch (Exception e) { Log("Drop error: " + e.Message); return null; }
        }

        // Puts a world dose into the character's inventory; tracked only if the move took effect.
        internal static bool Pickup(Interactable it, Human to)
        {
            try
            {
                // Alive rejects items already in some inventory, so this never takes a dose out of
                // another character's hands.
                if (to == null || !Alive(it)) { return false; }
                try { it.SetInInventory(to); }
                catch (Exception e) { Log("Pickup SetInInventory threw: " + e.Message); return false; }
                ClearOwner(it);
                bool v = false;
                // Success is read back from inInventory. Only a confirmed move is tracked, and a
                // silent no-op returns false.
                try { Human inv = it.inInventory; v = inv != null && inv.humanID == to.humanID; } catch { }
                if (v) { Track(to, it); }
                return v;
            }
            catch { return false; }
        }

        internal static int CreateMany(Human holder, int n)
        {
            int c = 0;
            // Keeps trying all n times rather than stopping at the first failure. The result is
            // the number created, and 0 when n is zero or less.
            for (int i = 0; i < n; i++) { if (Create(holder) != null) { c++; } }
            return c;
        }

        internal static bool Transfer(Human from, Human to)
        {
            try
            {
                if (from == null || to == null) { return false; }
                // Unlike Pickup, the dose is tracked under the receiver even if SetInInventory
                // throws. HeldBy later decides whether it counts.
                Interactable it = TakeHandle(from);
                if (it == null) { return false; }
                try { it.SetInInventory(to); }
                catch (Exception e) { Log("Transfer SetInInventory threw: " + e.Message); }
                ClearOwner(it);
                Track(to, it);
                return true;
            }
            catch (Exception e) { Log("Transfer error: " + e.Message); return false; }
        }

        internal static int TransferMany(Human from, Human to, int n)
        {
            int c = 0;
            // Stops at the first failed transfer. For example, if the giver carries 2 doses and n
            // is 5, the result is 2.
            for (int i = 0; i < n; i++) { if (!Transfer(from, to)) { break; } c++; }
            return c;
        }

        /// <summary>The drug leaves the game world (SafeDelete), not another character.</summary>
        internal static bool Destroy(Human who)
        {
            try
            {
                Interactable it = TakeHandle(who);
                if (it == null) { return false; }
                // The dose is already untracked, so true is returned even if SafeDelete throws.
                try { it.SafeDelete(true); }
                catch (Exception e) { Log("Destroy SafeDelete threw: " + e.Message); }
                return true;
            }
            catch { return false; }
        }

        internal static int DestroyMany(Human who, int n)
        {
            int c = 0;
            for (int i = 0; i < n; i++) { if (!Destroy(who)) { break; } c++; }
            return c;
        }

        /// <summary>Delete every tracked dose from the world and forget all holders.</summary>
        internal static void DestroyAll()
        {
            try
            {
                // Entries are deleted whether or not HeldBy still holds for them, as long as they
                // are non-null.
                foreach (KeyValuePair<int, List<Interactable>> kv in _held)
                {
                    List<Interactable> l = kv.Value;
                    if (l == null) { continue; }
                    for (int i = 0; i < l.Count; i++)
                    {
                        try
                        {
                            Interactable it = l[i];
                            if (it != null) { it.SafeDelete(true); }
                        }
                        catch { }
                    }
                }
            }
            catch { }
            // Runs outside the try so the tracking is reset even if enumeration fails part-way.
            _held.Clear();
        }

        private static Interactable TakeHandle(Human who)
        {
            try
            {
                if (who == null) { return null; }
                int hid = who.humanID;
                if (!_held.TryGetValue(hid, out List<Interactable> l) || l == null) { return null; }
                // Takes from the end, discarding stale entries on the way. For example, with [a,
                // b, c] where c is no longer carried, c is removed, then b is removed and
                // returned, leaving [a].
                for (int i = l.Count - 1; i >= 0; i--)
                {
                    Interactable c = l[i];
                    l.RemoveAt(i);
                    if (HeldBy(c, hid)) { return c; }
                }
            }
            catch { }
            return null;
        }

        private static void Track(Human who, Interactable it)
        {
            try
            {
                if (who == null || it == null) { return; }
                int hid = who.humanID;
                // A list is created lazily on a character's first tracked dose, and entries are
                // appended to the end that TakeHandle takes from.
                if (!_held.TryGetValue(hid, out List<Interactable> l) || l == null)
                {
                    l = new List<Interactable>();
                    _held[hid] = l;
                }
                l.Add(it);
            }
            catch { }
        }

        private static bool HeldBy(Interactable it, int humanID)
        {
            try
            {
                if (it == null) { return false; }
                // A zero Pointer marks a freed native object, which never counts as held.
                if (it.Pointer == System.IntPtr.Zero) { return false; }
                Human carrier = it.inInventory;
                return carrier != null && carrier.humanID == humanID;
            }
            catch { return false; }
        }

        /// <summary>
        /// A world dose that can still be picked up: false for null, for a freed or deleted item
        /// (zero Pointer, as HeldBy checks) and for one already in someone's inventory, so a stash
        /// dose the player took is never moved into an NPC's hands.
        /// </summary>
        internal static bool Alive(Interactable it)
        {
            try
            {
                if (it == null) { return false; }
                if (it.Pointer == System.IntPtr.Zero) { return false; }
                return it.inInventory == null;
            }
            catch { return false; }
        }

        /// <summary>
        /// Used only for log text: it prefers presetName, falls back to the object name, and
        /// returns "?" if that read throws.
        /// </summary>
        private static string SafePresetName(InteractablePreset p)
        {
            try { if (!string.IsNullOrEmpty(p.presetName)) { return p.presetName; } }
            catch { }
            try { return p.name; } catch { return "?"; }
        }

        private static string SafeLocName(NewGameLocation l)
        {
            try { return l.name; } catch { return "?"; }
        }

        /// <summary>
        /// Every message carries the same prefix, so dose messages can be filtered from the rest of
        /// the plugin's log.
        /// </summary>
        private static void Log(string m)
        {
            NarcoticsPlugin.Log.LogInfo("[Narcotics][dose] " + m);
        }
    }
}
