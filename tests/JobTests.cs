/*
 * Drives the world and universe managers through whole scenes and checks the game's behaviour
 * frame by frame. The Scene base class builds the scenes, steps frames with held axes, moves
 * entities and reads the log. Each test starts from its own scene and asserts on entity state,
 * tiles, the camera and the universe manager's counters.
 */
using UnityEngine;
using System.Linq;
using Xunit;
using EntityType = GameManagerWorld.EntityType;

// One test for each thing the game does.
public class JobTests : Scene {

    [Fact]
    public void WorldViewerWalksGoombasAndFollowsTheFirstLiveOne() {
        Standalone(1);
        Assert.NotEmpty(Object.FindObjectsOfType<Tile>());
        // The core and the five sky shells.
        Assert.Equal(6, Object.FindObjectsOfType<PlanetMesh>().Count(m => m.GetComponent<MeshFilter>().mesh.triangles.Length > 0));
        Assert.NotEmpty(Tiles());
        var goombas = Goombas();
        Assert.NotEmpty(goombas);
        Vector2[] start = goombas.Select(g => g.p).ToArray();
        Vector3 camera = Camera.main.transform.position;
        // The camera turns from upright in the scene at 45 degrees a second, not at once.
        Assert.True((Camera.main.transform.rotation * new Vector3(0, 1, 0)).y > Mathf.Cos(Mathf.Deg2Rad));

        Frames(60);

        Assert.Contains(goombas, g => g.p != start[goombas.IndexOf(g)]);
        Vector3 now = Camera.main.transform.position;
        Assert.NotEqual(camera, now);
        // The camera stands over a live goomba: its angle gives his column.
        int width = Tiles().Max(t => t.x) + 1;
        // The camera's angle round the planet maps to a column, counted clockwise from the top. At
        // the top Atan2 is PI/2, which gives column 0; on the positive x side Atan2 is 0, which
        // gives width/4.
        float x = (0.25f - Mathf.Atan2(now.y, now.x) / (2 * Mathf.PI) + 1) % 1 * width;
        Assert.Contains(Goombas(), g => Mathf.Abs(g.p.x - x) < 0.01f);
        // and stands upright there, its up pointing away from the planet.
        Vector3 up = Camera.main.transform.rotation * new Vector3(0, 1, 0);
        // A near-zero cross product means up lies along the camera's position from the centre, and
        // a positive dot product means it points outward.
        Assert.True(Mathf.Abs(up.x * now.y - up.y * now.x) < 0.1f && up.x * now.x + up.y * now.y > 0);
    }

    [Fact]
    public void StandalonePlayerRunsJumpsLandsAndIsThrownBackFromAPit() {
        Standalone(2, play: true);
        Frames(30);
        var player = Player();
        Assert.True(player.onGround);
        Vector2 start = player.p;

        Frames(20, "Horizontal");
        Assert.True(player.p.x > start.x + 1);
        float ground = player.p.y;

        Frames(10, "Fire1");
        Assert.True(player.p.y > ground + 1);
        Assert.True(Until(() => player.onGround, 120));
        Assert.Equal((int)player.p.y, player.p.y);

        // The pit is the first column right of the player whose ground height is negative; the
        // range stops one short of the last column, and First throws if there is none.
        int pit = Enumerable.Range(0, Tiles().Max(t => t.x)).First(x => x > player.p.x && Ground(x) < 0);
        Put(player, new Vector2(pit - 1, Ground(pit - 1) + 1));
        Input.SetAxis("Horizontal", 1);
        Assert.True(Until(() => player.p.y < 0, 120));
        Input.SetAxis("Horizontal", 0);
        // Having fallen below 0, the player must be back above 5 within 60 frames.
        Assert.True(Until(() => player.p.y > 5, 60));
    }

    [Fact]
    public void BumpingAQuestionBlockUsesItAndBringsSomethingOut() {
        Standalone(7, play: true);
        Frames(30);
        TileIndex block = Tiles().First(t => t.type == 4);
        var player = Player();
        // Three below the block, so that the held jump carries the player up into it.
        Put(player, new Vector2(block.x, block.y - 3));
        Frames(1);
        // Items are counted by object name over the scene's Transforms, one per GameObject.
        System.Func<int> items = () => Object.FindObjectsOfType<Transform>().Count(t => t.name == "coin" || t.name == "1-up" || t.name == "goomba");
        int before = items();
        Vector3 rest = block.go.transform.localPosition;
        float hop = 0;
        Input.SetAxis("Fire1", 1);
        for (int i = 0; i < 30; ++i) {
            Frames(1);
            Vector3 now = block.go.transform.localPosition;
            // The hop is the largest x plus y distance from the block's rest position over the 30
            // frames.
            hop = System.Math.Max(hop, Mathf.Abs(now.x - rest.x) + Mathf.Abs(now.y - rest.y));
        }

        Assert.Equal(6, block.type);
        Assert.Equal(before + 1, items());
        // The block hopped and is back where it was.
        Assert.True(hop > 0.1f);
        Vector3 back = block.go.transform.localPosition;
        // Compared as tuples, so the block must return exactly, not merely within a tolerance.
        Assert.Equal((rest.x, rest.y, rest.z), (back.x, back.y, back.z));
        // The player fell back from under the block, not through it.
        Assert.True(Until(() => player.onGround, 60));
        Assert.Equal(block.y - 3, player.p.y);

        // An alternate small brick gives an item too, and becomes a plain brick.
        Input.SetAxis("Fire1", 0);
        TileIndex alt = Tiles().First(t => t.type == 5);
        Put(player, new Vector2(alt.x, alt.y - 3));
        Frames(1);
        Frames(30, "Fire1");
        Assert.Equal(2, alt.type);
    }

