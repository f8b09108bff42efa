using UnityEngine;

public partial class GameManagerWorld {

    #region Transform to universe

    /// <summary>
    /// The inverse of TransformUniverseToWorld. Tile x turns clockwise from the planet's top, a
    /// full turn every world.width tiles, and y is the height above the surface. position is
    /// relative to worldRoot, and rotation is the z rotation in degrees that stands an object
    /// upright there.
    /// </summary>
    private void TransformWorldToUniverse(Vector2 p, out Vector2 position, out float rotation) {
        float angle = (2 * Mathf.PI) * p.x / world.width;
        position = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle)) * (worldRadius + p.y);
        rotation = -angle * Mathf.Rad2Deg;
    }

    #endregion
}
