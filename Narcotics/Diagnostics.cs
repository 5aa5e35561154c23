/*
 * Debug toolkit that logs game state and moves the player around, so every mod state can be
 * reached and checked without playing up to it. Register injects the NarcoticsHotkey component
 * into the Il2Cpp runtime and hangs it on a hidden, persistent GameObject, and the other methods
 * are the actions those keys trigger. Almost every game read sits in its own try/catch, so an
 * unreadable field shows up as "?" or -1 in the log and the rest of the report still prints. Three
 * static fields keep state between calls: two cycling indices for NPC and dead-drop teleports, and
 * a banner deadline that Announce sets and TickBannerRestore clears each frame.
 */
namespace Narcotics;

using System;
using HarmonyLib;
using UnityEngine;
using BepInEx.Logging;
using Il2CppInterop.Runtime.Injection;

// Key-driven debug toolkit so we never need to grind in-game to reach every state.
internal static class Diagnostics
{
    /// <summary>
    /// Index of the next entry in Operation.InvolvedNPCs to teleport to. It lasts between key
    /// presses and is reset to 0 when the list has shrunk below it.
    /// </summary>
    private static int _npcCycle = 0;
    /// <summary>
    /// Index of the next dealer to visit, within the filtered list of dealers that have a dead
    /// drop. It is rebuilt on each press and reset to 0 when out of range.
    /// </summary>
    private static int _dropCycle = 0;

    /// <summary>
    /// The type has to be registered with ClassInjector before AddComponent, because Unity can only
    /// attach an injected type once it exists in the Il2Cpp runtime. Any failure here is logged as
    /// a warning, and no hotkey host is created.
    /// </summary>
    internal static void Register()
    {
        try
        {
            ClassInjector.RegisterTypeInIl2Cpp<NarcoticsHotkey>();
            var go = new GameObject("Narcotics_Debug");
            // DontDestroyOnLoad keeps the host alive across scene loads. HideAndDontSave keeps it
            // out of the hierarchy and out of saved scenes.
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.hideFlags = HideFlags.HideAndDontSave;
            go.AddComponent<NarcoticsHotkey>();
            // This only reports the key bindings read from NarcoticsConfig. Nothing here checks or
            // enables them.
            NarcoticsPlugin.Log.LogInfo($"[Narcotics] Debug hotkeys (need [Debug] EnableDebugKeys): " +
                $"{NarcoticsConfig.KeyTeleportNPC}=teleport to next NPC, {NarcoticsConfig.KeyDropTeleport}=teleport to next dead drop, " +
                $"{NarcoticsConfig.KeyForceSale}=force a sale, {NarcoticsConfig.KeyStartOp}=start op, " +
                $"{NarcoticsConfig.KeyStopOp}=stop op, {NarcoticsConfig.KeyGodMode}=god mode, " +
                $"{NarcoticsConfig.KeyOverdose}=overdose nearest NPC, {NarcoticsConfig.KeyArrestTeleport}=teleport to subject, " +
                $"{NarcoticsConfig.KeyLogPanel}=log panel, {NarcoticsConfig.KeyTeleportLab}=to lab, {NarcoticsConfig.KeyDressLab}=dress lab, " +
                $"{NarcoticsConfig.KeyTimeBoost}=fast-forward, {NarcoticsConfig.KeyUnlockComputer}=log into the computer you're using (skip password), " +
                $"{NarcoticsConfig.KeySpawnFurniture}=spawn lab furniture in your room (test), {NarcoticsConfig.KeyDump}=substrate dump.");
        }
        catch (Exception ex) { NarcoticsPlugin.Log.LogWarning($"[Narcotics] hotkey register failed: {ex.Message}"); }
    }

