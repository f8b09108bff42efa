using UnityEngine;
using System.Collections.Generic;

public class WorldGen : MonoBehaviour {

    public int seed;
    public int area_type;
    public World output;

    private const int height = 20;
    private const int spawnX = 3;
    private const int minGround = 2;
    private const int maxGround = 9;
    // Pits stay out of the first 17 and the last 23 columns, so the spawn and World 1-1's toad
    // stand on ground.
    private const int pitFreeStart = 17;
    private const int pitFreeEnd = 23;

    // Chances at the end of each stretch of ground: { the surface steps up or down, a pit
    // follows, a row of blocks hangs over the stretch }, for each area type:
    //  0 rolling grassland, 1 flat plains full of blocks, 2 hills, 3 broken land full of pits,
    //  4 rough mountains.
    private static readonly float[,] areaSettings = {
        { 0.4f, 0.15f, 0.35f },
        { 0.1f, 0.1f, 0.6f },
        { 0.7f, 0.15f, 0.25f },
        { 0.4f, 0.5f, 0.2f },
        { 0.9f, 0.2f, 0.1f },
    };

    // Brick, small brick, question block and small brick (alt), the question block twice as
    // likely as the others.
    private static readonly int[] blockTypes = { 2, 3, 4, 4, 5 };

    private System.Random random;
    private World world;

    public void BenWantsThisInit() {
        seed = 0;
        area_type = 0;
        output = null;
    }

    // Builds output from seed and area_type alone, with a generator of its own so that the game's
    // UnityEngine.Random sequence is left as it was.
    public void GenerateAll() {
        random = new System.Random(seed);
        int area = Mathf.Clamp(area_type, 0, 4);

        world = new World();
        world.seed = seed;
        world.height = height;
        world.width = (seed == 0) ? 336 : random.Next(150, 301);
        world.tiles = new int[world.width, height];

        // Top tile y of each column, -1 in a pit. World 1-1 is flat at y = 5.
        int[] ground = new int[world.width];
        int h = (seed == 0) ? 5 : random.Next(3, 7);
        int x = 0;
        while (x < world.width) {
            int start = x;
            int length = random.Next(4, 10);
            for (; x < world.width && x < start + length; ++x) {
                ground[x] = h;
                SetTile(x, h, random.Next(16, 19));
                for (int y = 0; y < h; ++y) {
                    SetTile(x, y, 1);
                }
            }
            if (random.NextDouble() < areaSettings[area, 2]) {
                AddBlockRow(start, x - start, h);
            }
            if (seed != 0 && random.NextDouble() < areaSettings[area, 0]) {
                h = Mathf.Clamp(h + (random.Next(2) == 0 ? -1 : 1), minGround, maxGround);
            }
            if (x >= pitFreeStart && x + 3 <= world.width - pitFreeEnd && random.NextDouble() < areaSettings[area, 1]) {
                int pit = random.Next(2, 4);
                for (int i = 0; i < pit; ++i) {
                    ground[x++] = -1;
                }
            }
        }

        for (x = 0; x < world.width; ++x) {
            // Goombas stand on the surface, about one in ten columns, none near the spawn.
            int fromSpawn = Mathf.Abs(x - spawnX);
            if (ground[x] >= 0 && Mathf.Min(fromSpawn, world.width - fromSpawn) > 8 && random.NextDouble() < 0.1) {
                AddIfEmpty(world.goombas, x, ground[x] + 1);
            }
            // Coins float two cells above the surface.
            if (ground[x] >= 0 && random.NextDouble() < 0.08) {
                AddIfEmpty(world.coins, x, ground[x] + 2);
            }
        }

        // A few background pieces high in the sky.
        int pieces = random.Next(3, 8);
        for (int i = 0; i < pieces; ++i) {
            int px = random.Next(world.width);
            int py = random.Next(15, height);
            if (world.tiles[px, Row(py)] == 0) {
                SetTile(px, py, 64 + random.Next(6));
            }
        }

        world.spawn_pos = new Vector2(spawnX, Row(ground[spawnX]));
        output = world;
    }

    private int Row(int y) {
        return height - 1 - y;
    }

    private void SetTile(int x, int y, int tile) {
        world.tiles[x, Row(y)] = tile;
    }

    private void AddIfEmpty(List<Vector2> list, int x, int y) {
        if (world.tiles[x, Row(y)] == 0) {
            list.Add(new Vector2(x, Row(y)));
        }
    }

    // 1 to 5 blocks four tiles above a stretch of flat ground, within reach from below, with
    // coins over about half of them.
    private void AddBlockRow(int start, int stretch, int h) {
        int length = Mathf.Clamp(random.Next(1, 6), 1, stretch);
        int bx = start + random.Next(stretch - length + 1);
        for (int i = bx; i < bx + length; ++i) {
            SetTile(i, h + 4, blockTypes[random.Next(blockTypes.Length)]);
            if (random.NextDouble() < 0.5) {
                AddIfEmpty(world.coins, i, h + 5);
            }
        }
    }
}
