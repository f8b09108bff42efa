using UnityEngine;

// Sits on each entity collider: the entity that owns it.
public class EntityRef : MonoBehaviour {
    public GameManagerWorld.Entity e;
}