    // Log every survivable-state candidate so flags can be pinned down with real names.
    internal static void DumpSubstrate()
    {
        var L = NarcoticsPlugin.Log;
        L.LogInfo("[Narcotics] ===== SUBSTRATE DUMP =====");
        try
        {
            // The city section has its own try, so a failure here is logged and the preset and
            // furniture sections still run.
            var cd = CityData.Instance;
            if (cd != null)
            {
                // -1 means the directory was null or reading it threw. Each count is read in its
                // own try, so one bad directory does not blank the others.
                int hl = -1, cit = -1, adr = -1, homed = -1;
                try { hl = cd.homelessDirectory != null ? cd.homelessDirectory.Count : -1; } catch { }
                try { cit = cd.citizenDirectory != null ? cd.citizenDirectory.Count : -1; } catch { }
                try { homed = cd.homedDirectory != null ? cd.homedDirectory.Count : -1; } catch { }
                try { adr = cd.addressDirectory != null ? cd.addressDirectory.Count : -1; } catch { }
                L.LogInfo($"[Narcotics]  homeless={hl}  homed={homed}  citizens={cit}  addresses={adr}");
            }
            else L.LogInfo("[Narcotics]  CityData.Instance null (load a game first)");
        }
        catch (Exception e) { L.LogWarning($"[Narcotics]  city dump error: {e.Message}"); }

        L.LogInfo("[Narcotics]  --- drug-ish item presets (name scan) ---");
        // logAll makes the preset scan log every drug-ish name it matches.
        DrugItem.FindBasePreset(logAll: true); // logs matches itself

        L.LogInfo("[Narcotics]  --- lab-reading furniture clusters (name scan) ---");
        try
        {
            var t = Toolbox.Instance;
            if (t != null && t.allFurnitureClusters != null)
            {
                int all = 0, shown = 0;
                // all counts every entry, including null or unnamed clusters. shown counts only
                // clusters whose name matches.
                foreach (var fc in t.allFurnitureClusters)
                {
                    all++;
                    string n = null;
                    try { n = fc != null ? fc.name : null; } catch { }
                    if (string.IsNullOrEmpty(n)) continue;
                    string l = n.ToLowerInvariant();
                    // The match is a substring test on the lowercased name, and each cluster is
                    // counted at most once. For example, "KitchenCounter" becomes
                    // "kitchencounter", matches "kitchen" first, and adds 1 to shown.
                    if (l.Contains("lab") || l.Contains("chem") || l.Contains("kitchen") || l.Contains("industr") ||
                        l.Contains("medic") || l.Contains("counter") || l.Contains("workbench") || l.Contains("bench") ||
                        l.Contains("equip") || l.Contains("machine") || l.Contains("cook") || l.Contains("science"))
                    { shown++; L.LogInfo($"[Narcotics]    cluster: '{n}'"); }
                }
                L.LogInfo($"[Narcotics]  furniture clusters: {all} total, {shown} lab-ish");
            }
            else L.LogInfo("[Narcotics]  Toolbox.allFurnitureClusters null");
        }
        catch (Exception e) { L.LogWarning($"[Narcotics]  furniture dump error: {e.Message}"); }
        L.LogInfo("[Narcotics] ===== END DUMP =====");
    }

    // Verify the drug item: create the drug preset, put a physical dose in the player's
    // inventory and also place a loose dose near the player.
    internal static void DrugSmokeTest()
    {
        var L = NarcoticsPlugin.Log;
        L.LogInfo("[Narcotics] ===== DRUG SMOKE TEST =====");
        try
        {
            // A null drug stops the test before anything is put in the player's inventory.
            var drug = DrugItem.CreateDrug("NarcMysteryDrugA", "Mystery Drug A", forceBase: null);
            if (drug == null) { L.LogWarning("[Narcotics]  drug create FAILED (see [item] logs; run the substrate dump for item names)"); return; }
            var pl = Player.Instance;
            if (pl != null)
            {
                // The OK/FAILED label depends only on whether Create returned non-null. CountIn
                // then reports the total the player now carries, including any doses held before.
                var addedToHands = Dose.Create(pl);
                L.LogInfo($"[Narcotics]  created a physical dose in your inventory: {(addedToHands != null ? "OK" : "FAILED")} (you now hold x{Dose.CountIn(pl)}). Open your inventory to confirm 'Mystery Drug A'.");
                try
                {
                    // The loose dose goes through its own try, so a placement failure does not
                    // hide the inventory result already logged.
                    var loose = DrugItem.SpawnDoseAtActor(drug, pl, null);
                    L.LogInfo($"[Narcotics]  also placed a loose dose near you: name='{(loose != null ? SafeItemName(loose) : "<null>")}'.");
                }
                catch (Exception e) { L.LogWarning($"[Narcotics]  dose placement error: {e.Message}"); }
            }
            else L.LogInfo("[Narcotics]  Player.Instance null");
        }
        catch (Exception e) { L.LogWarning($"[Narcotics]  drug smoke test error: {e}"); }
        L.LogInfo("[Narcotics] ===== END DRUG SMOKE TEST =====");
    }

