// Stand-in for the game's people: actors, humans, citizens, the player, their AI, goals, animation and outfits.
using Il2CppSystem.Collections.Generic;
using UnityEngine;

public class AIGoalPreset : Il2CppSystem.Object
{
    public string name;
    public bool disableActionInsertions;
    public AIGoalPreset(string name) { this.name = name; }
}

public class NewAIGoal : Il2CppSystem.Object
{
    public NewAIController aiController;
    public AIGoalPreset preset;
    public float basePriority, priority, triggerTime, duration;
    public bool isActive = true;
    public NewNode passedNode;
    public NewGameLocation gameLocation, passedGameLocation;
    public int passedVar;

    public void Remove()
    {
        if (aiController == null) return;
        aiController.goals.Remove(this);
        if (aiController.currentGoal == this) aiController.currentGoal = null;
    }

    // Where the goal sends its human: the passed node, else a walkable node of its location.
    public NewNode Destination()
    {
        if (passedNode != null) return passedNode;
        NewGameLocation l = passedGameLocation ?? gameLocation;
        return l != null ? aiController.human.FindSafeTeleport(l, false, true) : null;
    }
}

public class NewAIController : Il2CppSystem.Object
{
    public enum ReactionState { none, investigatingSight, investigatingSound, persuing, searching, avoiding }

    public Human human;
    public List<NewAIGoal> goals = new List<NewAIGoal>();
    public NewAIGoal currentGoal;
    public ReactionState reactionState;
    public bool restrained;
    public float restrainTime;
    public Vector3 facing;
    public NewGameLocation patrolLocation;
    public float patrolUntil;
    public NewGameLocation closeDoorsAfterLeaving;

    public NewAIGoal CreateNewGoal(AIGoalPreset newPreset, float newTrigerTime, float newDuration, NewNode newPassedNode, Interactable newPassedInteractable, NewGameLocation newPassedGameLocation, Il2CppSystem.Object newPassedGroup, MurderController.Murder newMurderRef, int newPassedVar)
    {
        var g = new NewAIGoal
        {
            aiController = this, preset = newPreset, triggerTime = newTrigerTime, duration = newDuration,
            passedNode = newPassedNode, passedGameLocation = newPassedGameLocation, gameLocation = newPassedGameLocation ?? newPassedNode?.gameLocation,
            passedVar = newPassedVar, basePriority = 1f, priority = 1f
        };
        goals.Add(g);
        return g;
    }

    // The goal the human works on: the current goal if set, else the active goal of highest priority.
    public NewAIGoal ActiveGoal()
    {
        if (currentGoal != null && goals.Contains(currentGoal)) return currentGoal;
        NewAIGoal best = null;
        foreach (var g in goals) if (g.isActive && (best == null || g.priority > best.priority)) best = g;
        return best;
    }

    public void SetRestrained(bool val, float time) { restrained = val; restrainTime = val ? time : 0f; }
    public void SetFacingPosition(Vector3 pos) => facing = pos;
    // Walks about the location for the next game hour.
    public void Patrol(NewGameLocation location) { patrolLocation = location; patrolUntil = SessionData.Instance.gameTime + 1f; }
    public void CloseDoorsNormallyAfterLeavingGamelocation(NewGameLocation location) => closeDoorsAfterLeaving = location;
}

public class ClothesPreset : Il2CppSystem.Object
{
    public enum OutfitCategory { casual, work, formal, outdoorsCasual, outdoorsWork, undressed, bed, UNIFORM, COMBAT }
}

public class CitizenOutfitController : Il2CppSystem.Object
{
    public ClothesPreset.OutfitCategory currentOutfit;
}

public class CitizenAnimationController : Il2CppSystem.Object
{
    public enum ArmsBoolSate { none, REST, LOCKING }
    public enum IdleAnimationState { NONE, LEAN, SIT }
    public ArmsBoolSate armsBoolAnimationState;
    public IdleAnimationState idleAnimationState;
    public int forcedUpdates;
    public void SetArmsBoolState(ArmsBoolSate newState) => armsBoolAnimationState = newState;
    public void SetIdleAnimationState(IdleAnimationState newState) => idleAnimationState = newState;
    public void ForceUpdateAnimationSate(bool immediate) => forcedUpdates++;
}

