// Stand-in for the game's places: nodes, locations, addresses, streets, buildings, rooms, doors, furniture, cameras, computers, city data.
using Il2CppSystem.Collections.Generic;
using UnityEngine;

public class NewNode : Il2CppSystem.Object
{
    public class NodeAccess : Il2CppSystem.Object
    {
        public NewNode fromNode, toNode;
        public NewDoor door;
        public bool walkingAccess = true;
        public Vector3 worldAccessPoint;
    }

    public Vector3 position;
    public NewGameLocation gameLocation;
    public NewRoom room;
    public bool isOutside, isConnected = true, isInaccessable, isObstacle, noAccess;
    public Dictionary<NewNode, NodeAccess> accessToOtherNodes = new Dictionary<NewNode, NodeAccess>();
    public List<FurnitureLocation> individualFurniture = new List<FurnitureLocation>();
    public override string ToString() => $"{gameLocation?.name} {position}";
}

public class NewGameLocation : Object
{
    public NewNode anchorNode;
    public List<NewNode> nodes = new List<NewNode>();
    public List<NewRoom> rooms = new List<NewRoom>();
    public List<NewNode.NodeAccess> entrances = new List<NewNode.NodeAccess>();

    public NewNode.NodeAccess GetMainEntrance() => entrances.Count > 0 ? entrances[0] : null;

    // Places an object at the wanted node (else the location's anchor), in furniture standing there when there is some.
    public Interactable PlaceObject(InteractablePreset preset, Human belongsTo, Human writer, Human receiver, out FurnitureLocation placedFurniture,
        bool forceSecuritySettings, Interactable.PassedVarType passedVarType, int passedVarValue, bool ignoreLimits, int securityLevel,
        InteractablePreset.OwnedPlacementRule ownedRule, int priority, Il2CppSystem.Object passedObject, bool printDebug, Il2CppSystem.Object forcedFurniture,
        Il2CppSystem.Object forcedSubObject, NewNode forcedNode, string loadGUID, bool ignoreObjectLimits)
    {
        placedFurniture = null;
        NewNode n = forcedNode ?? anchorNode;
        if (preset == null || n == null) return null;
        if (n.individualFurniture.Count > 0) placedFurniture = n.individualFurniture[0];
        var it = InteractableCreator.Instance.CreateWorldInteractable(preset, belongsTo, writer, null, n.position, Vector3.zero, null, null, loadGUID);
        it.node = n;
        if (placedFurniture != null) placedFurniture.spawnedInteractables.Add(it);
        return it;
    }
}

public class NewAddress : NewGameLocation
{
    public NewBuilding building;
    public List<Human> inhabitants = new List<Human>();
}

public class StreetController : NewGameLocation { }

public class NewWall : Il2CppSystem.Object
{
    public NewNode node;
    public NewWall otherWall;
}

public class NewBuilding : Object
{
    public NewWall mainEntrance;
    public StreetController street;
    public Vector3 worldPosition;
}

public class NewRoom : Object
{
    public NewGameLocation gameLocation;
    public List<NewNode> nodes = new List<NewNode>();
    public List<FurnitureLocation> individualFurniture = new List<FurnitureLocation>();
    public List<FurnitureClusterLocation> furniture = new List<FurnitureClusterLocation>();

    public void AddFurniture(FurnitureClusterLocation newFurn, bool createInteractables, bool addToCluster, bool spawn, bool save, Il2CppSystem.Object loadData)
    {
        newFurn.room = this;
        furniture.Add(newFurn);
        foreach (var fl in newFurn.clusterList)
        {
            individualFurniture.Add(fl);
            foreach (var n in fl.coversNodes) n.individualFurniture.Add(fl);
            if (createInteractables) fl.CreateInteractables();
        }
    }
}

public class NewDoor : Object
{
    public bool isClosed = true, isLocked;
    public void SetOpen(float newAjar, Human actor, bool skipAnimation, float speedMultiplier) => isClosed = newAjar <= 0f;
    public void SetLocked(bool val, Human actor, bool playSound) => isLocked = val;
}

public class FurnitureClass : Object
{
    public enum OwnershipClass { none, Trash, Mail, Locker, Safe, Bed, Desk }
    public OwnershipClass ownershipClass;
}

public class FurniturePreset : Object
{
    public class SubObject : Il2CppSystem.Object
    {
        public InteractablePreset preset;
        public int security;
    }
    public List<FurnitureClass> classes = new List<FurnitureClass>();
    public List<SubObject> subObjects = new List<SubObject>();
    // What CreateInteractables builds into each piece of this furniture.
    public List<InteractablePreset> integratedInteractables = new List<InteractablePreset>();
}

public class FurnitureCluster : Object
{
    public List<FurniturePreset> pieces = new List<FurniturePreset>();
}

public class FurnitureLocation : Il2CppSystem.Object
{
    public FurniturePreset furniture;
    public NewNode anchorNode;
    public List<NewNode> coversNodes = new List<NewNode>();
    public List<FurnitureClass> furnitureClasses = new List<FurnitureClass>();
    public List<Interactable> integratedInteractables = new List<Interactable>();
    public List<Interactable> spawnedInteractables = new List<Interactable>();
    public bool createdInteractables;