    // Verify the case presentation: build a custom Case directly, make sure it is in
    // activeCases, set it active, refresh the board and fire the banner.
    internal static void CaseSmokeTest()
    {
        var L = NarcoticsPlugin.Log;
        L.LogInfo("[Narcotics] ===== CASE SMOKE TEST (direct construct, no popup) =====");
        try
        {
            var cp = CasePanelController.Instance;
            if (cp == null) { L.LogWarning("[Narcotics]  CasePanelController.Instance null (load a game)"); return; }
            // The count is read before and after the constructor to learn whether constructing a
            // Case adds it to activeCases by itself. -1 means the list was null or unreadable.
            int before = -1; try { before = cp.activeCases != null ? cp.activeCases.Count : -1; } catch { }
            var cs = new Case("New Drug on the Street", Case.CaseType.Crime, Case.CaseStatus.Active);
            int afterCtor = -1; try { afterCtor = cp.activeCases != null ? cp.activeCases.Count : -1; } catch { }
            bool ctorAdded = false; try { ctorAdded = cp.activeCases != null && cp.activeCases.Contains(cs); } catch { }
            L.LogInfo($"[Narcotics]  activeCases before={before} afterCtor={afterCtor} ctorSelfRegistered={ctorAdded}");
            // The case is added by hand only when the constructor did not register it, which keeps
            // it from appearing twice in activeCases.
            if (!ctorAdded) { try { cp.activeCases.Add(cs); L.LogInfo("[Narcotics]  manually added case to activeCases"); } catch (Exception e2) { L.LogWarning($"[Narcotics]  activeCases.Add failed: {e2.Message}"); } }
            // Each board step is guarded on its own, so a failing call does not skip the later
            // ones. The case is made active first, then the buttons and controls are refreshed.
            try { cp.SetActiveCase(cs); } catch (Exception e) { L.LogWarning($"[Narcotics]  SetActiveCase failed: {e.Message}"); }
            try { cp.UpdateCaseButtonsActive(); } catch (Exception e) { L.LogWarning($"[Narcotics]  UpdateCaseButtonsActive failed: {e.Message}"); }
            try { cp.UpdateCaseControls(); } catch (Exception e) { L.LogWarning($"[Narcotics]  UpdateCaseControls failed: {e.Message}"); }
            int after = -1; try { after = cp.activeCases != null ? cp.activeCases.Count : -1; } catch { }
            L.LogInfo($"[Narcotics]  built custom case type={SafeType(cs)} status={SafeStatus(cs)}; activeCases now {after}. Check the board (should appear with NO popup).");
            // The banner fires last, after the board has been updated.
            Announce("NEW NARCOTICS CASE");
        }
        catch (Exception e) { L.LogWarning($"[Narcotics]  case smoke test error: {e}"); }
        L.LogInfo("[Narcotics] ===== END CASE SMOKE TEST =====");
    }

    // Fire the game's own big case-notify banner with our own text: the banner text is
    // overridden through Patch_Strings_Get.BannerOverride for about two seconds.
    internal static void Announce(string message)
    {
        var L = NarcoticsPlugin.Log;
        try
        {
            var ic = InterfaceController.Instance;
            if (ic == null) { L.LogWarning("[Narcotics]  Announce: InterfaceController.Instance null"); return; }
            // The override is set before NewMurderCaseDisplay, so it is already in place when the
            // banner reads its text.
            Patch_Strings_Get.BannerOverride = message;
            // Time.time runs on scaled game time. For example, firing at Time.time 100.5 sets the
            // deadline to 102.5, and TickBannerRestore clears the override on the first frame at
            // or after that.
            _bannerRestoreAt = UnityEngine.Time.time + 2.0f;
            ic.NewMurderCaseDisplay();
            L.LogInfo($"[Narcotics]  fired big banner with text '{message}'");
        }
        catch (Exception e)
        {
            // On failure the override is cleared at once. The deadline may stay set, but
            // TickBannerRestore only sets the override to null again, so that is harmless.
            Patch_Strings_Get.BannerOverride = null;
            L.LogWarning($"[Narcotics]  Announce error: {e}");
        }
    }

    // Call once per frame (NarcoticsHotkey.Update): end the banner text override once
    // its time is up.
    internal static void TickBannerRestore()
    {
        // A negative deadline means nothing is pending. This makes the per-frame call a single
        // comparison.
        if (_bannerRestoreAt < 0f) return;
        try
        {
            // Until the deadline passes, the override stays active. Once it passes, the override
            // is removed and the sentinel is restored, so later frames exit early.
            if (UnityEngine.Time.time < _bannerRestoreAt) return;
            Patch_Strings_Get.BannerOverride = null;
            _bannerRestoreAt = -1f;
        }
        catch { _bannerRestoreAt = -1f; /* Time/static access shape unknown - the banner will clear on its own */ }
    }

