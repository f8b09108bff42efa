using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Entity = GameManagerWorld.Entity;
using EntityType = GameManagerWorld.EntityType;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds the game's own scene from nothing, with the engine's Random seeded so that
/// every run is the same, and drives it through the frame loop and the keyboard.
/// </summary>
public abstract class Scene : System.IDisposable {
    protected readonly List<string> log = new List<string>();
    protected GameManagerWorld gmw;
    protected GameManagerUniverse gmu;
    protected Transform ship;

    protected Scene() {
        Engine.Reset();
        Application.logMessageReceived += Log;
    }

    public void Dispose() {
        Application.logMessageReceived -= Log;
    }

    private void Log(string condition, string stackTrace, LogType type) {
        log.Add(condition);
    }

    protected void Standalone(int random, bool play = false, int seed = -1) {
        Random.InitState(random);
        gmw = WorldScene.Build();
        gmw.StandaloneMode = true;
        gmw.StandalonePlay = play;
        gmw.StandaloneSeed = seed;
        Frames(1);
    }

    // The universe manager's part, as the example does it: the world starts, then is created,
    // populated and landed on from the sky above the planet's top.
    protected GameManagerWorld.WorldInfo Universe(int x, int y, GameManagerUniverse.World.Type type = GameManagerUniverse.World.Type.Desert) {
        gmw = WorldScene.Build();
        Frames(1);
        gmu = new GameObject("GameManagerUniverse").AddComponent<GameManagerUniverse>();
        gmu.gameManagerWorld = gmw;
        ship = new GameObject("ship").AddComponent<Ship>().transform;
        gmw.Setup(gmu, ship);
        GameManagerWorld.WorldInfo info = gmw.CreateWorld(new GameObject("planet").transform, x, y, type);
        gmw.Populate(info);
        gmw.SpawnMarioAndTakeControl(new Vector2(0, info.atmosphericRadius));
        return info;
    }

    protected static void Frames(int n, string axis = null, float value = 1) {
        if (axis != null) {
            Input.SetAxis(axis, value);
        }
        for (int i = 0; i < n; ++i) {
            Engine.Step();
        }
        if (axis != null) {
            Input.SetAxis(axis, 0);
        }
    }

    // Steps until the condition holds, at most n frames; false if it never does.
    protected static bool Until(System.Func<bool> condition, int n) {
        for (int i = 0; i < n && !condition(); ++i) {
            Engine.Step();
        }
        return condition();
    }

    protected static Entity Player() {
        GameObject go = GameObject.Find("player (world)");
        return go == null ? null : go.GetComponent<EntityRef>().e;
    }

    protected static List<Entity> Goombas() {
        return Object.FindObjectsOfType<EntityRef>().Select(r => r.e).Where(e => !e.dead &&
            (e.type == EntityType.GoombaStandard || e.type == EntityType.GoombaCanJump || e.type == EntityType.GoombaAlwaysJump)).ToList();
    }

    protected static List<TileIndex> Tiles() {
        return Object.FindObjectsOfType<TileIndex>().ToList();
    }

    // Height of the top ground tile in column x, -1 in a pit.
    protected static int Ground(int x) {
        return Tiles().Where(t => t.x == x && t.type >= 16).Select(t => t.y).DefaultIfEmpty(-1).Max();
    }

    // Moves an entity, collider too, as if it had walked there.
    protected static void Put(Entity e, Vector2 p) {
        e.p = p;
        e.worldCollider.transform.localPosition = p + e.collisionOffset;
    }
}
