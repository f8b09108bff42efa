// Stand-in for the Unity engine: 2D physics queries over axis-aligned box colliders, written for
// this project so that the game's scripts build and run without Unity.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

    public class Collider2D : Behaviour {
    }

    public class BoxCollider2D : Collider2D {
        public Vector2 size = new Vector2(1, 1);
    }

    public struct RaycastHit2D {
        public Collider2D collider;
        public Vector2 centroid;
        public Vector2 normal;
        public float distance;
    }

    public static class Physics2D {
        // Overlaps thinner than this count as touching, not overlapping: a contact tolerance.
        private const float Skin = 0.01f;

        // Each live collider in the mask, with its centre and half size in world space.
        private static IEnumerable<(BoxCollider2D c, Vector2 centre, Vector2 half)> Boxes(int layerMask) {
            foreach (var c in Engine.colliders) {
                if (c.enabled && !c.destroyed && (layerMask & (1 << c.gameObject.layer)) != 0 && c.gameObject.activeInHierarchy) {
                    // Only position and scale are used. The transform's rotation is ignored, and
                    // so is the angle argument of both queries, while Unity turns the boxes by
                    // both.
                    Vector3 scale = c.transform.lossyScale;
                    yield return (c, c.transform.position, new Vector2(Mathf.Abs(c.size.x * scale.x), Mathf.Abs(c.size.y * scale.y)) / 2);
                }
            }
        }

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask) {
            var found = new List<Collider2D>();
            foreach (var (c, centre, half) in Boxes(layerMask)) {
                Vector2 reach = half + size / 2;
                if (Mathf.Abs(point.x - centre.x) < reach.x - Skin && Mathf.Abs(point.y - centre.y) < reach.y - Skin) {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }

        // Hits sorted by distance. A box that starts inside a collider hits it at distance 0.
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask) {
            var hits = new List<RaycastHit2D>();
            foreach (var (c, centre, half) in Boxes(layerMask)) {
                Vector2 reach = half + size / 2 - new Vector2(Skin, Skin);
                Vector2 offset = origin - centre;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                Vector2 normal = -direction;
                bool miss = false;
                for (int axis = 0; axis < 2 && !miss; ++axis) {
                    float o = axis == 0 ? offset.x : offset.y;
                    float d = axis == 0 ? direction.x : direction.y;
                    float r = axis == 0 ? reach.x : reach.y;
                    if (d == 0) {
                        miss = Mathf.Abs(o) >= r;
                        continue;
                    }
                    float near = (-Mathf.Sign(d) * r - o) / d, far = (Mathf.Sign(d) * r - o) / d;
                    if (near > enter) {
                        enter = near;
                        normal = axis == 0 ? new Vector2(-Mathf.Sign(d), 0) : new Vector2(0, -Mathf.Sign(d));
                    }
                    exit = System.Math.Min(exit, far);
                }
                if (miss || enter >= exit || exit <= 0 || enter > distance) {
                    continue;
                }
                if (enter < 0) {
                    enter = 0;
                    normal = -direction;
                }
                hits.Add(new RaycastHit2D { collider = c, centroid = origin + direction * enter, normal = normal, distance = enter });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask) {
            RaycastHit2D[] hits = BoxCastAll(origin, size, angle, direction, distance, layerMask);
            return hits.Length > 0 ? hits[0] : new RaycastHit2D();
        }
    }
}