    // Log every ACTIVE murder/kidnap case, killer + victim clearly labelled, all guarded
    // and never throwing. murderer == the KIDNAPPER (the game reuses its "murder"
    // engine for kidnap/sniper).
    internal static void RevealMurder()
    {
        var L = NarcoticsPlugin.Log;
        try
        {
            var mc = MurderController.Instance;
            if (mc == null) { L.LogInfo("[Narcotics][case] no MurderController (load a game first)."); return; }
            // n becomes 0 when the list is null or its Count cannot be read. This sends the method
            // to the "none right now" message.
            var active = mc.activeMurders;
            int n = 0;
            try { n = active != null ? active.Count : 0; } catch { }
            MurderController.Murder cur = null;
            // The current murder is used only to tag the matching entry as [current].
            try { cur = mc.GetCurrentMurder(); } catch { }
            L.LogInfo($"[Narcotics][case] ===== ACTIVE CASES (activeMurders={n}; narcoticsCaseActive={Operation.Active}) =====");
            if (n == 0) { L.LogInfo("[Narcotics][case]  none right now - no active murder/sniper/kidnapping (wait for one, or it was solved)."); return; }
            for (int k = 0; k < n; k++)
            {
                MurderController.Murder mu = null;
                try { mu = active[k]; } catch { }
                if (mu == null) continue;
                string caseType = "?";
                try { var preset = mu.preset; if (preset != null) caseType = preset.caseType.ToString(); } catch { }
                string state = "?";
                try { state = mu.state.ToString(); } catch { }
                bool isCur = false;
                // Entries are matched by native Pointer, not by managed reference, because
                // separate Il2Cpp wrapper objects can stand for the same native object.
                try { isCur = cur != null && mu.Pointer == cur.Pointer; } catch { }
                L.LogInfo($"[Narcotics][case] --- case {k}: {caseType.ToUpperInvariant()}  state={state}{(isCur ? "  [current]" : "")} ---");
                Human killer = null, victim = null;
                try { killer = mu.murderer; } catch { }
                try { victim = mu.victim; } catch { }
                // The label reads KIDNAPPER only when the enum text is exactly "kidnap"
                // (case-sensitive). Every other type, including "?", is labelled PERPETRATOR.
                L.LogInfo($"[Narcotics][case]   {(caseType == "kidnap" ? "KIDNAPPER" : "PERPETRATOR")}: {WhoAddr(killer)}");
                L.LogInfo($"[Narcotics][case]   VICTIM:     {WhoAddr(victim)}");
                string sceneLoc = "?";
                try { if (mu.location != null) sceneLoc = mu.location.name; } catch { }
                L.LogInfo($"[Narcotics][case]   scene/held-at (Murder.location): {sceneLoc}");
                string weapon = "?";
                try { if (mu.weapon != null) weapon = mu.weapon.presetName; } catch { }
                L.LogInfo($"[Narcotics][case]   WEAPON: {weapon}");
                // These site, ransom and address fields are read and logged only for kidnap cases.
                if (caseType == "kidnap")
                {
                    // Each -1 default stays in place if its read fails. LocNameById turns negative
                    // ids into "-".
                    bool kp = false; int vsite = -1, rsite = -1, aid = -1, ransom = -1; bool vstr = false;
                    try { kp = mu.kidnapKillPhase; } catch { }
                    try { vsite = mu.victimSiteID; } catch { }
                    try { vstr = mu.victimSiteIsStreet; } catch { }
                    try { rsite = mu.ransomSiteID; } catch { }
                    try { ransom = mu.ransomAmount; } catch { }
                    try { aid = mu.addressID; } catch { }
                    L.LogInfo($"[Narcotics][case]   KIDNAP: kidnapKillPhase={kp}  victimSiteID={vsite}(street={vstr})->{LocNameById(vsite)}  ransomSiteID={rsite}->{LocNameById(rsite)}  ransom={ransom}  addressID={aid}->{LocNameById(aid)}");
                }
            }
            L.LogInfo("[Narcotics][case] ===== END =====");
        }
        catch (Exception e) { L.LogWarning($"[Narcotics][case] reveal error: {e.Message}"); }
    }

    // "Name #id [home: ...] [work: ...]" for a potential kidnap/murder party.
    private static string WhoAddr(Human h)
    {
        // Produces text such as "Name #42 (DEAD)  home: Flat 3  work: Employer @ Street". work
        // stays "-" without a job or employer, and each employer part falls back to "?" when
        // unreadable.
        if (h == null) return "<none>";
        string n = "?"; int id = -1; bool dead = false;
        try { n = h.citizenName; } catch { }
        try { id = h.humanID; } catch { }
        try { dead = h.isDead; } catch { }
        string home = "?", work = "-";
        try { if (h.home != null) home = h.home.name; } catch { }
        try
        {
            var job = h.job;
            if (job != null) { var emp = job.employer; if (emp != null) { string employerName = "?", employerAddress = "?"; try { employerName = emp.name; } catch { } try { if (emp.address != null) employerAddress = emp.address.name; } catch { } work = employerName + " @ " + employerAddress; } }
        }
        catch { }
        return $"{n} #{id}{(dead ? " (DEAD)" : "")}  home: {home}  work: {work}";
    }

