// Stand-in for the game's case system and controllers: cases and resolve questions, the case panel, the murder loop, actions, session time, gameplay.
using System.Runtime.CompilerServices;
using Il2CppSystem.Collections.Generic;
using UnityEngine;

public class Case : Il2CppSystem.Object
{
    public enum CaseType { Crime, murder, retirement, mainStory, custom }
    public enum CaseStatus { handInNotCollected, handInCollected, submitted, closable, archived, Active }
    public enum InputType { citizen, location, item, revengeObjective, arrestPurp }

    public class ResolveQuestion : Il2CppSystem.Object
    {
        public string name;
        public InputType inputType;
        public string input = "", inputtedEvidence = "";
        public List<string> correctAnswers = new List<string>();
        public bool isOptional, isCorrect;
        public int reward;

        // Correct when the typed input or the pinned evidence matches one of the correct answers.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateCorrect(Case forCase)
        {
            isCorrect = false;
            foreach (var a in correctAnswers)
                if (string.Equals(a, input?.Trim(), System.StringComparison.OrdinalIgnoreCase) || (!string.IsNullOrEmpty(inputtedEvidence) && a == inputtedEvidence)) isCorrect = true;
        }
    }

    public string name;
    public CaseType caseType;
    public CaseStatus caseStatus;
    public List<ResolveQuestion> resolveQuestions = new List<ResolveQuestion>();
    public bool isSolved, resolved;

    public Case(string newName, CaseType newType, CaseStatus newStatus) { name = newName; caseType = newType; caseStatus = newStatus; }

    public void SetStatus(CaseStatus newStatus, bool displayMessage) => caseStatus = newStatus;

    // Every field that is not optional has an answer.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ValidationCheck()
    {
        foreach (var q in resolveQuestions) if (!q.isOptional && string.IsNullOrEmpty(q.input) && string.IsNullOrEmpty(q.inputtedEvidence)) return false;
        return true;
    }

    // Grades every question; solved when all questions that are not optional are correct.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Resolve()
    {
        bool solved = true;
        foreach (var q in resolveQuestions)
        {
            q.UpdateCorrect(this);
            if (!q.isOptional && !q.isCorrect) solved = false;
        }
        isSolved = solved;
        resolved = true;
        if (solved && GameplayController.Instance != null)
            foreach (var q in resolveQuestions) if (q.isCorrect) GameplayController.Instance.AddMoney(q.reward);
    }
}

public class CasePanelController : Il2CppSystem.Object
{
    public static CasePanelController Instance;
    public Case activeCase;
    public List<Case> activeCases = new List<Case>();
    public int buttonUpdates, controlUpdates;

    public void SetActiveCase(Case newCase) => activeCase = newCase;
    public void UpdateCaseButtonsActive() => buttonUpdates++;
    public void UpdateCaseControls() => controlUpdates++;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DisplayCorrectMurderQuestions()
    {
        var mc = MurderController.Instance;
        if (activeCase != null && mc.currentActiveCase == activeCase) mc.UpdateCorrectResolveAnswers();
    }
}

public class MurderPreset : Object
{
    public enum CaseType { normal, sniper, kidnap }
    public CaseType caseType;
}

public class MurderController : Il2CppSystem.Object
{
    public enum MurderState { none, acquireEuipment, research, travellingTo, executing, post, escaping, unsolved, solved }

    public class Murder : Il2CppSystem.Object
    {
        public MurderPreset preset;
        public MurderState state;
        public Human murderer, victim;
        public NewGameLocation location;
        public int addressID, ransomAmount, ransomSiteID, victimSiteID;
        public bool kidnapKillPhase, victimSiteIsStreet;
        public Case murderCase;
        public InteractablePreset weapon;
    }

    public static MurderController Instance;
    public List<Murder> activeMurders = new List<Murder>();
    public List<Murder> inactiveMurders = new List<Murder>();
    public Case currentActiveCase;
    public Human currentMurderer, currentVictim;
    public NewGameLocation currentVictimSite;
    public bool murderRoutineActive, procGenLoopActive, updateEnabled = true;
    public float pauseBetweenMurders = 24f;
    public float lastMurderTime;
    public List<MurderPreset> murderPresets = new List<MurderPreset>();

    public Murder GetCurrentMurder() => activeMurders.Count > 0 ? activeMurders[activeMurders.Count - 1] : null;
    public void SetProcGenKillerLoop(bool val) => procGenLoopActive = val;
    public void SetUpdateEnabled(bool val) => updateEnabled = val;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnStartGame()
    {
        activeMurders.Clear();
        inactiveMurders.Clear();
        currentActiveCase = null; currentMurderer = null; currentVictim = null; currentVictimSite = null;
        procGenLoopActive = true;
        murderRoutineActive = true;
        lastMurderTime = SessionData.Instance.gameTime - pauseBetweenMurders;
    }