    [Fact]
    public void GoombaKillsFromTheSideAndIsSquishedFromAbove() {
        Universe(3, 4);
        Frames(120);
        var player = Player();
        var goomba = Goombas()[0];

        Frames(5, "Fire1");
        // Waiting until the player falls makes the contact below a landing from above.
        Assert.True(Until(() => player.v.y < 0, 60));
        Put(goomba, player.p - new Vector2(0, 1));
        Frames(1);
        Assert.True(goomba.dead);
        Assert.Equal(1, gmu.goombasSquished);

        Assert.True(Until(() => player.onGround, 120));
        Vector2 died = player.p;
        // A goomba 0.8 to the side of a grounded player touches him from the side.
        Put(Goombas()[0], player.p + new Vector2(0.8f, 0));
        Frames(1);
        Assert.True(player.dead);
        // Counting the death frame, 100 frames pass with the lives still at 3, and the life is
        // taken within the next 3.
        Frames(99);
        Assert.Equal(3, gmu.lives);
        Frames(3);
        Assert.Equal(2, gmu.lives);
        Assert.False(player.dead);
        // The respawn lies within 5 columns of where the player died.
        Assert.True(Mathf.Abs(player.p.x - died.x) < 5);

        // For two seconds after the respawn a goomba is smashed instead, and not counted.
        Assert.True(Until(() => player.onGround, 120));
        goomba = Goombas()[0];
        Put(goomba, player.p + new Vector2(0.8f, 0));
        Frames(1);
        Assert.False(player.dead);
        Assert.True(goomba.dead);
        Assert.Equal(1, gmu.goombasSquished);
    }

    [Fact]
    public void ToadSpeaksOnWorld11AndOnlyThenTheShipCanBeCalled() {
        Standalone(4, play: true, seed: 0);
        Frames(30);
        Frames(5, "Fire2");
        // Fire2 pressed before Toad has spoken does not call the ship.
        Assert.DoesNotContain("Here I'd call the ship.", log);

        Frames(60, "Horizontal");
        Assert.Contains("THANK YOU MARIO! BUT OUR PRINCESS IS ON ANOTHER PLANET!", log);
        Assert.Contains("Sound: Dialogue", log);
        Assert.True(Until(() => log.Contains("OH YEAH... PRESS \"X\" TO USE YOUR SPACESHIP."), 300));
        Frames(1, "Fire2");
        Assert.Contains("Here I'd call the ship.", log);
    }

    [Fact]
    public void CyclingCreatesTheNextWorldEveryFifthOfASecond() {
        Random.InitState(5);
        gmw = WorldScene.Build();
        gmw.StandaloneMode = true;
        gmw.StandaloneCycleWorlds = true;
        Frames(1);
        Assert.False(Camera.main.GetComponent<UnityStandardAssets.ImageEffects.MotionBlur>().enabled);
        int tiles = Tiles().Count;

        // After 14 frames the second world, at 1,0, has been created, and 13 frames later the
        // third, at 2,0.
        Frames(13);
        Assert.StartsWith("Creating World at 1,0 ", log.Last());
        Frames(13);
        Assert.StartsWith("Creating World at 2,0 ", log.Last());
        Assert.NotEqual(tiles, Tiles().Count);
        // The world at 2,0 is created only once within these frames.
        Assert.Single(log, l => l.StartsWith("Creating World at 2,0"));
    }

    [Fact]
    public void UniverseManagerCreatesLandsCountsAndTakesThePlayerBack() {
        var info = Universe(3, 3);
        // Straight after Universe, the number of live goombas matches the WorldInfo's count.
        Assert.Equal(info.goombaCount, Goombas().Count);
        Assert.False(ship.gameObject.activeSelf);
        Frames(120);
        int coins = gmu.coins;
        var coin = Object.FindObjectsOfType<EntityRef>().First(r => r.e.type == EntityType.CoinStatic).e;
        Put(Player(), coin.p);
        Frames(2);
        Assert.Equal(coins + 1, gmu.coins);

        Assert.True(Until(() => Player().onGround, 120));
        Frames(2, "Fire2");
        // Fire2 on the ground brings the ship and takes the player into it, which removes his
        // world object.
        Assert.True(Until(() => gmu.marioInShip, 60));
        Assert.True(ship.gameObject.activeSelf);
        Assert.Null(Player());

        gmw.Destroy();
        Assert.Empty(Tiles());
        Assert.Empty(Object.FindObjectsOfType<EntityRef>());
        // Destroy removes the tiles, the entities and everything under the planet's transform.
        Assert.Equal(0, GameObject.Find("planet").transform.childCount);

        // Kills were counted down on the WorldInfo: loading builds it again from its coordinates.
        gmw.LoadWorld(new GameObject().transform, info);
        var again = gmw.CreateWorld(new GameObject().transform, 3, 3, GameManagerUniverse.World.Type.Desert);
        Assert.Equal((info.seed, info.worldRadius, info.goombaCount, info.goombaScale, info.goombaTypeNormal, info.goombaNormalDecoration),
            (again.seed, again.worldRadius, again.goombaCount, again.goombaScale, again.goombaTypeNormal, again.goombaNormalDecoration));
        // At the same coordinates, a World_1_1 world gets seed 0.
        Assert.Equal(0, gmw.CreateWorld(new GameObject().transform, 3, 3, GameManagerUniverse.World.Type.World_1_1).seed);
    }

    [Fact]
    public void HashCoordIsFixedAndOrdered() {
        gmw = WorldScene.Build();
        // The hash is pinned to a fixed value, so any change to HashCoord shows up here, and
        // swapping the coordinates must change it.
        Assert.Equal(16434, gmw.HashCoord(3, 4));
        Assert.NotEqual(gmw.HashCoord(3, 4), gmw.HashCoord(4, 3));
    }
}
