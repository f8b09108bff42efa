using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// The scene and its prefabs as code: what Unity's scene and prefab assets would hand
/// GameManagerWorld. There is no art: every sprite, material, clip and piece is a blank
/// placeholder named after what it stands for.
/// </summary>
public static class WorldScene {

    // Builds the scene and returns its GameManagerWorld, not yet started: the first frame starts
    // it, as in Unity.
    public static GameManagerWorld Build() {
        // The prefabs sit under an inactive root, so that only their clones are live.
        Transform prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);

        GameObject mainCamera = new GameObject("Main Camera");
        mainCamera.tag = "MainCamera";
        mainCamera.AddComponent<Camera>();
        mainCamera.AddComponent<MotionBlur>();

        GameObject game = new GameObject("Game");
        game.AddComponent<AudioSource>();
        SoundManager soundManager = game.AddComponent<SoundManager>();
        string[] sounds = System.Enum.GetNames(typeof(SoundManager.Sound));
        soundManager.clips = new AudioClip[sounds.Length];
        for (int i = 0; i < sounds.Length; ++i) {
            soundManager.clips[i] = new AudioClip { name = sounds[i] };
        }

        GameManagerWorld gmw = game.AddComponent<GameManagerWorld>();
        gmw.playerPrefab = Entity("player", prefabs, 1, 0);
        gmw.mushroomPrefab = Entity("mushroom", prefabs, 1, 0);
        gmw.coinPrefab = Entity("coin", prefabs, 1, 0);
        // Child 0 is the squished sprite, child 1 the living one, and then one decoration for
        // each decoration number 1 to 15.
        gmw.goombaPrefab = Entity("goomba", prefabs, 17, 1);
        gmw.toadyPrefab = Entity("toad", prefabs, 1, -1);

        gmw.tileCollider = Collider<TileIndex>("tile collider", prefabs, "World");
        gmw.goombaCollider = Collider<EntityRef>("goomba collider", prefabs, "GoombaWorld");
        // The player's layer is its own, so the player's goomba check never finds the player.
        gmw.entityCollider = Collider<EntityRef>("entity collider", prefabs, "Player");

        // In PrefabFromTileType's order.
        string[] tiles = { "ground", "brick", "small brick", "ground with grass", "ground top", "question block" };
        gmw.Tiles = new Transform[tiles.Length];
        for (int i = 0; i < tiles.Length; ++i) {
            gmw.Tiles[i] = Prefab(tiles[i], prefabs);
            gmw.Tiles[i].gameObject.AddComponent<Tile>();
            gmw.Tiles[i].gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(tiles[i]);
        }

        // Three groups of 8, as BackgroundIndex counts them.
        gmw.BgPartPrefabs = new Transform[24];
        for (int i = 0; i < gmw.BgPartPrefabs.Length; ++i) {
            gmw.BgPartPrefabs[i] = Prefab("background piece " + i, prefabs);
        }

        GameObject planetMesh = Prefab("planet mesh", prefabs).gameObject;
        planetMesh.AddComponent<MeshFilter>();
        planetMesh.AddComponent<MeshRenderer>().sharedMaterial = new Material("planet");
        gmw.planetMeshPrefab = planetMesh.AddComponent<PlanetMesh>();
        return gmw;
    }

    private static Transform Prefab(string name, Transform parent) {
        Transform t = new GameObject(name).transform;
        t.parent = parent;
        return t;
    }

    // A root with sprite children, the animator on child animated (none when -1).
    private static Transform Entity(string name, Transform prefabs, int sprites, int animated) {
        Transform root = Prefab(name, prefabs);
        for (int i = 0; i < sprites; ++i) {
            GameObject sprite = Prefab(name + " sprite " + i, root).gameObject;
            sprite.AddComponent<SpriteRenderer>();
            if (i == animated) {
                sprite.AddComponent<Animator>();
            }
        }
        return root;
    }

    // A 1 by 1 box collider with its index component, on its layer.
    private static BoxCollider2D Collider<T>(string name, Transform prefabs, string layer) where T : Component, new() {
        GameObject go = Prefab(name, prefabs).gameObject;
        go.layer = LayerMask.NameToLayer(layer);
        go.AddComponent<T>();
        return go.AddComponent<BoxCollider2D>();
    }
}