    // Location / address name by ID (the game's directories) - resolves the kidnap
    // case's victimSiteID / ransomSiteID / addressID, which are plain ints, to real names.
    private static string LocNameById(int id)
    {
        try
        {
            // Negative ids return "-", and a missing CityData returns "?". Both happen before any
            // directory is touched.
            if (id < 0) return "-";
            var cd = CityData.Instance;
            if (cd == null) return "?";
            // The game location directory is tried first and wins whenever it has a non-null entry
            // at that index. For example, id 5 with ten game locations returns location 5's name,
            // and the address directory is only consulted when that lookup misses or throws.
            try { var gld = cd.gameLocationDirectory; if (gld != null && id < gld.Count) { var gl = gld[id]; if (gl != null) return gl.name; } } catch { }
            try { var ad = cd.addressDirectory; if (ad != null && id < ad.Count) { var a = ad[id]; if (a != null) return a.name; } } catch { }
            return "?";
        }
        catch { return "?"; }
    }

    // Teleport the player to the first City Hall location that has a reachable node.
    internal static void TeleportToCityHall()
    {
        var L = NarcoticsPlugin.Log;
        try
        {
            var cd = CityData.Instance;
            var p = Player.Instance;
            if (cd == null || p == null) { L.LogInfo("[Narcotics][cityhall] no city/player."); return; }
            var locs = cd.gameLocationDirectory;
            if (locs == null) { L.LogInfo("[Narcotics][cityhall] no location directory."); return; }
            // This is a linear scan that matches any location name containing "City Hall",
            // ignoring case. The first match that yields a node wins.
            for (int i = 0; i < locs.Count; i++)
            {
                var gl = locs[i];
                if (gl == null) continue;
                string nm = null;
                try { nm = gl.name; } catch { }
                if (string.IsNullOrEmpty(nm) || nm.IndexOf("City Hall", StringComparison.OrdinalIgnoreCase) < 0) continue;
                NewNode node = null;
                // The node is chosen through a fallback chain: a safe teleport node, then the
                // location's anchor node, then its first node. If all three are null, the scan
                // moves on to the next matching location.
                try { node = p.FindSafeTeleport(gl, false, true); } catch { }
                if (node == null) { try { node = gl.anchorNode; } catch { } }
                if (node == null) { try { var nodes = gl.nodes; if (nodes != null && nodes.Count > 0) node = nodes[0]; } catch { } }
                if (node != null)
                {
                    // The method returns right after the first successful teleport, so later City
                    // Hall entries are never tried.
                    p.Teleport(node, null, true, false, true);
                    L.LogInfo($"[Narcotics][cityhall] teleported to {nm}.");
                    return;
                }
            }
            L.LogInfo("[Narcotics][cityhall] found City Hall but no reachable node.");
        }
        catch (Exception e) { L.LogWarning($"[Narcotics][cityhall] teleport error: {e.Message}"); }
    }

    /// <summary>
    /// This needs an active operation with a lab location. Only FindSafeTeleport is used, with no
    /// anchor or node fallback. After teleporting it logs the lab name and the operation status.
    /// </summary>
    internal static void TeleportToLab()
    {
        var L = NarcoticsPlugin.Log;
        try
        {
            if (!Operation.Active || Operation.LabLoc == null) { L.LogWarning("[Narcotics]  no active lab (press Start first)"); return; }
            var pl = Player.Instance;
            if (pl == null) return;
            NewNode n = null;
            try { n = pl.FindSafeTeleport(Operation.LabLoc, false, true); } catch { }
            if (n == null) { L.LogWarning("[Narcotics]  no safe teleport node at the lab"); return; }
            pl.Teleport(n, null, true, false, true);
            L.LogInfo($"[Narcotics]  teleported to lab {Cook.LName(Operation.LabLoc)}");
            Operation.Status();
        }
        catch (Exception e) { L.LogWarning($"[Narcotics]  TeleportToLab error: {e.Message}"); }
    }