    public FurnitureLocation(FurniturePreset preset, NewNode at)
    {
        furniture = preset;
        anchorNode = at;
        coversNodes.Add(at);
        furnitureClasses.AddRange(preset.classes);
    }

    public void CreateInteractables()
    {
        if (createdInteractables) return;
        createdInteractables = true;
        foreach (var p in furniture.integratedInteractables)
        {
            var it = InteractableCreator.Instance.CreateWorldInteractable(p, null, null, null, anchorNode.position, Vector3.zero, null, null, "");
            it.node = anchorNode;
            it.furnitureParent = this;
            integratedInteractables.Add(it);
        }
    }

    public Vector3 GetWorldAveragePosition()
    {
        Vector3 s = Vector3.zero;
        foreach (var n in coversNodes) s = s + n.position;
        return coversNodes.Count > 0 ? s * (1f / coversNodes.Count) : anchorNode.position;
    }
}

public class FurnitureClusterLocation : Il2CppSystem.Object
{
    public enum RemoveInteractablesOption { keep, remove, delete }
    public FurnitureCluster cluster;
    public NewNode anchorNode;
    public NewRoom room;
    public List<FurnitureLocation> clusterList = new List<FurnitureLocation>();

    public void DeleteCluster(bool removeFromRoom, RemoveInteractablesOption removeOption)
    {
        foreach (var fl in clusterList)
        {
            if (removeOption != RemoveInteractablesOption.keep)
            {
                foreach (var it in new System.Collections.Generic.List<Interactable>(fl.integratedInteractables)) it.SafeDelete(true);
                foreach (var it in new System.Collections.Generic.List<Interactable>(fl.spawnedInteractables)) it.SafeDelete(true);
            }
            foreach (var n in fl.coversNodes) n.individualFurniture.Remove(fl);
            if (room != null) room.individualFurniture.Remove(fl);
        }
        if (removeFromRoom && room != null) room.furniture.Remove(this);
        clusterList.Clear();
    }
}

public class GenerationController : Il2CppSystem.Object
{
    public static GenerationController Instance;

    // The room node with the most free space around it (fewest furniture pieces), one node per piece.
    public FurnitureClusterLocation GetBestFurnitureClusterLocation(NewRoom room, FurnitureCluster cluster, bool enableDebug, bool forcePlacement)
    {
        if (room == null || cluster == null || room.nodes.Count == 0) return null;
        var free = new System.Collections.Generic.List<NewNode>();
        foreach (var n in room.nodes) if (!n.noAccess && !n.isObstacle) free.Add(n);
        free.Sort((a, b) => a.individualFurniture.Count.CompareTo(b.individualFurniture.Count));
        if (free.Count == 0 || (!forcePlacement && free[0].individualFurniture.Count > 0)) return null;
        var loc = new FurnitureClusterLocation { cluster = cluster, anchorNode = free[0] };
        for (int i = 0; i < cluster.pieces.Count; i++) loc.clusterList.Add(new FurnitureLocation(cluster.pieces[i], free[i % free.Count]));
        return loc;
    }
}

public class SceneRecorder : Il2CppSystem.Object
{
    public class Capture : Il2CppSystem.Object
    {
        public float time;
        public System.Collections.Generic.List<Human> seen = new System.Collections.Generic.List<Human>();
    }

    public Interactable interactable;
    public float range = 12f;
    public Dictionary<NewNode, float> coveredNodes = new Dictionary<NewNode, float>();
    public List<Capture> captures = new List<Capture>();

    // Covers every connected outdoor node within range of the camera's node.
    public void RefreshCoveredArea()
    {
        coveredNodes.Clear();
        var at = interactable?.node;
        if (at == null || CityData.Instance == null) return;
        foreach (var l in CityData.Instance.gameLocationDirectory)
            foreach (var n in l.nodes)
            {
                float d = Vector3.Distance(n.position, at.position);
                if (n.isOutside && d <= range) coveredNodes[n] = d;
            }
    }
}

public class ComputerController : Object
{
    public Interactable ic;
    public bool playerControlled;
    public Human loggedInAs;
    public void SetLoggedIn(Human newLoggedIn) => loggedInAs = newLoggedIn;
}

public class CityData : Il2CppSystem.Object
{
    public static CityData Instance;
    public List<NewAddress> addressDirectory = new List<NewAddress>();
    public List<Citizen> citizenDirectory = new List<Citizen>();
    public List<Citizen> homedDirectory = new List<Citizen>();
    public List<Citizen> homelessDirectory = new List<Citizen>();
    public List<NewGameLocation> gameLocationDirectory = new List<NewGameLocation>();
    public List<StreetController> streetDirectory = new List<StreetController>();
    public List<SceneRecorder> surveillanceDirectory = new List<SceneRecorder>();
    public Dictionary<int, MetaObject> metaObjectDictionary = new Dictionary<int, MetaObject>();

    public MetaObject FindMetaObject(int id) => metaObjectDictionary.TryGetValue(id, out var m) ? m : null;
}
