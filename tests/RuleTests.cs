/*
 * Tests check the game's rules in two ways: world generation is checked directly on WorldGen
 * output, and the play tests use the Scene harness to set up a scene, run frames with held input,
 * move entities with Put and then check player, goomba or life state. World tile rows count
 * downward, so y + 1 is the row below and height - 1 is the bottom row.
 */
using UnityEngine;
using System.Linq;
using Xunit;

// The rules under the play: generation, walls, bumps, death and palettes.
public class RuleTests : Scene {

    /// <summary>
    /// The seed and area_type are set after the init call and before GenerateAll, so repeated calls
    /// differ only in these two values.
    /// </summary>
    private static World Generate(int seed, int area) {
        WorldGen gen = new GameObject().AddComponent<WorldGen>();
        gen.BenWantsThisInit();
        gen.seed = seed;
        gen.area_type = area;
        gen.GenerateAll();
        return gen.output;
    }

    /// <summary>
    /// The casts truncate the float position to a tile index, and only tile value 0 counts as empty
    /// here.
    /// </summary>
    private static bool Empty(World w, Vector2 cell) {
        return w.tiles[(int)cell.x, (int)cell.y] == 0;
    }

    [Fact]
    public void WorldGeneratorRepeatsAndPlacesEverythingWhereItCanBeReached() {
        // Of these values, only 0, 64 and 69 must be non-solid.
        int[] marks = { 0, 1, 2, 3, 4, 5, 6, 16, 17, 18, 64, 69 };
        Assert.Equal(new[] { false, true, true, true, true, true, true, true, true, true, false, false }, marks.Select(t => new World().TileSolid(t)));

        for (int area = 0; area < 5; ++area) {
            World w = Generate(1234, area);
            // The same seed and area must give identical tiles, and the next area must give
            // different ones; area 4 wraps round to 0.
            Assert.Equal(w.tiles, Generate(1234, area).tiles);
            Assert.NotEqual(w.tiles, Generate(1234, (area + 1) % 5).tiles);
            Assert.InRange(w.width, 150, 300);

            Vector2 spawn = w.spawn_pos;
            // spawn_pos is the solid tile under the spawn, and the cell above it at y - 1 must be
            // empty.
            Assert.True(w.TileSolid(w.tiles[(int)spawn.x, (int)spawn.y]));
            Assert.True(Empty(w, spawn - new Vector2(0, 1)));
            Assert.All(w.coins.Concat(w.goombas), c => Assert.True(Empty(w, c)));
            // Each goomba must stand on a solid tile one row below it and be more than 8 columns
            // from the spawn.
            Assert.All(w.goombas, g => Assert.True(w.TileSolid(w.tiles[(int)g.x, (int)g.y + 1])));
            Assert.DoesNotContain(w.goombas, g => Mathf.Abs(g.x - spawn.x) <= 8);
            Assert.NotEmpty(w.coins);
            // Pits: columns with no ground at all.
            Assert.Contains(Enumerable.Range(0, w.width), x => !w.TileSolid(w.tiles[x, w.height - 1]));
        }

        // World 1-1: flat ground at y = 5 from the spawn to the toad, and around (323, 6).
        World first = Generate(0, 0);
        Assert.Equal(336, first.width);
        Assert.Equal(new Vector2(3, 14), first.spawn_pos);
        // Columns 0 to 16 and 313 to 335 must have a solid row 14 with an empty row 13 above it.
        foreach (int x in Enumerable.Range(0, 17).Concat(Enumerable.Range(313, 23))) {
            Assert.True(first.TileSolid(first.tiles[x, 14]) && first.tiles[x, 13] == 0, "column " + x);
        }
    }

    [Fact]
    public void ShipPlacedOverThePlayerLandsHimBackInTheSameColumn() {
        Universe(5, 6);
        GameObject.Find("planet").transform.position = new Vector3(100, -50, 0);
        Frames(120);
        var player = Player();
        Assert.True(Until(() => player.onGround, 120));
        // This is where the player stood before boarding, compared with the column after
        // respawning at the ship's position.
        Vector2 left = player.p;

        Frames(2, "Fire2");
        Assert.True(Until(() => gmu.marioInShip, 60));
        gmw.SpawnMarioAndTakeControl(ship.position);
        Assert.True(Mathf.Abs(Player().p.x - left.x) <= 1);
    }

