/*
 * Chooses container furniture near a lab's exterior and the homeless citizens closest to it. Both
 * pickers start from ExteriorAnchor, which resolves one world position by falling back through
 * entrance nodes, the building position, the lab's access point and its anchor node.
 * SiteContainersNearLab collects the building's street and nearby streets. It walks their room and
 * node furniture through CollectContainers and Consider, keeps what IsContainer accepts, and sorts
 * by distance, preferring outside candidates. PickNearestHomeless ranks living homeless citizens
 * not already in the caller's set by distance, and adds each pick to that set. Native pointers
 * deduplicate objects, and most property reads are wrapped so a failing read skips that item
 * instead of aborting the whole pick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Narcotics
{
    // Picks stash containers around the lab and the nearest homeless dealers.
    // Containers are ranked by distance from the lab's exterior, preferring outside ones when any exist.
    internal static class Containers
    {
        // Where the lab's exterior sits, in world space: the outside node of the building's main
        // entrance, else the building position, the lab's main entrance access point, or its anchor node.
        internal static Vector3 ExteriorAnchor(NewAddress lab, out NewBuilding building)
        {
            // The out parameter is set before any attempt, so it is defined on every return path;
            // a null building sends the lookup straight to the lab-based fallbacks.
            building = null;
            try { building = lab != null ? lab.building : null; } catch { }
            if (building != null)
            {
                try
                {
                    // The entrance wall and its otherWall give the two nodes on either side of the
                    // door.
                    var we = building.mainEntrance;
                    if (we != null)
                    {
                        NewNode a = null, b = null;
                        try { a = we.node; } catch { }
                        try { var o = we.otherWall; if (o != null) b = o.node; } catch { }
                        NewNode ext = null;
                        // An outside node is preferred from either side: if a is indoors and b is
                        // outside, b wins. If neither side reports isOutside, a is used, else b.
                        try { if (a != null && a.isOutside) ext = a; } catch { }
                        if (ext == null) { try { if (b != null && b.isOutside) ext = b; } catch { } }
                        if (ext == null) ext = a ?? b;
                        // A throw here falls through to building.worldPosition instead of
                        // returning.
                        if (ext != null) { try { return ext.position; } catch { } }
                    }
                }
                catch { }
                try { return building.worldPosition; } catch { }
            }
            // Reached with no building or when every building-based read failed; a null lab throws
            // here and is swallowed, leaving the zero vector.
            try { var ap = lab.GetMainEntrance(); if (ap != null) return ap.worldAccessPoint; } catch { }
            try { var n = lab.anchorNode; if (n != null) return n.position; } catch { }
            // With nothing resolved, distances downstream are measured from the world origin.
            return Vector3.zero;
        }

        // Up to n places to stash raw material, nearest the lab first. The building's street and the
        // streets around it are scanned; outside containers are used when there are any.
        internal static List<FurnitureLocation> SiteContainersNearLab(NewAddress lab, int n)
        {
            var res = new List<FurnitureLocation>();
            try
            {
                NewBuilding building; Vector3 anchor = ExteriorAnchor(lab, out building);
                var locs = new List<NewGameLocation>();
                if (building != null)
                {
                    try { var own = building.street; if (own != null) locs.Add(own); } catch { }
                }
                AddNearbyStreets(anchor, locs);
                // The lab itself is scanned only when no street at all could be collected.
                if (locs.Count == 0 && lab != null) locs.Add(lab);

                var cands = new List<Cand>();
                // One seen set spans every location, so furniture listed under both a room and a
                // node, or under two streets, becomes one candidate.
                var seen = new HashSet<IntPtr>();
                for (int i = 0; i < locs.Count; i++) CollectContainers(locs[i], anchor, cands, seen);

                var outside = new List<Cand>();
                for (int i = 0; i < cands.Count; i++)
                    if (cands[i].Outside) outside.Add(cands[i]);
                // Outside candidates win even when there are fewer than n. For example, with 5
                // candidates of which 2 are outside and n = 3, the pool is those 2 and res ends
                // with 2 entries.
                var pool = outside.Count > 0 ? outside : cands;
                pool.Sort((a, b) => a.Dist.CompareTo(b.Dist));
                // Stops at n or at the pool size; n of zero or less yields an empty list.
                for (int i = 0; i < pool.Count && res.Count < n; i++) res.Add(pool[i].Fl);

                Log($"sited {res.Count}/{n} container(s) near the lab ({outside.Count} outside / {cands.Count} total" +
                    $", {locs.Count} location(s) scanned; using {(outside.Count > 0 ? "outside" : "any")}).");
                // The first res.Count pool entries are exactly the ones copied into res, which is
                // what the "in pool" marker flags.
                for (int i = 0; i < pool.Count && i < 12; i++)
                {
                    var c = pool[i];
                    Log($"  cand: '{c.Name}' outside={c.Outside} subs={c.Subs} {c.Dist:0}m{(i < res.Count ? "  <= in pool" : "")}");
                }
                // The furniture dump runs only when nothing was sited.
                if (res.Count == 0) DumpNearbyFurniture(locs, anchor);
            }
            catch (Exception ex) { Log("SiteContainersNearLab error: " + ex.Message); }
            return res;
        }

        // Add every street whose anchor node lies within 140 m of the lab's exterior.
        private static void AddNearbyStreets(Vector3 anchor, List<NewGameLocation> locs)
        {
            try
            {
                CityData city = CityData.Instance;
                var streets = city != null ? city.streetDirectory : null;
                if (streets == null) return;
                var seen = new HashSet<IntPtr>();
                // Locations already listed are seeded so the building's own street is not added
                // twice.
                foreach (var l in locs) { try { seen.Add(l.Pointer); } catch { } }
                for (int i = 0; i < streets.Count; i++)
                {
                    var s = streets[i];
                    if (s == null) continue;
                    IntPtr p; try { p = s.Pointer; } catch { continue; }
                    if (seen.Contains(p)) continue;
                    try
                    {
                        var an = s.anchorNode;
                        // Only a street's anchor node is measured. A street passing the lab whose
                        // anchor lies beyond 140 m is skipped.
                        if (an != null && Vector3.Distance(anchor, an.position) <= 140f)
                        { locs.Add(s); seen.Add(p); }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Feeds each furniture location from the location's rooms, then its nodes, to Consider. A
        /// throw stops the rest of this location but keeps candidates already added.
        /// </summary>
        private static void CollectContainers(NewGameLocation loc, Vector3 anchor, List<Cand> found, HashSet<IntPtr> seen)
        {
            try
            {
                if (loc == null) return;
                var rooms = loc.rooms;
                if (rooms != null) for (int i = 0; i < rooms.Count; i++)
                {
                    var r = rooms[i]; if (r == null) continue;
                    var fls = r.individualFurniture;
                    if (fls != null) for (int j = 0; j < fls.Count; j++) Consider(fls[j], anchor, found, seen);
                }
                // Furniture held by the location's nodes is walked as well.
                var nodes = loc.nodes;
                if (nodes != null) for (int i = 0; i < nodes.Count; i++)
                {
                    var nd = nodes[i]; if (nd == null) continue;
                    var fls = nd.individualFurniture;
                    if (fls != null) for (int j = 0; j < fls.Count; j++) Consider(fls[j], anchor, found, seen);
                }
            }
            catch { }
        }

        private static void Consider(FurnitureLocation fl, Vector3 anchor, List<Cand> found, HashSet<IntPtr> seen)
        {
            try
            {
                if (fl == null) return;
                IntPtr p; try { p = fl.Pointer; } catch { return; }
                // The pointer is marked seen before the container test, so a rejected item is not
                // tested again from another room, node or street.
                if (!seen.Add(p)) return;
                if (!IsContainer(fl)) return;

                // Dist is float.MaxValue when no position resolves, so such candidates sort last.
                var c = new Cand { Fl = fl, Dist = DistTo(anchor, fl) };
                // Outside stays false when the anchor node can't be read.
                try { var n = fl.anchorNode; c.Outside = n != null && n.isOutside; } catch { }
                try { c.Name = fl.furniture != null ? fl.furniture.name : "?"; } catch { c.Name = "?"; }
                try { c.Subs = fl.furniture != null && fl.furniture.subObjects != null ? fl.furniture.subObjects.Count : 0; } catch { }
                found.Add(c);
            }
            catch { }
        }

        /// <summary>
        /// A name-only trash test on the lowercased furniture name, where "poster" vetoes
        /// everything.
        /// </summary>
        internal static bool IsTrashBin(FurnitureLocation fl)
        {
            try
            {
                string nm = fl != null && fl.furniture != null ? fl.furniture.name : null;
                if (string.IsNullOrEmpty(nm)) return false;
                string n = nm.ToLowerInvariant();
                if (n.Contains("poster")) return false;
                if (n.Contains("dumpster") || n.Contains("skip") || n.Contains("recycl")
                    || n.Contains("trash") || n.Contains("garbage") || n.Contains("waste")) return true;
                // "bin" counts unless it sits inside "cabinet": "wheelie bin" is true, "filing
                // cabinet" is false.
                if (n.Contains("bin") && !n.Contains("cabinet")) return true;
            }
            catch { }
            return false;
        }

        // Name keywords first, then the furniture classes' ownership class; the class check
        // needs at least one subObject (openable part).
        internal static bool IsContainer(FurnitureLocation fl)
        {
            try
            {
                // A null fl throws here and is caught, giving false.
                var f = fl.furniture;
                if (f == null) return false;
                string nm = null; try { nm = f.name; } catch { }
                if (!string.IsNullOrEmpty(nm)) {
                    string n = nm.ToLowerInvariant();
                    // Poster names skip the keyword test but can still pass through the
                    // ownership-class check below.
                    if (!n.Contains("poster")) {
                        // A keyword match returns true even with no subObjects; this list is wider
                        // than IsTrashBin's and includes mail, lockers, cabinets and drawers.
                        if (n.Contains("bin") || n.Contains("trash") || n.Contains("waste") ||
                            n.Contains("garbage") || n.Contains("recycl") || n.Contains("dumpster") ||
                            n.Contains("mail") || n.Contains("postbox") || n.Contains("post box") ||
                            n.Contains("locker") || n.Contains("cabinet") || n.Contains("drawer"))
                            return true;
                    }
                }
                var subs = f.subObjects;
                // The class route needs at least one subObject.
                if (subs == null || subs.Count <= 0) return false;
                var fcs = fl.furnitureClasses;
                if (fcs != null) for (int i = 0; i < fcs.Count; i++) {
                    var fc = fcs[i]; if (fc == null) continue;
                    // A class whose ownershipClass can't be read is skipped rather than failing
                    // the item.
                    FurnitureClass.OwnershipClass oc; try { oc = fc.ownershipClass; } catch { continue; }
                    if (oc == FurnitureClass.OwnershipClass.Trash || oc == FurnitureClass.OwnershipClass.Mail ||
                        oc == FurnitureClass.OwnershipClass.Locker || oc == FurnitureClass.OwnershipClass.Safe)
                        return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Name and Subs feed only the log lines.
        /// </summary>
        private sealed class Cand { public FurnitureLocation Fl; public float Dist; public bool Outside; public string Name; public int Subs; }

        // Pick an openable subObject slot: security 0, else the first non-null.
        internal static FurniturePreset.SubObject PickSlot(FurnitureLocation fl)
        {
            try
            {
                // A null fl or furniture throws and returns null through the catch.
                var subs = fl.furniture.subObjects;
                if (subs == null || subs.Count == 0) return null;
                FurniturePreset.SubObject first = null;
                for (int i = 0; i < subs.Count; i++)
                {
                    var s = subs[i]; if (s == null) continue;
                    if (first == null) first = s;
                    int sec = 0; try { sec = s.security; } catch { }
                    // With securities [2, null, 0], the third entry is returned. With [2, 3], the
                    // first is returned despite its security. An unreadable security counts as 0.
                    if (sec == 0) return s;
                }
                return first;
            }
            catch { return null; }
        }

        // A node that sits in the container's room; anchorNode usually is.
        internal static NewNode ContainerNode(FurnitureLocation fl)
        {
            try { var a = fl.anchorNode; if (a != null) return a; } catch { }
            // Falls back to the first covered node, and returns null when neither source yields a
            // node.
            try { var cn = fl.coversNodes; if (cn != null && cn.Count > 0) return cn[0]; } catch { }
            return null;
        }

        // Up to n living citizens in CityData.homelessDirectory nearest the lab, excluding used.
        // Distance is measured from each one's sleepPosition (or currentNode).
        internal static List<Human> PickNearestHomeless(NewAddress lab, int n, HashSet<int> used)
        {
            var res = new List<Human>();
            try
            {
                NewBuilding bld; Vector3 anchor = ExteriorAnchor(lab, out bld);
                var cd = CityData.Instance;
                var dir = cd != null ? cd.homelessDirectory : null;
                // Without the directory an empty list is returned after logging.
                if (dir == null) { Log("no homelessDirectory; can't pick dealers."); return res; }

                var all = new List<KeyValuePair<Human, float>>();
                for (int i = 0; i < dir.Count; i++)
                {
                    Human h = null;
                    try { h = dir[i]; } catch { }
                    // Alive treats an unreadable isDead as alive.
                    if (h == null || !Alive(h)) continue;
                    int id; try { id = h.humanID; } catch { continue; }
                    if (used.Contains(id)) continue;
                    Vector3 p;
                    // Citizens with neither a sleep-position node nor a current node are skipped.
                    if (!Measure(h, out p)) continue;
                    all.Add(new KeyValuePair<Human, float>(h, Vector3.Distance(anchor, p)));
                }
                all.Sort((x, y) => x.Value.CompareTo(y.Value));
                // The caller's set is mutated, so later calls with the same set will not return
                // these citizens again.
                for (int i = 0; i < all.Count && res.Count < n; i++) { res.Add(all[i].Key); try { used.Add(all[i].Key.humanID); } catch { } }
                Log($"picked {res.Count}/{n} nearest homeless dealer(s) to the lab.");
            }
            catch (Exception ex) { Log("PickNearestHomeless error: " + ex.Message); }
            return res;
        }

        // Furniture dump when the picker finds nothing - makes the cause visible in the log.
        private static void DumpNearbyFurniture(List<NewGameLocation> locs, Vector3 anchor)
        {
            try
            {
                // Only node furniture is walked, not room furniture, and at most 30 lines are
                // logged across all locations.
                Log("  (few containers found - dumping nearby furniture within 30m to identify bins:)");
                int shown = 0;
                var seen = new HashSet<IntPtr>();
                for (int i = 0; i < locs.Count && shown < 30; i++)
                {
                    var loc = locs[i]; if (loc == null) continue;
                    var nds = loc.nodes; if (nds == null) continue;
                    for (int k = 0; k < nds.Count && shown < 30; k++)
                    {
                        var nd = nds[k]; if (nd == null) continue;
                        var fls = nd.individualFurniture; if (fls == null) continue;
                        for (int j = 0; j < fls.Count && shown < 30; j++)
                        {
                            var fl = fls[j]; if (fl == null) continue;
                            IntPtr p; try { p = fl.Pointer; } catch { continue; }
                            if (!seen.Add(p)) continue;
                            // Items beyond 30 m are skipped, including those whose distance fell
                            // back to float.MaxValue.
                            float d = DistTo(anchor, fl); if (d > 30f) continue;
                            string nm = "?"; try { nm = fl.furniture != null ? fl.furniture.name : "?"; } catch { }
                            int subs = 0; try { subs = fl.furniture != null && fl.furniture.subObjects != null ? fl.furniture.subObjects.Count : 0; } catch { }
                            bool outside = false; try { var n = fl.anchorNode; if (n != null) outside = n.isOutside; } catch { }
                            Log($"    furn: '{nm}' outside={outside} subs={subs} {d:0}m");
                            shown++;
                        }
                    }
                }
            }
            catch { }
        }

        private static bool Measure(Human h, out Vector3 p)
        {
            p = Vector3.zero;
            // The sleep-position node is preferred; the current node is used only when that read
            // yields nothing.
            try { var sp = h.sleepPosition; if (sp != null) { var n = sp.node; if (n != null) { p = n.position; return true; } } } catch { }
            try { var cn = h.currentNode; if (cn != null) { p = cn.position; return true; } } catch { }
            return false;
        }

        private static float DistTo(Vector3 anchor, FurnitureLocation fl)
        {
            // The average world position is preferred, then the anchor node. Returning
            // float.MaxValue makes an unplaceable item rank last.
            try { return Vector3.Distance(anchor, fl.GetWorldAveragePosition()); } catch { }
            try { var a = fl.anchorNode; if (a != null) return Vector3.Distance(anchor, a.position); } catch { }
            return float.MaxValue;
        }

        private static bool Alive(Human h)
        {
            if (h == null) return false;
            // A failed read counts the citizen as alive.
            try { return !h.isDead; } catch { return true; }
        }

        /// <summary>
        /// Every message carries the sites tag, separating it from the cook logger's output.
        /// </summary>
        private static void Log(string m) { NarcoticsPlugin.Log.LogInfo("[Narcotics][sites] " + m); }
    }
}