    // Log into the computer the player is using (player-controlled), as its owner or
    // else as the player, bypassing the password.
    internal static void UnlockActiveComputer()
    {
        var L = NarcoticsPlugin.Log;
        try
        {
            // This scans every loaded ComputerController, but only those flagged playerControlled
            // are logged into.
            var found = UnityEngine.Object.FindObjectsOfType<ComputerController>();
            if (found == null || found.Length == 0) { L.LogWarning("[Narcotics]  no computer in the loaded scene (sit at one first)."); return; }
            int accounts = 0;
            for (int i = 0; i < found.Length; i++)
            {
                var cc = found[i];
                if (cc == null) continue;
                bool pc = false; try { pc = cc.playerControlled; } catch { }
                if (!pc) continue;
                Human owner = null;
                // The login account is the owner of the computer's interactable, falling back to
                // the player when there is none.
                try { owner = cc.ic != null ? cc.ic.belongsTo : null; } catch { }
                if (owner == null) { try { owner = Player.Instance; } catch { } }
                if (owner == null) { L.LogWarning("[Narcotics]  computer has no owner account to log in as."); continue; }
                // accounts counts successful logins. It can exceed one if several computers report
                // playerControlled, and it stays 0 when none do or every SetLoggedIn throws.
                try { cc.SetLoggedIn(owner); accounts++; L.LogInfo($"[Narcotics]  logged into the computer as {NarcoticsPlugin.Name(owner)} - password bypassed. Open the Surveillance app."); }
                catch (Exception e) { L.LogWarning($"[Narcotics]  SetLoggedIn failed: {e.Message}"); }
            }
            if (accounts == 0) L.LogWarning("[Narcotics]  you aren't using a computer right now - sit at one (the login screen), then press the key.");
        }
        catch (Exception e) { L.LogWarning($"[Narcotics]  UnlockActiveComputer error: {e.Message}"); }
    }

    // Dump every active case's resolveQuestions with the exact "correct" strings, to
    // confirm at runtime which answer strings are accepted.
    internal static void DumpResolveQuestions()
    {
        var L = NarcoticsPlugin.Log;
        try
        {
            var cp = CasePanelController.Instance;
            var cs = cp != null ? cp.activeCases : null;
            // A null panel, null list or empty list all give the same warning.
            if (cs == null || cs.Count == 0) { L.LogWarning("[Narcotics]  no active cases to dump"); return; }
            for (int k = 0; k < cs.Count; k++)
            {
                var c = cs[k];
                if (c == null) continue;
                string ct = "?"; try { ct = c.caseType.ToString(); } catch { }
                string nm = "?"; try { nm = c.name; } catch { }
                var qs = c.resolveQuestions;
                L.LogInfo($"[Narcotics][dump] CASE '{nm}' type={ct} questions={(qs != null ? qs.Count : 0)}");
                if (qs == null) continue;
                for (int i = 0; i < qs.Count; i++)
                {
                    var q = qs[i]; if (q == null) continue;
                    // Unreadable names and types show as "?". The answer and input fields default
                    // to empty strings.
                    string questionName = "?", inpt = "?", corr = "", valIn = "", inputEv = ""; 
                    try { questionName = q.name; } catch { }
                    try { inpt = q.inputType.ToString(); } catch { }
                    // The correct answers are joined with "|". For example, ["Alley", "Dock"]
                    // becomes "Alley|Dock". A failure partway through keeps whatever was joined so
                    // far.
                    try { if (q.correctAnswers != null) for (int j = 0; j < q.correctAnswers.Count; j++) corr += (j > 0 ? "|" : "") + q.correctAnswers[j]; } catch { }
                    try { valIn = q.input; } catch { }
                    try { inputEv = q.inputtedEvidence; } catch { }
                    bool opt = false; try { opt = q.isOptional; } catch { }
                    L.LogInfo($"[Narcotics][dump]   q{i}: input={inpt} opt={opt} name='{questionName}' correct='{corr}' input='{valIn}' inputEv='{inputEv}'");
                }
            }
        }
        catch (Exception e) { L.LogWarning($"[Narcotics]  DumpResolveQuestions error: {e.Message}"); }
    }

    // Teleport the player onto any Human via its current node (else a safe node in its location).
    internal static bool TeleportOnto(Human target)
    {
        try
        {
            var pl = Player.Instance;
            // This returns false for a null player or target, when no node is found, or on any
            // exception. It returns true only after Teleport has returned.
            if (pl == null || target == null) return false;
            NewNode n = null;
            try { n = target.currentNode; } catch { }
            // The safe-node search in the target's current location is used only when the target
            // has no current node.
            if (n == null) { try { n = pl.FindSafeTeleport(target.currentGameLocation, false, true); } catch { } }
            if (n == null) return false;
            pl.Teleport(n, null, true, false, true);
            return true;
        }
        catch { return false; }
    }

