// Stand-in for the running game: a small city generated from a seed, and the frame loop (time, AI walking, murder loop, cameras, components).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GameSim
{
    public static class World
    {
        // A frame is 0.2 real seconds; at normal speed the game clock runs 10 game seconds per real second.
        public const float CellM = 2.5f, WalkMps = 1.4f, FrameSec = 0.2f, ClockRate = 10f;
        public static NewAddress CityHall, PlayerHome;
        public static Interactable CaseTray;
        static readonly Dictionary<Human, List<NewNode>> _paths = new Dictionary<Human, List<NewNode>>();
        static readonly Dictionary<Human, float> _nextRoutine = new Dictionary<Human, float>();
        static readonly Dictionary<SceneRecorder, string> _lastSeen = new Dictionary<SceneRecorder, string>();
        static System.Random _rng = new System.Random(0);

        static readonly string[] First = { "Ada", "Bram", "Cleo", "Dale", "Edda", "Finn", "Gus", "Hana", "Ivo", "Jude", "Kira", "Lars", "Mina", "Nico", "Opal", "Pia", "Quinn", "Rosa", "Sven", "Tess", "Ugo", "Vera", "Walt", "Xena", "Yuri", "Zoe" };
        static readonly string[] Last = { "Abel", "Brook", "Crane", "Doyle", "Evers", "Frost", "Grady", "Hale", "Irwin", "Jansen", "Kovac", "Lund", "Marsh", "Novak", "Orr", "Price" };
        static readonly string[] Streets = { "Main Street", "Canal Street", "Cross Street" };

        // ---------------------------------------------------------------- city generation
        public static void NewGame(int seed)
        {
            _rng = new System.Random(seed);
            UnityEngine.Random.rng = new System.Random(seed);
            // The old world goes; assets and objects kept with DontDestroyOnLoad (and their components) stay.
            foreach (var o in new List<Object>(Object.Live)) if (!o.dontDestroyOnLoad && !(o is Component c && c.gameObject.dontDestroyOnLoad)) Object.Destroy(o);
            _paths.Clear(); _nextRoutine.Clear(); _lastSeen.Clear();
            if (Toolbox.Instance == null) BuildToolbox();
            CityData.Instance = new CityData();
            SessionData.Instance = new SessionData { gameTime = 8f };
            GameplayController.Instance = new GameplayController();
            GameplayControls.Instance = new GameplayControls();
            GenerationController.Instance = new GenerationController();
            InteractableCreator.Instance = new InteractableCreator();
            RoutineControls.Instance = new RoutineControls();
            CasePanelController.Instance = new CasePanelController();
            InterfaceController.Instance = new InterfaceController();
            ActionController.Instance = new ActionController();
            InteractionController.Instance = new InteractionController();
            ResolveController.Instance = new ResolveController();
            MurderController.Instance = new MurderController();
            foreach (var ct in new[] { MurderPreset.CaseType.normal, MurderPreset.CaseType.normal, MurderPreset.CaseType.normal, MurderPreset.CaseType.sniper, MurderPreset.CaseType.kidnap })
                MurderController.Instance.murderPresets.Add(new MurderPreset { name = ct + "Murder", caseType = ct });
            BuildCity();
            MurderController.Instance.OnStartGame();
        }

        static InteractablePreset Preset(string name, EvidencePreset ev = null, bool retail = false)
        {
            var p = new InteractablePreset { name = name, presetName = name, spawnEvidence = ev, retailItem = retail ? new RetailItemPreset { name = name } : null, consumableAmount = retail ? 1f : 0f, takeWith = retail, inventoryCarryItem = retail };
            Toolbox.Instance.objectPresetDictionary[name] = p;
            Strings.WriteToDictionary("evidence.names", name, "", System.Text.RegularExpressions.Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " "), "", 0, false, "");
            return p;
        }

        static FurniturePreset Furniture(string name, FurnitureClass.OwnershipClass cls, params InteractablePreset[] integrated)
        {
            var f = new FurniturePreset { name = name };
            f.classes.Add(new FurnitureClass { name = cls.ToString(), ownershipClass = cls });
            foreach (var p in integrated) { f.integratedInteractables.Add(p); f.subObjects.Add(new FurniturePreset.SubObject { preset = p }); }
            return f;
        }

        static FurniturePreset _bin, _bench, _desk, _bed, _counter;
        static InteractablePreset _computer, _tray, _camera;

        static void BuildToolbox()
        {
            Toolbox.Instance = new Toolbox();
            var retailEv = new EvidencePreset { name = "RetailItem" };
            var pagesEv = new EvidencePreset { name = "Contents", multiPage = true };
            foreach (var n in new[] { "BetaBlockers", "BirthControlPills", "Syringe", "Painkillers", "Aspirin" }) Preset(n, retailEv, true);
            foreach (var n in new[] { "Coffee", "Newspaper", "Sandwich" }) Preset(n, retailEv, true);
            var binBag = Preset("BinContents", pagesEv);
            var drawer = Preset("DeskDrawer", pagesEv);
            _computer = Preset("Computer");
            _tray = Preset("CaseTray");
            _camera = Preset("SecurityCamera");
            Preset("Body");
            Preset("KitchenKnife");
            _bin = Furniture("StreetTrashBin", FurnitureClass.OwnershipClass.Trash, binBag);
            _bench = Furniture("ParkBench", FurnitureClass.OwnershipClass.none);
            _desk = Furniture("OfficeDesk", FurnitureClass.OwnershipClass.Desk, drawer);
            _bed = Furniture("Bed", FurnitureClass.OwnershipClass.Bed);
            _counter = Furniture("ShopCounter", FurnitureClass.OwnershipClass.none);
            foreach (var n in new[] { "Machinery01", "Machinery02", "EEGMachine", "WorkbenchAgainstWall", "MedicineCabinet", "KitchenCounter", "OfficeDeskCluster", "BedroomSet" })
            {
                var c = new FurnitureCluster { name = n };
                c.pieces.Add(Furniture(n + "Piece", n.StartsWith("Medicine") ? FurnitureClass.OwnershipClass.Locker : FurnitureClass.OwnershipClass.none));
                Toolbox.Instance.allFurnitureClusters.Add(c);
            }
            foreach (var o in Object.Live) Object.DontDestroyOnLoad(o);
        }

        static readonly Dictionary<(int, int), NewNode> _grid = new Dictionary<(int, int), NewNode>();

        static NewNode Node(NewGameLocation loc, NewRoom room, int gx, int gz, bool outside)
        {
            var n = new NewNode { position = new Vector3(gx * CellM, 0f, gz * CellM), gameLocation = loc, room = room, isOutside = outside };
            loc.nodes.Add(n);
            room.nodes.Add(n);
            _grid[(gx, gz)] = n;
            return n;
        }

        static NewNode.NodeAccess Link(NewNode a, NewNode b, NewDoor door = null)
        {
            var ab = new NewNode.NodeAccess { fromNode = a, toNode = b, door = door, worldAccessPoint = (a.position + b.position) * 0.5f };
            a.accessToOtherNodes[b] = ab;
            b.accessToOtherNodes[a] = new NewNode.NodeAccess { fromNode = b, toNode = a, door = door, worldAccessPoint = ab.worldAccessPoint };
            return ab;
        }

        static void PlaceFurniture(FurniturePreset f, NewNode at)
        {
            var fl = new FurnitureLocation(f, at);
            at.individualFurniture.Add(fl);
            at.room.individualFurniture.Add(fl);
        }

        static void BuildCity()
        {
            var cd = CityData.Instance;
            _grid.Clear();
            // Streets: Main (z 0-1) and Canal (z 10-11) along x 0-23, Cross (x 24-25) joining them.
            var streets = new StreetController[3];
            for (int s = 0; s < 3; s++)
            {
                var st = streets[s] = new StreetController { name = Streets[s] };
                var room = new NewRoom { name = Streets[s] + " pavement", gameLocation = st };
                st.rooms.Add(room);
                if (s < 2) { int z0 = s == 0 ? 0 : 10; for (int x = 0; x < 24; x++) for (int z = z0; z < z0 + 2; z++) Node(st, room, x, z, true); }
                else for (int x = 24; x < 26; x++) for (int z = 0; z < 12; z++) Node(st, room, x, z, true);
                st.anchorNode = st.nodes[st.nodes.Count / 2];
                cd.streetDirectory.Add(st);
                cd.gameLocationDirectory.Add(st);
            }
            foreach (var kv in new List<KeyValuePair<(int, int), NewNode>>(_grid))
            {
                if (_grid.TryGetValue((kv.Key.Item1 + 1, kv.Key.Item2), out var e)) Link(kv.Value, e);
                if (_grid.TryGetValue((kv.Key.Item1, kv.Key.Item2 + 1), out var n)) Link(kv.Value, n);
            }
            // Outdoor bins and benches, and CCTV cameras at the street ends looking along the street.
            foreach (var (x, z) in new[] { (3, 0), (9, 0), (15, 0), (21, 0), (3, 11), (9, 11), (15, 11), (21, 11), (25, 3), (25, 8) }) PlaceFurniture(_bin, _grid[(x, z)]);
            foreach (var (x, z) in new[] { (6, 0), (18, 11), (24, 6), (12, 0) }) PlaceFurniture(_bench, _grid[(x, z)]);
            foreach (var (x, z, yaw) in new[] { (0, 1, 90f), (23, 0, 270f), (0, 10, 90f), (23, 11, 270f), (25, 0, 0f) })
            {
                var cn = _grid[(x, z)];
                var it = InteractableCreator.Instance.CreateWorldInteractable(_camera, null, null, null, cn.position, Vector3.zero, null, null, "");
                it.node = cn; it.cvp = cn.position + new Vector3(0f, 3f, 0f); it.cve = new Vector3(15f, yaw, 0f);
                var rec = new SceneRecorder { interactable = it, range = 15f };
                rec.RefreshCoveredArea();
                cd.surveillanceDirectory.Add(rec);
            }

            // Buildings: four rows of six, each one address of 4x4 cells with a door onto its street.
            var roles = new List<string> { "City Hall", "Police Station", "Ruby's Diner", "Pharmacy", "Hardware Store", "Grant & Sons Office", "Laundromat", "Harbour Bar", "Vacant Unit", "Vacant Unit", "Vacant Basement" };
            while (roles.Count < 24) roles.Add("Apartment");
            for (int i = roles.Count - 1; i > 0; i--) { int j = _rng.Next(i + 1); var t = roles[i]; roles[i] = roles[j]; roles[j] = t; }
            var workplaces = new List<NewAddress>();
            var homes = new List<NewAddress>();
            int b = 0;
            foreach (var (z0, doorZ, streetZ, s) in new[] { (-4, -1, 0, 0), (2, 2, 1, 0), (6, 9, 10, 1), (12, 12, 11, 1) })
                for (int col = 0; col < 6; col++, b++)
                {
                    int x0 = col * 4, num = b + 1;
                    string role = roles[b];
                    var a = new NewAddress { name = role == "Apartment" || role.StartsWith("Vacant") ? $"{role} {num}" : role };
                    var room = new NewRoom { name = a.name + " room", gameLocation = a };
                    a.rooms.Add(room);
                    for (int x = x0; x < x0 + 4; x++) for (int z = z0; z < z0 + 4; z++) Node(a, room, x, z, false);
                    for (int x = x0; x < x0 + 4; x++) for (int z = z0; z < z0 + 4; z++)
                    {
                        if (x + 1 < x0 + 4) Link(_grid[(x, z)], _grid[(x + 1, z)]);
                        if (z + 1 < z0 + 4) Link(_grid[(x, z)], _grid[(x, z + 1)]);
                    }
                    var inner = _grid[(x0 + 1, doorZ)];
                    var outer = _grid[(x0 + 1, streetZ)];
                    var door = new NewDoor { name = a.name + " door", isLocked = role == "Apartment" || role.StartsWith("Vacant") };
                    a.entrances.Add(Link(inner, outer, door));
                    a.anchorNode = _grid[(x0 + 1, z0 + 1 + (doorZ == z0 ? 0 : 1))];
                    a.building = new NewBuilding { name = "Building " + num, street = streets[s], worldPosition = new Vector3((x0 + 1.5f) * CellM, 0f, (z0 + 1.5f) * CellM) };
                    a.building.mainEntrance = new NewWall { node = inner, otherWall = new NewWall { node = outer } };
                    a.building.mainEntrance.otherWall.otherWall = a.building.mainEntrance;
                    cd.addressDirectory.Add(a);
                    cd.gameLocationDirectory.Add(a);
                    if (role == "Apartment") { homes.Add(a); PlaceFurniture(_bed, _grid[(x0 + 3, z0 + (doorZ == z0 ? 3 : 0))]); }
                    else if (!role.StartsWith("Vacant")) { workplaces.Add(a); PlaceFurniture(role.Contains("Office") ? _desk : _counter, _grid[(x0 + 2, z0 + 2)]); }
                    if (role == "City Hall")
                    {
                        CityHall = a;
                        CaseTray = InteractableCreator.Instance.CreateWorldInteractable(_tray, null, null, null, a.anchorNode.position, Vector3.zero, null, null, "");
                        CaseTray.node = a.anchorNode;
                    }
                }

            // People: the player, uniformed enforcers, workers with homes, and a few homeless.
            int id = 1;
            var player = Player.Instance = new Player { humanID = id++, citizenName = "You" };
            PlayerHome = homes[0];
            player.home = PlayerHome;
            player.Teleport(PlayerHome.entrances[0].toNode, null, true, false, true);
            var police = workplaces.Find(w => w.name == "Police Station");
            var used = new HashSet<string>();
            Citizen NewCitizen()
            {
                string nm;
                do nm = First[_rng.Next(First.Length)] + " " + Last[_rng.Next(Last.Length)]; while (!used.Add(nm));
                var c = new Citizen { humanID = id++, citizenName = nm };
                cd.citizenDirectory.Add(c);
                return c;
            }
            for (int i = 0; i < 21; i++)
            {
                var c = NewCitizen();
                var work = i < 3 ? police : workplaces[_rng.Next(workplaces.Count)];
                c.job = new Occupation { name = i < 3 ? "Enforcer" : JobAt(work.name), employer = new Company { name = work.name, address = work } };
                c.home = homes[1 + i % (homes.Count - 1)];
                c.home.inhabitants.Add(c);
                cd.homedDirectory.Add(c);
                if (i < 3) { c.outfitController.currentOutfit = ClothesPreset.OutfitCategory.UNIFORM; GameplayController.Instance.enforcers.Add(c); }
                c.Teleport(Random(c.home.nodes), null, true, false, true);
            }
            var benches = new List<NewNode>();
            foreach (var st in streets) foreach (var n in st.nodes) foreach (var f in n.individualFurniture) if (f.furniture == _bench) benches.Add(n);
            for (int i = 0; i < 4; i++)
            {
                var c = NewCitizen();
                c.isHomeless = true;
                var bn = benches[i % benches.Count];
                c.sleepPosition = new Interactable { node = bn };
                cd.homelessDirectory.Add(c);
                c.Teleport(bn, null, true, false, true);
            }
            // The office computer, owned by one of the office's workers.
            var office = workplaces.Find(w => w.name.Contains("Office"));
            Human owner = null;
            foreach (var c in cd.citizenDirectory) if (c.job != null && c.job.employer.address == office) { owner = c; break; }
            if (owner == null) { owner = cd.citizenDirectory[3]; owner.job = new Occupation { name = JobAt(office.name), employer = new Company { name = office.name, address = office } }; }
            var desk = office.nodes[10];
            var cc = new ComputerController { name = "Computer" };
            cc.ic = InteractableCreator.Instance.CreateWorldInteractable(_computer, owner, owner, null, desk.position, Vector3.zero, null, null, "");
            cc.ic.node = desk;
        }

        static string JobAt(string place) => place switch
        {
            "City Hall" => "Clerk", "Ruby's Diner" => "Line Cook", "Pharmacy" => "Pharmacist", "Hardware Store" => "Shop Assistant",
            "Grant & Sons Office" => "Accountant", "Laundromat" => "Attendant", "Harbour Bar" => "Bartender", _ => "Worker"
        };

        static T Random<T>(IList<T> list) => list[_rng.Next(list.Count)];

        // ---------------------------------------------------------------- frames
        public static float Hours => SessionData.Instance != null ? SessionData.Instance.gameTime : 0f;

        public static void Frame()
        {
            var sd = SessionData.Instance;
            // Every frame lasts exactly 0.2 seconds times timeScale, so the simulation does not
            // depend on real time. In Unity, Time.deltaTime is read-only and measures the real
            // time since the previous frame, scaled by timeScale.
            Time.deltaTime = FrameSec * Time.timeScale;
            Time.time += Time.deltaTime;
            float sim = sd != null && sd.play ? Time.deltaTime * sd.currentTimeMultiplier : 0f;
            if (sd != null) sd.gameTime += sim * ClockRate / 3600f;
            if (CityData.Instance != null && sim > 0f)
            {
                foreach (var c in CityData.Instance.citizenDirectory) { Routine(c); Walk(c, WalkMps * sim); }
                React();
                MurderController.Instance.Tick(Hours);
                Record();
            }
            var behaviours = new List<Behaviour>();
            // Update and OnGUI go to every enabled Behaviour on every live GameObject, and nothing
            // checks whether that GameObject is active. Unity skips components on inactive
            // GameObjects and sends these messages only to MonoBehaviours. Here, any Behaviour
            // type with a parameterless method of that name, public or private, is called through
            // reflection.
            foreach (var o in Object.Live) if (o is GameObject go) foreach (var c in go.components) if (c is Behaviour bh && bh.enabled) behaviours.Add(bh);
            foreach (var bh in behaviours) Message(bh, "Update");
            GUI.Drawn.Clear();
            // OnGUI runs once per frame, after every Update, and GUI.Drawn then holds that single
            // pass. Unity calls OnGUI several times per frame, at least once for layout and once
            // for repaint, plus once for each input event.
            foreach (var bh in behaviours) Message(bh, "OnGUI");
            Input.down.Clear();
        }

        static void Message(Behaviour bh, string name) =>
            bh.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(bh, null);

        public static void Press(KeyCode key) { Input.down.Add(key); Frame(); }

        // Runs frames until the game clock has moved on by the given minutes (or, paused, for as many real seconds).
        public static void Wait(float minutes)
        {
            float until = Hours + minutes / 60f;
            for (int guard = (int)(minutes * 60f / (ClockRate * FrameSec)) + 10; guard > 0 && Hours < until; guard--) Frame();
        }

        // The game's own daily routine: work by day, home at night, errands on the streets in between.
        static void Routine(Citizen c)
        {
            if (c.isDead || c.removedFromWorld || c.currentNode == null) return;
            if (_nextRoutine.TryGetValue(c, out float due) && Hours < due) return;
            _nextRoutine[c] = Hours + 0.5f + (float)_rng.NextDouble() * 1.5f;
            var ai = c.ai;
            NewAIGoal g = null;
            foreach (var x in ai.goals) if (x.preset == Routines) g = x;
            if (g == null) { g = ai.CreateNewGoal(Routines, Hours, 24f, null, null, null, null, null, 0); g.priority = g.basePriority = 1f; }
            float h = Hours % 24f;
            NewNode dest;
            if (ai.patrolLocation != null && Hours < ai.patrolUntil) dest = Random(ai.patrolLocation.nodes);
            else if (c.isHomeless) dest = h >= 22f || h < 6f ? c.sleepPosition.node : Random(Random(CityData.Instance.streetDirectory).nodes);
            else if (h >= 22f || h < 7f) dest = Random(c.home.nodes);
            else if (h >= 9f && h < 17f && c.job != null && _rng.NextDouble() < 0.7) dest = Random(c.job.employer.address.nodes);
            else dest = Random(Random(CityData.Instance.streetDirectory).nodes);
            g.passedNode = dest;
            g.gameLocation = g.passedGameLocation = dest.gameLocation;
        }

        public static readonly AIGoalPreset Routines = new AIGoalPreset("Routine");

        // Walks the human along the node graph toward its goal's node.
        static void Walk(Human h, float metres)
        {
            if (h.isDead || h.removedFromWorld || h.currentNode == null || h.ai.restrained) return;
            var goal = h.ai.ActiveGoal();
            NewNode dest = goal?.Destination();
            if (dest == null || dest == h.currentNode && Vector3.Distance(h.position, dest.position) < 0.01f) return;
            if (!_paths.TryGetValue(h, out var path) || path.Count == 0 || path[path.Count - 1] != dest) _paths[h] = path = Path(h.currentNode, dest);
            while (metres > 0f && path.Count > 0)
            {
                var next = path[0];
                float d = Vector3.Distance(h.position, next.position);
                if (d <= metres) { h.position = next.position; h.SetNode(next); path.RemoveAt(0); metres -= d; }
                else { h.position = Vector3.MoveTowards(h.position, next.position, metres); metres = 0f; }
            }
        }

        public static List<NewNode> Path(NewNode from, NewNode to)
        {
            var prev = new Dictionary<NewNode, NewNode> { [from] = null };
            var q = new Queue<NewNode>();
            q.Enqueue(from);
            while (q.Count > 0)
            {
                var n = q.Dequeue();
                if (n == to) break;
                foreach (var kv in n.accessToOtherNodes)
                    if (kv.Value.walkingAccess && !kv.Key.noAccess && !prev.ContainsKey(kv.Key)) { prev[kv.Key] = n; q.Enqueue(kv.Key); }
            }
            var path = new List<NewNode>();
            if (!prev.ContainsKey(to)) return path;
            for (var n = to; n != from; n = prev[n]) path.Insert(0, n);
            return path;
        }

        // NPCs in a private place notice a trespassing player (not while invisible or allowed in).
        static void React()
        {
            var p = Player.Instance;
            var at = p?.currentGameLocation as NewAddress;
            bool trespass = at != null && at != p.home && at != CityHall && !p.invisible && !p.noTrespass && (at.name.StartsWith("Apartment") || at.name.StartsWith("Vacant"));
            foreach (var c in CityData.Instance.citizenDirectory)
            {
                bool sees = trespass && c.currentGameLocation == at && !c.ai.restrained;
                if (sees) c.ai.reactionState = NewAIController.ReactionState.investigatingSight;
                else if (c.ai.reactionState == NewAIController.ReactionState.investigatingSight) c.ai.reactionState = NewAIController.ReactionState.none;
            }
        }

        // Each camera stores a capture whenever the set of people on its covered nodes changes.
        static void Record()
        {
            var p = Player.Instance;
            foreach (var rec in CityData.Instance.surveillanceDirectory)
            {
                var cap = new SceneRecorder.Capture { time = Hours };
                foreach (var c in CityData.Instance.citizenDirectory)
                    if (!c.isDead && !c.removedFromWorld && c.currentNode != null && rec.coveredNodes.ContainsKey(c.currentNode)) cap.seen.Add(c);
                if (p != null && !p.invisible && p.currentNode != null && rec.coveredNodes.ContainsKey(p.currentNode)) cap.seen.Add(p);
                string key = string.Join(",", cap.seen.ConvertAll(h => h.humanID.ToString()));
                if (_lastSeen.TryGetValue(rec, out var last) && last == key) continue;
                _lastSeen[rec] = key;
                rec.captures.Add(cap);
                if (rec.captures.Count > 2000) rec.captures.RemoveAt(0);
            }
        }
    }
}
