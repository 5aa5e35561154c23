/*
 * Runs a staged drug supply chain among game citizens and stops it again. Start picks a cook, a
 * lab, one distributor and homeless dealers, and gives each dealer a dead-drop container ranked by
 * CCTV coverage. Tick then runs each frame: overdoses, lab dressing and evidence doses, sighting
 * upkeep and the solved-case check come first, then the cook's shift, then a one-job-at-a-time
 * state machine. In that machine PickJob chooses a job, RunJob advances it and EndJob releases the
 * people involved, moving doses from cook to lab stash to distributor to dead drop to dealer to
 * buyer. All state is static and shared; ClearState and ResetJob wipe it, and a cached table of
 * camera film spots steers drops and sales onto filmed nodes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Il2CppInterop.Runtime;
using UnityEngine;

namespace Narcotics
{
    internal static partial class Operation
    {
        /// <summary>
        /// Master switch. Start sets it only after a cook and a lab are found, and ClearState
        /// clears it. Tick, ForceSaleNow, RoleOf and the roster all do nothing while it is false.
        /// </summary>
        internal static bool Active;
        /// <summary>
        /// Display name and case title start at these defaults and are replaced on every successful
        /// Start through NarcNames.
        /// </summary>
        internal static string DrugName = "Mystery";
        internal static string CaseTitle = "New Drug on the Street";

        /// <summary>
        /// The cook and the lab unit (a vacant address, or the cook's home when LabSiting reports
        /// usedHome). Both must be non-null for Tick to run.
        /// </summary>
        internal static Human CookHuman;
        internal static NewAddress Lab;

        /// <summary>
        /// Filled by Start with at most one citizen, drawn by SelectCitizens(1, ...). Each
        /// Dealer.DistIndex refers to an index in this list.
        /// </summary>
        internal static readonly List<Dist> Distributors = new List<Dist>();
        /// <summary>
        /// One entry per homeless dealer picked by Start, including dealers left without a
        /// container drop.
        /// </summary>
        internal static readonly List<Dealer> Dealers = new List<Dealer>();
        /// <summary>
        /// Citizens who received a dose in a completed sale, each added once (HasBuyer checks for
        /// duplicates). Overdoses and sighting reinforcement look buyers up only in this list.
        /// </summary>
        internal static readonly List<Human> Buyers = new List<Human>();

        /// <summary>
        /// Doses the cook has placed inside the lab. The distributor takes them from the end of the
        /// list, and entries whose item no longer exists are pruned before each count.
        /// </summary>
        internal static readonly List<Interactable> LabStash = new List<Interactable>();
        /// <summary>
        /// Equipment clusters placed by LabSiting.DressLab. Stop strips them, and their anchor
        /// nodes are kept out of the cook's pottering spots.
        /// </summary>
        private static readonly List<FurnitureClusterLocation> _labFurniture = new List<FurnitureClusterLocation>();

        /// <summary>
        /// Copy of the lab clusters taken at Stop. TickPendingStrip strips them again once the
        /// player is next inside _pendingStripLoc.
        /// </summary>
        private static readonly List<FurnitureClusterLocation> _pendingStrip = new List<FurnitureClusterLocation>();
        /// <summary>
        /// Evidence doses seeded around the lab. They never enter LabStash and are deleted only by
        /// DestroyWorldDoses.
        /// </summary>
        private static readonly List<Interactable> _labDiscoveryDoses = new List<Interactable>();

        /// <summary>
        /// Buyer whose overdose is scheduled, or -1 when none is. Only one overdose is pending at a
        /// time.
        /// </summary>
        private static int _odBuyerId = -1;

        /// <summary>
        /// FIFO of buyer ids still waiting for an overdose. MaybeScheduleOverdose never adds an id
        /// twice, and TickOverdose takes them from the front.
        /// </summary>
        private static readonly List<int> _odQueue = new List<int>();

        /// <summary>
        /// Filled on each completed sale with buyer id -&gt; dealer and buyer id -&gt; meet node.
        /// DealerFor and TickReinforceSightings read them, and ClearState wipes them.
        /// </summary>
        private static readonly Dictionary<int, Human> _buyerDealer = new Dictionary<int, Human>();
        private static readonly Dictionary<int, NewNode> _buyerSpot = new Dictionary<int, NewNode>();
        private static readonly System.Random _rng = new System.Random();

        /// <summary>
        /// Baked camera coverage: one FilmSpot per camera and covered node pair. _spotsByNode maps
        /// a node's native pointer to indices in _filmSpots, so a node lookup needs no scan.
        /// </summary>
        private static readonly List<FilmSpot> _filmSpots = new List<FilmSpot>();
        private static readonly Dictionary<IntPtr, List<int>> _spotsByNode = new Dictionary<IntPtr, List<int>>();

        /// <summary>
        /// A distributor. Collected is set when the lab stash is emptied into them, and the roster
        /// shows it as "(done)".
        /// </summary>
        internal sealed class Dist
        {
            public Human H;
            public bool Collected;
        }

        /// <summary>
        /// A dealer and their dead drop. Container is the searchable furniture, or null, in which
        /// case loose doses are dropped at Drop and tracked in Stash. DropCam is the camera that
        /// best films the drop; sale spots avoid it so that a different camera records the deal.
        /// </summary>
        internal sealed class Dealer
        {
            public Human H;
            public int DistIndex;
            public FurnitureLocation Container;
            public NewNode Drop;
            public NewGameLocation DropLoc;
            public IntPtr DropCam;
            /// <summary>
            /// Cached bin count, refreshed after every deposit and collection. DealerStashCount
            /// reads this cache, while DropCount counts the bin live.
            /// </summary>
            public int BinDoses;
            public bool Stocked;
            /// <summary>
            /// Game-hour before which this dealer will not start a sale. It is pushed forward after
            /// collecting, after each sale and by OnArrestMade.
            /// </summary>
            public float NextSell;
            public readonly List<Interactable> Stash = new List<Interactable>();
        }

        /// <summary>
        /// One camera's view of one node: the node's world position, the camera's native pointer,
        /// the distance from the camera eye in metres, and the angle in degrees between the
        /// camera's forward direction and the line to the node.
        /// </summary>
        private struct FilmSpot
        {
            public NewNode Node;
            public Vector3 Pos;
            public IntPtr Cam;
            public float Eye;
            public float OffAxis;
            public bool Outside;
        }

        /// <summary>
        /// Kinds of work the single-job state machine can run. PickJob begins DistDrop,
        /// DealerCollect, SellToBuyer and DistCollect. RunJob has a case for each of those four and
        /// ends any other value through its default branch.
        /// </summary>
        private enum Job
        {
            None,
            CookSession,
            DistCollect,
            DistDrop,
            DealerCollect,
            SellToBuyer,
        }

        private static Job _job = Job.None;
        private static Human _mover;
        private static Dist _jobDist;
        private static Dealer _jobDealer;
        private static Human _jobBuyer;
        private static NewNode _meetNode;
        /// <summary>
        /// The sale's two standing nodes: the dealer's meet node, and the buyer's node beside it
        /// chosen by BuyerNodeNear.
        /// </summary>
        private static NewNode _buyerMeetNode;
        /// <summary>
        /// Camera that films the sale spot, set by PickJob just before BeginSell. BuyerNodeNear and
        /// NearbySameCamSpot prefer nodes this camera covers.
        /// </summary>
        private static IntPtr _meetCam = IntPtr.Zero;
        /// <summary>
        /// 0 means the mid-deal shift is not scheduled yet. A positive game-hour is when it
        /// happens, and float.MaxValue means the single shift has been used.
        /// </summary>
        private static float _nextDealShift;
        /// <summary>
        /// Game-hour when a drop or collect dwell ends; 0 means the dwell has not begun.
        /// _dealDwellEndGT does the same for a sale and stays 0 until both parties have arrived.
        /// </summary>
        private static float _dwellUntil;

        private static float _dealDwellEndGT;

        /// <summary>
        /// Real-time seconds (Time.time), unlike the game-hour fields. It is the job timeout and
        /// the limit for waiting out a spooked mover.
        /// </summary>
        private static float _deadline;
        private static float _reactWaitUntil;

        /// <summary>
        /// Lab dressing runs only while the player is inside the lab, with attempts spaced 2 real
        /// seconds apart and at most 20 failed tries.
        /// </summary>
        private static bool _labDressed;
        private static float _nextDressTry;
        private static int _labDressTries;

        private static NewGameLocation _pendingStripLoc;

        /// <summary>
        /// Game-hour when the cook's next shift may start, set from NextGridPoint when a shift
        /// ends.
        /// </summary>
        private static float _nextCookTime;
        /// <summary>
        /// -1 while the cook is still travelling. It is set on arrival, so the shift length counts
        /// from arrival, not from departure.
        /// </summary>
        private static float _cookSessionStart;
        /// <summary>
        /// Origin of the cook's shift grid and of the case gap in NextGridPoint. ClearState leaves
        /// it in place.
        /// </summary>
        private static float _opStartGT;
        private static bool _cookActive;

        /// <summary>
        /// Batches the cook may still make this session, and the earliest game-hour for the next
        /// one.
        /// </summary>
        private static int _cookBatchesLeft;
        private static float _nextBatchGT;

        /// <summary>
        /// Real-time gate for the sale scan, which runs every 2 seconds unless _forceSale bypasses
        /// it.
        /// </summary>
        private static float _nextSellScan;

        private static bool _forceSale;
        private static float _nextAutoStartTry;

        /// <summary>
        /// Game-hour the last active operation stopped. A value of 0 means none has stopped since
        /// load, and InCaseGap and TickAutoStart check it against 0.01.
        /// </summary>
        private static float _lastOpEndGT;

        /// <summary>
        /// Where the current mover is heading. It is read only by LineDist for the roster distance.
        /// </summary>
        private static NewNode _targetNode;

        /// <summary>
        /// Cached reachable node inside the lab, filled by LabNode once FindSafeTeleport succeeds.
        /// </summary>
        private static NewNode _labNode;
        /// <summary>
        /// The cook's current standing spot in the lab, re-rolled every 6 to 12 real seconds.
        /// </summary>
        private static NewNode _cookPotter;
        private static float _cookNextPotter;

        private static bool _labDosesPlaced;

        /// <summary>
        /// Game-hour the scheduled overdose fires. _odNextEligible is the earliest game-hour the
        /// next one may be scheduled after an arrest.
        /// </summary>
        private static float _odAtHours;

        private static float _odNextEligible;

        private static float _nextSightingReinforce;

        private static bool _filmSpotsBuilt;
        /// <summary>
        /// Capture range the film spots were baked with. SpotScore penalises eyes beyond 80% of it.
        /// </summary>
        private static float _filmHcr;

        /// <summary>
        /// Number of evidence doses TickLabDoses places in the lab, once per operation.
        /// </summary>
        private const int LabDiscoveryDoses = 4;

        /// <summary>
        /// Returns the dealer who last sold to this buyer id, or null when that buyer has never
        /// completed a sale in this operation.
        /// </summary>
        internal static Human DealerFor(int buyerId)
        {
            try { Human d; if (_buyerDealer.TryGetValue(buyerId, out d)) return d; }
            catch { }
            return null;
        }

        /// <summary>
        /// Arrival tolerance in metres for the soft moves in RunJob. JobTimeoutSec is in real
        /// seconds.
        /// </summary>
        private const float RangeM = 2f;
        private const float JobTimeoutSec = 200f;
        /// <summary>
        /// Sets up a new operation and returns true on success. It returns false, leaving the
        /// operation inactive, if one is already active, no cook qualifies or no lab can be sited.
        /// The drug is created before the state reset. Any exception after Active is set returns
        /// false, but Active stays true.
        /// </summary>
        internal static bool Start()
        {
            try
            {
                if (Active) { Log("an operation is already active; stop it first."); return false; }

                Human cook = PickCook();
                if (cook == null) { Log("could not find a suitable cook."); return false; }

                bool usedHome;
                NewAddress lab = LabSiting.PickLab(cook, out usedHome);
                if (lab == null) { Log("could not site a lab for " + NarcoticsPlugin.Name(cook) + " (no vacant unit?)."); return false; }

                DrugName = NarcNames.PickDrug();
                CaseTitle = NarcNames.CaseTitle(DrugName);
                // Registers a fresh drug item whose id is "NarcDrug_" followed by the first 8 hex
                // digits of a new GUID, so each operation gets its own id.
                DrugItem.CreateDrug("NarcDrug_" + System.Guid.NewGuid().ToString("N").Substring(0, 8), DrugName, null);
                Log("operation drug = '" + DrugName + "'; case title = '" + CaseTitle + "'.");

                CookHuman = cook;
                Lab = lab;
                Active = true;
                _labDressed = false;
                _nextDressTry = 0f;
                _labDressTries = 0;
                _labFurniture.Clear();
                _labDosesPlaced = false;
                _labDiscoveryDoses.Clear();
                _cookPotter = null;
                _cookNextPotter = 0f;
                ResetJob();
                // Anchors the cook's shift grid at the start time. Setting _nextCookTime to now
                // makes the first shift begin on the first Tick.
                _opStartGT = Herd.NowHours();

                _nextCookTime = Herd.NowHours();
                LabStash.Clear();

                // Every chosen human's id goes into this set, so nobody fills two roles. The cook
                // is added first, then the distributor and dealers as they are drawn.
                var used = new HashSet<int>();
                try { used.Add(cook.humanID); } catch { }

                Distributors.Clear();
                foreach (var d in SelectCitizens(1, used)) Distributors.Add(new Dist { H = d });

                Dealers.Clear();
                // At least one dealer is always wanted. The container pool is six bins per dealer
                // with a floor of 24: 3 dealers ask for 24 bins, 5 dealers for 30.
                int want = Math.Max(1, NarcoticsConfig.DealerCount);
                var pool = Containers.SiteContainersNearLab(lab, Math.Max(want * 6, 24));
                var homeless = Containers.PickNearestHomeless(lab, want, used);
                // Falls back to a random draw from the homeless directory when Containers finds no
                // homeless near the lab.
                if (homeless.Count == 0) homeless = SelectHomeless(want, used);

                try { Log("[cctv] humanCaptureRange=" + GameplayControls.Instance.humanCaptureRange.ToString("0.0") + "m captureRange=" + GameplayControls.Instance.captureRange.ToString("0.0") + "m (a bin must be within humanCaptureRange of a camera eye to film a human at it)."); }
                catch { }
                // Arrays run parallel to pool: frame holds CameraFrameScore (-1 when no camera
                // films the bin's node), and angle and eye hold that spot's off-axis degrees and
                // eye distance.
                float[] frame = new float[pool.Count];
                float[] angle = new float[pool.Count];
                float[] eye = new float[pool.Count];
                var order = new List<int>();
                for (int bi = 0; bi < pool.Count; bi++)
                {
                    FurnitureLocation fl = pool[bi];
                    NewNode node = fl != null ? Containers.ContainerNode(fl) : null;
                    IntPtr c;
                    float a = -1f, e = -1f;
                    frame[bi] = (fl != null && node != null) ? CameraFrameScore(node, IntPtr.Zero, out c, out a, out e) : -1f;
                    angle[bi] = frame[bi] >= 0f ? a : -1f;
                    eye[bi] = frame[bi] >= 0f ? e : -1f;
                    order.Add(bi);
                }
                // Sorts bins into three tiers: score 0 to 45 first, then above 45, then
                // off-camera; ties keep pool order. Since SpotScore adds 90 for a far eye, a bin
                // filmed 30 degrees off-axis at close range scores 30 (tier 0), while the same
                // angle from far away scores 120 (tier 1).
                order.Sort((a, b) => { int ta = frame[a] < 0f ? 2 : (frame[a] <= 45f ? 0 : 1); int tb = frame[b] < 0f ? 2 : (frame[b] <= 45f ? 0 : 1); if (ta != tb) return ta - tb; return a.CompareTo(b); });
                int onCount = 0;
                // Off-camera bins are sorted last, so this counts the leading run of filmed bins.
                for (; onCount < order.Count; onCount++) { if (frame[order[onCount]] < 0f) break; }
                int drawN = Math.Min(6, onCount);
                // Swaps each of the first up-to-six filmed bins with a random one among them, so
                // operations do not always reuse the same best bin. Bins from tier 0 and tier 1
                // can mix inside those six.
                for (int i = 0; i < drawN; i++) { int j = _rng.Next(drawN); int t = order[i]; order[i] = order[j]; order[j] = t; }

                // sites keeps the sorted order, dropping null entries. Dealers are assigned bins
                // from the front of this list.
                var sites = new List<FurnitureLocation>();
                int onCam = 0;
                for (int ii = 0; ii < order.Count; ii++)
                {
                    int i = order[ii];
                    if (pool[i] == null) continue;
                    sites.Add(pool[i]);
                    if (frame[i] >= 0f) onCam++;
                }
                Log("dead-drop candidates: " + onCam + " on CCTV, " + (sites.Count - onCam) + " off-camera (pool " + pool.Count + ").");
                // Logs at most the first eight candidates in their assigned order.
                for (int g = 0; g < order.Count && g < 8; g++)
                {
                    int i = order[g];
                    if (pool[i] == null) continue;
                    Log("  bin '" + BinName(pool[i]) + "' " + (frame[i] >= 0f ? "ON CAMERA off-axis=" + angle[i].ToString("0") + "deg eye=" + eye[i].ToString("0.0") + "m" : "off-camera") + ".");
                }

                // idx is one cursor shared by all dealers, so no two dealers get the same bin, and
                // a bin rejected for one dealer is not offered to the next.
                int idx = 0;
                for (int i = 0; i < homeless.Count; i++)
                {
                    var dl = new Dealer { H = homeless[i], DistIndex = 0 };
                    FurnitureLocation site = null;
                    // Takes the next bin that Dose.CanDeposit accepts. Rejected bins are logged
                    // and skipped, and site stays null when the list runs out.
                    while (idx < sites.Count) { FurnitureLocation cand = sites[idx++]; if (cand == null) continue; if (!Dose.CanDeposit(cand)) { Log("  reject dead drop '" + BinName(cand) + "' - not a searchable container."); continue; } site = cand; break; }
                    if (site != null)
                    {
                        dl.Container = site;
                        dl.Drop = Containers.ContainerNode(site);
                        try { dl.DropLoc = dl.Drop == null ? null : dl.Drop.gameLocation; } catch { }
                        IntPtr cam = IntPtr.Zero; float a = -1f, e = -1f;
                        // Records the camera that films this drop. The sale logic later excludes
                        // it, so the handover is filmed by another camera.
                        float sc = dl.Drop == null ? -1f : CameraFrameScore(dl.Drop, IntPtr.Zero, out cam, out a, out e);
                        dl.DropCam = cam;
                        bool trash = Containers.IsTrashBin(site);
                        Log("dealer " + NarcoticsPlugin.Name(dl.H) + " dead drop = '" + BinName(site) + "' (" + (trash ? "trash bin" : "container") + ", " + (sc >= 0f ? "on CCTV, off-axis=" + a.ToString("0") + "deg eye=" + e.ToString("0.0") + "m" : "OFF-CAMERA - no filmable bin near the lab") + ").");
                    }
                    else Log("dealer " + NarcoticsPlugin.Name(dl.H) + " has NO searchable container near the lab; supply chain cannot stage a drop (check [sites] log).");
                    // A dealer with no container is still kept. EnsureDrop gives them a node near
                    // where they stand, and doses are then dropped loose there.
                    Dealers.Add(dl);
                }
                int containers = 0; for (int i = 0; i < Dealers.Count; i++) if (Dealers[i].Container != null) containers++;
                Log("STARTED: cook=" + NarcoticsPlugin.Name(cook) + " job='" + JobName(cook) + "' lab=" + Cook.LName(lab) + ". Chain: cook -> 1 distributor -> " + Dealers.Count + " dealer(s) (" + containers + " with a real container drop). Cook cooks " + NarcoticsConfig.CookStashCap + "/session, " + NarcoticsConfig.CarryTarget + " per dealer.");
                // With debug keys on, logs two routine-goal flags for diagnosis. A failed read is
                // logged, not thrown.
                if (NarcoticsConfig.EnableDebugKeys)
                {
                    try
                    {
                        var rc = RoutineControls.Instance;
                        Log("[probe] toGoWalk.disableActionInsertions=" + rc.toGoWalkGoal.disableActionInsertions +
                            " toGo.disableActionInsertions=" + rc.toGoGoal.disableActionInsertions);
                    }
                    catch (Exception e) { Log("[probe] disableActionInsertions read threw: " + e.Message); }
                }
                return true;
            }
            catch (Exception e) { Log("Start error: " + e); return false; }
        }
        /// <summary>
        /// Logs the vanilla murder controller's current counts and case, then turns off its murder
        /// routine and proc-gen killer loop. A failure while logging is ignored, but a failure in
        /// SetProcGenKillerLoop lands in the outer catch.
        /// </summary>
        private static void SuppressVanillaMurderLoop()
        {
            try
            {
                MurderController mc = MurderController.Instance;
                if (mc == null) return;
                try
                {
                    int active = -1, inactive = -1; string curCase = "null";
                    try { active = mc.activeMurders != null ? mc.activeMurders.Count : -1; } catch { }
                    try { inactive = mc.inactiveMurders != null ? mc.inactiveMurders.Count : -1; } catch { }
                    try { Case c = mc.currentActiveCase; if (c != null) curCase = c.name + "/type=" + c.caseType; } catch { }
                    string mtr = "null"; try { if (mc.currentMurderer != null) mtr = NarcoticsPlugin.Name(mc.currentMurderer); } catch { }
                    string vic = "null"; try { if (mc.currentVictim != null) vic = NarcoticsPlugin.Name(mc.currentVictim); } catch { }
                    Log("[murder-state] activeMurders=" + active + " inactiveMurders=" + inactive +
                        " currentActiveCase=" + curCase + " currentMurderer=" + mtr + " currentVictim=" + vic +
                        " (activeMurders>0 = a vanilla case is running in parallel).");
                }
                catch { }
                try { mc.murderRoutineActive = false; } catch { }
                mc.SetProcGenKillerLoop(false);
                Log("vanilla murder loop suppressed (narcotics is the active case).");
            }
            catch (Exception e) { Log("SuppressVanillaMurderLoop threw: " + e.Message); }
        }
        /// <summary>
        /// Clears the controller's current murderer, victim and victim site, then turns the
        /// proc-gen killer loop and the controller's update back on. The murder routine flag is
        /// left off.
        /// </summary>
        private static void RestoreVanillaMurderLoop()
        {
            try
            {
                MurderController mc = MurderController.Instance;
                if (mc == null) return;
                try
                {
                    mc.currentMurderer = null;
                    mc.currentVictim = null;
                    mc.currentVictimSite = null;
                }
                catch { }
                try { mc.murderRoutineActive = false; } catch { }
                mc.SetProcGenKillerLoop(true);
                try { mc.SetUpdateEnabled(true); } catch { }
                Log("vanilla murder loop restored.");
            }
            catch (Exception e) { Log("RestoreVanillaMurderLoop threw: " + e.Message); }
        }
        /// <summary>
        /// Returns the first grid time strictly after afterHours, on a grid starting at _opStartGT
        /// with steps of CookIntervalHours (at least 0.1). With start 10, step 6 and afterHours 23,
        /// t goes 16, 22, 28, so the result is 28. The loop is capped at 100000 steps.
        /// </summary>
        private static float NextGridPoint(float afterHours)
        {
            float step = Math.Max(0.1f, NarcoticsConfig.CookIntervalHours);
            float t = _opStartGT + step;
            for (int n = 0; t <= afterHours && n < 100000; n++) t += step;
            return t;
        }
        /// <summary>
        /// Re-strips the clusters Stop queued, but only once the player is inside that location.
        /// After one attempt the queue is cleared, whatever count StripFurniture returns.
        /// </summary>
        internal static void TickPendingStrip()
        {
            try
            {
                if (_pendingStrip.Count == 0) return;
                if (_pendingStripLoc == null || !PlayerInLocation(_pendingStripLoc)) return;
                int n = LabSiting.StripFurniture(_pendingStrip);
                _pendingStrip.Clear();
                _pendingStripLoc = null;
                if (n > 0) Log("deferred strip: reverted " + n + " leftover lab equipment cluster(s) now that the lab is in view.");
            }
            catch (Exception e) { Log("TickPendingStrip error: " + e.Message); }
        }

        /// <summary>
        /// Ends the operation. Murder-loop restore, arrest stop, furniture strip and queuing of the
        /// deferred strip run even when no operation is active. Only an active operation records
        /// _lastOpEndGT, releases the crew and destroys doses. ClearState always runs in finally.
        /// </summary>
        internal static void Stop()
        {
            try
            {
                RestoreVanillaMurderLoop();
                try { Arrest.Stop(); } catch { }
                try
                {
                    int n = LabSiting.StripFurniture(_labFurniture);
                    if (n > 0) Log("reverted " + n + " lab equipment cluster(s) - the unit is a bare vacant shell again.");
                }
                catch { }
                try
                {
                    _pendingStrip.Clear();
                    // The clusters are copied before _labFurniture is cleared, so the deferred
                    // strip still has them.
                    for (int i = 0; i < _labFurniture.Count; i++) { var cl = _labFurniture[i]; if (cl != null) _pendingStrip.Add(cl); }
                    _pendingStripLoc = Lab;
                }
                catch { }
                _labFurniture.Clear();
                if (!Active) { Log("no active operation."); return; }
                // Only an active stop starts the case gap that InCaseGap and TickAutoStart wait
                // on.
                _lastOpEndGT = Herd.NowHours();

                if (_mover != null) Herd.Release(_mover);
                Herd.ReleaseAll();
                Dose.DestroyAll();
                DestroyWorldDoses();
                Log("STOPPED (cook " + NarcoticsPlugin.Name(CookHuman) + " + crew released, doses cleared).");
            }
            catch (Exception e) { Log("Stop error: " + e.Message); }
            finally { ClearState(); }
        }

        /// <summary>
        /// Used after a save loads. The film-spot cache is dropped because its camera and node
        /// pointers belong to the previous world, and the last end time is zeroed so no case gap
        /// carries over.
        /// </summary>
        internal static void ResetOnLoad()
        {
            ClearState();
            ResetFilmSpots();
            _lastOpEndGT = 0f;
            _nextAutoStartTry = 0f;
            EnsureVanillaLoopOnLoad();
        }
        /// <summary>
        /// Logs the murder controller's flags and turns the proc-gen loop back on if it is off.
        /// procGen defaults to true, so a failed read leads to no change.
        /// </summary>
        private static void EnsureVanillaLoopOnLoad()
        {
            try
            {
                MurderController mc = MurderController.Instance;
                if (mc == null) { Log("[load] no MurderController yet."); return; }
                bool procGen = true, murderRoutine = false; int active = -1;
                try { procGen = mc.procGenLoopActive; } catch { }
                try { murderRoutine = mc.murderRoutineActive; } catch { }
                try { active = mc.activeMurders != null ? mc.activeMurders.Count : -1; } catch { }
                Log("[load] murder loop: procGenLoopActive=" + procGen + " murderRoutineActive=" + murderRoutine + " activeMurders=" + active + " (HijackChance=" + NarcoticsConfig.HijackChance.ToString("0.##") + ").");
                if (!procGen)
                {
                    try { mc.SetProcGenKillerLoop(true); } catch { }
                    try { mc.SetUpdateEnabled(true); } catch { }
                    Log("[load] proc-gen murder loop was OFF (leftover suppression) - RE-ENABLED so a case can spawn and the hijack can fire.");
                }
            }
            catch (Exception e) { Log("EnsureVanillaLoopOnLoad error: " + e.Message); }
        }
        /// <summary>
        /// Clears per-operation state and releases all herded humans. It leaves the film-spot
        /// cache, the deferred strip queue, _lastOpEndGT, _opStartGT and _nextCookTime as they are,
        /// which Stop's deferred strip and InCaseGap depend on.
        /// </summary>
        private static void ClearState()
        {
            Active = false;
            CookHuman = null;
            Lab = null;
            _labNode = null;
            Distributors.Clear();
            Dealers.Clear();
            Buyers.Clear();
            LabStash.Clear();
            _forceSale = false;
            _nextSellScan = 0f;
            _odBuyerId = -1; _odAtHours = 0f; _odNextEligible = 0f; _odQueue.Clear();
            _cookActive = false;
            _cookBatchesLeft = 0;
            _labDressed = false;
            _labDressTries = 0;
            _labFurniture.Clear();
            _labDosesPlaced = false;
            _labDiscoveryDoses.Clear();
            _cookPotter = null;
            _cookNextPotter = 0f;
            _buyerDealer.Clear();
            _buyerSpot.Clear();
            _nextSightingReinforce = 0f;
            ResetJob();
            try { Herd.ReleaseAll(); } catch { }
        }

        /// <summary>
        /// Clears the job fields without releasing anyone; EndJob releases first. _buyerMeetNode,
        /// _nextDealShift and _targetNode are left for EndJob or BeginSell to reset.
        /// </summary>
        private static void ResetJob()
        {
            _job = Job.None;
            _mover = null;
            _jobDist = null;
            _jobDealer = null;
            _jobBuyer = null;
            _meetNode = null;
            _dwellUntil = 0f;
            _dealDwellEndGT = 0f;
        }

        /// <summary>
        /// Reads the controller's pauseBetweenMurders (24 when unavailable), logs the raw value
        /// once, and clamps it to 8 to 96 hours: 5 becomes 8 and 120 becomes 96.
        /// </summary>
        internal static float GameMurderIntervalHours()
        {
            float pause = 24f;
            try { MurderController mc = MurderController.Instance; if (mc != null) pause = mc.pauseBetweenMurders; }
            catch { }
            if (!_loggedMurderInterval)
            {
                _loggedMurderInterval = true;
                Log("[cadence] game pauseBetweenMurders raw=" + pause.ToString("0.##") + "; using it (clamped 8-96) as the inter-case gap in game-hours.");
            }
            if (pause < 8f) pause = 8f;
            else if (pause > 96f) pause = 96f;
            return pause;
        }
        private static bool _loggedMurderInterval;
        /// <summary>
        /// True from a stop until the next grid point after it. With the grid anchored at 10 h, a 6
        /// h step and a stop at 23 h, the gap lasts until 28 h. It is false before any stop and on
        /// any exception.
        /// </summary>
        internal static bool InCaseGap()
        {
            try { return _lastOpEndGT > 0.01f && Herd.NowHours() < NextGridPoint(_lastOpEndGT); }
            catch { return false; }
        }
        /// <summary>
        /// Starts an operation on its own only when HijackChance is at least 0.999 and play is
        /// running, trying every 10 real seconds. The first operation since load starts as soon as
        /// those hold. Later ones also wait out the case gap and start only while the vanilla
        /// proc-gen loop is off.
        /// </summary>
        internal static void TickAutoStart()
        {
            try
            {
                if (Active) return;
                if (!NarcoticsConfig.Enable) return;
                if (NarcoticsConfig.HijackChance < 0.999f) return;
                if (Time.time < _nextAutoStartTry) return;
                _nextAutoStartTry = Time.time + 10f;
                SessionData sd = SessionData.Instance;
                if (sd == null) return;
                bool play = true; try { play = sd.play; } catch { }
                if (!play) return;
                if (_lastOpEndGT > 0.01f)
                {
                    if (InCaseGap()) return;
                    bool procGen = false; try { MurderController mc = MurderController.Instance; procGen = (mc != null && mc.procGenLoopActive); } catch { }
                    if (procGen) return;
                }
                if (Start()) Log("[auto] narcotics auto-started (bootstrap; subsequent cases follow the vanilla murder cadence via the hijack).");
            }
            catch (Exception e) { Log("TickAutoStart error: " + e.Message); }
        }
        /// <summary>
        /// The fixed order matters. Overdoses, lab dressing, evidence doses and sighting upkeep run
        /// first. A resolved case then stops the operation, which clears state, so nothing after it
        /// may run that tick. Only then do the cook shift and the job machine advance.
        /// </summary>
        internal static void Tick()
        {
            if (!Active || CookHuman == null || Lab == null) return;
            try
            {
                TickOverdose();
                TickDressLab();
                TickLabDoses();
                TickReinforceSightings();
                if (TickCaseResolution()) return;
                TickCook();
                if (_job == Job.None) PickJob();
                if (_job != Job.None) RunJob();
            }
            catch (Exception e) { Log("Tick error: " + e.Message); }
        }
        internal static void ResetFilmSpots()
        {
            _filmSpots.Clear();
            _spotsByNode.Clear();
            _filmSpotsBuilt = false;
        }
        /// <summary>
        /// Lower is better. Score = off-axis degrees, plus 90 when the eye is farther than 80% of
        /// the capture range. With range 10 m, 40 degrees at 5 m scores 40, while 20 degrees at 9 m
        /// scores 110.
        /// </summary>
        private static float SpotScore(float eye, float offAxis)
        {
            return offAxis + (eye > 0.8f * _filmHcr ? 90f : 0f);
        }
        /// <summary>
        /// Builds the film-spot table once and caches it. For each surveillance camera it keeps the
        /// covered nodes within capture range that share the camera's indoor/outdoor flag,
        /// recording eye distance and off-axis angle. The table is marked built only when it holds
        /// at least one spot, so an early call before cameras exist retries later.
        /// </summary>
        private static void EnsureFilmSpots()
        {
            if (_filmSpotsBuilt) return;
            try
            {
                float hcr = 0f;
                try { hcr = GameplayControls.Instance.humanCaptureRange; } catch { }
                // With no usable capture range nothing is baked, and every camera query returns
                // not-filmed.
                if (hcr <= 0.1f) return;
                float r2 = hcr * hcr;
                CityData cd = CityData.Instance;
                var dir = cd != null ? cd.surveillanceDirectory : null;
                if (dir == null) return;
                _filmSpots.Clear();
                _spotsByNode.Clear();
                _filmHcr = hcr;
                for (int i = 0; i < dir.Count; i++)
                {
                    SceneRecorder rec = null; try { rec = dir[i]; } catch { }
                    if (rec == null) continue;
                    Interactable it = null; try { it = rec.interactable; } catch { }
                    if (it == null) continue;
                    IntPtr cam;
                    try { cam = it.Pointer; } catch { cam = IntPtr.Zero; }
                    bool camOutside = true; try { NewNode n = it.node; if (n != null) camOutside = n.isOutside; } catch { }
                    Vector3 cp; try { cp = it.cvp; } catch { continue; }
                    Vector3 ce; try { ce = it.cve; } catch { ce = default(Vector3); }
                    // Turns the camera's Euler angles (x as pitch, y as yaw, in degrees) into its
                    // forward unit vector, as Unity rotates the z axis with roll ignored.
                    double y = ce.x * Math.PI / 180.0, p = ce.y * Math.PI / 180.0;
                    double cfx = Math.Cos(y) * Math.Sin(p), cfy = -Math.Sin(y), cfz = Math.Cos(y) * Math.Cos(p);
                    var cov = rec.coveredNodes;
                    // A camera with no covered nodes is asked to recompute its area once before it
                    // is skipped.
                    if ((cov == null || cov.Count == 0)) { try { rec.RefreshCoveredArea(); cov = rec.coveredNodes; } catch { } }
                    if (cov != null)
                    {
                        try
                        {
                            var e = cov.GetEnumerator();
                            while (e.MoveNext())
                            {
                                NewNode n = e.Current.Key;
                                if (n == null) continue;
                                bool nOutside = false; try { nOutside = n.isOutside; } catch { }
                                // Drops nodes on the other side of the indoor/outdoor divide from
                                // the camera, even when they fall within range.
                                if (nOutside != camOutside) continue;
                                Vector3 np; try { np = n.position; } catch { continue; }
                                float dx = np.x - cp.x, dy = np.y - cp.y, dz = np.z - cp.z;
                                float d2 = dx * dx + dy * dy + dz * dz;
                                if (d2 > r2) continue;
                                float d = (float)Math.Sqrt(d2);
                                // A node at the camera's own position gets a zero direction, which
                                // gives cos 0 and an off-axis angle of 90 degrees.
                                double inv = d > 0.0001 ? 1.0 / d : 0.0;
                                double cos = dx * inv * cfx + dy * inv * cfy + dz * inv * cfz;
                                // Clamps the dot product to [-1, 1] so that float rounding cannot
                                // push Math.Acos out of its domain.
                                if (cos > 1.0) cos = 1.0; else if (cos < -1.0) cos = -1.0;
                                float offAx = (float)(Math.Acos(cos) * 180.0 / Math.PI);
                                IntPtr nodePtr; try { nodePtr = n.Pointer; } catch { continue; }
                                int idx = _filmSpots.Count;
                                _filmSpots.Add(new FilmSpot { Node = n, Pos = np, Cam = cam, Eye = d, OffAxis = offAx, Outside = nOutside });
                                // One node can be covered by several cameras, so each node pointer
                                // maps to a list of spot indices.
                                List<int> lst; if (!_spotsByNode.TryGetValue(nodePtr, out lst)) { lst = new List<int>(); _spotsByNode[nodePtr] = lst; }
                                lst.Add(idx);
                            }
                        }
                        catch { }
                    }
                }
                if (_filmSpots.Count > 0)
                {
                    _filmSpotsBuilt = true;
                    Log("[cctv] baked " + _filmSpots.Count + " film spot(s) over " + _spotsByNode.Count + " node(s) (cached; cameras are static).");
                }
            }
            catch (Exception e) { Log("EnsureFilmSpots error: " + e.Message); }
        }
        private static float CameraFrameScore(NewNode node)
        {
            IntPtr c; float a, e;
            return CameraFrameScore(node, IntPtr.Zero, out c, out a, out e);
        }
        /// <summary>
        /// A node counts as camera-visible when any camera has a film spot on it.
        /// </summary>
        private static bool IsNodeCameraVisible(NewNode node) { return CameraFrameScore(node) >= 0f; }
        /// <summary>
        /// The best film spot on this node (lowest SpotScore) among cameras other than excludeCam:
        /// 0 or more means filmed, -1 not filmed. The outs give that spot's camera, off-axis angle
        /// and eye distance (IntPtr.Zero and -1 when not filmed).
        /// </summary>
        private static float CameraFrameScore(NewNode node, IntPtr excludeCam, out IntPtr cam, out float offAxisDeg, out float eyeM)
        {
            cam = IntPtr.Zero; offAxisDeg = -1f; eyeM = -1f;
            if (node == null) return -1f;
            // Bakes the film-spot table lazily on first use. A node with no entry scores -1.
            EnsureFilmSpots();
            IntPtr np; try { np = node.Pointer; } catch { return -1f; }
            List<int> lst;
            if (!_spotsByNode.TryGetValue(np, out lst)) return -1f;
            float best = -1f;
            for (int i = 0; i < lst.Count; i++)
            {
                FilmSpot fs = _filmSpots[lst[i]];
                if (excludeCam != IntPtr.Zero && fs.Cam == excludeCam) continue;
                float sc = SpotScore(fs.Eye, fs.OffAxis);
                // Scores are never negative, so best < 0 simply takes the first spot; after that
                // only a strictly lower score replaces it.
                if (best < 0f || sc < best) { best = sc; cam = fs.Cam; offAxisDeg = fs.OffAxis; eyeM = fs.Eye; }
            }
            return best;
        }
        /// <summary>
        /// The film-spot node nearest from, between minM and maxM away, whose camera is not
        /// excludeCam; null when none. outsideOnly true keeps only outdoor (street-level) spots.
        /// </summary>
        private static NewNode NearestCameraVisibleNode(Vector3 from, float minM, float maxM, IntPtr excludeCam, bool outsideOnly)
        {
            EnsureFilmSpots();
            NewNode best = null;
            float bestD = float.MaxValue;
            for (int i = 0; i < _filmSpots.Count; i++)
            {
                FilmSpot fs = _filmSpots[i];
                if (fs.Node == null) continue;
                if (excludeCam != IntPtr.Zero && fs.Cam == excludeCam) continue;
                if (outsideOnly && !fs.Outside) continue;
                // Linear scan over every spot. Several spots on the same node all compete, and the
                // nearest in range wins.
                float d = Vector3.Distance(from, fs.Pos);
                if (d < minM || d > maxM) continue;
                if (d < bestD) { bestD = d; best = fs.Node; }
            }
            return best;
        }
        /// <summary>
        /// Where the buyer stands beside the dealer: a walkable neighbour of the meet node, off
        /// doorways, filmed by cam when one such neighbour is. Never null while meetNode is set:
        /// falls back to any walkable neighbour, then to the meet node itself.
        /// </summary>
        private static NewNode BuyerNodeNear(NewNode meetNode, IntPtr cam)
        {
            if (meetNode == null) return null;
            NewNode best = null;
            bool bestFilmed = false;
            try
            {
                var e = meetNode.accessToOtherNodes.GetEnumerator();
                while (e.MoveNext())
                {
                    NewNode m = e.Current.Key; NewNode.NodeAccess a = e.Current.Value;
                    if (m == null || a == null) continue;
                    bool walk = false; try { walk = a.walkingAccess; } catch { }
                    if (!walk || !Standable(m) || IsDoorway(m)) continue;
                    bool filmed = cam != IntPtr.Zero && FilmedBy(m, cam);
                    // The first walkable neighbour is taken. A later one replaces it only when it
                    // is filmed by cam and the current pick is not.
                    if (best == null || (filmed && !bestFilmed)) { best = m; bestFilmed = filmed; }
                }
            }
            catch { }
            // When no neighbour qualifies, tries Arrest.AdjacentWalkable, then the meet node
            // itself.
            return best ?? Arrest.AdjacentWalkable(meetNode) ?? meetNode;
        }
        /// <summary>
        /// Another film spot of the same camera within maxM of from, off doorways, with the best
        /// SpotScore; null when there is none (the pair then stay where they are).
        /// </summary>
        private static NewNode NearbySameCamSpot(NewNode from, IntPtr cam, float maxM)
        {
            if (from == null || cam == IntPtr.Zero) return null;
            EnsureFilmSpots();
            IntPtr fp; Vector3 pos;
            try { fp = from.Pointer; pos = from.position; } catch { return null; }
            NewNode best = null;
            float bestSc = float.MaxValue;
            for (int i = 0; i < _filmSpots.Count; i++)
            {
                FilmSpot fs = _filmSpots[i];
                if (fs.Cam != cam || fs.Node == null) continue;
                // Skips spots on the starting node itself, so a shift always moves to a different
                // node.
                try { if (fs.Node.Pointer == fp) continue; } catch { continue; }
                if (Vector3.Distance(pos, fs.Pos) > maxM) continue;
                if (!Standable(fs.Node) || IsDoorway(fs.Node)) continue;
                float sc = SpotScore(fs.Eye, fs.OffAxis);
                if (sc < bestSc) { bestSc = sc; best = fs.Node; }
            }
            return best;
        }
        /// <summary>
        /// True when any film spot on n belongs to cam. Returns false for nodes the table does not
        /// cover, or on any failure.
        /// </summary>
        private static bool FilmedBy(NewNode n, IntPtr cam)
        {
            try
            {
                List<int> lst;
                if (!_spotsByNode.TryGetValue(n.Pointer, out lst)) return false;
                for (int i = 0; i < lst.Count; i++) if (_filmSpots[lst[i]].Cam == cam) return true;
            }
            catch { }
            return false;
        }
        /// <summary>
        /// A node is standable unless it is an obstacle, inaccessible, no-access or unconnected. A
        /// failed read counts as not standable.
        /// </summary>
        private static bool Standable(NewNode n)
        {
            try { return !(n.isObstacle || n.isInaccessable || n.noAccess || !n.isConnected); } catch { return false; }
        }
        /// A node with a door on any of its accesses.
        private static bool IsDoorway(NewNode n)
        {
            // Any exception while reading accesses is treated as no door.
            try
            {
                var e = n.accessToOtherNodes.GetEnumerator();
                while (e.MoveNext()) { var a = e.Current.Value; if (a != null && a.door != null) return true; }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Name of the bin's furniture for logs, or "?" when there is none or it cannot be read.
        /// </summary>
        private static string BinName(FurnitureLocation fl) { try { return fl == null || fl.furniture == null ? "?" : fl.furniture.name; } catch { return "?"; } }
        /// <summary>
        /// Dresses the lab only while the player is inside it, at most once every 2 real seconds.
        /// The first attempt that places a cluster ends dressing. After 20 attempts that place
        /// nothing (about 40 seconds in the lab) it gives up and marks the lab dressed.
        /// </summary>
        private static void TickDressLab()
        {
            if (_labDressed || Lab == null) return;
            if (!PlayerInLab()) return;
            if (Time.time < _nextDressTry) return;
            _nextDressTry = Time.time + 2f;
            try
            {
                var placed = LabSiting.DressLab(Lab);
                if (placed.Count > 0) { _labFurniture.AddRange(placed); _labDressed = true; Log("lab dressed with " + placed.Count + " equipment cluster(s)."); }
                else if (++_labDressTries >= 20) { _labDressed = true; Log("gave up dressing the lab after 20 in-lab attempts (no room could host a cluster)."); }
            }
            catch (Exception e) { Log("TickDressLab error: " + e.Message); }
        }
        /// <summary>
        /// Seeds four evidence doses the first time the player is inside the lab, each at its own
        /// random pottering node. The flag is set even when none were placed, so seeding is never
        /// retried.
        /// </summary>
        private static void TickLabDoses()
        {
            if (_labDosesPlaced || Lab == null || CookHuman == null) return;
            if (!PlayerInLab()) return;
            try
            {
                int placed = 0;
                for (int i = 0; i < LabDiscoveryDoses; i++)
                {
                    NewNode n = LabPotterNode(LabNode(CookHuman));
                    Interactable it = Dose.Place(Lab, n, CookHuman);
                    if (it != null) { _labDiscoveryDoses.Add(it); placed++; }
                }
                _labDosesPlaced = true;
                if (placed > 0) Log("seeded " + placed + " discoverable dose(s) around the lab (evidence; not part of the supply chain).");
            }
            catch (Exception e) { Log("TickLabDoses error: " + e.Message); }
        }
        /// <summary>
        /// Asks the mover's AI to close doors after leaving the lab. It is called each tick before
        /// the move toward the lab.
        /// </summary>
        private static void ArmLabDoorClose(Human h)
        {
            try { if (h != null && Lab != null) { var ai = h.ai; if (ai != null) ai.CloseDoorsNormallyAfterLeavingGamelocation(Lab); } }
            catch { }
        }
        private static bool PlayerInLab() { return PlayerInLocation(Lab); }
        /// <summary>
        /// Compares native pointers, since wrapper objects for the same location need not be equal.
        /// The player's current location is used first, then their current node's location.
        /// </summary>
        private static bool PlayerInLocation(NewGameLocation loc)
        {
            try
            {
                var p = Player.Instance; if (p == null || loc == null) return false;
                NewGameLocation pl = null;
                try { pl = p.currentGameLocation; } catch { }
                if (pl == null) { try { var n = p.currentNode; if (n != null) pl = n.gameLocation; } catch { } }
                if (pl == null) return false;
                try { return pl.Pointer == loc.Pointer; } catch { return false; }
            }
            catch { return false; }
        }
        /// <summary>
        /// Runs the cook's shift. A restrained cook is released and nothing else happens. A shift
        /// opens at _nextCookTime; the cook walks to a pottering node, the shift clock starts on
        /// arrival, doses in hand go into the lab one per tick, batches are made only on demand,
        /// and the shift ends after CookShiftHours, setting the next start to the next grid point.
        /// </summary>
        private static void TickCook()
        {
            try
            {
                if (CookHuman == null || Lab == null) return;
                try { var ai = CookHuman.ai; if (ai != null && ai.restrained) { try { Herd.Release(CookHuman); } catch { } return; } } catch { }
                if (!_cookActive)
                {
                    if (Herd.NowHours() < _nextCookTime) return;
                    _cookActive = true;
                    _cookSessionStart = -1f;
                    // Each shift allows at least one batch.
                    _cookBatchesLeft = Math.Max(1, NarcoticsConfig.CookBatchesPerSession);
                    _nextBatchGT = 0f;
                    Log("cook heading to the lab for a " + NarcoticsConfig.CookShiftHours.ToString("0.#") + "h shift: up to " + _cookBatchesLeft + " dose(s) ON DEMAND (made only when the dealer runs dry); the shift clock starts when they arrive.");
                }
                // A cook reacting to something is released and waits for a later tick, without
                // moving.
                if (Herd.IsReacting(CookHuman)) { try { Herd.Release(CookHuman); } catch { } return; }
                NewNode labNode = LabNode(CookHuman); if (labNode == null) return;
                // Moves the cook to a different lab node every 6 to 12 real seconds, so they
                // potter instead of standing still.
                if (_cookPotter == null || Time.time >= _cookNextPotter)
                {
                    _cookPotter = LabPotterNode(labNode) ?? labNode;
                    _cookNextPotter = Time.time + 6f + (float)_rng.NextDouble() * 6f;
                }
                _targetNode = _cookPotter;
                ArmLabDoorClose(CookHuman);
                // Until the cook is within 1.2 m of the pottering node nothing below runs: no
                // shift clock, no batches, no shift end.
                if (!Herd.ToNode(CookHuman, _cookPotter, Lab, 1.2f, null)) return;
                try { Anim.Locking(CookHuman); } catch { }

                if (_cookSessionStart < 0f)
                {
                    _cookSessionStart = Herd.NowHours();
                    Log("cook arrived at the lab; " + NarcoticsConfig.CookShiftHours.ToString("0.#") + "h shift starts now.");
                }
                // While the cook holds doses, one is placed in the lab stash per tick and
                // Dose.Destroy is called on the cook. The tick then returns, so the shift cannot
                // end while doses are still in hand.
                if (Dose.CountIn(CookHuman) > 0)
                {
                    var it = Dose.Place(Lab, labNode, CookHuman);
                    if (it != null) { LabStash.Add(it); Dose.Destroy(CookHuman); }
                    return;
                }
                // Batches are made on demand. None is made while any dealer still holds or has
                // stocked doses, or while the lab stash still has some, or within
                // CookBatchGapHours of the session's previous batch.
                if (_cookBatchesLeft > 0 && DealerDry() && LabStashCount() <= 0 && Herd.NowHours() >= _nextBatchGT)
                {
                    // Spaces batches at least CookBatchGapHours apart within a session.
                    _nextBatchGT = Herd.NowHours() + NarcoticsConfig.CookBatchGapHours;
                    // One batch is CookStashCap doses (at least 1), created in the cook's hands.
                    // Later ticks move them into the lab stash.
                    Dose.CreateMany(CookHuman, Math.Max(1, NarcoticsConfig.CookStashCap));
                    _cookBatchesLeft--;
                    int session = Math.Max(1, NarcoticsConfig.CookBatchesPerSession);
                    Log("cook made dose " + (session - _cookBatchesLeft) + "/" + session + (_cookBatchesLeft > 0 ? " - next after the dealer runs out again" : " (last of the day)") + ".");
                    return;
                }
                // The shift ends CookShiftHours (at least 0.1 h) after arrival: arrival at 14.0
                // with a 4 h shift ends at 18.0. The next start is the first grid point after
                // that.
                if (_cookSessionStart >= 0f && Herd.NowHours() >= _cookSessionStart + Math.Max(0.1f, NarcoticsConfig.CookShiftHours))
                {
                    _cookActive = false;
                    float now = Herd.NowHours();
                    _nextCookTime = NextGridPoint(now);
                    try { Herd.Release(CookHuman); } catch { }
                    int made = Math.Max(1, NarcoticsConfig.CookBatchesPerSession) - _cookBatchesLeft;
                    Log("cook's shift ended (made " + made + " dose(s)); going home. Returns to the lab at case-init + " + (_nextCookTime - _opStartGT).ToString("0.#") + "h (in " + (_nextCookTime - now).ToString("0.#") + "h) unless arrested.");
                }
            }
            catch (Exception e) { Log("TickCook error: " + e.Message); }
        }
        /// <summary>
        /// True only when no doses are left anywhere: not with the cook, in the lab stash, with any
        /// distributor, or with any dealer or their drop. Any exception gives false.
        /// </summary>
        private static bool PipelineDry()
        {
            try
            {
                if (CookHuman != null && Dose.CountIn(CookHuman) > 0) return false;
                if (LabStashCount() > 0) return false;
                for (int i = 0; i < Distributors.Count; i++) { var d = Distributors[i]; if (d == null) continue; if (d.H != null && Dose.CountIn(d.H) > 0) return false; }
                for (int i = 0; i < Dealers.Count; i++) { var d = Dealers[i]; if (d == null) continue; if (d.H != null && Dose.CountIn(d.H) > 0) return false; if (DealerStashCount(d) > 0) return false; }
            }
            catch { return false; }
            return true;
        }
        /// <summary>
        /// True when every dealer has empty hands and an empty drop. With no dealers at all, or on
        /// an exception, it returns false, so the cook makes no batch.
        /// </summary>
        private static bool DealerDry()
        {
            try
            {
                if (Dealers.Count == 0) return false;
                for (int i = 0; i < Dealers.Count; i++) { var d = Dealers[i]; if (d == null) continue; if (d.H != null && Dose.CountIn(d.H) > 0) return false; if (DealerStashCount(d) > 0) return false; }
            }
            catch { return false; }
            return true;
        }
        /// <summary>
        /// Chooses at most one job per call, by priority. First a distributor holding doses drops
        /// to their first living dealer. Next a dealer with empty hands but a stocked drop
        /// collects. Next, at most every 2 real seconds (or when forced), a dealer holding doses
        /// sells. Last, a distributor with empty hands collects the lab stash when a dealer's drop
        /// is empty.
        /// </summary>
        private static void PickJob()
        {
            for (int di = 0; di < Distributors.Count; di++)
            {
                Dist d = Distributors[di];
                if (d.H == null || !Alive(d.H) || Dose.CountIn(d.H) <= 0) continue;
                for (int dli = 0; dli < Dealers.Count; dli++)
                {
                    Dealer dl = Dealers[dli];
                    // The drop goes to the first living dealer whose DistIndex matches, whatever
                    // that dealer's drop already holds.
                    if (dl.DistIndex != di || dl.H == null || !Alive(dl.H)) continue;
                    BeginDrop(d, dl);
                    return;
                }
            }
            for (int dli = 0; dli < Dealers.Count; dli++)
            {
                Dealer dl = Dealers[dli];
                if (dl.H == null || !Alive(dl.H)) continue;
                if (Dose.CountIn(dl.H) > 0) continue;
                if (DealerStashCount(dl) <= 0) continue;
                BeginDealer(dl);
                return;
            }
            if (_forceSale || Time.time >= _nextSellScan)
            {
                _nextSellScan = Time.time + 2f;
                for (int dli = 0; dli < Dealers.Count; dli++)
                {
                    Dealer dl = Dealers[dli];
                    if (dl.H == null || !Alive(dl.H)) continue;
                    if (Dose.CountIn(dl.H) <= 0) continue;
                    // A forced sale ignores NextSell; a normal one waits for it. Dealers who are
                    // reacting are always skipped.
                    if (!_forceSale && Herd.NowHours() < dl.NextSell) continue;
                    if (Herd.IsReacting(dl.H)) continue;
                    NewNode dealerNode = null; try { dealerNode = dl.H.currentNode; } catch { }
                    if (dealerNode == null) continue;
                    // A forced sale looks for buyers within 400 m, and a normal one within
                    // BuyerSearchRangeM (at least 2 m, as PickPasserBy reads it).
                    float summon = _forceSale ? 400f : Math.Max(2f, NarcoticsConfig.BuyerSearchRangeM);
                    NewNode buyerSpot = null;
                    // Preferred route: a buyer standing near a spot filmed by a camera other than
                    // the drop's. It returns the buyer together with that spot.
                    Human best = PickBuyerForCameraDeal(dealerNode.position, dl.DropCam, summon, out buyerSpot);
                    string sellReason;
                    if (best != null && buyerSpot != null) sellReason = "a buyer near a DIFFERENT camera (street-level)";
                    else
                    {
                        // Fallback chain: a filmed node within 120 m from a camera other than
                        // DropCam; else one from any camera; else the dealer's own node. If nobody
                        // is near the chosen filmed node, it searches near the dealer instead.
                        NewNode sv = NearestCameraVisibleNode(dealerNode.position, 0f, 120f, dl.DropCam, false);
                        bool viewOk = sv != null;
                        if (sv == null) sv = NearestCameraVisibleNode(dealerNode.position, 0f, 120f, IntPtr.Zero, false);
                        buyerSpot = sv != null ? sv : dealerNode;
                        best = PickBuyerNear(buyerSpot.position, summon);
                        if (best == null && sv != null)
                        {
                            buyerSpot = dealerNode;
                            sv = null;
                            best = PickBuyerNear(dealerNode.position, summon);
                        }
                        sellReason = sv != null ? (viewOk ? "a different-camera node near the dealer" : "a camera node near the dealer (same as drop - no other near)") : "its own node (no camera near)";
                    }
                    if (best == null) continue;
                    IntPtr saleCam = IntPtr.Zero;
                    // The sale spot's best camera, from any camera, becomes _meetCam. Buyer
                    // placement and the mid-deal shift then prefer that camera's coverage.
                    try { if (buyerSpot != null) { float dummyA, dummyE; CameraFrameScore(buyerSpot, IntPtr.Zero, out saleCam, out dummyA, out dummyE); } } catch { }
                    _meetCam = saleCam;
                    Log("SALE: " + NarcoticsPlugin.Name(dl.H) + " will meet " + NarcoticsPlugin.Name(best) + " at " + sellReason + ".");
                    BeginSell(dl, best, buyerSpot);
                    _forceSale = false;
                    return;
                }
                // A forced sale is used up after one scan, even when no dealer could sell.
                _forceSale = false;
            }
            if (LabStashCount() > 0)
            {
                for (int di = 0; di < Distributors.Count; di++)
                {
                    Dist d = Distributors[di];
                    if (d.H == null || !Alive(d.H)) continue;
                    if (Dose.CountIn(d.H) > 0) continue;
                    for (int dli = 0; dli < Dealers.Count; dli++)
                    {
                        Dealer dl = Dealers[dli];
                        if (dl.DistIndex != di || dl.H == null || !Alive(dl.H)) continue;
                        if (DealerStashCount(dl) > 0) continue;
                        BeginDist(Job.DistCollect, d);
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Advances the current job by one step. A job past its real-time deadline ends. A spooked
        /// mover ends a sale at once; for other jobs the machine waits up to 60 real seconds,
        /// keeping the deadline at least 10 seconds ahead, before abandoning. Each case returns
        /// early until its mover arrives and its dwell passes.
        /// </summary>
        private static void RunJob()
        {
            try
            {
                if (Time.time > _deadline) { Log("job " + _job + " timed out; will retry."); EndJob(); return; }
                if (_mover != null && Herd.IsReacting(_mover))
                {
                    try { Herd.Release(_mover); } catch { }
                    if (_job == Job.SellToBuyer)
                    {
                        try { if (_jobBuyer != null) Herd.Release(_jobBuyer); } catch { }
                        Log(NarcoticsPlugin.Name(_mover) + " spooked mid-deal; abandoning the sale until calm.");
                        EndJob();
                        return;
                    }

                    if (_reactWaitUntil <= 0f) _reactWaitUntil = Time.time + 60f;
                    if (Time.time >= _reactWaitUntil) { Log(NarcoticsPlugin.Name(_mover) + " stayed spooked too long; abandoning " + _job + " (will retry)."); EndJob(); return; }
                    _deadline = Math.Max(_deadline, Time.time + 10f);
                    return;
                }
                _reactWaitUntil = 0f;
                // CarryTarget (at least 1) caps how many doses one drop moves and how many one bin
                // collection takes.
                int want = Math.Max(1, NarcoticsConfig.CarryTarget);
                switch (_job)
                {
                    case Job.DistCollect:
                    {
                        if (_jobDist == null || _jobDist.H == null) { EndJob(); break; }
                        NewNode labNode = LabNode(_jobDist.H);
                        if (labNode == null) { EndJob(); break; }
                        _targetNode = labNode;
                        ArmLabDoorClose(_jobDist.H);
                        // Once the distributor is in the lab, one dose per tick moves from the
                        // stash's end into their hands. The job ends on the tick that finds the
                        // stash empty.
                        if (!Herd.ToNodeSoft(_jobDist.H, labNode, Lab, RangeM, null)) break;
                        PruneLabStash();
                        if (LabStash.Count == 0)
                        {
                            _jobDist.Collected = true;
                            Log(NarcoticsPlugin.Name(_jobDist.H) + " collected the lab stash (holding " + Dose.CountIn(_jobDist.H) + "); heading out on the drops.");
                            EndJob();
                            break;
                        }
                        Interactable it = LabStash[LabStash.Count - 1];
                        LabStash.RemoveAt(LabStash.Count - 1);
                        Dose.Pickup(it, _jobDist.H);
                        break;
                    }
                    case Job.DistDrop:
                    {
                        if (_jobDist == null || _jobDist.H == null || _jobDealer == null || _jobDealer.H == null) { EndJob(); break; }
                        // A dealer without a drop node is given one near where they stand now. If
                        // that still fails, the job ends.
                        EnsureDrop(_jobDealer);
                        if (_jobDealer.Drop == null) { EndJob(); break; }
                        _targetNode = _jobDealer.Drop;
                        if (!Herd.ToNodeSoft(_jobDist.H, _jobDealer.Drop, _jobDealer.DropLoc, RangeM, null)) break;
                        bool haveBin = _jobDealer.Container != null;
                        // The first tick at the drop starts a game-time dwell of DropDwellMinutes
                        // (at least 0.001 h) with the courier facing the bin. Later ticks keep
                        // that pose until the dwell ends.
                        if (_dwellUntil <= 0f)
                        {
                            _dwellUntil = Herd.NowHours() + Math.Max(0.001f, NarcoticsConfig.DropDwellMinutes / 60f);
                            if (haveBin)
                            {
                                try { Anim.Locking(_jobDist.H); } catch { }
                                FaceBin(_jobDist.H, _jobDealer);
                            }
                            Log("DROP: " + NarcoticsPlugin.Name(_jobDist.H) + " stashing in " + NarcoticsPlugin.Name(_jobDealer.H) + "'s dead drop - " + NarcoticsConfig.DropDwellMinutes.ToString("0") + " min.");
                            break;
                        }
                        // Each dwell tick keeps the real-time deadline 30 s ahead, so a long
                        // game-time dwell is not cut off by the job timeout.
                        _deadline = Math.Max(_deadline, Time.time + 30f);
                        if (Herd.NowHours() < _dwellUntil)
                        {
                            if (haveBin)
                            {
                                try { Anim.Locking(_jobDist.H); } catch { }
                                FaceBin(_jobDist.H, _jobDealer);
                            }
                            break;
                        }
                        try { Anim.Rest(_jobDist.H); } catch { }
                        int moved = 0;
                        // Moves up to CarryTarget doses, stopping early if a deposit or drop
                        // fails. With CarryTarget 3 and 5 in hand, 3 move and 2 stay. The next
                        // PickJob then sends the distributor back to the same first dealer.
                        for (; moved < want && Dose.CountIn(_jobDist.H) > 0; moved++)
                        {
                            if (_jobDealer.Container != null)
                            {
                                // Into a bin, a dose is deposited and then Dose.Destroy is called
                                // on the distributor. Without a bin it is dropped loose at the
                                // drop node and tracked in the dealer's Stash.
                                if (!Dose.DepositToBin(_jobDealer.Container, _jobDist.H)) break;
                                Dose.Destroy(_jobDist.H);
                            }
                            else
                            {
                                Interactable dropped = Dose.Drop(_jobDist.H, _jobDealer.Drop);
                                if (dropped == null) break;
                                _jobDealer.Stash.Add(dropped);
                            }
                        }
                        // Re-reads the bin's live count into the cache that DealerStashCount and
                        // PickJob use.
                        if (_jobDealer.Container != null) _jobDealer.BinDoses = Dose.CountInBin(_jobDealer.Container);
                        _jobDealer.Stocked = true;
                        Log("DEAD DROP: " + NarcoticsPlugin.Name(_jobDist.H) + " left x" + moved + " in " + NarcoticsPlugin.Name(_jobDealer.H) + "'s " + (_jobDealer.Container != null ? "bin" : "spot") + " (drop holds " + DealerStashCount(_jobDealer) + ").");
                        EndJob();
                        break;
                    }
                    case Job.DealerCollect:
                    {
                        if (_jobDealer == null || _jobDealer.H == null) { EndJob(); break; }
                        EnsureDrop(_jobDealer);
                        if (_jobDealer.Drop == null) { EndJob(); break; }
                        _targetNode = _jobDealer.Drop;
                        if (!Herd.ToNodeSoft(_jobDealer.H, _jobDealer.Drop, _jobDealer.DropLoc, RangeM, null)) break;
                        bool haveBin = _jobDealer.Container != null;
                        // Same dwell pattern as the drop, timed by DropCollectMinutes.
                        if (_dwellUntil <= 0f)
                        {
                            _dwellUntil = Herd.NowHours() + Math.Max(0.001f, NarcoticsConfig.DropCollectMinutes / 60f);
                            if (haveBin)
                            {
                                try { Anim.Locking(_jobDealer.H); } catch { }
                                FaceBin(_jobDealer.H, _jobDealer);
                            }
                            Log("COLLECT: " + NarcoticsPlugin.Name(_jobDealer.H) + " collecting from their dead drop - " + NarcoticsConfig.DropCollectMinutes.ToString("0") + " min.");
                            break;
                        }
                        _deadline = Math.Max(_deadline, Time.time + 30f);
                        if (Herd.NowHours() < _dwellUntil)
                        {
                            if (haveBin)
                            {
                                try { Anim.Locking(_jobDealer.H); } catch { }
                                FaceBin(_jobDealer.H, _jobDealer);
                            }
                            break;
                        }
                        try { Anim.Rest(_jobDealer.H); } catch { }
                        int got;
                        if (_jobDealer.Container != null)
                        {
                            // From a bin at most CarryTarget doses are taken. From a loose stash
                            // every surviving dose is picked up, with no cap.
                            got = Dose.CollectFromBin(_jobDealer.Container, _jobDealer.H, want);
                            _jobDealer.BinDoses = Dose.CountInBin(_jobDealer.Container);
                        }
                        else
                        {
                            got = 0;
                            PruneDealerStash(_jobDealer);
                            for (int i = _jobDealer.Stash.Count - 1; i >= 0; i--)
                            {
                                Interactable it = _jobDealer.Stash[i];
                                _jobDealer.Stash.RemoveAt(i);
                                if (Dose.Pickup(it, _jobDealer.H)) got++;
                            }
                        }
                        // The dealer potters for PotterAfterCollectMinutes before selling.
                        // NextSell only ever moves later here, so a later limit already set (for
                        // example by OnArrestMade) is kept.
                        float sellAt = Herd.NowHours() + Math.Max(0.001f, NarcoticsConfig.PotterAfterCollectMinutes / 60f);
                        if (sellAt > _jobDealer.NextSell) _jobDealer.NextSell = sellAt;
                        Log("COLLECT: " + NarcoticsPlugin.Name(_jobDealer.H) + " picked up x" + got + " from their dead drop (holding " + Dose.CountIn(_jobDealer.H) + "); pottering ~" + NarcoticsConfig.PotterAfterCollectMinutes.ToString("0") + "min before dealing.");
                        EndJob();
                        break;
                    }
                    case Job.SellToBuyer:
                    {
                        if (_jobDealer == null || _jobDealer.H == null || !Alive(_jobDealer.H) || _jobBuyer == null || !Alive(_jobBuyer)) { EndJob(); break; }
                        if (Dose.CountIn(_jobDealer.H) <= 0) { EndJob(); break; }
                        // A sale without a chosen spot meets wherever the dealer currently stands.
                        if (_meetNode == null) { try { _meetNode = _jobDealer.H.currentNode; } catch { } }
                        if (_meetNode == null) { EndJob(); break; }
                        NewGameLocation dealerLoc = null;
                        try { dealerLoc = _meetNode.gameLocation; } catch { }
                        if (_buyerMeetNode == null) _buyerMeetNode = BuyerNodeNear(_meetNode, _meetCam);
                        NewGameLocation buyerLoc = null;
                        try { buyerLoc = _buyerMeetNode != null ? _buyerMeetNode.gameLocation : dealerLoc; } catch { buyerLoc = dealerLoc; }
                        _targetNode = _meetNode;
                        // Phase one: the dealer moves softly and the buyer firmly to their nodes.
                        // The dwell starts only on a tick where both report arrival.
                        if (_dealDwellEndGT <= 0f)
                        {
                            bool dealerThere = Herd.ToNodeSoft(_jobDealer.H, _meetNode, dealerLoc, RangeM, null);
                            bool buyerThere = Herd.ToNode(_jobBuyer, _buyerMeetNode, buyerLoc, RangeM, null);
                            if (dealerThere && buyerThere)
                            {
                                _dealDwellEndGT = Herd.NowHours() + Math.Max(0.01f, NarcoticsConfig.DealDwellMinutes / 60f);
                                Log("DEALING: " + NarcoticsPlugin.Name(_jobDealer.H) + " meeting buyer " + NarcoticsPlugin.Name(_jobBuyer) + " - holding ~" + NarcoticsConfig.DealDwellMinutes.ToString("0") + "min for the camera...");
                            }
                            break;
                        }
                        // Phase two: the first dwell tick schedules a single shift
                        // DealShiftMinutes later. At that time both move to another spot of the
                        // same camera within 10 m if one exists. _nextDealShift then becomes
                        // float.MaxValue so it never shifts again.
                        if (_nextDealShift <= 0f)
                        {
                            _nextDealShift = Herd.NowHours() + Math.Max(0.01f, NarcoticsConfig.DealShiftMinutes / 60f);
                        }
                        else if (_nextDealShift < float.MaxValue && Herd.NowHours() >= _nextDealShift)
                        {
                            NewNode shifted = NearbySameCamSpot(_meetNode, _meetCam, 10f);
                            if (shifted != null)
                            {
                                _meetNode = shifted;
                                _targetNode = _meetNode;
                                _buyerMeetNode = BuyerNodeNear(_meetNode, _meetCam);
                                try { dealerLoc = _meetNode.gameLocation; } catch { }
                                try { buyerLoc = _buyerMeetNode != null ? _buyerMeetNode.gameLocation : dealerLoc; } catch { buyerLoc = dealerLoc; }
                                Log("DEALING: " + NarcoticsPlugin.Name(_jobDealer.H) + " + buyer shift once to a new on-camera spot (off any doorway).");
                            }
                            _nextDealShift = float.MaxValue;
                        }
                        // Both are held at their nodes with a tight 0.6 m tolerance for the rest
                        // of the dwell, and the deadline is kept 30 s ahead.
                        Herd.ToNode(_jobDealer.H, _meetNode, dealerLoc, 0.6f, null);
                        Herd.ToNode(_jobBuyer, _buyerMeetNode, buyerLoc, 0.6f, null);
                        _deadline = Math.Max(_deadline, Time.time + 30f);
                        if (Herd.NowHours() < _dealDwellEndGT) break;
                        // Hands over one dose. On success the buyer is recorded once, queued for
                        // an overdose, and their sighting of the dealer is marked as the notable,
                        // most recent one. The buyer-to-dealer and buyer-to-meet-node maps are
                        // then updated for later reinforcement.
                        bool sold = Dose.Transfer(_jobDealer.H, _jobBuyer);
                        if (sold && !HasBuyer(SafeId(_jobBuyer))) Buyers.Add(_jobBuyer);
                        if (sold) MaybeScheduleOverdose(_jobBuyer);
                        if (sold)
                        {
                            try
                            {
                                int bid = SafeId(_jobBuyer);
                                _jobBuyer.UpdateLastSighting(_jobDealer.H, false, 0);
                                FlagSightingNotable(_jobBuyer, _jobDealer.H, _meetNode);
                                _buyerDealer[bid] = _jobDealer.H;
                                _buyerSpot[bid] = _meetNode;
                            }
                            catch { }
                        }
                        // A dealer waits DealerSellIntervalHours between sales whether or not the
                        // transfer worked.
                        _jobDealer.NextSell = Herd.NowHours() + NarcoticsConfig.DealerSellIntervalHours;
                        Log("SOLD: " + NarcoticsPlugin.Name(_jobDealer.H) + " -> buyer " + NarcoticsPlugin.Name(_jobBuyer) + " x" + (sold ? 1 : 0) + " (buyer holds " + Dose.CountIn(_jobBuyer) + "; " + Buyers.Count + " buyer(s) total).");
                        EndJob();
                        break;
                    }
                    default:
                        EndJob();
                        break;
                }
            }
            catch (Exception e) { Log("RunJob error: " + e.Message); EndJob(); }
        }

        /// <summary>
        /// Starts a job with no distributor, dealer or buyer attached. Like BeginDist, BeginDrop
        /// and BeginDealer, it leaves the dwell timers as EndJob or ResetJob left them, which is
        /// zero.
        /// </summary>
        private static void Begin(Job j, Human mover) { _job = j; _mover = mover; _jobDist = null; _jobDealer = null; _jobBuyer = null; _deadline = Time.time + JobTimeoutSec; }
        private static void BeginDist(Job j, Dist d) { _job = j; _mover = d.H; _jobDist = d; _jobDealer = null; _jobBuyer = null; _deadline = Time.time + JobTimeoutSec; }
        /// <summary>
        /// Turns h toward the average world position of the dealer's container. It does nothing
        /// when there is no container or the position cannot be read.
        /// </summary>
        private static void FaceBin(Human h, Dealer dl)
        {
            try
            {
                if (h == null || dl == null || dl.Container == null) return;
                var ai = h.ai; if (ai == null) return;
                Vector3 p;
                try { p = dl.Container.GetWorldAveragePosition(); } catch { return; }
                try { ai.SetFacingPosition(p); } catch { }
            }
            catch { }
        }
        private static void BeginDrop(Dist d, Dealer dl) { _job = Job.DistDrop; _mover = d.H; _jobDist = d; _jobDealer = dl; _jobBuyer = null; _deadline = Time.time + JobTimeoutSec; }

        private static void BeginDealer(Dealer dl) { _job = Job.DealerCollect; _mover = dl.H; _jobDist = null; _jobDealer = dl; _jobBuyer = null; _deadline = Time.time + JobTimeoutSec; }

        /// <summary>
        /// Starts a sale with every sale timer zeroed. _buyerMeetNode is null, so RunJob picks the
        /// buyer's node on its first step.
        /// </summary>
        private static void BeginSell(Dealer dl, Human buyer, NewNode saleNode) { _job = Job.SellToBuyer; _mover = dl.H; _jobDist = null; _jobDealer = dl; _jobBuyer = buyer; _meetNode = saleNode; _buyerMeetNode = null; _nextDealShift = 0f; _dwellUntil = 0f; _dealDwellEndGT = 0f; _reactWaitUntil = 0f; _deadline = Time.time + JobTimeoutSec; }

        /// <summary>
        /// Releases the mover, plus both dealer and buyer for a sale, then clears every job field
        /// so PickJob can start fresh. Release failures are ignored.
        /// </summary>
        private static void EndJob()
        {
            try { if (_mover != null) Herd.Release(_mover); }
            catch { }
            try { if (_job == Job.SellToBuyer) { if (_jobDealer != null && _jobDealer.H != null) Herd.Release(_jobDealer.H); if (_jobBuyer != null) Herd.Release(_jobBuyer); } }
            catch { }
            _job = Job.None; _mover = null; _jobDist = null; _jobDealer = null; _jobBuyer = null; _meetNode = null; _buyerMeetNode = null;
            _nextDealShift = 0f; _dwellUntil = 0f; _dealDwellEndGT = 0f; _targetNode = null; _reactWaitUntil = 0f;
        }
        private static bool HasBuyer(int id)
        {
            try
            {
                for (int i = 0; i < Buyers.Count; i++)
                {
                    Human b = Buyers[i];
                    if (b != null && b.humanID == id) return true;
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// True for the cook, the distributor or any dealer. Such people are never picked as
        /// buyers.
        /// </summary>
        private static bool IsOperationMember(int id)
        {
            try
            {
                if (CookHuman != null && CookHuman.humanID == id) return true;
                for (int i = 0; i < Distributors.Count; i++) { var d = Distributors[i]; if (d.H != null && d.H.humanID == id) return true; }
                for (int i = 0; i < Dealers.Count; i++) { var d = Dealers[i]; if (d.H != null && d.H.humanID == id) return true; }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// True when the id belongs to the game's enforcer list. Enforcers are kept out of every
        /// role and out of the buyer pool.
        /// </summary>
        private static bool IsEnforcer(int id)
        {
            try
            {
                var gc = GameplayController.Instance;
                var enf = gc != null ? gc.enforcers : null;
                if (enf == null) return false;
                for (int i = 0; i < enf.Count; i++) { var h = enf[i]; if (h != null && h.humanID == id) return true; }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Nearest eligible citizen within BuyerSearchRangeM (at least 2 m) of the dealer's current
        /// node. The player, crew, existing buyers, enforcers and arrestees are excluded. Returns
        /// null when nobody qualifies.
        /// </summary>
        private static Human PickPasserBy(Human dealer)
        {
            try
            {
                NewNode dpos = null;
                try { dpos = dealer.currentNode; } catch { }
                if (dpos == null) return null;
                Vector3 p = dpos.position;
                float maxRange = Math.Max(2f, NarcoticsConfig.BuyerSearchRangeM);

                CityData cd = CityData.Instance;
                var dir = cd != null ? cd.citizenDirectory : null;
                if (dir == null) return null;
                int pid = PlayerId();
                Human best = null;
                float bestD = float.MaxValue;
                for (int i = 0; i < dir.Count; i++)
                {
                    Human h = null;
                    try { h = dir[i]; } catch { }
                    if (h == null || !Alive(h)) continue;
                    int id;
                    try { id = h.humanID; } catch { continue; }
                    if (id == pid) continue;
                    if (IsOperationMember(id) || HasBuyer(id) || IsEnforcer(id) || Arrest.IsArrestee(id)) continue;
                    NewNode hn = null;
                    try { hn = h.currentNode; } catch { }
                    if (hn == null) continue;
                    float d;
                    try { d = Vector3.Distance(p, hn.position); } catch { continue; }
                    if (d <= maxRange && d < bestD) { bestD = d; best = h; }
                }
                return best;
            }
            catch { return null; }
        }

        /// <summary>
        /// Nearest eligible citizen to pos within maxRange, with the same exclusions as
        /// PickPasserBy. Squared distances are compared, so no square root is needed.
        /// </summary>
        private static Human PickBuyerNear(Vector3 pos, float maxRange)
        {
            try
            {
                CityData cd = CityData.Instance;
                var dir = cd != null ? cd.citizenDirectory : null;
                if (dir == null) return null;
                int pid = PlayerId();
                float maxD2 = maxRange * maxRange;
                Human best = null;
                float bestD = float.MaxValue;
                for (int i = 0; i < dir.Count; i++)
                {
                    Human h = null;
                    try { h = dir[i]; } catch { }
                    if (h == null || !Alive(h)) continue;
                    int id;
                    try { id = h.humanID; } catch { continue; }
                    if (id == pid) continue;
                    if (IsOperationMember(id) || HasBuyer(id) || IsEnforcer(id) || Arrest.IsArrestee(id)) continue;
                    NewNode hn = null;
                    try { hn = h.currentNode; } catch { }
                    if (hn == null) continue;
                    float d;
                    try
                    {
                        Vector3 hp = hn.position;
                        float dx = hp.x - pos.x, dy = hp.y - pos.y, dz = hp.z - pos.z;
                        d = dx * dx + dy * dy + dz * dz;
                    }
                    catch { continue; }
                    if (d <= maxD2 && d < bestD) { bestD = d; best = h; }
                }
                return best;
            }
            catch { return null; }
        }

        /// <summary>
        /// For each eligible citizen within summon metres of the dealer, finds a film spot within
        /// 30 m of them (900 is 30 squared) whose camera is not the drop's. Outdoor spots come
        /// first, then the nearest. The winning citizen is chosen by the same ranking: a buyer with
        /// an outdoor spot 25 m away beats one with an indoor spot 5 m away.
        /// </summary>
        private static Human PickBuyerForCameraDeal(Vector3 dealerPos, IntPtr dropCam, float summon, out NewNode meetNode)
        {
            meetNode = null;
            Human best = null;
            NewNode bestNode = null;
            float bestDist = float.MaxValue;
            int bestOut = 99;
            try
            {
                EnsureFilmSpots();
                CityData cd = CityData.Instance;
                var dir = cd != null ? cd.citizenDirectory : null;
                if (dir == null) return null;
                int pid = PlayerId();
                float maxD2 = summon * summon;
                float maxMutual2 = 900f;
                for (int i = 0; i < dir.Count; i++)
                {
                    Human h = null;
                    try { h = dir[i]; } catch { }
                    if (h == null || !Alive(h)) continue;
                    int id;
                    try { id = h.humanID; } catch { continue; }
                    if (id == pid) continue;
                    if (IsOperationMember(id) || HasBuyer(id) || IsEnforcer(id) || Arrest.IsArrestee(id)) continue;
                    NewNode hn = null;
                    try { hn = h.currentNode; } catch { }
                    if (hn == null) continue;
                    Vector3 bp;
                    try { bp = hn.position; }
                    catch { continue; }
                    float sx = bp.x - dealerPos.x, sy = bp.y - dealerPos.y, sz = bp.z - dealerPos.z;
                    float offDealer = sx * sx + sy * sy + sz * sz;
                    if (offDealer > maxD2) continue;
                    NewNode candidate = null;
                    int candidateOut = 99;
                    float candidateScore = float.MaxValue;
                    for (int s = 0; s < _filmSpots.Count; s++)
                    {
                        FilmSpot fs = _filmSpots[s];
                        // Spots of the drop camera are skipped. When dropCam is IntPtr.Zero this
                        // also skips spots whose camera pointer is zero.
                        if (fs.Cam == dropCam) continue;
                        float dx = fs.Pos.x - bp.x, dy = fs.Pos.y - bp.y, dz = fs.Pos.z - bp.z;
                        float offBuyer = dx * dx + dy * dy + dz * dz;
                        if (offBuyer > maxMutual2) continue;
                        int outRank = fs.Outside ? 0 : 1;
                        if (outRank < candidateOut || (outRank == candidateOut && offBuyer < candidateScore)) { candidateOut = outRank; candidateScore = offBuyer; candidate = fs.Node; }
                    }
                    if (candidate == null) continue;
                    if (candidateOut < bestOut || (candidateOut == bestOut && candidateScore < bestDist)) { bestOut = candidateOut; bestDist = candidateScore; best = h; bestNode = candidate; }
                }
            }
            catch (Exception e) { Log("PickBuyerForCameraDeal error: " + e.Message); }
            meetNode = bestNode;
            return best;
        }

        /// <summary>
        /// Makes the next PickJob run its sale scan at once. That scan ignores NextSell and widens
        /// the buyer search to 400 m.
        /// </summary>
        internal static void ForceSaleNow()
        {
            if (!Active) { Log("no active operation."); return; }
            _forceSale = true;
            _nextSellScan = 0f;
            int with = 0; for (int i = 0; i < Dealers.Count; i++) { var dl = Dealers[i]; if (dl.H != null && Dose.CountIn(dl.H) > 0) with++; }
            Log("F4: forcing a sale now (" + with + " dealer(s) currently holding doses). The dealer will deal to the nearest passer-by.");
        }
        /// <summary>
        /// Queues a buyer for an overdose unless their id is unreadable, already scheduled or
        /// already queued.
        /// </summary>
        private static void MaybeScheduleOverdose(Human buyer)
        {
            try
            {
                if (buyer == null) return;
                int bid = SafeId(buyer);
                if (bid == -1) return;
                if (bid == _odBuyerId || _odQueue.Contains(bid)) return;
                _odQueue.Add(bid);
            }
            catch { }
        }
        /// <summary>
        /// Two stages. A scheduled overdose fires when its time comes, or is pushed back 0.02 h
        /// (1.2 game minutes) at a time while an arrest is running; when it fires it starts an
        /// arrest for that buyer. With none scheduled, the next queued buyer gets a time
        /// OverdoseDelayMinutes (at least 0.1) from now. This happens only when no arrest is active
        /// and _odNextEligible has passed.
        /// </summary>
        private static void TickOverdose()
        {
            try
            {
                if (_odBuyerId != -1)
                {
                    if (Herd.NowHours() < _odAtHours) return;
                    if (Arrest.Active) { _odAtHours = Herd.NowHours() + 0.02f; return; }
                    int bid = _odBuyerId; _odBuyerId = -1;
                    Human b = FindBuyerById(bid);
                    // A buyer who has died or left the list is dropped without rescheduling.
                    if (b == null || !Alive(b)) { Log("scheduled overdose buyer is gone; skipping."); return; }
                    Log("OVERDOSE: " + NarcoticsPlugin.Name(b) + " overdoses in public.");
                    Arrest.Begin(b, true);
                    return;
                }
                if (_odQueue.Count == 0) return;
                if (Arrest.Active) return;
                if (Herd.NowHours() < _odNextEligible) return;
                int next = _odQueue[0]; _odQueue.RemoveAt(0);
                Human h = FindBuyerById(next);
                if (h == null || !Alive(h)) return;
                _odBuyerId = next;
                _odAtHours = Herd.NowHours() + Math.Max(NarcoticsConfig.OverdoseDelayMinutes, 0.1f) / 60f;
                Log("OVERDOSE SCHEDULED: " + NarcoticsPlugin.Name(h) + " in ~" + NarcoticsConfig.OverdoseDelayMinutes.ToString("0") + " in-game min (" + _odQueue.Count + " more queued).");
            }
            catch (Exception e) { Log("TickOverdose error: " + e.Message); }
        }

        /// <summary>
        /// After an arrest, holds off the next overdose and every dealer's next sale until
        /// OverdoseIntervalMinutes (at least 0.02 h) from now. With 30 minutes that is now + 0.5 h.
        /// </summary>
        internal static void OnArrestMade()
        {
            try
            {
                float at = Herd.NowHours() + Math.Max(0.02f, NarcoticsConfig.OverdoseIntervalMinutes / 60f);
                _odNextEligible = at;
                for (int i = 0; i < Dealers.Count; i++) { Dealer dl = Dealers[i]; if (dl != null) dl.NextSell = at; }
            }
            catch { }
        }
        /// <summary>
        /// Looks the id up only among recorded buyers, so any other citizen gives null.
        /// </summary>
        private static Human FindBuyerById(int id)
        {
            try
            {
                for (int i = 0; i < Buyers.Count; i++)
                {
                    Human b = Buyers[i];
                    if (b != null && SafeId(b) == id) return b;
                }
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Every 5 real seconds until the case is solved, re-marks each living buyer's sighting of
        /// their living dealer as notable. The key list is copied first, then each pair is looked
        /// up again.
        /// </summary>
        private static void TickReinforceSightings()
        {
            try
            {
                if (_buyerDealer.Count == 0) return;
                if (NarcCase.IsSolved()) return;
                if (Time.time < _nextSightingReinforce) return;
                _nextSightingReinforce = Time.time + 5f;
                var list = new List<int>(_buyerDealer.Keys);
                for (int i = 0; i < list.Count; i++)
                {
                    int bid = list[i];
                    Human dealer = null;
                    try { _buyerDealer.TryGetValue(bid, out dealer); } catch { }
                    if (dealer == null || !Alive(dealer)) continue;
                    Human buyer = FindBuyerById(bid);
                    if (buyer == null || !Alive(buyer)) continue;
                    NewNode anchor = null;
                    try { _buyerSpot.TryGetValue(bid, out anchor); } catch { }
                    FlagSightingNotable(buyer, dealer, anchor);
                }
            }
            catch (Exception e) { Log("TickReinforceSightings error: " + e.Message); }
        }
        /// <summary>
        /// In the witness's sightings, marks the entry for seen as a point of interest and running,
        /// stamped now. Every other entry loses both flags and is pushed just before now, so the
        /// seen person stays the most recent notable sighting.
        /// </summary>
        private static void FlagSightingNotable(Human witness, Human seen, NewNode anchorNode)
        {
            try
            {
                var ls = witness != null ? witness.lastSightings : null;
                if (ls == null || seen == null) return;
                int seenId = SafeId(seen);
                float now = Herd.NowHours();
                var keys = new List<Human>();
                try
                {
                    var e = ls.Keys.GetEnumerator();
                    while (e.MoveNext()) { Human k = e.Current; if (k != null) keys.Add(k); }
                }
                catch { }
                for (int i = 0; i < keys.Count; i++)
                {
                    Human key = keys[i];
                    try
                    {
                        Human.Sighting sg = ls[key];
                        if (sg == null) continue;
                        if (SafeId(key) == seenId) { sg.poi = true; sg.run = true; sg.time = now; }
                        else { sg.poi = false; sg.run = false; if (sg.time >= now) sg.time = now - 0.001f; }
                    }
                    catch { }
                }
            }
            catch { }
        }
        /// <summary>
        /// When the narcotics case is open and solved, stops any arrest, marks the case closed and
        /// stops the operation, then removes the cook from the world. It returns true so Tick skips
        /// the rest of that tick.
        /// </summary>
        private static bool TickCaseResolution()
        {
            try
            {
                if (!NarcCase.IsOpen) return false;
                if (!NarcCase.IsSolved()) return false;
                Log("case solved/closed - standing the operation down and wiping all drug objects.");
                // The cook is saved first because Stop's ClearState sets CookHuman to null.
                Human cookToRemove = CookHuman;
                try { Arrest.Stop(); } catch { }
                NarcCase.MarkClosed();
                Stop();
                try
                {
                    if (cookToRemove != null)
                    {
                        cookToRemove.RemoveFromWorld(true);
                        Log("cook " + NarcoticsPlugin.Name(cookToRemove) + " removed from the world (jailed) on resolution.");
                    }
                }
                catch (Exception e) { Log("cook removal failed: " + e.Message); }
                return true;
            }
            catch (Exception e) { Log("TickCaseResolution error: " + e.Message); return false; }
        }
        /// <summary>
        /// A reachable node inside the lab for h, cached in _labNode. Until one resolves the lab's
        /// anchor node is returned uncached, so a reachable node replaces it once the lab streams.
        /// </summary>
        private static NewNode LabNode(Human h)
        {
            if (Lab == null) return null;
            if (_labNode != null) return _labNode;
            NewNode n = null;
            // Asks the game for a safe teleport node inside the lab for h. Only a result from this
            // is cached.
            try { if (h != null) n = h.FindSafeTeleport(Lab, false, true); } catch { }
            if (n != null) { _labNode = n; return n; }
            try { return Lab.anchorNode; } catch { return null; }
        }
        /// <summary>
        /// Picks a random standable lab node, excluding furniture anchor nodes and the cook's
        /// current spot, so each re-roll moves the cook somewhere new. Falls back to center when
        /// the lab has no nodes, none qualify, or an exception occurs.
        /// </summary>
        private static NewNode LabPotterNode(NewNode center)
        {
            try
            {
                if (Lab == null) return center;
                var nodes = Lab.nodes;
                if (nodes == null || nodes.Count == 0) return center;

                var exclude = new HashSet<IntPtr>();
                try
                {
                    for (int i = 0; i < _labFurniture.Count; i++)
                    {
                        var cl = _labFurniture[i];
                        if (cl == null) continue;
                        try { NewNode a = cl.anchorNode; if (a != null) exclude.Add(a.Pointer); } catch { }
                        try
                        {
                            var list = cl.clusterList;
                            if (list != null) for (int j = 0; j < list.Count; j++) { var fl = list[j]; if (fl != null) { try { NewNode a = fl.anchorNode; if (a != null) exclude.Add(a.Pointer); } catch { } } }
                        }
                        catch { }
                    }
                }
                catch { }

                IntPtr currentPotter = IntPtr.Zero; try { if (_cookPotter != null) currentPotter = _cookPotter.Pointer; } catch { }
                var pool = new List<NewNode>();
                for (int i = 0; i < nodes.Count; i++)
                {
                    NewNode n = nodes[i];
                    if (n == null) continue;
                    bool blocked = false;
                    try { blocked = n.isObstacle || n.isInaccessable || n.noAccess || !n.isConnected; } catch { }
                    if (blocked) continue;
                    IntPtr ptr;
                    try { ptr = n.Pointer; } catch { continue; }
                    if (exclude.Contains(ptr)) continue;
                    if (ptr == currentPotter) continue;
                    pool.Add(n);
                }
                if (pool.Count == 0) return center;
                return pool[_rng.Next(pool.Count)];
            }
            catch { return center; }
        }
        /// <summary>
        /// Only for a dealer with no drop node. It uses a safe node in their current location, else
        /// their current node, and records that location.
        /// </summary>
        private static void EnsureDrop(Dealer dl)
        {
            try
            {
                if (dl == null || dl.Drop != null) return;
                NewGameLocation loc = null; NewNode node = null;
                try { loc = dl.H.currentGameLocation; } catch { }
                try { if (loc != null) node = dl.H.FindSafeTeleport(loc, false, true); } catch { }
                if (node == null) { try { node = dl.H.currentNode; } catch { } }
                dl.Drop = node; dl.DropLoc = loc;
            }
            catch { }
        }
        private static int LabStashCount()
        {
            PruneLabStash();
            return LabStash.Count;
        }
        private static void PruneLabStash()
        {
            try { for (int i = LabStash.Count - 1; i >= 0; i--) { if (!Dose.Alive(LabStash[i])) LabStash.RemoveAt(i); } } catch { }
        }
        /// <summary>
        /// A bin dealer's count is the cached BinDoses. A loose-drop dealer's count is their pruned
        /// Stash.
        /// </summary>
        private static int DealerStashCount(Dealer dl)
        {
            if (dl == null) return 0;
            if (dl.Container != null) return dl.BinDoses;
            PruneDealerStash(dl);
            return dl.Stash.Count;
        }
        /// <summary>
        /// Same as DealerStashCount, except that it counts the bin live instead of reading the
        /// cache.
        /// </summary>
        internal static int DropCount(Dealer dl)
        {
            if (dl == null) return 0;
            if (dl.Container != null) return Dose.CountInBin(dl.Container);
            PruneDealerStash(dl);
            return dl.Stash.Count;
        }
        private static void PruneDealerStash(Dealer dl)
        {
            try { for (int i = dl.Stash.Count - 1; i >= 0; i--) { if (!Dose.Alive(dl.Stash[i])) dl.Stash.RemoveAt(i); } } catch { }
        }
        /// <summary>
        /// Deletes every dose this code tracks in the world: lab stash, evidence doses, each
        /// dealer's bin contents and loose stash. Doses held by humans are handled by
        /// Dose.DestroyAll in Stop.
        /// </summary>
        private static void DestroyWorldDoses()
        {
            try { for (int i = 0; i < LabStash.Count; i++) { try { Interactable it = LabStash[i]; if (it != null) it.SafeDelete(true); } catch { } } } catch { }
            LabStash.Clear();
            try { for (int i = 0; i < _labDiscoveryDoses.Count; i++) { try { Interactable it = _labDiscoveryDoses[i]; if (it != null) it.SafeDelete(true); } catch { } } } catch { }
            _labDiscoveryDoses.Clear();
            try
            {
                for (int i = 0; i < Dealers.Count; i++)
                {
                    Dealer dl = Dealers[i];
                    if (dl.Container != null) { try { Dose.ClearBin(dl.Container); } catch { } dl.BinDoses = 0; }
                    for (int j = 0; j < dl.Stash.Count; j++) { try { Interactable it = dl.Stash[j]; if (it != null) it.SafeDelete(true); } catch { } }
                    dl.Stash.Clear();
                }
            }
            catch { }
        }

        /// <summary>
        /// Role label by first match, checked in the order cook, distributor, dealer, buyer.
        /// Returns "-" when inactive, unmatched or on any failure.
        /// </summary>
        internal static string RoleOf(Human h)
        {
            try
            {
                if (!Active || h == null) return "-";
                if (CookHuman != null && h.humanID == CookHuman.humanID) return "COOK";
                for (int i = 0; i < Distributors.Count; i++) { var d = Distributors[i]; if (d.H != null && d.H.humanID == h.humanID) return "DISTRIBUTOR"; }
                for (int i = 0; i < Dealers.Count; i++) { var d = Dealers[i]; if (d.H != null && d.H.humanID == h.humanID) return "DEALER"; }
                for (int i = 0; i < Buyers.Count; i++) { var b = Buyers[i]; if (b != null && b.humanID == h.humanID) return "BUYER"; }
            }
            catch { }
            return "-";
        }
        /// <summary>
        /// The running job and mover's name, "waiting" when no job runs, "inactive" or "?"
        /// otherwise.
        /// </summary>
        internal static string StateLabel
        {
            get
            {
                try
                {
                    if (!Active) return "inactive";
                    if (_job != Job.None && _mover != null) return _job + " " + NarcoticsPlugin.Name(_mover);
                    return "waiting";
                }
                catch { return "?"; }
            }
        }
        /// <summary>
        /// Lines for an on-screen roster: each crew member's dose count, distance and current job
        /// marker. At most six buyers are listed, after a total line. Empty when inactive.
        /// </summary>
        internal static List<string> RosterLines()
        {
            var lines = new List<string>();
            try
            {
                if (!Active) return lines;
                NewNode labA = LabAnchor();
                lines.Add("COOK        " + NarcoticsPlugin.Name(CookHuman) + "   x" + Dose.CountIn(CookHuman) + LineDist(CookHuman, labA) + "   [" + StateLabel + "]");
                lines.Add("LAB STASH   x" + LabStashCount());
                for (int i = 0; i < Distributors.Count; i++)
                {
                    Dist d = Distributors[i];
                    if (d.H == null) continue;
                    lines.Add("DISTRIBUTOR " + NarcoticsPlugin.Name(d.H) + "   x" + Dose.CountIn(d.H) + (d.Collected ? " (done)" : "") + LineDist(d.H, null) + Mark(d.H));
                }
                for (int i = 0; i < Dealers.Count; i++)
                {
                    Dealer dl = Dealers[i];
                    if (dl.H == null) continue;
                    lines.Add("DEALER      " + NarcoticsPlugin.Name(dl.H) + "   x" + Dose.CountIn(dl.H) + "   drop:" + DealerStashCount(dl) + LineDist(dl.H, dl.Drop) + Mark(dl.H));
                }
                if (Buyers.Count > 0)
                {
                    lines.Add("BUYERS      x" + Buyers.Count + " (hold doses)");
                    for (int i = 0; i < Buyers.Count && i < 6; i++)
                    {
                        Human b = Buyers[i];
                        if (b == null) continue;
                        lines.Add("  buyer     " + NarcoticsPlugin.Name(b) + "   x" + Dose.CountIn(b) + Mark(b));
                    }
                }
            }
            catch { }
            return lines;
        }
        private static string Mark(Human h)
        {
            try { if (_mover != null && h != null && _mover.humanID == h.humanID) return "  <= " + _job; } catch { }
            return "";
        }

        /// <summary>
        /// For the current mover the distance shown is to _targetNode; for everyone else it is to
        /// the fallback node. The text is empty when no distance is available.
        /// </summary>
        private static string LineDist(Human h, NewNode fallback)
        {
            try
            {
                NewNode node = (_mover != null && h != null && _mover.humanID == h.humanID) ? _targetNode : fallback;
                float d = DistM(h, node);
                return (node != null && d >= 0f) ? ("   " + d.ToString("0") + "m") : "";
            }
            catch { return ""; }
        }
        /// <summary>
        /// Metres between h's current node and node, or -1 when either is missing.
        /// </summary>
        private static float DistM(Human h, NewNode node)
        {
            try
            {
                NewNode hn = h != null ? h.currentNode : null;
                if (hn != null && node != null) return Vector3.Distance(hn.position, node.position);
            }
            catch { }
            return -1f;
        }
        private static NewNode LabAnchor()
        {
            try { return Lab != null ? Lab.anchorNode : null; } catch { return null; }
        }
        /// <summary>
        /// The cook, distributors and dealers, without buyers.
        /// </summary>
        internal static List<Human> InvolvedNPCs()
        {
            var list = new List<Human>();
            try
            {
                if (CookHuman != null) list.Add(CookHuman);
                for (int i = 0; i < Distributors.Count; i++) if (Distributors[i].H != null) list.Add(Distributors[i].H);
                for (int i = 0; i < Dealers.Count; i++) if (Dealers[i].H != null) list.Add(Dealers[i].H);
            }
            catch { }
            return list;
        }
        internal static void Status()
        {
            if (!Active) { Log("STATUS: no active operation."); return; }
            Log("STATUS: cook=" + NarcoticsPlugin.Name(CookHuman) + " lab=" + Cook.LName(Lab) +
                " cookDoses=" + Dose.CountIn(CookHuman) +
                " labStash=" + LabStashCount() + " job=" + _job +
                " dists=" + Distributors.Count + " dealers=" + Dealers.Count);
        }

        internal static NewGameLocation LabLoc { get { return Lab; } }
        /// <summary>
        /// Index of the lab in the city's game-location directory as a string, matched by native
        /// pointer. Null when there is no lab or no match.
        /// </summary>
        internal static string LabDirIndex()
        {
            try
            {
                var dir = CityData.Instance != null ? CityData.Instance.gameLocationDirectory : null;
                if (dir == null || Lab == null) return null;
                IntPtr lp = IntPtr.Zero; try { lp = Lab.Pointer; } catch { }
                for (int i = 0; i < dir.Count; i++)
                {
                    NewGameLocation g = dir[i]; if (g == null) continue;
                    IntPtr gp = IntPtr.Zero; try { gp = g.Pointer; } catch { }
                    if (gp == lp) return i.ToString();
                }
            }
            catch { }
            return null;
        }
        internal static bool CookRestrained()
        {
            try { Human c = CookHuman; return c != null && c.ai != null && c.ai.restrained; } catch { return false; }
        }

        /// <summary>
        /// Random living citizen who is not the player, not homeless, has a home and a job, and is
        /// not an enforcer. A failed read of home skips the citizen, while failed reads of the
        /// other checks leave them eligible.
        /// </summary>
        private static Human PickCook()
        {
            try
            {
                CityData cd = CityData.Instance;
                var dir = cd != null ? cd.citizenDirectory : null;
                if (dir == null) return null;
                int pid = PlayerId();
                var pool = new List<Human>();
                for (int i = 0; i < dir.Count; i++)
                {
                    Human h = null;
                    try { h = dir[i]; } catch { }
                    if (h == null) continue;
                    try { if (h.humanID == pid) continue; } catch { }
                    try { if (h.isHomeless) continue; } catch { }
                    try { if (h.home == null) continue; } catch { continue; }
                    try { if (h.job == null) continue; } catch { }
                    try { if (IsEnforcer(h.humanID)) continue; } catch { }
                    if (Alive(h)) pool.Add(h);
                }
                Log("cook pool: " + pool.Count + " housed, employed citizens.");
                if (pool.Count == 0) return null;
                return pool[_rng.Next(pool.Count)];
            }
            catch (Exception e) { Log("PickCook error: " + e.Message); return null; }
        }
        /// <summary>
        /// Draws n living homeless who are not already used, at random.
        /// </summary>
        private static List<Human> SelectHomeless(int n, HashSet<int> used)
        {
            var r = new List<Human>();
            try
            {
                CityData cd = CityData.Instance;
                var dir = cd != null ? cd.homelessDirectory : null;
                if (dir == null) { Log("no homelessDirectory; can't pick dealers."); return r; }
                var pool = new List<Human>();
                for (int i = 0; i < dir.Count; i++)
                {
                    Human h = null;
                    try { h = dir[i]; } catch { }
                    if (h == null || !Alive(h) || used.Contains(SafeId(h))) continue;
                    pool.Add(h);
                }
                Log("homeless pool: " + pool.Count + " available.");
                Draw(pool, n, used, r);
            }
            catch (Exception e) { Log("SelectHomeless error: " + e.Message); }
            return r;
        }

        /// <summary>
        /// Draws n living, housed, non-enforcer citizens, excluding the player and anyone already
        /// used.
        /// </summary>
        private static List<Human> SelectCitizens(int n, HashSet<int> used)
        {
            var r = new List<Human>();
            try
            {
                CityData cd = CityData.Instance;
                var dir = cd != null ? cd.citizenDirectory : null;
                if (dir == null) return r;
                int pid = PlayerId();
                var cand = new List<Human>();
                for (int i = 0; i < dir.Count; i++)
                {
                    Human h = null;
                    try { h = dir[i]; } catch { }
                    if (h == null || !Alive(h)) continue;
                    int id = SafeId(h);
                    if (id == pid || used.Contains(id)) continue;
                    try { if (h.isHomeless) continue; } catch { }
                    if (IsEnforcer(id)) continue;
                    cand.Add(h);
                }
                Log("citizen pool: " + cand.Count + " available.");
                Draw(cand, n, used, r);
            }
            catch (Exception e) { Log("SelectCitizens error: " + e.Message); }
            return r;
        }
        /// <summary>
        /// Draws without replacement: each pick is removed from pool and its id added to used. The
        /// draw stops early when pool runs out, so result may hold fewer than n.
        /// </summary>
        private static void Draw(List<Human> pool, int n, HashSet<int> used, List<Human> result)
        {
            for (int i = 0; i < n && pool.Count > 0; i++)
            {
                int k = _rng.Next(pool.Count);
                Human h = pool[k];
                pool.RemoveAt(k);
                result.Add(h);
                try { used.Add(h.humanID); } catch { }
            }
        }

        private static int PlayerId()
        {
            try { if (Player.Instance != null) return Player.Instance.humanID; } catch { }
            return -1;
        }
        private static int SafeId(Human h) { try { return h.humanID; } catch { return -1; } }
        /// <summary>
        /// A human whose isDead cannot be read counts as alive. Null counts as dead.
        /// </summary>
        private static bool Alive(Human h)
        {
            if (h == null) return false;
            try { return !h.isDead; } catch { return true; }
        }
        private static string JobName(Human h)
        {
            try { return h.job != null ? h.job.name : "-"; } catch { return "?"; }
        }
        /// <summary>
        /// Every message from this class carries the "[Narcotics][op]" prefix in the plugin log.
        /// </summary>
        private static void Log(string m) { NarcoticsPlugin.Log.LogInfo("[Narcotics][op] " + m); }
    }
}
