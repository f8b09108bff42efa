using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A generated planet. tiles is indexed [x, row], row 0 the top row, so y from the core is
/// height - 1 - row. Values: 0 empty, 1 ground, 2 brick, 3 small brick, 4 question block,
/// 5 small brick (alt), 6 used block, 16 ground top, 17 ground with grass, 18 ground with flowers,
/// 64 to 69 background markers.
/// </summary>
public class World {
    public int seed;
    public int width;
    public int height;
    public int[,] tiles;

    // x, and the row of the ground tile under the spawn.
    public Vector2 spawn_pos;

    // x and row of the empty cell each coin or goomba starts in.
    public List<Vector2> coins = new List<Vector2>();
    public List<Vector2> goombas = new List<Vector2>();

    // Empty cells and background markers are not solid.
    public bool TileSolid(int tile) {
        return tile > 0 && tile < 64;
    }
}
