// Stands in for the game's world start-up: the managers, the HUD, the camera, the local player,
// the ship prefabs (Karve, VikingShip, Raft) and the sound prefabs, plus spawning ships and putting
// players aboard. Shared by the example and the tests; the plug-in is loaded by them, not here.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GameScene
{
    private static readonly List<GameObject> s_roots = new List<GameObject>();
    private static long s_nextPeer;

    /// <summary>
    /// Builds a fresh world, destroying the previous one: ZNet, ZNetScene (with prefabs),
    /// ZoneSystem and EnvMan on "_GameMain", the camera with the weather particles, the HUD canvas
    /// and the local player standing on a jetty.
    /// </summary>
    public static void Build(int seed = 0, Heightmap.Biome biome = Heightmap.Biome.Ocean)
    {
        foreach (GameObject go in s_roots) UnityEngine.Object.Destroy(go);
        s_roots.Clear();
        WorldGenerator.instance = new WorldGenerator(seed, biome);

        GameObject main = Keep(new GameObject("_GameMain"));
        ZNet net = main.AddComponent<ZNet>();
        s_nextPeer = net.GetUID() + 1;
        main.AddComponent<ZoneSystem>();
        ZNetScene scene = main.AddComponent<ZNetScene>();
        main.AddComponent<EnvMan>();
        scene.NewPrefab("sfx_wood_hit").AddComponent<SoundEffect>();
        scene.NewPrefab("sfx_wood_break").AddComponent<SoundEffect>();
        ShipPrefab(scene, "Karve", new Vector3(3f, 1.2f, 10f), 8f, 600f, 500f, 1.3f, 0.15f, 0.4f);
        ShipPrefab(scene, "VikingShip", new Vector3(5f, 1.5f, 20f), 12f, 2000f, 1000f, 1.8f, 0.15f, 0.5f);
        ShipPrefab(scene, "Raft", new Vector3(3f, 0.6f, 4f), 4f, 300f, 300f, 0.5f, 0.1f, 0.3f);

        GameObject cam = Keep(new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" });
        cam.AddComponent<GameCamera>();
        GameObject weather = new GameObject("Weather", typeof(ParticleSystem));
        weather.transform.SetParent(cam.transform, false);
        weather.AddComponent<GlobalWind>();

        GameObject hud = Keep(new GameObject("Hud", typeof(RectTransform), typeof(Canvas)));
        hud.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        hud.AddComponent<Hud>();
        hud.AddComponent<MessageHud>();

        Player.m_localPlayer = AddPlayer("Player", net.GetUID());
        Player.m_localPlayer.transform.position = new Vector3(0f, 32f, -30f);
    }

    /// <summary>A peer id no one else uses yet.</summary>
    public static long NewPeer() => s_nextPeer++;

    /// <summary>A player with its own ZNetView, owned by the given peer (a new one when 0).</summary>
    public static Player AddPlayer(string name, long peer = 0)
    {
        GameObject go = Keep(new GameObject(name));
        go.AddComponent<ZNetView>().GetZDO().SetOwner(peer != 0 ? peer : NewPeer());
        return go.AddComponent<Player>();
    }

    /// <summary>Spawns a ship from its prefab at the water line, heading in degrees (0 = +Z).</summary>
    public static Ship SpawnShip(string prefab, float heading = 0f) => SpawnShip(prefab, Vector3.zero, heading);

    /// <summary>Spawns a ship at the position's x and z, floating at her water line.</summary>
    public static Ship SpawnShip(string prefab, Vector3 position, float heading)
    {
        GameObject original = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefab) : null;
        Ship design = original != null ? original.GetComponent<Ship>() : null;
        if (design == null) throw new ArgumentException("No ship prefab named " + prefab);
        // Where buoyancy balances gravity.
        position.y = ZoneSystem.instance.m_waterLevel + design.m_waterLevelOffset - 9.81f / design.m_force * design.m_forceDistance;
        return Keep(UnityEngine.Object.Instantiate(original, position, Quaternion.Euler(0f, heading, 0f))).GetComponent<Ship>();
    }

    /// <summary>Puts the player at the ship's helm, astern: GetControlledShip returns her.</summary>
    public static void TakeHelm(Player player, Ship ship)
    {
        Board(player, ship, ship.m_stearForceOffset + 1f);
        player.m_controlledShip = ship;
        player.m_attached = true;
    }

    /// <summary>Stands the player on deck, metres along the bow from amidships, not steering.</summary>
    public static void StandOnDeck(Player player, Ship ship, float along = 0f)
    {
        Board(player, ship, along);
        player.m_controlledShip = null;
        player.m_attached = false;
    }

    /// <summary>Hands the ship's ZDO to a peer, e.g. NewPeer() for someone else's machine.</summary>
    public static void SetOwner(Ship ship, long peer) => ship.m_nview.GetZDO().SetOwner(peer);

    private static void Board(Player player, Ship ship, float along)
    {
        player.transform.SetParent(ship.transform, false);
        player.transform.localPosition = new Vector3(0f, ship.m_floatCollider.size.y * 0.5f, along);
        player.transform.localRotation = Quaternion.identity;
        player.m_onGround = true;
    }

    private static T Keep<T>(T obj) where T : UnityEngine.Object
    {
        s_roots.Add(obj as GameObject ?? (obj as Component).gameObject);
        return obj;
    }

    /// <summary>A hull with its float box, rigidbody, network view, health, sail sound, and a mast carrying the sail cloth.</summary>
    private static void ShipPrefab(ZNetScene scene, string name, Vector3 box, float mastHeight, float mass, float health,
        float sailForce, float paddleForce, float steerForce)
    {
        GameObject go = scene.NewPrefab(name);
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.mass = mass;
        body.SetBoxInertia(box);
        body.centerOfMass = Vector3.zero;
        go.AddComponent<ZNetView>();

        BoxCollider floatCollider = Child(go, "FloatCollider", Vector3.zero).AddComponent<BoxCollider>();
        floatCollider.size = box;

        GameObject mast = Child(go, "Mast", new Vector3(0f, box.y * 0.5f, box.z * 0.05f));
        Mesh pole = new Mesh { name = name + "_mast" };
        pole.bounds = new Bounds(new Vector3(0f, mastHeight * 0.5f, 0f), new Vector3(0.3f, mastHeight, 0.3f));
        mast.AddComponent<MeshFilter>().sharedMesh = pole;
        mast.AddComponent<MeshRenderer>();
        GameObject sail = Child(mast, "Sail", new Vector3(0f, mastHeight * 0.55f, 0.3f));
        sail.AddComponent<SkinnedMeshRenderer>().sharedMaterial = new Material(Shader.Find("Custom/Sail")) { name = name + "_sail" };
        Cloth cloth = sail.AddComponent<Cloth>();
        AudioSource sound = Child(go, "SailSound", mast.transform.localPosition).AddComponent<AudioSource>();
        sound.volume = 0f;

        Ship ship = go.AddComponent<Ship>();
        ship.m_floatCollider = floatCollider;
        ship.m_mastObject = mast;
        ship.m_sailObject = sail;
        ship.m_sailCloth = cloth;
        ship.m_sailForceFactor = sailForce;
        ship.m_backwardForce = paddleForce;
        ship.m_stearForce = steerForce;
        ship.m_stearForceOffset = -box.z * 0.45f;
        if (name == "Raft") ship.m_dampingForward = 0.0015f;
        go.AddComponent<ShipEffects>().m_sailSound = sound;
        go.AddComponent<WearNTear>().m_health = health;
    }

    private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }
}