    // Teleport to the next operation NPC, cycling.
    internal static void TeleportToNextNPC()
    {
        var L = NarcoticsPlugin.Log;
        try
        {
            if (!Operation.Active) { L.LogWarning("[Narcotics]  no active operation (press Start first)"); return; }
            var list = Operation.InvolvedNPCs();
            if (list == null || list.Count == 0) { L.LogWarning("[Narcotics]  no operation NPCs to teleport to"); return; }
            // The list can shrink between presses. For example, with _npcCycle at 3 and two NPCs
            // left, the index restarts at 0.
            if (_npcCycle >= list.Count) _npcCycle = 0;
            var target = list[_npcCycle];
            // The index advances before the null check and the teleport, so a null or unreachable
            // NPC is skipped on the next press. With three NPCs the order runs 0, 1, 2, 0.
            _npcCycle = (_npcCycle + 1) % list.Count;
            if (target == null) return;
            if (!TeleportOnto(target)) { L.LogWarning($"[Narcotics]  could not teleport to {NarcoticsPlugin.Name(target)}"); return; }
            L.LogInfo($"[Narcotics]  teleported onto {Operation.RoleOf(target)} {NarcoticsPlugin.Name(target)}  doses x{Dose.CountIn(target)}");
            Inspect(target, "teleport");
        }
        catch (Exception e) { L.LogWarning($"[Narcotics]  TeleportToNextNPC error: {e.Message}"); }
    }

    // Teleport to the next dealer's DEAD DROP, cycling.
    internal static void TeleportToNextDrop()
    {
        var L = NarcoticsPlugin.Log;
        try
        {
            if (!Operation.Active) { L.LogWarning("[Narcotics]  no active operation (press Start first)"); return; }
            // This list is rebuilt on each press from dealers that already have a drop. If drops
            // appear or vanish, the same index can point to a different dealer.
            var drops = new System.Collections.Generic.List<Operation.Dealer>();
            var dealers = Operation.Dealers;
            for (int i = 0; i < dealers.Count; i++) { var d = dealers[i]; if (d != null && d.Drop != null) drops.Add(d); }
            if (drops.Count == 0) { L.LogWarning("[Narcotics]  no dead drops sited yet (they are placed when the distributor first runs)"); return; }
            if (_dropCycle >= drops.Count) _dropCycle = 0;
            var dealer = drops[_dropCycle];
            _dropCycle = (_dropCycle + 1) % drops.Count;
            var pl = Player.Instance;
            if (pl == null) return;
            // Drop is passed straight to Teleport as the destination, with no safe-node search.
            pl.Teleport(dealer.Drop, null, true, false, true);
            int doses = Operation.DropCount(dealer);
            string kind = "loose spot";
            // kind stays "loose spot" unless the dealer has a container with furniture whose name
            // can be read.
            try { if (dealer.Container != null && dealer.Container.furniture != null) kind = dealer.Container.furniture.name; } catch { }
            L.LogInfo($"[Narcotics]  teleported to {NarcoticsPlugin.Name(dealer.H)}'s dead drop ('{kind}') - holds x{doses} dose(s). Search it.");
        }
        catch (Exception e) { L.LogWarning($"[Narcotics]  TeleportToNextDrop error: {e.Message}"); }
    }

    // Dress the active lab on demand (debug key).
    internal static void DressLabNow()
    {
        var L = NarcoticsPlugin.Log;
        // This has no try/catch, so an exception from DressLab reaches the caller. The count
        // logged is the size of the collection DressLab returns.
        if (!Operation.Active || Operation.LabLoc == null) { L.LogWarning("[Narcotics]  no active lab to dress"); return; }
        int n = LabSiting.DressLab(Operation.LabLoc).Count;
        L.LogInfo($"[Narcotics]  DressLab placed {n} cluster(s) (stand in the lab if 0).");
    }

    // Test: spawn lab furniture in the room the player is standing in, NOW (no lab claim).
    internal static void TestSpawnFurnitureHere()
    {
        var L = NarcoticsPlugin.Log;
        try
        {
            var pl = Player.Instance;
            if (pl == null) { L.LogWarning("[Narcotics]  no player"); return; }
            NewNode n = null; NewRoom r = null;
            // The room comes from the player's current node. A null node or a null room both lead
            // to the same warning.
            try { n = pl.currentNode; } catch { }
            try { r = n != null ? n.room : null; } catch { }
            if (r == null) { L.LogWarning("[Narcotics]  no current room - stand inside a room and retry"); return; }
            // DressRoom has no lab check, so this test dresses whatever room the player is standing
            // in; verbose logs each cluster.
            var placed = LabSiting.DressRoom(r, verbose: true);
            L.LogInfo($"[Narcotics]  TEST furniture spawn: placed {placed.Count} cluster(s) in the room you're standing in. Look around (see [lab] log lines for per-cluster detail).");
        }
        catch (Exception e) { L.LogWarning($"[Narcotics]  TestSpawnFurnitureHere error: {e.Message}"); }
    }

