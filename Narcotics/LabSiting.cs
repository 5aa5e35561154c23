/*
 * Picks an empty, lockable address as a cook's lab and manages it. It chooses a candidate near the
 * cook's home, closes, locks and unlocks its entrance doors, furnishes its rooms with a fixed set
 * of lab furniture clusters, and removes that furniture again. DressLab and DressRoom return the
 * placed cluster locations so the caller can later pass the same list to StripFurniture.
 * Game-object accesses are wrapped in their own try/catch, so a failing property gives a skipped
 * item, a zero count, an empty list or null rather than an exception to the caller. Errors are
 * reported through Log.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;
using Il2CppObject = Il2CppSystem.Object;

namespace Narcotics
{
    internal static class LabSiting
    {
        /// <summary>
        /// Shared random source used to choose among the candidate addresses.
        /// </summary>
        private static readonly System.Random _rng = new System.Random();

        /// <summary>
        /// Returns a vacant address for the lab, preferring ones near the cook's home, or null when
        /// none qualifies or an error occurs; usedHome is set to false on every path.
        /// </summary>
        internal static NewAddress PickLab(Human cook, out bool usedHome)
        {
            usedHome = false;
            try
            {
                NewAddress near = null;
                // A missing or throwing home leaves near null, which makes the pick purely random
                // instead of distance-based.
                try { near = cook.home; } catch { }
                return PickVacantAddress(near);
            }
            catch (Exception e) { Log("PickLab error: " + e.Message); return null; }
        }

        /// <summary>
        /// Pools addresses with no inhabitants whose name contains "Vacant" but not "Basement"
        /// (case-insensitive) and that have a door, then picks one. With a usable reference
        /// position the pool is sorted nearest-first and one of the five closest is chosen;
        /// otherwise any candidate is equally likely.
        /// </summary>
        private static NewAddress PickVacantAddress(NewAddress near)
        {
            try
            {
                CityData city = CityData.Instance;
                var dir = city != null ? city.addressDirectory : null;
                if (dir == null) return null;

                var pool = new List<NewAddress>();
                for (int i = 0; i < dir.Count; i++)
                {
                    var a = dir[i]; if (a == null) continue;
                    int n = 0;
                    // A throwing inhabitant lookup sets n to -1, so the address is excluded like
                    // an occupied one; a null list counts as zero inhabitants.
                    try { var l = a.inhabitants; n = l != null ? l.Count : 0; } catch { n = -1; }
                    if (n != 0) continue;
                    string nm = null; try { nm = a.name; } catch { }
                    if (string.IsNullOrEmpty(nm)) continue;
                    if (nm.IndexOf("Basement", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                    if (nm.IndexOf("Vacant", StringComparison.OrdinalIgnoreCase) < 0) continue;
                    if (!HasLockableDoor(a)) continue;
                    pool.Add(a);
                }
                Log($"vacant-lab pool: {pool.Count} candidates.");
                if (pool.Count == 0) return null;

                if (near != null)
                {
                    bool ok = false; Vector3 from = Vector3.zero;
                    try { NewNode an = near.anchorNode; if (an != null) { from = an.position; ok = true; } } catch { }
                    if (ok)
                    {
                        SortByDistance(pool, from);
                        // Picks uniformly among the nearest five: with 12 candidates Next(5)
                        // yields index 0 to 4, and with 3 candidates Next(3) keeps the index in
                        // range.
                        return pool[_rng.Next(Math.Min(5, pool.Count))];
                    }
                }
                // Reached when there is no home to measure from or its anchor node is missing.
                return pool[_rng.Next(pool.Count)];
            }
            catch (Exception e) { Log("PickVacantAddress error: " + e.Message); return null; }
        }

        /// <summary>
        /// Sorts in place by distance from the reference point; if a comparison throws, the error
        /// is swallowed and the pick proceeds on the list as it stands.
        /// </summary>
        private static void SortByDistance(List<NewAddress> list, Vector3 from)
        {
            try { list.Sort((a, b) => Dist(a, from).CompareTo(Dist(b, from))); } catch { }
        }
        /// <summary>
        /// Addresses without an anchor node get float.MaxValue, so they sort last.
        /// </summary>
        private static float Dist(NewAddress a, Vector3 from)
        {
            try { NewNode n = a.anchorNode; if (n != null) return Vector3.Distance(n.position, from); } catch { }
            return float.MaxValue;
        }

        /// <summary>
        /// Closes each open entrance door and locks it on behalf of owner, returning how many doors
        /// were locked without error; a null lab or entrance list gives 0.
        /// </summary>
        internal static int LockLab(NewGameLocation lab, Human owner)
        {
            int n = 0;
            try
            {
                if (lab == null) return 0;
                var ents = lab.entrances; if (ents == null) return 0;
                for (int i = 0; i < ents.Count; i++)
                {
                    var acc = ents[i]; if (acc == null) continue;
                    NewDoor door = null; try { door = acc.door; } catch { }
                    if (door == null) continue;
                    // Close first, then lock.
                    try { if (!door.isClosed) door.SetOpen(0f, owner, false, 1f); } catch { }
                    // A door that failed to close is still locked, and n counts only successful
                    // SetLocked calls.
                    try { door.SetLocked(true, owner, false); n++; } catch (Exception e) { Log("lock door failed: " + e.Message); }
                }
            }
            catch (Exception e) { Log("LockLab error: " + e.Message); }
            return n;
        }

        /// <summary>
        /// Closes open entrance doors without locking them or naming an actor, and counts only
        /// doors that were open and got closed. Errors are swallowed without logging.
        /// </summary>
        internal static int CloseLab(NewGameLocation lab)
        {
            int n = 0;
            try
            {
                if (lab == null) return 0;
                var ents = lab.entrances; if (ents == null) return 0;
                for (int i = 0; i < ents.Count; i++)
                {
                    var acc = ents[i]; if (acc == null) continue;
                    NewDoor door = null; try { door = acc.door; } catch { }
                    if (door == null) continue;
                    try { if (!door.isClosed) { door.SetOpen(0f, null, false, 1f); n++; } } catch { }
                }
            }
            catch { }
            return n;
        }

        /// <summary>
        /// Unlocks every entrance door for actor, counting each SetLocked call that did not throw;
        /// doors keep their open or closed state.
        /// </summary>
        internal static int UnlockLab(NewGameLocation lab, Human actor)
        {
            int n = 0;
            try
            {
                if (lab == null) return 0;
                var ents = lab.entrances; if (ents == null) return 0;
                for (int i = 0; i < ents.Count; i++)
                {
                    var acc = ents[i]; if (acc == null) continue;
                    NewDoor door = null; try { door = acc.door; } catch { }
                    if (door == null) continue;
                    try { door.SetLocked(false, actor, false); n++; } catch { }
                }
            }
            catch (Exception e) { Log("UnlockLab error: " + e.Message); }
            return n;
        }

        /// <summary>
        /// Returns true if any entrance has a door, with the main entrance's door as a fallback.
        /// Any exception gives false.
        /// </summary>
        private static bool HasLockableDoor(NewAddress a)
        {
            try
            {
                var ents = a.entrances;
                if (ents != null)
                {
                    for (int i = 0; i < ents.Count; i++)
                    {
                        var acc = ents[i]; if (acc == null) continue;
                        try { if (acc.door != null) return true; } catch { }
                    }
                }
                // Checked even when the entrance list is null or none of its entries has a door.
                try { var m = a.GetMainEntrance(); if (m != null && m.door != null) return true; } catch { }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Furnishes every room of the lab through DressRoom in quiet mode and joins their
        /// placements. If the lab has no rooms loaded, the result is empty and the log suggests
        /// retrying from inside the lab.
        /// </summary>
        internal static List<FurnitureClusterLocation> DressLab(NewGameLocation lab)
        {
            var placed = new List<FurnitureClusterLocation>();
            try
            {
                if (lab == null) return placed;
                var rooms = lab.rooms;
                if (rooms == null || rooms.Count == 0) { Log("DressLab: no rooms streamed (be in the lab and retry)."); return placed; }
                for (int i = 0; i < rooms.Count; i++)
                {
                    var r = rooms[i]; if (r == null) continue;
                    placed.AddRange(DressRoom(r, false));
                }
            }
            catch (Exception e) { Log("DressLab error: " + e.Message); }
            return placed;
        }

        /// <summary>
        /// For each lab cluster found, asks the generation controller for the best placement in the
        /// room, adds the furniture there and keeps each location that worked. A cluster with no
        /// placement is skipped, and a throw while placing one cluster does not stop the rest. In
        /// quiet mode the summary line is always logged; in verbose mode it appears only when
        /// something was placed, after per-cluster messages.
        /// </summary>
        internal static List<FurnitureClusterLocation> DressRoom(NewRoom room, bool verbose)
        {
            var placed = new List<FurnitureClusterLocation>();
            try
            {
                if (room == null) { if (verbose) Log("DressRoom: null room."); return placed; }
                var clusters = FindLabClusters();
                if (clusters.Count == 0) { Log("DressRoom: no lab clusters found in Toolbox.allFurnitureClusters."); return placed; }

                GenerationController gen = GenerationController.Instance;
                if (gen == null) return placed;

                foreach (FurnitureCluster c in clusters)
                {
                    try
                    {
                        FurnitureClusterLocation loc = gen.GetBestFurnitureClusterLocation(room, c, false, true);
                        if (loc == null) { if (verbose) Log($"DressRoom: no placement location for '{ClName(c)}' in '{RName(room)}'."); continue; }
                        room.AddFurniture(loc, true, true, true, true, null);
                        placed.Add(loc);
                        if (verbose) Log($"DressRoom: placed '{ClName(c)}' in '{RName(room)}'.");
                    }
                    catch (Exception e) { Log("DressRoom: place '" + ClName(c) + "' failed: " + e.Message); }
                }
                if (!verbose || placed.Count > 0) Log($"DressRoom: placed {placed.Count} lab cluster(s) in room '{RName(room)}'.");
            }
            catch (Exception e) { Log("DressRoom error: " + e.Message); }
            return placed;
        }

        /// <summary>
        /// Removes furniture that DressLab or DressRoom returned and returns how many cluster
        /// locations were deleted without error. For each location it first deletes the
        /// interactables of every furniture item in its cluster list, then deletes the cluster with
        /// its interactables.
        /// </summary>
        internal static int StripFurniture(List<FurnitureClusterLocation> placed)
        {
            int n = 0;
            try
            {
                if (placed == null) return 0;
                for (int i = 0; i < placed.Count; i++)
                {
                    var loc = placed[i]; if (loc == null) continue;
                    try
                    {
                        var list = loc.clusterList;
                        if (list != null)
                            for (int j = 0; j < list.Count; j++)
                            {
                                var fl = list[j]; if (fl == null) continue;
                                // DeleteCluster only wipes bits registered against the cluster; full
                                // beakers / narcotics spawned in the furniture (or any inter-added
                                // carriable) survive it. Remove those directly too.
                                try { SafeDeleteAll(fl.spawnedInteractables); } catch { }
                                try { SafeDeleteAll(fl.integratedInteractables); } catch { }
                            }
                    }
                    catch (Exception e) { Log("StripFurniture: interactable sweep failed: " + e.Message); }

                    try
                    {
                        loc.DeleteCluster(true, FurnitureClusterLocation.RemoveInteractablesOption.delete);
                        n++;
                    }
                    catch (Exception e) { Log("StripFurniture: delete failed: " + e.Message); }
                }
            }
            catch (Exception e) { Log("StripFurniture error: " + e.Message); }
            return n;
        }

        /// <summary>
        /// Copies the non-null entries into a managed list before deleting, so a deletion that
        /// changes the source list cannot disturb the loop.
        /// </summary>
        private static void SafeDeleteAll(Il2CppSystem.Collections.Generic.List<Interactable> list)
        {
            try
            {
                if (list == null) return;
                var snapshot = new List<Interactable>();
                for (int k = 0; k < list.Count; k++) { try { var iv = list[k]; if (iv != null) snapshot.Add(iv); } catch { } }
                for (int k = 0; k < snapshot.Count; k++) { try { snapshot[k].SafeDelete(false); } catch { } }
            }
            catch { }
        }

        /// <summary>
        /// Furniture cluster names treated as lab equipment, matched case-insensitively against the
        /// game's full cluster list.
        /// </summary>
        private static readonly string[] LabClusterNames = new string[]
        {
            "Machinery01", "Machinery02", "Machinery03", "EEGMachine", "WorkbenchAgainstWall",
            "SciencePictureLab", "MedicineCabinet", "MedicineCart"
        };

        /// <summary>
        /// Returns each cluster from Toolbox's full list whose name is in LabClusterNames. Clusters
        /// with null or empty names are skipped, and on an error the clusters gathered so far are
        /// returned.
        /// </summary>
        private static List<FurnitureCluster> FindLabClusters()
        {
            var found = new List<FurnitureCluster>();
            try
            {
                var all = Toolbox.Instance != null ? Toolbox.Instance.allFurnitureClusters : null;
                if (all == null) return found;
                var names = new HashSet<string>(LabClusterNames, StringComparer.OrdinalIgnoreCase);
                foreach (var c in all)
                {
                    if (c == null) continue;
                    string n = ClName(c);
                    if (string.IsNullOrEmpty(n)) continue;
                    if (names.Contains(n)) found.Add(c);
                }
            }
            catch { }
            return found;
        }

        /// <summary>
        /// Name accessors that do not throw: a failing cluster name becomes null, so
        /// FindLabClusters skips it, and a failing room name becomes "?" for log text.
        /// </summary>
        private static string ClName(FurnitureCluster c)
        {
            try { return c.name; } catch { return null; }
        }
        private static string RName(NewRoom r)
        {
            try { return r.name; } catch { return "?"; }
        }
        /// <summary>
        /// Writes each message to the plugin log at info level with a fixed lab prefix.
        /// </summary>
        private static void Log(string m) { NarcoticsPlugin.Log.LogInfo("[Narcotics][lab] " + m); }
    }
}
