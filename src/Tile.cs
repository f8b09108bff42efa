using UnityEngine;

public class Tile : MonoBehaviour {

    private const float bounceDuration = 0.2f;
    private const float bounceHeight = 0.3f;

    private float bounceTimer;
    private Vector3 restPosition;

    // Places the tile at height y above the core's surface, angle radians clockwise from the
    // planet's top, turned upright.
    public void TransformToUniverse(float worldRadius, int x, int y, float angle) {
        transform.localPosition = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0) * (worldRadius + y);
        transform.localRotation = Quaternion.Euler(0, 0, -angle * Mathf.Rad2Deg);
    }

    public void TriggerBounce() {
        // A bump during a hop restarts it from where the tile rests.
        if (bounceTimer <= 0) {
            restPosition = transform.localPosition;
        }
        bounceTimer = bounceDuration;
    }

    void Update() {
        if (bounceTimer <= 0) {
            return;
        }
        bounceTimer -= Time.deltaTime;
        if (bounceTimer <= 0) {
            transform.localPosition = restPosition;
            return;
        }
        // The tile hops outward, along its own up, and comes back down.
        float hop = Mathf.Sin(Mathf.PI * (1 - bounceTimer / bounceDuration)) * bounceHeight;
        transform.localPosition = restPosition + (transform.localRotation * new Vector3(0, 1, 0)) * hop;
    }
}