public class Actor : Il2CppSystem.Object
{
    public NewAIController ai;
    public NewGameLocation currentGameLocation;
    public NewNode currentNode;
    public Vector3 position;
    public bool isDead;
    public Interactable interactable;

    public void Teleport(NewNode teleportLocation, Interactable furniture, bool cancelActions, bool keepMovementMode, bool updateLocation)
    {
        if (teleportLocation == null) return;
        position = teleportLocation.position;
        SetNode(teleportLocation);
    }

    public void SetNode(NewNode node)
    {
        currentNode = node;
        currentGameLocation = node.gameLocation;
        if (interactable != null) interactable.node = node;
    }
}

public class Occupation : Il2CppSystem.Object
{
    public string name;
    public Company employer;
}

public class Company : Il2CppSystem.Object
{
    public string name;
    public NewAddress address;
}

public class Human : Actor
{
    public class Sighting : Il2CppSystem.Object
    {
        public float time;
        public bool poi, run, mov;
    }

    public int humanID;
    public string citizenName;
    public NewAddress home;
    public bool isHomeless;
    public Occupation job;
    public Interactable sleepPosition;
    public CitizenAnimationController animationController = new CitizenAnimationController();
    public CitizenOutfitController outfitController = new CitizenOutfitController();
    public List<InteractablePreset> currentConsumables = new List<InteractablePreset>();
    public Dictionary<Human, Sighting> lastSightings = new Dictionary<Human, Sighting>();
    public List<Interactable> inventory = new List<Interactable>();
    public float drunk, sick;
    public bool removedFromWorld;

    public Human()
    {
        ai = new NewAIController { human = this };
        interactable = new Interactable { isActor = this, save = false };
    }

    public void AddCurrentConsumable(InteractablePreset newPreset) => currentConsumables.Add(newPreset);
    public void RemoveCurrentConsumable(InteractablePreset preset) => currentConsumables.Remove(preset);
    public void AddDrunk(float addVal) => drunk = Mathf01(drunk + addVal);
    public void AddSick(float addVal) => sick = Mathf01(sick + addVal);
    static float Mathf01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;

    public void UpdateLastSighting(Human citizen, bool isPoi, int sound)
    {
        if (citizen == null) return;
        if (!lastSightings.TryGetValue(citizen, out var s)) lastSightings[citizen] = s = new Sighting();
        s.time = SessionData.Instance != null ? SessionData.Instance.gameTime : Time.time;
        s.poi = isPoi;
    }

    // A walkable node of the location, the one nearest its anchor.
    public NewNode FindSafeTeleport(NewGameLocation location, bool avoidOccupied, bool allowOutside)
    {
        if (location == null) return null;
        NewNode best = null;
        foreach (var n in location.nodes)
        {
            if (n.noAccess || n.isObstacle || n.isInaccessable || !n.isConnected) continue;
            if (!allowOutside && n.isOutside) continue;
            if (best == null || Vector3.Distance(n.position, location.anchorNode.position) < Vector3.Distance(best.position, location.anchorNode.position)) best = n;
        }
        return best;
    }

    public void RemoveFromWorld(bool removeFromCity)
    {
        removedFromWorld = true;
        ai.goals.Clear();
        ai.currentGoal = null;
        if (removeFromCity && CityData.Instance != null)
        {
            CityData.Instance.citizenDirectory.Remove(this as Citizen);
            CityData.Instance.homelessDirectory.Remove(this as Citizen);
        }
        currentNode = null;
        currentGameLocation = null;
    }
}

public class Citizen : Human { }

public class Player : Human
{
    public static Player Instance;
    public bool invisible, invincible, noTrespass, accessEverywhere;
    public Interactable searchItem;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnSearch(Interactable newSearchItem) => searchItem = newSearchItem;
}

public class RoutineControls : Il2CppSystem.Object
{
    public static RoutineControls Instance;
    public AIGoalPreset enforcerResponse = new AIGoalPreset("EnforcerResponse");
    public AIGoalPreset toGoGoal = new AIGoalPreset("ToGo");
    public AIGoalPreset toGoWalkGoal = new AIGoalPreset("ToGoWalk");
}
