using UnityEngine;

// Sits on each tile collider: which tile it is, and the tile object that shows it.
public class TileIndex : MonoBehaviour {
    public int x;
    public int y;
    public int type;
    public GameObject go;
}