    // The game's chosen murder: a killer, a victim at their home, and a case with the usual questions.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ExecuteNewMurder(MurderPreset preset)
    {
        var cd = CityData.Instance;
        var pool = new System.Collections.Generic.List<Citizen>();
        foreach (var c in cd.citizenDirectory) if (!c.isDead && !c.isHomeless && c.home != null && c.job != null && !c.removedFromWorld) pool.Add(c);
        if (pool.Count < 2) return;
        Citizen killer = pool[UnityEngine.Random.Range(0, pool.Count)];
        pool.Remove(killer);
        Citizen victim = pool[UnityEngine.Random.Range(0, pool.Count)];
        var m = new Murder { preset = preset, state = MurderState.executing, murderer = killer, victim = victim, location = victim.home, weapon = Toolbox.Instance.objectPresetDictionary["KitchenKnife"], addressID = cd.gameLocationDirectory.IndexOf(victim.home) };
        victim.isDead = true;
        m.state = MurderState.post;
        var c1 = new Case("Murder of " + victim.citizenName, Case.CaseType.murder, Case.CaseStatus.handInNotCollected);
        c1.resolveQuestions.Add(new Case.ResolveQuestion { name = "Who is the killer?", inputType = Case.InputType.citizen, reward = 500 });
        c1.resolveQuestions.Add(new Case.ResolveQuestion { name = "Where did it happen?", inputType = Case.InputType.location, reward = 200 });
        c1.resolveQuestions.Add(new Case.ResolveQuestion { name = "Arrest the killer", inputType = Case.InputType.arrestPurp, isOptional = true, reward = 200 });
        m.murderCase = c1;
        activeMurders.Add(m);
        currentActiveCase = c1;
        currentMurderer = killer; currentVictim = victim; currentVictimSite = victim.home;
        UpdateCorrectResolveAnswers();
        CasePanelController.Instance.activeCases.Add(c1);
        if (CasePanelController.Instance.activeCase == null) CasePanelController.Instance.SetActiveCase(c1);
        InterfaceController.Instance.NewMurderCaseDisplay();
    }

    // Fills the current case's correct answers from the current murder.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCorrectResolveAnswers()
    {
        var q = currentActiveCase.resolveQuestions;
        q[0].correctAnswers.Clear(); q[0].correctAnswers.Add(currentMurderer.citizenName);
        q[1].correctAnswers.Clear(); q[1].correctAnswers.Add(currentVictimSite.name);
        q[2].correctAnswers.Clear(); q[2].correctAnswers.Add(currentMurderer.citizenName);
    }

    // The proc-gen loop: a new murder once the pause since the last one is over.
    public void Tick(float gameTime)
    {
        if (!procGenLoopActive || !updateEnabled) return;
        if (gameTime - lastMurderTime < pauseBetweenMurders) return;
        lastMurderTime = gameTime;
        ExecuteNewMurder(murderPresets.Count > 0 ? murderPresets[(int)(UnityEngine.Random.value * murderPresets.Count) % murderPresets.Count] : null);
    }
}

public class ActionController : Il2CppSystem.Object
{
    public static ActionController Instance;

    // The stock tray actions: collecting a case's form, then handing it in for resolving.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetCaseForm(Interactable what, NewNode where, Actor who)
    {
        var c = CasePanelController.Instance.activeCase;
        if (c != null && c.caseStatus == Case.CaseStatus.handInNotCollected) c.SetStatus(Case.CaseStatus.handInCollected, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HandInCase(Interactable what, NewNode where, Actor who)
    {
        var c = CasePanelController.Instance.activeCase;
        if (c == null || c.caseStatus != Case.CaseStatus.handInCollected || !c.ValidationCheck()) return;
        c.SetStatus(Case.CaseStatus.submitted, true);
        c.Resolve();
        c.SetStatus(c.isSolved ? Case.CaseStatus.closable : Case.CaseStatus.handInCollected, true);
    }
}

public class InteractionController : Il2CppSystem.Object
{
    public static InteractionController Instance;
    public bool dialogMode;
    public Interactable talkingTo;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetDialog(bool val, Interactable newTalkingTo)
    {
        dialogMode = val;
        talkingTo = val ? newTalkingTo : null;
    }
}

public class InputFieldController : Il2CppSystem.Object
{
    public Case.ResolveQuestion question;
    public Case forCase;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Case.ResolveQuestion newQuestion, Case newCase)
    {
        question = newQuestion;
        forCase = newCase;
    }
}

public class ResolveController : Il2CppSystem.Object
{
    public static ResolveController Instance;
    public List<InputFieldController> fields = new List<InputFieldController>();
    public bool valid;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateResolveFields()
    {
        fields.Clear();
        var c = CasePanelController.Instance.activeCase;
        if (c == null) return;
        foreach (var q in c.resolveQuestions) { var f = new InputFieldController(); f.Setup(q, c); fields.Add(f); }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ValidationUpdate()
    {
        var c = CasePanelController.Instance.activeCase;
        valid = c != null && c.ValidationCheck();
    }
}

public class InterfaceController : Il2CppSystem.Object
{
    public static InterfaceController Instance;
    public List<string> gameMessages = new List<string>();
    public void NewMurderCaseDisplay() => gameMessages.Add(Strings.Get("ui.gamemessage", "New Murder Case"));
}

public class SessionData : Il2CppSystem.Object
{
    public enum TimeSpeed { Paused, Slow, Normal, Fast, VeryFast, Simulation }
    public static SessionData Instance;
    public bool play = true;
    public float gameTime;
    public TimeSpeed currentTimeSpeed = TimeSpeed.Normal;
    public float currentTimeMultiplier = 1f;

    public void SetTimeSpeed(TimeSpeed newSpeed)
    {
        currentTimeSpeed = newSpeed;
        currentTimeMultiplier = newSpeed switch { TimeSpeed.Paused => 0f, TimeSpeed.Slow => 0.5f, TimeSpeed.Fast => 2f, TimeSpeed.VeryFast => 4f, TimeSpeed.Simulation => 8f, _ => 1f };
        play = newSpeed != TimeSpeed.Paused;
    }
}

public class GameplayController : Il2CppSystem.Object
{
    public static GameplayController Instance;
    public List<Human> enforcers = new List<Human>();
    public int money;
    public void AddMoney(int amount) => money += amount;
}

public class GameplayControls : Il2CppSystem.Object
{
    public static GameplayControls Instance;
    public float captureRange = 20f, humanCaptureRange = 15f;
}