    // Log one human's id, homeless flag, operation role, drug doses, carried consumables
    // and the operation members it has recently sighted. Read-only.
    internal static void Inspect(Human h, string via)
    {
        try
        {
            // Each field has its own guard. An unreadable id shows -1, and an unreadable homeless
            // flag shows false.
            if (h == null) return;
            int id = -1;
            try { id = h.humanID; } catch { }
            bool homeless = false;
            try { homeless = h.isHomeless; } catch { }
            NarcoticsPlugin.Log.LogInfo($"[Narcotics][inspect:{via}] {NarcoticsPlugin.Name(h)} id={id} homeless={homeless} role={Operation.RoleOf(h)} drugDoses={Dose.CountIn(h)} consumables=[{ConsumablesSummary(h)}] sightings=[{SightingsSummary(h)}]");
        }
        catch (Exception e) { NarcoticsPlugin.Log.LogWarning($"[Narcotics]  inspect error: {e.Message}"); }
    }

    // Recent trace: summarize h.lastSightings (Dictionary<Human,Sighting>), listing only
    // sighted humans that have an operation role. Pure read.
    private static string SightingsSummary(Human h)
    {
        try
        {
            var d = h.lastSightings;
            if (d == null) return "none";
            // all counts every sighted human, while parts lists only those with an operation role.
            int all = 0; try { all = d.Count; } catch { }
            if (all == 0) return "0";
            var parts = new System.Collections.Generic.List<string>();
            try
            {
                var keys = d.Keys;
                foreach (var seen in keys)
                {
                    if (seen == null) continue;
                    string role = Operation.RoleOf(seen);
                    // "-" is the RoleOf result treated as having no operation role, so those
                    // humans are left out of the list.
                    if (role == "-") continue;
                    string tag = "?";
                    try
                    {
                        Human.Sighting sg = d[seen];
                        if (sg != null)
                        {
                            // ageH is gameTime minus the sighting time, shown to two decimals. For
                            // example, 10.5 minus 9.25 gives 1.25. If gameTime cannot be read, now
                            // stays 0 and the age comes out negative.
                            float now = 0f; try { now = SessionData.Instance.gameTime; } catch { }
                            tag = $"poi={sg.poi} run={sg.run} mov={sg.mov} ageH={now - sg.time:0.00}";
                        }
                    }
                    catch { }
                    parts.Add($"{role} {NarcoticsPlugin.Name(seen)}[{tag}]");
                }
            }
            catch { }
            // The result looks like "5 total, 0 op-members", or "5 total | dealer Name[poi=...
            // ageH=1.25]" when some sighted humans have roles.
            return parts.Count == 0 ? $"{all} total, 0 op-members" : $"{all} total | " + string.Join(" | ", parts);
        }
        catch (Exception e) { return "err:" + e.Message; }
    }

    // Consumables summary: preset names from h.currentConsumables, at most 8, then "+rest".
    private static string ConsumablesSummary(Human h)
    {
        try
        {
            var l = h.currentConsumables;
            if (l == null || l.Count == 0) return "";
            var parts = new System.Collections.Generic.List<string>();
            // Only the first eight entries are named. With eleven consumables, eight names are
            // listed and then "+3". Null entries are skipped but still count toward the eight.
            int cap = System.Math.Min(l.Count, 8);
            for (int i = 0; i < cap; i++)
            {
                try
                {
                    var pr = l[i];
                    if (pr != null) parts.Add(SafePresetName(pr));
                }
                catch { }
            }
            if (l.Count > cap) parts.Add($"+{l.Count - cap}");
            return string.Join(", ", parts);
        }
        catch { return "?"; }
    }

    private static string SafePresetName(InteractablePreset p)
    {
        try
        {
            // A non-empty presetName is preferred, with the Unity object name as the fallback.
            try { if (!string.IsNullOrEmpty(p.presetName)) return p.presetName; } catch { }
            try { return p.name; } catch { return "?"; }
        }
        catch { return "?"; }
    }

    private static string SafeItemName(Interactable it)
    {
        try { return it.GetName(); } catch { return "?"; }
    }

    /// <summary>
    /// These return "?" instead of throwing when the enum field cannot be read, so the case log
    /// line still prints.
    /// </summary>
    private static string SafeType(Case c) { try { return c.caseType.ToString(); } catch { return "?"; } }
    private static string SafeStatus(Case c) { try { return c.caseStatus.ToString(); } catch { return "?"; } }
    /// <summary>
    /// Deadline in Time.time seconds for clearing BannerOverride. -1 means no restore is pending.
    /// Announce sets it and TickBannerRestore clears it.
    /// </summary>
    private static float _bannerRestoreAt = -1f;
}
