/*
 * Runs the game's world scene headless from the command line. It builds the scene with WorldScene,
 * copies the leading --options into the world manager's standalone settings, then treats each
 * remaining argument as a step of held input and engine frames, printing a state line after each
 * step. With --universe it plays the universe manager's part itself: it creates and populates one
 * world at the given coordinates and lands the player there, so that coins, lives and the ship can
 * be reported too. Options must come before steps, because one index walks both.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The start: builds the scene that WorldScene holds, does the engine's part (the frame loop and
/// the keyboard) and prints what happens after each step.
/// </summary>
public static class Program {

    private const string usage =
        "usage: dotnet run --project example -- [--seed N] [--area N] [--play] [--can-die] [--cycle] STEP...\n" +
        "       dotnet run --project example -- --universe X,Y[,World_1_1] STEP...\n" +
        "A STEP is FRAMES or FRAMES:Axis=Value[,Axis=Value] (axes Horizontal, Fire1, Fire2): the axes\n" +
        "are held at those values for that many frames, then released.";

    /// <summary>
    /// Prints the usage and returns 2 when an option is unknown, or its value is missing or not a
    /// number; otherwise returns 0 once every step has run.
    /// </summary>
    public static int Main(string[] args) {
        GameManagerWorld gmw = WorldScene.Build();
        gmw.StandaloneMode = true;
        string[] universe = null;
        int a = 0;
        try {
            // Parsing stops at the first argument that does not start with --, which leaves a
            // pointing at the first step for the loop below.
            for (; a < args.Length && args[a].StartsWith("--"); ++a) {
                switch (args[a]) {
                    // args[++a] consumes the option's value. Running off the end throws
                    // IndexOutOfRangeException and a bad number throws FormatException, and both
                    // are turned into the usage message.
                    case "--seed": gmw.StandaloneSeed = int.Parse(args[++a]); break;
                    case "--area": gmw.StandaloneAreaType = int.Parse(args[++a]); break;
                    case "--play": gmw.StandalonePlay = true; break;
                    case "--can-die": gmw.StandaloneCanDie = true; break;
                    case "--cycle": gmw.StandaloneCycleWorlds = true; break;
                    case "--universe":
                        universe = args[++a].Split(',');
                        // A universe run switches standalone mode off again, after it was set just
                        // above, and the universe manager created below drives the world instead.
                        gmw.StandaloneMode = false;
                        break;
                    default: throw new System.FormatException(args[a]);
                }
            }
        } catch (System.Exception e) when (e is System.FormatException || e is System.IndexOutOfRangeException) {
            System.Console.Error.WriteLine(usage);
            return 2;
        }

        GameManagerUniverse gmu = null;
        Transform ship = null;
        if (universe != null) {
            // The universe manager's part: once the world has started, it is created at the
            // planet's coordinates, populated, and the player lands from a point in the sky
            // above the planet's top.
            Engine.Step();
            gmu = new GameObject("GameManagerUniverse").AddComponent<GameManagerUniverse>();
            gmu.gameManagerWorld = gmw;
            ship = new GameObject("ship").AddComponent<Ship>().transform;
            gmw.Setup(gmu, ship);
            // Example: --universe 3,4 gives a Desert world at 3,4, and --universe 3,4,World_1_1
            // gives the World_1_1 type; any other third part also gives Desert.
            var type = (universe.Length > 2 && universe[2] == "World_1_1") ? GameManagerUniverse.World.Type.World_1_1 : GameManagerUniverse.World.Type.Desert;
            GameManagerWorld.WorldInfo info = gmw.CreateWorld(new GameObject("planet").transform, int.Parse(universe[0]), int.Parse(universe[1]), type);
            gmw.Populate(info);
            gmw.SpawnMarioAndTakeControl(new Vector2(0, info.atmosphericRadius));
        }

        for (; a < args.Length; ++a) {
            // Example: "20:Horizontal=1,Fire1=0.5" splits into the frame count 20 and the pairs
            // Horizontal=1 and Fire1=0.5, while a bare "30" only runs frames.
            string[] step = args[a].Split(':');
            var held = new List<string>();
            if (step.Length > 1) {
                foreach (var axis in step[1].Split(',')) {
                    string[] pair = axis.Split('=');
                    // The invariant culture makes 0.5 mean one half whatever the machine's locale.
                    Input.SetAxis(pair[0], float.Parse(pair[1], CultureInfo.InvariantCulture));
                    held.Add(pair[0]);
                }
            }
            // A count of 0 or less runs no frame but still prints a report.
            for (int f = int.Parse(step[0]); f > 0; --f) {
                Engine.Step();
            }
            // Every axis the step set is put back to 0, so held input never carries over into the
            // next step.
            foreach (var axis in held) {
                Input.SetAxis(axis, 0);
            }
            System.Console.WriteLine(Report(gmu, ship));
        }
        return 0;
    }

    // The frame, the player, the live goombas, the camera, and the manager's counters and ship.
    private static string Report(GameManagerUniverse gmu, Transform ship) {
        string line = "frame " + Time.frameCount + ": player ";
        // Find returns only active objects, so a player that was removed or hidden reports as
        // none.
        GameObject player = GameObject.Find("player (world)");
        if (player != null) {
            GameManagerWorld.Entity e = player.GetComponent<EntityRef>().e;
            line += "p=" + e.p + " v=" + e.v + " onGround=" + e.onGround + " dead=" + e.dead;
        } else {
            line += "none";
        }
        int goombas = 0;
        foreach (var r in Object.FindObjectsOfType<EntityRef>()) {
            GameManagerWorld.EntityType t = r.e.type;
            // Only the three goomba types are counted, and dead ones are skipped even while their
            // objects remain.
            if (!r.e.dead && (t == GameManagerWorld.EntityType.GoombaStandard || t == GameManagerWorld.EntityType.GoombaCanJump || t == GameManagerWorld.EntityType.GoombaAlwaysJump)) {
                ++goombas;
            }
        }
        line += " | goombas " + goombas + " | camera " + Camera.main.transform.position;
        // The manager exists only in a universe run, so a standalone report ends after the camera.
        if (gmu != null) {
            line += " | coins " + gmu.coins + " lives " + gmu.lives + " squished " + gmu.goombasSquished + " message \"" + gmu.message + "\"" +
                " | ship " + (ship.gameObject.activeSelf ? "shown at " + ship.position : "hidden") + (gmu.marioInShip ? ", player in ship" : "");
        }
        return line;
    }
}