    [Fact]
    public void WallStopsThePlayer() {
        Standalone(6, play: true);
        Frames(30);
        int width = Tiles().Max(t => t.x) + 1;
        // Range(20, width - 21) covers columns 20 to width - 2, so c + 1 always stays inside the
        // world.
        int x = Enumerable.Range(20, width - 21).First(c => Ground(c) >= 0 && Ground(c + 1) > Ground(c));
        var player = Player();
        Put(player, new Vector2(x - 1, Ground(x) + 1));

        Frames(40, "Horizontal");

        Assert.True(player.onGround);
        Assert.Equal(Ground(x) + 1, player.p.y);
        // After 40 frames of Horizontal input, the player must still be on the starting row and no
        // further right than x + 0.01.
        Assert.InRange(player.p.x, x - 0.2f, x + 0.01f);
    }

    [Fact]
    public void BumpedBlockKnocksOffTheGoombaOnIt() {
        Standalone(7, play: true);
        Frames(30);
        // Picks the first tile whose type is 2 to 5 and places the goomba at y + 1 and the player
        // at y - 3.
        TileIndex block = Tiles().First(t => t.type == 2 || t.type == 3 || t.type == 4 || t.type == 5);
        var goomba = Goombas()[0];
        Put(goomba, new Vector2(block.x, block.y + 1));
        Put(Player(), new Vector2(block.x, block.y - 3));
        Frames(1);

        Frames(10, "Fire1");

        Assert.True(goomba.dead);
    }

    [Fact]
    public void StandalonePlayerWhoCanDieFallsToHisDeathAndRespawnsNearby() {
        Standalone(8, play: true);
        gmw.StandaloneCanDie = true;
        Frames(30);
        var player = Player();
        int width = Tiles().Max(t => t.x) + 1;
        // Picks the first column from 20 whose Ground is negative while its left neighbour's is
        // not, and starts the player on that neighbour.
        int pit = Enumerable.Range(20, width - 21).First(x => Ground(x) < 0 && Ground(x - 1) >= 0);
        Put(player, new Vector2(pit - 1, Ground(pit - 1) + 1));

        Input.SetAxis("Horizontal", 1);
        Assert.True(Until(() => player.dead, 120));
        Input.SetAxis("Horizontal", 0);
        // The player is still dead after 99 frames and alive 2 frames later, and must then be
        // above y = 0 and within 10 columns of the pit.
        Frames(99);
        Assert.True(player.dead);
        Frames(2);
        Assert.False(player.dead);
        Assert.True(player.p.y > 0 && Mathf.Abs(player.p.x - pit) < 10);
    }

    [Fact]
    public void MushroomFromAQuestionBlockGivesALife() {
        Universe(13, 10);
        Frames(120);
        var player = Player();
        // ToList takes a snapshot of the blocks before they are hit, and the test returns at the
        // first block that yields a mushroom.
        foreach (TileIndex block in Tiles().Where(t => t.type == 4).ToList()) {
            Assert.True(Until(() => !player.dead, 200));
            Put(player, new Vector2(block.x, block.y - 3));
            Frames(10, "Fire1");
            Frames(60);
            var mushroom = Object.FindObjectsOfType<EntityRef>().Select(r => r.e).FirstOrDefault(e => e.type == GameManagerWorld.EntityType.Mushroom);
            if (mushroom != null) {
                int lives = gmu.lives;
                Put(player, mushroom.p);
                Frames(2);
                Assert.Equal(lives + 1, gmu.lives);
                Assert.True(mushroom.dead);
                return;
            }
        }
        Assert.Fail("no question block gave a mushroom");
    }

    [Fact]
    public void ARGBToColorReadsAlphaRedGreenBlue() {
        // The value is read as alpha FF, red F2, green 6F and blue A3, each divided by 255.
        Color c = UtilityDump.ARGBToColor(0xFFF26FA3);
        Assert.Equal((0xF2 / 255f, 0x6F / 255f, 0xA3 / 255f, 1f), (c.r, c.g, c.b, c.a));
        Assert.Equal(0x80 / 255f, UtilityDump.ARGBToColor(0x80000000).a);
    }
}
