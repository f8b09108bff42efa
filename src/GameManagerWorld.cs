using UnityEngine;
using System.Collections.Generic;

public partial class GameManagerWorld : MonoBehaviour {

    /// <summary>
    /// Seconds each generated world stays on screen when StandaloneCycleWorlds is on; Update counts
    /// cycleWorldTimer down from it and then replaces the world with the one at the next x
    /// coordinate.
    /// </summary>
    private const float cycleWorldDuration = 0.2f;
    private GameManagerUniverse gmu;
    private Transform ship;
    private SoundManager soundManager;

    /// <summary>
    /// Set once the toad has spoken. On a world whose seed is 0 it is what lets Fire2 call the
    /// ship, and it picks which toad line plays. It is public and Destroy does not reset it, so it
    /// carries over between worlds handled by this component.
    /// </summary>
    public bool hasFoundFirstToad;

    private Mode mode;
    private WorldInfo worldInfo;

    /// <summary>
    /// Player horizontal tuning. Acceleration and decceleration are multiplied by
    /// Time.fixedDeltaTime in UpdateEntityControl and change velocity, which UpdateEntity adds to
    /// the position once per Update, so speeds are in tiles per update. On the ground with no input
    /// the speed drops by decceleration each step and snaps to zero at or below speedAtStop.
    /// Example with a 0.02 step: from 0.17 it loses 0.008 per step, reaches 0.05 after 15 steps and
    /// then stops.
    /// </summary>
    private float acceleration = 0.8f;
    private float decceleration = 0.4f;
    private float speedAtStop = 0.05f;
    private float maxSpeed = 0.17f;

    /// <summary>
    /// Goomba and item counterparts of the player values; the top speed is also multiplied by
    /// worldInfo.goombaSpeed. goombaSpeedAtStop is above the unscaled top speed, so a goomba with
    /// no move input on the ground stops at once: 0.025 minus 0.56 times 0.02 is 0.0138, which is
    /// at most 0.1 and snaps to zero.
    /// </summary>
    private float goombaAcceleration = 0.8f;
    private float goombaDecceleration = 0.56f;
    private float goombaSpeedAtStop = 0.1f;
    private float goombaMaxSpeed = 0.025f;

    /// <summary>
    /// Gravity is added to vertical velocity each step while airborne and no jump impulse remains,
    /// scaled by worldInfo.gravityModifier; maxFallSpeed caps downward velocity at one tile per
    /// update.
    /// </summary>
    private float gravity = -1.5f;
    private float maxFallSpeed = 1f;

    /// <summary>
    /// Jump timing. startJumpImpulse is the upward velocity held while a jump is active.
    /// jumpImpulseTimer is how long it is held. highJumpImpulseTimer is how long jump must stay
    /// pressed before the hold is stretched by 0.8 times jumpImpulseTimer. With a 0.02 step a tap
    /// rises 0.2 per update for about 10 updates, and a held jump for about 18.
    /// </summary>
    private float startJumpImpulse = 0.2f;
    private float jumpImpulseTimer = 0.2f;
    private float highJumpImpulseTimer = 0.15f;

    /// <summary>
    /// Seconds spent in Mode.Dying; Update adds fixedDeltaTime per frame and, once past 2, hands
    /// off to the universe manager or respawns the player.
    /// </summary>
    private float dyingModeTimer = 0;
    /// <summary>
    /// Seconds of protection after spawning or respawning, set to 2. While it is above zero the
    /// player sprite blinks in UpdatePlayer, and any goomba contact smashes the goomba instead of
    /// killing the player.
    /// </summary>
    private float respawnInvulnerabilityTimer = 0;

    /// <summary>
    /// These hold bit masks from LayerMask.GetMask, not layer indices, and are passed as the
    /// layerMask argument of Physics2D queries: WORLD_LAYER for the ground casts in UpdateEntity,
    /// GOOMBA_LAYER for the player's overlap test against other entities.
    /// </summary>
    private int WORLD_LAYER;
    private int GOOMBA_LAYER;

    // Tile types as stored in the generated world.
    private const int TILE_GROUND = 1;
    /// <summary>
    /// A cell value of 0 is empty, and values from 64 up are background markers (64 to 69 become
    /// clouds); both are skipped when tile meshes and colliders are built. After the player bumps
    /// them, TILE_QUESTION becomes TILE_EMPTY and TILE_BRICK_SMALL_ALT becomes TILE_BRICK.
    /// </summary>
    private const int TILE_BRICK = 2;
    private const int TILE_BRICK_SMALL = 3;
    private const int TILE_QUESTION = 4;
    private const int TILE_BRICK_SMALL_ALT = 5;
    private const int TILE_EMPTY = 6;
    private const int TILE_GROUND_TOP = 16;
    private const int TILE_GROUND_WITH_GRASS = 17;
    private const int TILE_GROUND_WITH_FLOWERS = 18;

    /// <summary>
    /// The three goomba kinds differ only in the AI in UpdateEntities and count toward
    /// worldInfo.goombaCount. Living CoinStatic and Toad entities are skipped by UpdateEntities.
    /// CoinDynamic moves without ground collision.
    /// </summary>
    public enum EntityType {
        Player,
        GoombaStandard,
        GoombaCanJump,
        GoombaAlwaysJump,
        Mushroom,
        CoinStatic,
        CoinDynamic,
        Toad,
    }

    /// <summary>
    /// KillEntity sets dyingTimer and side effects from the reason: OutOfBounds 1 s; Squished 4 s
    /// with the squished sprite; Smashed 2 s; Eaten 0.05 s with a life or coin reward; Pinged 0.75
    /// s with a small hop. KillPlayer only checks for Goombaed, to play the die animation.
    /// </summary>
    private enum Reason {
        OutOfBounds,
        Squished,
        Goombaed,
        Smashed,
        Eaten,
        Pinged,
    }

    #region Standalone mode

    /// <summary>
    /// Settings for running this component alone in a scene. Start builds a world itself,
    /// StandalonePlay spawns the player, StandaloneCycleWorlds keeps replacing the world, and
    /// StandaloneCanDie decides whether falling out or goomba contact kills the player during
    /// StandalonePlay.
    /// </summary>
    public bool StandaloneMode;
    public bool StandalonePlay;
    public bool StandaloneCycleWorlds;
    public bool StandaloneCanDie;
    /// <summary>
    /// A value of -1 means use the seed and area type the game derived; any other value overrides
    /// them in GenerateBasicWorld. A seed of 0 also makes Start build a World_1_1 world at planet
    /// 0,0.
    /// </summary>
    public int StandaloneSeed = -1;
    public int StandaloneAreaType = -1;

    #endregion

    #region Scene setup

    private WorldGen worldGen;

    private Transform worldRoot;
    private Transform bgRoot;
    private Transform tilesRoot;
    private Transform worldCollidersRoot;
    public Transform playerPrefab;
    public Transform goombaPrefab;
    public Transform mushroomPrefab;
    public Transform coinPrefab;
    public Transform toadyPrefab;

    public PlanetMesh planetMeshPrefab;

    public BoxCollider2D tileCollider;
    public BoxCollider2D entityCollider;
    public BoxCollider2D goombaCollider;
    public Transform[] Tiles;
    public Transform[] BgPartPrefabs;

    private PlanetMesh planetCore;

    private World world;
    /// <summary>
    /// Radius at which a strip world.width tiles long closes into a full circle: width / 2π, so
    /// each tile column spans one unit of circumference.
    /// </summary>
    private float worldRadius;

    /// <summary>
    /// Outer sky radius, 1.5 times worldRadius. The five sky rings sit between the two radii, and
    /// this value is reported as the atmospheric radius.
    /// </summary>
    private float skyRadius;
    private Color[] paletteSky;
    private Color paletteDirt;
    private Color paletteBrick;
    private Color paletteCore;
    /// <summary>
    /// Group of background prefabs that BackgroundIndex uses; SetPalettes sets it from 0 to 4.
    /// </summary>
    private int backgroundSet;

    /// <summary>
    /// Flat-world point the camera follows. UpdateCamera sets it and TransformToUniverse maps it
    /// onto the planet; y is a fixed height of 8 except while easing after leaving the ship.
    /// </summary>
    private Vector2 cameraPosition;

    #endregion


    #region Entities

    /// <summary>
    /// One class for every simulated thing: the player, goombas, mushrooms, coins and the toad.
    /// Positions are in tile units of the flat world, with x in [0, width) and wrapping and y
    /// upward from the bottom. op is the position before the last move in UpdateEntity, which the
    /// AI compares with p to notice being stuck.
    /// </summary>
    public class Entity
    {
        public EntityType type;

        // Physics
        public Vector2 op;
        public Vector2 p;
        /// <summary>
        /// Displacement added to p on each UpdateEntity, so it is in tiles per update, not per
        /// second.
        /// </summary>
        public Vector2 v;
        /// <summary>
        /// Facing. Only x is used, as -1 or 1, for sprite flipping, side-hit checks in the air and
        /// goomba direction.
        /// </summary>
        public Vector2 f;
        public Transform go;
        /// <summary>
        /// collisionSize is the scaled collider size and collisionOffset the shift from p to the
        /// collider centre; both are set only when InitialiseEntity first creates the collider.
        /// </summary>
        public Vector2 collisionSize;
        public Vector2 collisionOffset;
        /// <summary>
        /// Collider that stands for the entity in the physics scene. KillEntity destroys it and
        /// sets it to null, and UpdateEntity checks for null before using it.
        /// </summary>
        public BoxCollider2D worldCollider;

        // Status
        public bool dead;
        /// <summary>
        /// Seconds left before a dead entity's game object is destroyed and the entity is queued in
        /// killList; KillEntity sets it per Reason.
        /// </summary>
        public float dyingTimer;

        // Control
        public float move;
        /// <summary>
        /// Control inputs, written by UpdatePlayer or by the AI in UpdateEntities and read by
        /// UpdateEntityControl. Only the sign of move matters. A non-zero jump starts a jump on the
        /// ground and stretches it into a high jump while held.
        /// </summary>
        public float jump;

        // Jumping
        public bool onGround;
        /// <summary>
        /// Jump state. triggerJump is true during the rise phase, jumpImpulse is the upward
        /// velocity forced during it, and the two timers count down the hold and the high-jump
        /// threshold. TriggerJump sets them; landing, head bumps and walking off an edge clear
        /// parts of them.
        /// </summary>
        public bool triggerJump;
        public bool triggeredHighJump;
        public float triggerJumpTimer;
        public float triggerHighJumpTimer;
        public float jumpImpulse;
        /// <summary>
        /// When set, UpdateEntities forces jump to 1 for one update and clears the flag, so a
        /// spawned mushroom or goomba hops out of its block.
        /// </summary>
        public bool manualTriggerJump;

        // AI
        public float decisionTimer;

        // Index of coin
        public int coinIndex;
    }
    
    /// <summary>
    /// Null before SpawnMarioAndTakeControl and after GetBackInShip or Destroy; Update returns
    /// early when UpdatePlayer leaves it null.
    /// </summary>
    private Entity player;
    /// <summary>
    /// Holds every non-player entity, including mushrooms, coins and the toad. Dead entities stay
    /// in the list until their dyingTimer runs out.
    /// </summary>
    private List<Entity> goombas = new List<Entity>();
    /// <summary>
    /// Entities to remove from goombas once UpdateEntities has finished; removing them inside that
    /// foreach would invalidate its enumerator.
    /// </summary>
    private List<Entity> killList = new List<Entity>();

    /// <summary>
    /// playerSpawnPosition is the standing point used when spawning at the world's own spawn;
    /// playerDiePosition is where KillPlayer recorded the player, and the respawn search starts
    /// there.
    /// </summary>
    private Vector2 playerSpawnPosition;
    private Vector2 playerDiePosition;

    /// <summary>
    /// Only used on a world whose seed is 0, where the single toad is placed.
    /// </summary>
    private Vector2 toadSpawnPosition;

    /// <summary>
    /// Becomes true when Fire2 is pressed on the ground. The player is made to jump, and
    /// GetBackInShip runs at the top of the jump or when the head hits a tile.
    /// </summary>
    private bool enteringShip = false;
    /// <summary>
    /// One-shot request that makes UpdatePlayer treat jump as pressed for a single update. It is
    /// set on arrival from the ship, on respawn and when the ship is called.
    /// </summary>
    private bool manualJumpTrigger = false;
    /// <summary>
    /// Set by the player's TriggerJump so that holding jump does not start a new jump on landing.
    /// It is cleared when jump reads 0 and by TriggerImpulse.
    /// </summary>
    private bool requireJumpRetrigger = false;
    /// <summary>
    /// Seconds until the next idle animation. It only counts down while the player stands still
    /// with no input, and it is re-rolled between 3 and 8.
    /// </summary>
    private float idleTimer = 0;

    /// <summary>
    /// inRangeOfToad is recomputed during each UpdateEntity of the player, from the overlap test.
    /// toadTalkTimer is -1 until the first line plays; after that it counts seconds since the last
    /// line and only advances while the player is in range.
    /// </summary>
    private bool inRangeOfToad = false;
    private float toadTalkTimer = -1;

    /// <summary>
    /// hasCreatedShip is set whenever the ship is called. timeSinceLeftShip drives the camera
    /// easing from the player's height to the fixed camera height after spawning from the ship.
    /// </summary>
    private bool hasCreatedShip = false;
    private float timeSinceLeftShip = 0;

    #endregion

    #region Public methods

    /// <summary>
    /// gmu receives the death, ship, coin and life callbacks and shows messages; ship is hidden on
    /// spawn and shown again on boarding. Both are null-checked where used, so the component also
    /// runs without them in standalone mode.
    /// </summary>
    public void Setup(GameManagerUniverse gmu, Transform ship) {
        this.gmu = gmu;
        this.ship = ship;
    }

    // Creates a world to a state where it is appearing in the universe view.
    public WorldInfo CreateWorld(Transform parent, int planetIndexX, int planetIndexY, GameManagerUniverse.World.Type type) {

        // Builds only what the universe view needs: tile data, palettes, goomba settings and the
        // sky rings under a new worldRoot, leaving mode at UniverseSky; Populate must follow
        // before any entity exists. worldInfo is replaced, and the returned object is that same
        // instance.
        worldInfo = new WorldInfo();

        // Seed derived from the planet coordinates through HashCoord. gseed is the value the
        // generator and the info receive; World_1_1 forces it to 0, while wseed still seeds
        // Random.
        int wseed = (1 + Mathf.Abs(HashCoord(planetIndexX, planetIndexY)));
        int gseed = wseed;

        if (type == GameManagerUniverse.World.Type.World_1_1)
            gseed = 0;

        Debug.Log("Creating World at " + planetIndexX + "," + planetIndexY + " with seed=" + gseed);

        // Random is seeded here, before the area roll. The goomba rolls in GenerateBasicWorld and
        // the palette rolls in SetPalettes then draw from the same sequence one after another, so
        // changing the number or order of those draws changes every result after them for the same
        // coordinates.
        Random.InitState(wseed);

        int areaType = 0;

        if (type == GameManagerUniverse.World.Type.World_1_1) {
            areaType = 0;
        } else {
            // Area type weights: below 0.3 gives 0, then 6% for 1, 14% for 2 and 25% each for 3
            // and 4. For example r = 0.4 is past 0.36 and below 0.5, so it gives area 2.
            float r = Random.value;
            if (r < 0.3f) {
                areaType = 0;
            }
            else if(r < 0.36f) {
                areaType = 1;
            }
            else if(r < 0.5f) {
                areaType = 2;
            }
            else if(r < 0.75f) {
                areaType = 3;
            } else {
                areaType = 4;
            }
        }

        // A fresh unnamed root under the caller's parent holds everything visible for this world
        // (sky, core, tiles, background and entity objects), so Destroy can remove it in one call.
        worldRoot = new GameObject().transform;
        worldRoot.transform.parent = parent;
        worldRoot.transform.localPosition = Vector3.zero;        

        // Order matters: GenerateBasicWorld sets world, worldRadius and skyRadius and fills
        // worldInfo. SetPalettes fills paletteSky, and CreateSkyGeometry then reads both the radii
        // and paletteSky.
        GenerateBasicWorld(gseed, areaType);
        SetPalettes(areaType);

        mode = Mode.UniverseSky;

        CreateSkyGeometry();

        // info is the same object as worldInfo, not a copy, so the goomba and gravity settings
        // that GenerateBasicWorld stored are already in it. populated stays false until Populate
        // runs.
        WorldInfo info = worldInfo;
        info.atmosphericRadius = skyRadius;
        info.worldRadius = worldRadius;
        info.populated = false;
        info.seed = gseed;
        info.x = planetIndexX;
        info.y = planetIndexY;
        info.type = type;
        info.world = null;

        return info;
    }

    /// <summary>
    /// Picks one of five colour sets, weighted by area type, and derives the sky, core, dirt and
    /// brick colours from it with small random tints; it also chooses backgroundSet. Each palette
    /// holds seven ARGB values: five sky layers, then the core colour, then the brick colour.
    /// </summary>
    void SetPalettes(int areaType) {

        uint[] palette0 = { 0xFFF26FA3, 0xFFF57EAE, 0xFFF993BD, 0xFFFDACCD, 0xFFFFCAE0, 0xFF0E4159, 0xFF327FAE };
        uint[] palette1 = { 0xFF6FECF2, 0xFF7EF0F5, 0xFF93F7F9, 0xFFACFBFD, 0xFFCAFEFF, 0xFF4F4619, 0xFF9D9343 };
        uint[] palette2 = { 0xFF6FF2BE, 0xFF7EF5C5, 0xFF93F9CF, 0xFFACFDDC, 0xFFCAFFE9, 0xFF4F2B19, 0xFF9D6643 };
        uint[] palette3 = { 0xFF002923, 0xFF002D26, 0xFF04322E, 0xFF063935, 0xFF083E39, 0xFF353234, 0xFF726D70 };
        uint[] palette4 = { 0xFFA1F49A, 0xFFADF6A5, 0xFFB9F8B2, 0xFFC9FAC3, 0xFFDAFBD6, 0xFF194F48, 0xFF1F988D };

        uint[][] paletteSet = {palette0, palette1, palette2, palette3, palette4};

        const int purpleBackgroundSet = 0;
        const int orangeBackgroundSet = 1;
        const int yellowBackgroundSet = 2;
        const int greenBackgroundSet = 3;
        const int redBackgroundSet = 4;
        int set = 0;
        // A single roll chooses the set from the area's weights. Area 0 gives the yellow set below
        // 0.8 and green otherwise; area 1 gives red, green, orange or purple at 60, 25, 10 and 5
        // percent.
        float rolledValue = Random.value;

        switch(areaType) {
            case 0:
                if (rolledValue < 0.8f)
                    set = yellowBackgroundSet;
                else
                    set = greenBackgroundSet;
                break;
            case 1:
                if (rolledValue < 0.6f)
                    set = redBackgroundSet;
                else if (rolledValue < 0.85f)
                    set = greenBackgroundSet;
                else if (rolledValue < 0.95f)
                    set = orangeBackgroundSet;
                else
                    set = purpleBackgroundSet;
                break;
            case 2:
                if (rolledValue < 0.7f)
                    set = orangeBackgroundSet;
                else if (rolledValue < 0.91f)
                    set = yellowBackgroundSet;
                else
                    set = greenBackgroundSet;
                break;
            case 3:
                if (rolledValue < 0.8f)
                    set = greenBackgroundSet;
                else if (rolledValue < 0.9f)
                    set = yellowBackgroundSet;
                else if (rolledValue < 0.96f)
                    set = purpleBackgroundSet;
                else
                    set = redBackgroundSet;
                break;
            case 4:
                if (rolledValue < 0.6f)
                    set = purpleBackgroundSet;
                else if (rolledValue < 0.8f)
                    set = yellowBackgroundSet;
                else
                    set = redBackgroundSet;
                break;
        }

        // Secret very unusual palette.
        if (Random.value < 0.03f)
            set = Random.Range(0, 5);

        // Try also spice up the background sets
        backgroundSet = 0;
        // Maps the colour set to a background group: purple 3, orange 4, yellow 0, green 1, red 2.
        // A further 10% roll just below picks any group from 0 to 4, whatever the colours.
        switch (set) {
            case purpleBackgroundSet:
                backgroundSet = 3;
                break;
            case orangeBackgroundSet:
                backgroundSet = 4;
                break;
            case yellowBackgroundSet:
                backgroundSet = 0;
                break;
            case greenBackgroundSet:
                backgroundSet = 1;
                break;
            case redBackgroundSet:
                backgroundSet = 2;
                break;
        }

        if (Random.value < 0.1f)
            backgroundSet = Random.Range(0, 5);

        uint[] chosenPalette = paletteSet[set];

        paletteSky = new Color[5];

        // Each of the five sky colours is moved up to 15% toward a random HSV colour, with its own
        // strength.
        for (int i = 0; i < 5; ++i) {
            float strength = Random.Range(0f, 0.15f);
            paletteSky[i] = UtilityDump.ARGBToColor(chosenPalette[i]);
            paletteSky[i] = Color.Lerp(paletteSky[i], Random.ColorHSV(), strength);
        }

        paletteCore = UtilityDump.ARGBToColor(chosenPalette[5]);
        paletteDirt = UtilityDump.ARGBToColor(chosenPalette[6]);
        paletteBrick = UtilityDump.ARGBToColor(chosenPalette[6]);

        // Core and brick share one tint strength but get separate random colours. Dirt is then set
        // equal to the tinted core, so ground tiles match the planet core.
        float strength2 = Random.Range(0f, 0.15f);
        paletteCore = Color.Lerp(paletteCore, Random.ColorHSV(), strength2);
        paletteDirt = paletteCore;
        paletteBrick = Color.Lerp(paletteBrick, Random.ColorHSV(), strength2);
    }

    // Loads the world at this state, no change in world state here.
    public void LoadWorld(Transform parent, WorldInfo info) {
        Debug.Log("TODO: Load the world!!");
        // Rebuilds the world by calling CreateWorld with info's coordinates and type, then copies
        // every field of the result onto the caller's object so existing references see the new
        // values. The component's own worldInfo field keeps pointing at the new object, not at
        // info.
        WorldInfo wi = CreateWorld(parent, info.x, info.y, info.type);

        info.atmosphericRadius = wi.atmosphericRadius;
        info.worldRadius = wi.worldRadius;
        info.populated = wi.populated;
        info.seed = wi.seed;
        info.x = wi.x;
        info.y = wi.y;
        info.type = wi.type;
        info.world = wi.world;
        info.goombaCount = wi.goombaCount;
        info.goombaNormalDecoration = wi.goombaNormalDecoration;
        info.goombaRareDecoration = wi.goombaRareDecoration;
        info.goombaScale = wi.goombaScale;
        info.goombaSpeed = wi.goombaSpeed;
        info.goombaTypeNormal = wi.goombaTypeNormal;
        info.goombaTypeRare = wi.goombaTypeRare;
        info.gravityModifier = wi.gravityModifier;
    }

    /// <summary>
    /// Second stage after CreateWorld. It builds geometry, colliders and all entities, after which
    /// UpdateEntities starts moving goombas even before the player arrives. It needs world,
    /// worldRoot and the palettes that CreateWorld set.
    /// </summary>
    public void Populate(WorldInfo wi) {
       
        mode = Mode.UniverseFull;

        GenerateWorldAndGoombas();
        
        wi.populated = true;
    }

    /// <summary>
    /// Converts a point in universe space into flat-world coordinates, or uses the generated spawn
    /// point, and starts play there. CreatePlayerAndStartGame then moves the point to a nearby
    /// standable cell, so the given point only needs to be near the planet.
    /// </summary>
    public void SpawnMarioAndTakeControl(Vector2 universeCoords, bool useWorldSpawn = false) {
        Vector2 spawnLocation;
        if (!useWorldSpawn)
            spawnLocation = TransformUniverseToWorld(universeCoords);
        else
            spawnLocation = playerSpawnPosition;
        CreatePlayerAndStartGame(spawnLocation);
        // Arriving from the ship makes the player hop once through manualJumpTrigger; spawning at
        // the world spawn does not.
        if (!useWorldSpawn)
          manualJumpTrigger = true;

        mode = Mode.Playing;

        if (ship)
        {
            ship.GetComponent<Ship>().Disappear();
        }

        // Set after CreatePlayerAndStartGame, which zeroes it, so UpdateCamera eases from the
        // player's height to the camera height over 0.25 s.
        timeSinceLeftShip = 0.25f;
    }

    /// <summary>
    /// Respawns near playerDiePosition, reusing the player's existing game object and collider, and
    /// forces one hop.
    /// </summary>
    public void RespawnMarioAndTakeControl() {
        Vector2 spawnLocation = GetRandomSpawnPositionNear(playerDiePosition);
        RespawnPlayer(spawnLocation);

        manualJumpTrigger = true;

        mode = Mode.Playing;
    }

    /// <summary>
    /// Tears the world down. DestroyImmediate removes the visual root (tiles, sky, background,
    /// entity objects) and the collider root at once, so a replacement can be built in the same
    /// frame, as the world cycling in Update does. This overload takes no arguments, so calls that
    /// pass an object still reach UnityEngine.Object.Destroy.
    /// </summary>
    public void Destroy() {
        worldInfo = null;
        world = null;
        if(worldRoot != null) {
            DestroyImmediate(worldRoot.gameObject);
            worldRoot = null;
        }
        if(worldCollidersRoot != null) {
            DestroyImmediate(worldCollidersRoot.gameObject);
            worldCollidersRoot = null;
        }
        player = null;
        goombas.Clear();

        mode = Mode.Uninitialised;
    }

    /// <summary>
    /// Ends play. The ship is placed half a tile above the player in absolute coordinates, turned a
    /// quarter turn and shown; the player's objects are destroyed, player becomes null and mode
    /// returns to UniverseFull. Each caller returns straight away, and Update then leaves the
    /// player alone because player is null or mode is no longer Playing.
    /// </summary>
    public void GetBackInShip() {
        soundManager.Play(SoundManager.Sound.ShipStartup);
        if(ship) {
            TransformWorldToUniverse(player.p + new Vector2(0, 0.5f), ship.transform, true, false, true);
            ship.transform.Rotate(0, 0, -90);
            ship.GetComponent<Ship>().Appear();                        
        }
        Destroy(player.worldCollider.gameObject);
        Destroy(player.go.gameObject);
        player = null;
        if (gmu) {
            gmu.OnMarioInShip();
        }
        mode = Mode.UniverseFull;
    }

    #endregion
    // A mode remembers the external state of a world.
    // The world exists in the following modes:
    //  UniverseSky - when the world is shown in the universe,
    //  UniverseFull - when the world is visited, but Mario is not on it yet,
    //  Playing - when Mario is playing,
    //  SpawningOutOfShip - when Mario is spawning from a ship,
    //  JumpingIntoShip - when moving to a ship,
    //  Waiting - when world is waiting for level loader,
    //  Dying - when Mario is dying.
    private enum Mode {
        Uninitialised,
        UniverseSky,
        UniverseFull,
        SpawningOutOfShip,
        Playing,
        JumpingIntoShip,
        Dying,
        Waiting,
    }

    #region Unity methods

    /// <summary>
    /// Caches the layer masks and the sound manager, and creates the WorldGen child that every
    /// later CreateWorld uses. Only in StandaloneMode does it build a world itself: seed 0 gives
    /// World_1_1 at 0,0, and anything else a Desert world at random coordinates from 1 to 998.
    /// </summary>
    void Start() {
        WORLD_LAYER = LayerMask.GetMask("World");
        GOOMBA_LAYER = LayerMask.GetMask("GoombaWorld");
        soundManager = GetComponent<SoundManager>();
        mode = Mode.Uninitialised;
        worldGen = new GameObject("WorldGenerator").AddComponent<WorldGen>();
        worldGen.transform.parent = transform;
        if (StandaloneMode) {
            if (StandaloneCycleWorlds) {
                Camera.main.gameObject.GetComponent<UnityStandardAssets.ImageEffects.MotionBlur>().enabled = false;
                cycleWorldTimer = cycleWorldDuration;
            }
            
            Transform tr = new GameObject("Placeholder Root").transform;
            tr.position = new Vector3(0, 0, 0);

            WorldInfo wi;

            if (StandaloneSeed == 0) {
                wi = CreateWorld(tr, 0, 0, GameManagerUniverse.World.Type.World_1_1);
            } else {
                wi = CreateWorld(tr, Random.Range(1, 999), Random.Range(1, 999), GameManagerUniverse.World.Type.Desert);
            }
            Populate(wi);

            if (StandalonePlay) {
                SpawnMarioAndTakeControl(new Vector2(0, 0), true);
            }
        }
    }

    /// <summary>
    /// Seed source for CreateWorld, taken from the hash code of a coordinate pair; generated worlds
    /// change whenever that hash does.
    /// </summary>
    public  int HashCoord(int x, int y) {
        return new Pair<int, int>(x,y).GetHashCode();
    }

    private float cycleWorldTimer;
    private int cycleWorldCoord;

    /// <summary>
    /// Per-frame driver. Its timers step by fixedDeltaTime per call, while the toad dialogue and
    /// the camera easing use deltaTime.
    /// </summary>
    void Update() {

        // World cycling replaces the world every cycleWorldDuration seconds and returns, skipping
        // simulation on that frame.
        if (StandaloneCycleWorlds) {
            cycleWorldTimer -= Time.deltaTime;
            if (cycleWorldTimer < 0) {
                cycleWorldTimer = cycleWorldDuration;
                Destroy();
                mode = Mode.UniverseSky;
                cycleWorldCoord++;
                WorldInfo wi = CreateWorld(GameObject.Find("Placeholder Root").transform, cycleWorldCoord, 0, GameManagerUniverse.World.Type.Desert);
                Populate(wi);
                return;
            }
        }

        // Nothing exists yet in Uninitialised, which is also the mode after Destroy.
        if (mode == Mode.Uninitialised) {
            return;
        }


        // The player only runs in Playing. UpdatePlayer can call GetBackInShip, which sets player
        // to null, so this check must come before UpdateEntity.
        if(mode == Mode.Playing) {
            UpdatePlayer();
            if (player == null) {
                return;
            }
            UpdateEntity(player);
        }

        // Dying keeps the dead player under gravity with no input for 2 seconds. After that, with
        // a universe manager present the world waits in Waiting; without one the player respawns
        // here.
        if (mode == Mode.Dying) {
            dyingModeTimer += Time.fixedDeltaTime;
            if(dyingModeTimer > 2.0f) {
                dyingModeTimer = 0;
                if(gmu) {
                    gmu.OnMarioDied();
                    mode = Mode.Waiting;
                }
                else {
                    RespawnMarioAndTakeControl();
                }
                return;
            }
            else {
                player.move = 0;
                player.jump = 0;
                UpdateEntityControl(player);
                UpdateEntity(player);
            }
        }

        // Other entities update in every initialised mode, including UniverseFull before the
        // player lands and Waiting after a death.
        UpdateEntities();
        if(mode == Mode.Playing || (StandaloneMode && !StandalonePlay)) {
            UpdateCamera();
        }
        // Removal happens after UpdateEntities so that goombas is not changed while it is being
        // enumerated.
        foreach (var entity in killList) {
            goombas.Remove(entity);
        }
        killList.Clear();
        // Runs last so the visuals show this frame's final positions.
        TransformToUniverse();
    }

    #endregion

    #region Generation

    /// <summary>
    /// Configures WorldGen and runs it, then rolls the per-world goomba and gravity settings into
    /// worldInfo and derives the spawn point and radii. worldInfo must already exist, which
    /// CreateWorld ensures.
    /// </summary>
    private void GenerateBasicWorld(int seed, int areaType) {
        worldGen.BenWantsThisInit(); // Informs the world generator that it needs to make new config data.
        if (StandaloneMode) {
            if (StandaloneSeed == -1) {

                worldGen.seed = seed;
            } else {

                worldGen.seed = StandaloneSeed;
            }
            if (StandaloneAreaType == -1) {

                worldGen.area_type = areaType;
            } else {

                worldGen.area_type = StandaloneAreaType;
            }
        } else {

            worldGen.seed = seed;
            worldGen.area_type = areaType;
        }
        worldGen.GenerateAll();
        world = worldGen.output;

        // Goomba count starts at 10 to 29. A 5% roll then sets 50; if that roll fails, a separate
        // roll above 0.99 sets 0. The bigman and tinyman rolls below can still override the count.
        worldInfo.goombaCount = Random.Range(10, 30);
        if (Random.value > 0.95f) {
            worldInfo.goombaCount = 50;
        } else if (Random.value > 0.99f) {
            worldInfo.goombaCount = 0;
        }
        // The normal type is a jumping goomba 25% of the time, and the rare type is the
        // always-jumping one about 67% of the time. SpawnEntities uses the rare type for about one
        // spawn in five.
        if (Random.value > 0.75f) {
            worldInfo.goombaTypeNormal = EntityType.GoombaCanJump;
        } else {
            worldInfo.goombaTypeNormal = EntityType.GoombaStandard;
        }
        if (Random.value > 0.33f) {
            worldInfo.goombaTypeRare = EntityType.GoombaAlwaysJump;
        } else {
            worldInfo.goombaTypeRare = EntityType.GoombaStandard;
        }

        // A decoration of 0 means none. SpawnGoomba activates child 1 + decoration among children
        // from 2 up, so only values 1 to 15 switch on a decoration child (children 2 to 16).
        if (Random.value > 0.25f) {
            worldInfo.goombaNormalDecoration = Random.Range(1, 16);
        } else {
            worldInfo.goombaNormalDecoration = 0;
        }

        worldInfo.goombaRareDecoration = Random.Range(1, 16);

        // Half of worlds get goombas at 0.95 to 1.05 times the normal size and speed; the rest
        // keep the WorldInfo defaults of 1.
        if (Random.value < 0.5f) {
            worldInfo.goombaScale = 0.95f + Random.value * 0.1f;
            worldInfo.goombaSpeed = 0.95f + Random.value * 0.1f;
        }

        // Rare variants replace count, scale and speed. tinyman is rolled after bigman and wins
        // when both rolls hit.
        bool bigman = Random.value < 0.02f;
        if (bigman) {
            worldInfo.goombaCount = Random.Range(50, 150);
            worldInfo.goombaScale = 0.5f;
            worldInfo.goombaSpeed = 4f;
        }

        bool tinyman = Random.value < 0.04f;
        if(tinyman) {
            worldInfo.goombaCount = Random.Range(20, 60);
            worldInfo.goombaScale = 2f;
            worldInfo.goombaSpeed = 0.7f;
        }

        // world.spawn_pos is in row coordinates, so y is flipped to count from the bottom.
        playerSpawnPosition = world.spawn_pos;
        playerSpawnPosition.y = world.height - playerSpawnPosition.y;

        // Only a seed-0 world gets a toad: ten tiles right of the spawn in standalone play,
        // otherwise at a fixed cell.
        if(world.seed == 0) {
            if (StandalonePlay)
                toadSpawnPosition = playerSpawnPosition + new Vector2(10, 0);
            else
                toadSpawnPosition = new Vector2(323, 6);
        }

        // A width of 628 gives a radius of about 99.95 and a sky radius of about 149.9.
        worldRadius = world.width / (2 * Mathf.PI);
        skyRadius = 1.5f * worldRadius;

        // 2% of worlds get gravity at 0.15 of normal.
        if(Random.value < 0.02f) {
            worldInfo.gravityModifier = 0.15f;
        }
    }

    /// <summary>
    /// Fresh lists drop any entities from an earlier population. Geometry must come first because
    /// it creates worldCollidersRoot, the parent of every entity collider, and it also spawns the
    /// coins and the toad.
    /// </summary>
    private void GenerateWorldAndGoombas() {
        
        goombas = new List<Entity>();
        killList = new List<Entity>();
        
        // Create world geometry
        CreateWorldGeometry();
        
        SpawnEntities();
    }

    #endregion

    #region Entities

    /// <summary>
    /// Resets all per-life state of the player and creates a new Entity. The spawn point is first
    /// moved to a nearby cell with solid ground below and two free cells.
    /// </summary>
    private void CreatePlayerAndStartGame(Vector2 position) {
        enteringShip = false;
        timeSinceLeftShip = 0;
        inRangeOfToad = false;
        hasCreatedShip = false;
        toadTalkTimer = -1;
        manualJumpTrigger = false;
        requireJumpRetrigger = false;
        idleTimer = Random.Range(3.0f, 8.0f);
        dyingModeTimer = 0;
        // Every spawn starts with two seconds of invulnerability.
        respawnInvulnerabilityTimer = 2;

        player = new Entity();
        player.dead = false;
        player.type = EntityType.Player;
        position = GetRandomSpawnPositionNear(position);
        InitialiseEntity("player", player, playerPrefab, position, new Vector2(1, 0), new Vector2(1, 1.75f));
    }

    /// <summary>
    /// Same resets as CreatePlayerAndStartGame, but on the existing player entity. InitialiseEntity
    /// reuses that entity's game object and collider, so the collision size passed here leaves the
    /// collider unchanged and only its position moves.
    /// </summary>
    private void RespawnPlayer(Vector2 position) {
        enteringShip = false;
        timeSinceLeftShip = 0;
        inRangeOfToad = false;
        hasCreatedShip = false;
        toadTalkTimer = -1;
        manualJumpTrigger = false;
        requireJumpRetrigger = false;
        idleTimer = Random.Range(3.0f, 8.0f);
        player.dead = false;
        dyingModeTimer = 0;
        respawnInvulnerabilityTimer = 2;
        GetAnimator(player).SetTrigger("live");
        InitialiseEntity("player", player, playerPrefab, position, new Vector2(1, 0), new Vector2(1.4f, 1.75f));
    }

    /// <summary>
    /// Resets an entity's motion and jump state and places it at pos, creating its game object and
    /// world collider only when they are missing. The player gets the entityCollider prefab and
    /// everything else gets goombaCollider. The collider's EntityRef points back at the entity, so
    /// overlap hits can be traced to it.
    /// </summary>
    private void InitialiseEntity(string name, Entity e, Transform prefab, Vector2 pos, Vector2 face, Vector2 collisionSize) {
        e.op = e.p;
        e.p = pos;
        e.v = new Vector2(0, 0);
        e.f = face;       
        
        if(e.go == null) {
            e.go = Object.Instantiate(prefab, new Vector3(0, 0, 0), Quaternion.identity);
        }

        e.go.parent = worldRoot;
        e.go.name = name;

        e.onGround = true;
        e.triggerJump = false;
        e.triggeredHighJump = false;
        e.triggerJumpTimer = 0.0f;
        e.triggerHighJumpTimer = 0.0f;
        e.jumpImpulse = 0.0f;

        if (e.worldCollider == null) {
            BoxCollider2D prefabCollider = (e == player) ? entityCollider : goombaCollider;
            e.worldCollider = Object.Instantiate(prefabCollider, e.p, Quaternion.identity);
            e.worldCollider.name = name + " (world)";
            e.worldCollider.transform.parent = worldCollidersRoot;
            e.worldCollider.GetComponent<EntityRef>().e = e;

            // Set the requested collision size to the correct factor of the prefab collider's properties
            Vector2 unit = e.worldCollider.size;
            // collisionSize is a multiple of the prefab collider size. The offset raises the
            // collider by half of the height beyond one tile, so for a unit prefab the bottom
            // stays half a tile below p at any height. For the player's height of 1.75 the offset
            // y is -(1 - 1.75) / 2 = 0.375; a goomba of height 1.3 at scale 1 gets 0.15.
            e.collisionOffset = new Vector2(0, -(1 - collisionSize.y) / 2f);
            e.collisionSize = new Vector2(collisionSize.x * unit.x, collisionSize.y * unit.y);
            e.worldCollider.size = e.collisionSize;

            e.worldCollider.transform.localPosition += new Vector3(e.collisionOffset.x, e.collisionOffset.y, 0);
        } else {
            // A reused collider is moved to the new position plus its stored offset.
            e.worldCollider.transform.localPosition = new Vector3(e.p.x, e.p.y, e.worldCollider.transform.localPosition.z) + new Vector3(e.collisionOffset.x, e.collisionOffset.y, 0);
        }
    }

    /// <summary>
    /// Places five rings between worldRadius and skyRadius at 18, 20, 23, 90 and 100 percent of the
    /// gap, coloured from paletteSky in reverse order so the outermost ring takes the first colour;
    /// each ring is pushed 0.1 further in z. With radii 100 and 150 the rings sit at 109, 110,
    /// 111.5, 145 and 150.
    /// </summary>
    private void CreateSkyGeometry() {
        float[] dist = { 0.18f, 0.2f, 0.23f, 0.9f, 1.0f };
        for(int i=0; i<5; ++i) {
            PlanetMesh pm = Object.Instantiate(planetMeshPrefab);
            pm.Create(Mathf.Lerp(worldRadius, skyRadius, dist[i]), world.width, paletteSky[4 - i]);
            pm.transform.parent = worldRoot;
            Vector3 pos = Vector3.zero;
            pos.z += 0.1f + (i * 0.1f);
            pm.transform.localPosition = pos;
        }
    }

    /// <summary>
    /// Maps a tile value to an index into Tiles. Empty shares the brick prefab, both small bricks
    /// share one prefab, and ground top and flowers share one. Any other value falls back to index
    /// 0, the ground prefab.
    /// </summary>
    private GameObject PrefabFromTileType(int type) {
        int t = 0;
        switch(type) {
            case TILE_GROUND: t = 0; break;
            case TILE_BRICK: t = 1; break;
            case TILE_EMPTY: t = 1; break;
            case TILE_BRICK_SMALL: t = 2; break;
            case TILE_BRICK_SMALL_ALT: t = 2; break;
            case TILE_GROUND_WITH_GRASS: t = 3; break;
            case TILE_GROUND_TOP: t = 4; break;
            case TILE_GROUND_WITH_FLOWERS: t = 4; break;
            case TILE_QUESTION: t = 5; break;
        }
        return Tiles[t].gameObject;
    }

    /// <summary>
    /// Gives the background prefab index for a group and a piece kind from 0 to 5. Kinds come in
    /// pairs, and each pair fills its own block of eight, two slots per group. Example: group 2,
    /// kind 3 gives 8 + 4 + 1 = 13. Group 5 gives 24 + kind, and anything else gives 0.
    /// </summary>
    int BackgroundIndex(int set, int index) {
        if(set >= 0 && set < 5) {
            if (index >= 0 && index < 2)
                return (set * 2) + index;
            if (index >= 2 && index < 4)
                return 8 + (set * 2) + (index - 2);
            if (index >= 4 && index < 6)
                return 16 + (set * 2) + (index - 4);
        }
        if(set == 5)
            return 24 + index;

        return 0;
    }

    /// <summary>
    /// Builds everything Populate needs: the core mesh, background pieces, coins, the toad, one
    /// mesh per tile and colliders for exposed tiles. worldCollidersRoot is its own root, not under
    /// worldRoot, so tile colliders stay in flat tile coordinates while the meshes are bent onto
    /// the circle.
    /// </summary>
    private void CreateWorldGeometry() {
        worldCollidersRoot = new GameObject("WorldCollidersRoot").transform;
        Transform tileCollidersRoot = new GameObject("TilesRoot").transform;
        tileCollidersRoot.parent = worldCollidersRoot;

        planetCore = Object.Instantiate(planetMeshPrefab);
        planetCore.Create(worldRadius, world.width, paletteCore);
        planetCore.transform.parent = worldRoot;
        planetCore.transform.localPosition = Vector3.zero;

        bgRoot = new GameObject("BG").transform;
        bgRoot.parent = worldRoot;
        bgRoot.localPosition = Vector3.zero;

        for (int x = 0; x < world.width; ++x) {
            for (int y = 0; y < world.height; ++y) {
                int tile = world.tiles[x, y];
                int tx = x;
                int ty = world.height - y - 1;

                // Clouds
                if(tile >= 64 && tile <= 69) {
                    // Cells 64 to 69 are cloud markers, and their offset from 64 is the piece
                    // kind.
                    int bgt = tile - 64;
                    SpawnBackgroundPiece(BackgroundIndex(backgroundSet, bgt), new Vector2(tx, ty));
                }
            }
        }

        // Extra background decorations
        if (world.seed != 0) {
            // Worlds other than seed 0 get 10 to 49 extra pieces. Each one sits on a solid cell
            // that has another solid cell below it, found by scanning a random column.
            int N = Random.Range(10, 50);
            for (int i = 0; i < N; ++i) {
                Vector2 position = GetRandomSpawnPosition(true);
                int kind = Random.Range(0, 6);
                SpawnBackgroundPiece(BackgroundIndex(backgroundSet, kind), position);
            }
        }

        // Tiles sit at z -11.25 under worldRoot.
        tilesRoot = new GameObject("Tiles").transform;
        tilesRoot.parent = worldRoot;
        tilesRoot.localPosition = new Vector3(0, 0, -11.25f);

        int coinIndex = 0;
        // coinIndex counts every entry, including collected ones with negative x that are skipped,
        // so KillEntity can clear the matching entry in world.coins.
        foreach (var coin in world.coins) {
            Vector2 c = coin;
            if (c.x >= 0) {
                c.y = world.height - 1 - c.y;
                var e = SpawnStaticCoin(c);
                e.coinIndex = coinIndex;
            }
            ++ coinIndex;
        }

        if(world.seed == 0) {
            SpawnToad(toadSpawnPosition);
        }

        for (int x = 0; x < world.width; ++x) {
            for (int y = 0; y < world.height; ++y) {
                int tile = world.tiles[x, y];
                int tx = x;
                int ty = world.height - y - 1;

                if (tile == 0 || tile >= 64) {
                    continue; // Ignore blank spaces and BG clouds
                }

                // Angle of the column around the planet; with a width of 100, column 25 is at π/2.
                float angle = (2 * Mathf.PI) * tx / world.width;
                // Colliders for small bricks and question blocks are scaled to 0.9 in y.
                float sizeFactor = 1f;
                switch (tile) {
                    case TILE_BRICK_SMALL:
                    case TILE_QUESTION:
                    case TILE_BRICK_SMALL_ALT:
                        sizeFactor = 0.9f;
                        break;
                }

                Transform prefab = PrefabFromTileType(tile).transform;
                Transform tr = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
                // The Tile component places itself on the circle from the radius, the tile
                // coordinates and the angle.
                tr.GetComponent<Tile>().TransformToUniverse(worldRadius, tx, ty, angle);

                Color col;
                float str = 0;
                switch(tile) {
                    case TILE_GROUND:
                    case TILE_GROUND_TOP:
                    case TILE_GROUND_WITH_GRASS:
                    case TILE_GROUND_WITH_FLOWERS:
                        col = paletteDirt;
                        str = 1.0f;
                        break;
                    case TILE_BRICK:
                    case TILE_BRICK_SMALL:
                    case TILE_BRICK_SMALL_ALT:
                    case TILE_EMPTY:
                        col = paletteBrick;
                        str = 1.0f;
                        break;
                    case TILE_QUESTION:
                        col = Color.white;
                        str = 0f;
                        break;
                    default:
                        col = Color.white;
                        str = 0f;
                        break;
                }
                // Ground tiles are fully tinted with the dirt colour and brick-like tiles with the
                // brick colour; question blocks and all other tiles keep strength 0. Reading
                // .material gives each tile its own material instance.
                tr.GetComponent<MeshRenderer>().material.SetColor("_Colour", col);
                tr.GetComponent<MeshRenderer>().material.SetFloat("_Strength", str);

                // Reparenting keeps the world position by default, so the local position computed
                // with no parent is restored to make it relative to tilesRoot.
                Vector3 originalPosition = tr.localPosition;
                tr.parent = tilesRoot;
                tr.localPosition = originalPosition;

                // Decide whether to spawn a tile collider.

                // We do not add a collider if this tile has another tile above it and this tile is a background tile,
                // unless there are solid tiles above it a few spaces up and tiles to the sides (so it overhangs).
                if ( y < world.height - 1) {
                    // Buried tiles get no collider when three things hold: the cell above is
                    // solid, every cell below in the column is solid, and both side neighbours are
                    // solid. Rows count downward, so k running from the bottom row up to y + 1
                    // walks the cells below this one. A ceiling tile with air anywhere below keeps
                    // its collider and can still be bumped, and tiles in the top or bottom row
                    // always keep theirs.
                    bool tileAboveAvailable = false;
                    if (y > 0) {
                        tileAboveAvailable = world.TileSolid(world.tiles[x, y-1]);
                    }

                    if (tileAboveAvailable) {
                        bool overhangAboveAvailable = false;
                        for( int k = world.height - 1; k > y; -- k) {
                            overhangAboveAvailable = !world.TileSolid(world.tiles[x, k]);
                            if (overhangAboveAvailable)
                                break;
                        }

                        // Side neighbours wrap around the seam.
                        bool hasTileOnLeftSide = world.TileSolid(world.tiles[(x-1+world.width)%world.width, y]);
                        bool hasTileOnRightSide = world.TileSolid(world.tiles[(x+1+world.width)%world.width, y]);

                        if (!overhangAboveAvailable && hasTileOnLeftSide && hasTileOnRightSide) {
                            // Obscured by tiles above, to left and to right

                            // Skip this tile.
                            continue;
                        }
                    }
                }

                // Colliders are placed at flat coordinates (tx, ty) under the collider root. Each
                // carries a TileIndex that links back to the cell, its type and its mesh, which
                // head bumps use.
                BoxCollider2D collider = Object.Instantiate(tileCollider, new Vector2(tx, ty), Quaternion.identity);
                collider.transform.parent = tileCollidersRoot;

                collider.transform.localScale = new Vector3(collider.transform.localScale.x, sizeFactor, collider.transform.localScale.z);
                TileIndex tileIndex = collider.GetComponent<TileIndex>();
                tileIndex.x = tx;
                tileIndex.y = ty;
                tileIndex.go = tr.gameObject;
                tileIndex.type = tile;

                // Edge columns get a second collider just past the seam, at x = width for column 0
                // and x = -1 for the last column, pointing at the same tile. This lets entities
                // whose x is near 0 or near width hit tiles across the wrap.
                if (tx == 0) {
                    BoxCollider2D collider2 = Object.Instantiate(tileCollider, new Vector2(world.width, ty), Quaternion.identity);
                    collider2.transform.parent = tileCollidersRoot;

                    collider2.transform.localScale = new Vector3(collider.transform.localScale.x, collider.transform.localScale.y, sizeFactor);
                    tileIndex = collider2.GetComponent<TileIndex>();
                    tileIndex.x = tx;
                    tileIndex.y = ty;
                    tileIndex.go = tr.gameObject;
                    tileIndex.type = tile;
                }
                else if(tx == world.width - 1) {
                    BoxCollider2D collider2 = Object.Instantiate(tileCollider, new Vector2(-1, ty), Quaternion.identity);
                    collider2.transform.parent = tileCollidersRoot;

                    collider2.transform.localScale = new Vector3(collider.transform.localScale.x, collider.transform.localScale.y, sizeFactor);
                    tileIndex = collider2.GetComponent<TileIndex>();
                    tileIndex.x = tx;
                    tileIndex.y = ty;
                    tileIndex.go = tr.gameObject;
                    tileIndex.type = tile;
                }
            }
        }

        // Pick a place to spawn the player.
        if (world.seed != 0) {
            // Non-zero seeds replace the generated spawn with a random surface cell, one tile
            // higher.
            playerSpawnPosition = GetRandomSpawnPosition();
            playerSpawnPosition += new Vector2(0, 1);
        }
    }

    /// <summary>
    /// Starts at a random column and scans the columns in order, wrapping, and each column from the
    /// top row down to its first solid cell, returning the point just above that cell (y = height -
    /// row). With thick set, a solid cell only counts if the cell below is also solid, except in
    /// the bottom row; otherwise the scan continues down. Returns (0,0) when no column qualifies.
    /// </summary>
    private Vector2 GetRandomSpawnPosition(bool thick = false) {
        int tx = 0;
        int ty = 0;

        int sx = Random.Range(0, world.width);
        for (int x = 0; x < world.width; ++x) {
            tx = (x + sx) % world.width;
            for (int y = 0; y < world.height; ++y) {
                int tile = world.tiles[tx, y];
                if (world.TileSolid(tile)) {
                    if (thick && y < world.height - 1) {
                        int tile2 = world.tiles[tx, y + 1];
                        if (world.TileSolid(tile2)) {
                            ty = world.height - y;
                            return new Vector2(tx, ty);
                        }
                    }
                    else {
                        ty = world.height - y;
                        return new Vector2(tx, ty);
                    }
                }
            }
        }

        // No spawnable place found, just do something plausible, eg. the center of the world.
        // May want to retry.
        return new Vector2(0, 0);
    }

    /// <summary>
    /// Looks for a cell with solid ground below and free space in it and in the cell above, enough
    /// for the player's height. It searches squares of half-size 1, 4, 7 and so on around p, up to
    /// half the world width. Each square is scanned in full from its corner, so the first match is
    /// the first qualifying cell in column-then-row order, not always the closest. If nothing
    /// qualifies it falls back to GetRandomSpawnPosition.
    /// </summary>
    private Vector2 GetRandomSpawnPositionNear(Vector2 p) {
        int cx = (int)p.x;
        int cy = (int)p.y;

        bool found = false;

        for (int d = 1; d < world.width / 2 && !found; d += 3) {
            for (int dx = -d; dx <= d && !found; ++dx) {
                for (int dy = -d; dy <= d && !found; ++dy) {
                    // Adding two widths keeps the modulo non-negative for offsets down to minus
                    // two widths, and ty is clamped so the row lookups stay inside the array.
                    int tx = cx + dx + 2 * world.width;
                    tx %= world.width;
                    int ty = cy + dy;
                    ty = Mathf.Clamp(ty, 1, world.height - 1);

                    // Row height - ty holds the cell at y = ty - 1, the cell that a player
                    // standing at ty rests on. Example: for p = (10.6, 5.2) the first test, dx =
                    // dy = -1, checks column 9 for ground at y = 3 and free cells at y = 4 and 5.
                    int tile = world.tiles[tx, world.height - ty];
                    if (world.TileSolid(tile)) {
                        bool tileO = false;
                        bool tileOO = false;
                        if (ty < (world.height - 1)) {
                            tileO = world.TileSolid(world.tiles[tx, world.height - ty - 1]);
                        }
                        if (ty < (world.height - 2)) {
                            tileOO = world.TileSolid(world.tiles[tx, world.height - ty - 2]);
                        }
                        if (!tileO && !tileOO) {
                            found = true;
                            return new Vector2(tx, ty);
                        }
                    }
                }
            }
        }

        return GetRandomSpawnPosition();
    }

    /// <summary>
    /// Creates a goomba at world scale: both the collider size and the object scale are multiplied
    /// by goombaScale. Child 0, the sprite shown when squished, is hidden, child 1 is shown, and at
    /// most one decoration child is switched on.
    /// </summary>
    private Entity SpawnGoomba(Vector2 position, EntityType type) {
        Entity entity = new Entity();
        entity.dead = false;
        entity.type = type;
        entity.manualTriggerJump = false;
        float s = worldInfo.goombaScale;
        InitialiseEntity("goomba", entity, goombaPrefab, position, new Vector2((Random.value > 0.5) ? -1 : 1, 0), new Vector2(0.9f, 1.3f) * s);

        entity.go.localScale *= worldInfo.goombaScale;

        entity.go.GetChild(0).gameObject.SetActive(false);
        entity.go.GetChild(1).gameObject.SetActive(true);

        // The decoration child index is 1 + the decoration for this type, so a decoration of 0
        // gives 1 and no child from 2 up is active. Types equal to goombaTypeNormal use the normal
        // decoration, so when both types are the same every goomba gets it.
        int d = 1 + ((entity.type == worldInfo.goombaTypeNormal) ? worldInfo.goombaNormalDecoration : worldInfo.goombaRareDecoration);
        for (int i = 2; i < entity.go.childCount; ++i) {            
            entity.go.GetChild(i).gameObject.SetActive(i == d);
        }
        
        entity.decisionTimer = 0;
        goombas.Add(entity);
        return entity;
    }

    /// <summary>
    /// Mushrooms use the goomba collider prefab and live in goombas, so the player's overlap test
    /// finds them.
    /// </summary>
    private Entity SpawnMushroom(Vector2 position) {
        Entity entity = new Entity();
        entity.dead = false;
        entity.manualTriggerJump = false;
        entity.type = EntityType.Mushroom;
        InitialiseEntity("1-up", entity, mushroomPrefab, position, new Vector2((Random.value > 0.5) ? -1 : 1, 0), new Vector2(0.9f, 0.9f));
        entity.decisionTimer = 0;
        goombas.Add(entity);
        return entity;
    }

    /// <summary>
    /// While alive, static coins are skipped by UpdateEntities; once eaten they disappear after
    /// 0.05 s.
    /// </summary>
    private Entity SpawnStaticCoin(Vector2 position) {
        Entity entity = new Entity();
        entity.dead = false;
        entity.manualTriggerJump = false;
        entity.type = EntityType.CoinStatic;
        InitialiseEntity("coin", entity, coinPrefab, position, new Vector2((Random.value > 0.5) ? -1 : 1, 0), new Vector2(0.9f, 0.9f));
        goombas.Add(entity);
        return entity;
    }

    /// <summary>
    /// The toad's collider is eight times the unit size, so inRangeOfToad turns true well before
    /// the player reaches the sprite.
    /// </summary>
    private Entity SpawnToad(Vector2 position) {
        Entity entity = new Entity();
        entity.dead = false;
        entity.manualTriggerJump = false;
        entity.type = EntityType.Toad;
        InitialiseEntity("toad", entity, toadyPrefab, position, new Vector2((Random.value > 0.5) ? -1 : 1, 0), new Vector2(8, 8));
        goombas.Add(entity);
        return entity;
    }

    /// <summary>
    /// Dynamic coins are spawned from blocks and killed at once with Pinged. They then hop and fall
    /// without ground collision until their 0.75 s timer ends.
    /// </summary>
    private Entity SpawnDynamicCoin(Vector2 position) {
        Entity entity = new Entity();
        entity.dead = false;
        entity.manualTriggerJump = false;
        entity.type = EntityType.CoinDynamic;
        InitialiseEntity("coin", entity, coinPrefab, position, new Vector2((Random.value > 0.5) ? -1 : 1, 0), new Vector2(0.9f, 0.9f));
        goombas.Add(entity);
        return entity;
    }

    /// <summary>
    /// Indices outside BgPartPrefabs are ignored. Pieces are mapped onto the circle half a tile
    /// below the given point, relative to bgRoot.
    /// </summary>
    private void SpawnBackgroundPiece(int index, Vector2 position) {
        if (index >= 0 && index < BgPartPrefabs.Length) {
            Transform e = Object.Instantiate(BgPartPrefabs[index], new Vector3(0, 0, -11), Quaternion.identity);
            e.parent = bgRoot;
            e.name = "bg";
            TransformWorldToUniverse(position + new Vector2(0, -0.5f), e, true, false, false);
        }
    }

    /// <summary>
    /// Places up to goombaCount goombas at the generator's positions, flipping their rows, then
    /// places the rest on random surface cells. Each goomba has an 80% chance of the normal type,
    /// and a count of 0 spawns none.
    /// </summary>
    private void SpawnEntities() {
        int numSpawnedGoombas = 0;
        foreach (var g in world.goombas) {
            // Spawning from generator positions stops once the count is reached. The loop below
            // tops up only when there were fewer positions than the count.
            if(numSpawnedGoombas >= worldInfo.goombaCount) {
                break;
            }
            Vector2 v = g;
            EntityType type;
            if (Random.value > 0.2) {
                type = worldInfo.goombaTypeNormal;
            } else {
                type = worldInfo.goombaTypeRare;
            }
            v.y = world.height - 1 - v.y;
            SpawnGoomba(v, type);
            ++numSpawnedGoombas;
        }
        
        // Spawn any missing goombas at random positions.
        for(int i = numSpawnedGoombas; i < worldInfo.goombaCount; ++i) {
            Vector2 v = GetRandomSpawnPosition();
            EntityType type;
            if (Random.value > 0.2) {
                type = worldInfo.goombaTypeNormal;
            } else {
                type = worldInfo.goombaTypeRare;
            }
            SpawnGoomba(v, type);            
        }
    }

    #endregion

    #region Physics

    /// <summary>
    /// True for any non-zero cell at flat position (x, y), including background markers.
    /// </summary>
    private bool HasTile(int x, int y) {
        int tile = world.tiles[x, world.height - y - 1];
        return tile != 0;
    }

    /// <summary>
    /// Handles one wrap only, which is enough while a single update moves less than a world width.
    /// With width 100, -0.5 becomes 99.5 and 100.2 becomes 0.2.
    /// </summary>
    private float WrapX(float x) {
        // Wrap world horizontally
        if (x < 0) {
            return x + world.width;
        }
        if (x >= world.width) {
            return x - world.width;
        }
        return x;
    }

    private TileIndex GetTileIndexFromCollider(Collider2D collider) {
        return collider.GetComponent<TileIndex>();
    }

    #endregion

    #region Player control

    /// <summary>
    /// The player, mushrooms and dynamic coins animate on child 0; every other entity uses child 1.
    /// </summary>
    private Animator GetAnimator(Entity e) {
        if (e == player || e.type == EntityType.Mushroom || e.type == EntityType.CoinDynamic) {
            return e.go.GetChild(0).GetComponent<Animator>();
        }
        return e.go.GetChild(1).GetComponent<Animator>();
    }

    private SpriteRenderer GetSpriteRenderer(Entity e) {
        return e.go.GetChild(0).GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// Turns input into move and jump for the player before UpdateEntityControl runs. It also
    /// handles the invulnerability blinking, the toad dialogue and calling the ship.
    /// </summary>
    private void UpdatePlayer() {
        Entity e = player;

        float seconds = Time.fixedDeltaTime;

        if(respawnInvulnerabilityTimer > 0) {
            respawnInvulnerabilityTimer -= seconds;
            // Blinks ten times a second: the sprite shows while the sine of the remaining time is
            // positive, and it is forced back on when the timer ends.
            bool flashRender = Mathf.Sin(respawnInvulnerabilityTimer * Mathf.PI * 2f * 10f) > 0;
            SpriteRenderer r = GetSpriteRenderer(e);
            if(flashRender && !r.enabled) {
                r.enabled = true;
            }
            else if(!flashRender && r.enabled) {
                r.enabled = false;
            }
            if(respawnInvulnerabilityTimer < 0) {
                respawnInvulnerabilityTimer = 0;
                r.enabled = true;
            }
        }

        float horizontalInput = Input.GetAxis("Horizontal");
        float jumpInput = Input.GetAxis("Fire1");

        // Update whether player has triggered toad chat
        if (inRangeOfToad) {
            const string s1 = "THANK YOU MARIO! BUT OUR PRINCESS IS ON ANOTHER PLANET!";
            const string s2 = "OH YEAH... PRESS \"X\" TO USE YOUR SPACESHIP.";

            if(toadTalkTimer >= 0) {
                // real time
                toadTalkTimer += Time.deltaTime;
            }
            // A line plays on entering range while the timer is -1, and again each time more than
            // 4 s have passed. The timer restarts at 0.1, so while the player stays in range the
            // repeats come about 3.9 s apart. The first line plays while hasFoundFirstToad is
            // false, and the second line on every later talk.
            if(toadTalkTimer < 0 || toadTalkTimer > 4) {
                if (!hasFoundFirstToad) {
                    hasFoundFirstToad = true;
                    Debug.Log(s1);
                    if(gmu) {
                        gmu.ShowMessage(s1);
                    }
                    soundManager.Play(SoundManager.Sound.Dialogue);
                    toadTalkTimer = 0.1f;
                }
                else {
                    Debug.Log(s2);
                    if (gmu) {
                        gmu.ShowMessage(s2);
                    }
                    soundManager.Play(SoundManager.Sound.Dialogue);
                    toadTalkTimer = 0.1f;
                    hasFoundFirstToad = true;
                }
            }
        }

        bool getInShipInput = false;
        // Fire2 calls the ship unless the player is already boarding; on a seed-0 world it only
        // works after the toad has spoken.
        bool callShip = !enteringShip && (world.seed != 0 || hasFoundFirstToad || getInShipInput) && Input.GetAxis("Fire2") > 0;

        if(callShip) {
            hasCreatedShip = true;
        }

        // There are three outcomes. In standalone play only a log is written. On the ground the
        // player jumps and boards at the top of the jump. In the air the player boards at once.
        if(callShip && StandalonePlay) {
            Debug.Log("Here I'd call the ship.");
        }
        else if(callShip && e.onGround) {
            enteringShip = true;
            manualJumpTrigger = true;
        }
        else if (callShip && !e.onGround) {
            GetBackInShip();
            return;
        }

        // manualJumpTrigger overrides the jump input for exactly one update.
        if(manualJumpTrigger) {
            jumpInput = 1;
            manualJumpTrigger = false;
        }

        e.move = horizontalInput;
        e.jump = jumpInput;
        
        // Releasing jump clears the retrigger lock before UpdateEntityControl checks it, so one
        // release is enough to allow the next jump.
        if(jumpInput == 0) {
            requireJumpRetrigger = false;
        }

        UpdateEntityControl(e);
    }

    private void InterruptIdle(Entity e) {
        if (e == player && !e.dead) {
            GetAnimator(e).SetTrigger("unidle");
        }
    }

    /// <summary>
    /// Turns move and jump into velocity for any entity, using the player or goomba tuning. The
    /// steps run in this order: animator trigger reset, idle, jump hold, jump start, gravity,
    /// horizontal acceleration and friction, clamping, then facing and sprite flips. At the top of
    /// a boarding jump it can end play by calling GetBackInShip.
    /// </summary>
    private void UpdateEntityControl(Entity e) {
        float seconds = Time.fixedDeltaTime;

        // Triggers are reset every update, so a trigger set in an earlier update and not consumed
        // is not acted on later. Dead entities and dynamic coins skip the reset.
        if (!e.dead && e.type != EntityType.CoinDynamic) {
            GetAnimator(e).ResetTrigger("onGround");
            GetAnimator(e).ResetTrigger("fall");
            GetAnimator(e).ResetTrigger("jump");
            GetAnimator(e).ResetTrigger("idle");
            GetAnimator(e).ResetTrigger("unidle");
            GetAnimator(e).ResetTrigger("die");
            GetAnimator(e).ResetTrigger("live");
        }
        float acceleration2 = (e == player) ? acceleration : goombaAcceleration;
        float decceleration2 = (e == player) ? decceleration : goombaDecceleration;
        float speedAtStop2 = (e == player) ? speedAtStop : goombaSpeedAtStop;
        float maxSpeed2 = (e == player) ? maxSpeed : goombaMaxSpeed * worldInfo.goombaSpeed;

        // Idle animation
        if(e == player && !e.dead && e.onGround && e.move == 0 && e.jump == 0) {
            idleTimer -= seconds;
            if(idleTimer < 0) {
                GetAnimator(e).SetTrigger("idle");
                idleTimer = Random.Range(3.0f, 8.0f);
            }
        }

        // Jumping
        if (e.triggerJump) {
            // While the jump is active, jump still held after triggerHighJumpTimer passes zero
            // extends the hold once by 0.16 s, which is 0.8 of jumpImpulseTimer. When
            // triggerJumpTimer runs out, the impulse ends and gravity takes over.
            e.triggerHighJumpTimer -= seconds;
            if(e.jump != 0 && e.triggerHighJumpTimer < 0 && !e.triggeredHighJump) {
                // player is pressing jump after a certain threshold, so jump extra high.
                e.triggeredHighJump = true;
                e.triggerJumpTimer += 0.8f * jumpImpulseTimer;
            }
            e.triggerJumpTimer -= seconds;            
            if(e.triggerJumpTimer < 0) {                
                e.triggerJump = false;
                e.jumpImpulse = 0;
            }
        }
        // Detect jump trigger
        if(e.jump != 0 && e.onGround) {
            // A jump only starts on the ground, and for the player it also needs
            // requireJumpRetrigger cleared. The impulse scales with jump, so a pinged coin with
            // jump 0.5 rises at 0.1.
            if((e != player || !requireJumpRetrigger) )
            {
                TriggerJump(e, startJumpImpulse * e.jump);
                if(e == player)
                    soundManager.Play(SoundManager.Sound.Jump);
            }
        }

        // Do gravity if not on ground
        if (!e.onGround) {
            // A positive impulse fixes the vertical velocity for the whole hold instead of
            // accelerating it. Without one, gravity applies, and the update where velocity turns
            // from up or zero to down counts as the top of the jump: it starts the fall animation,
            // or boards the ship during a boarding jump.
            if(e.jumpImpulse > 0) {
                e.v.y = e.jumpImpulse;
            }
            else {
                float lastVy = e.v.y;
                e.v.y += gravity * worldInfo.gravityModifier * seconds;
                if (Mathf.Sign(lastVy) >= 0 && Mathf.Sign(e.v.y) < 0) {
                    InterruptIdle(e);
                    if (!e.dead && e.type != EntityType.CoinDynamic) {
                        if (e == player && enteringShip) {
                            GetBackInShip();
                            return;
                        }
                        else {
                            GetAnimator(e).SetTrigger("fall");
                        }
                    }
                }
            }
        }
        
        // Apply friction if on ground and not moving
        if (e.onGround) {
            // On the ground with no input the entity slows by the deceleration and snaps to zero
            // at the stop speed. Input against the current direction stops it at once instead of
            // braking; otherwise it accelerates toward the input. Only the sign of move is used.
            if (e.move == 0) {
                if (e.v.x != 0) {
                    e.v.x -= Mathf.Sign(e.v.x) * decceleration2 * seconds;
                    if (Mathf.Abs(e.v.x) <= speedAtStop2) {
                        e.v.x = 0;
                    }
                }
            }
            // Stop if not holding key and changing direction
            else if (e.move < 0 && e.v.x > 0) {
                e.v.x = 0;
            }
            else if (e.move > 0 && e.v.x < 0) {
                e.v.x = 0;
            }
            // Accelerate in direction of key if moving.
            else {                
                e.v.x += Mathf.Sign(e.move) * acceleration2 * seconds;
            }
        } else {
            // Change direction if not on ground
            if (e.move != 0) {
                // In the air, input still accelerates the entity, but there is no friction, so
                // speed is kept when input is released.
                e.v.x += Mathf.Sign(e.move) * acceleration2 * seconds;
            }
        }

        // These clamps apply to every entity: horizontal speed to the per-type top speed, downward
        // speed to maxFallSpeed.
        if (Mathf.Abs(e.v.x) > maxSpeed2) {
            e.v.x = maxSpeed2 * Mathf.Sign(e.v.x);
        }
        if(e.v.y < -maxFallSpeed) {
            e.v.y = -maxFallSpeed;
        }

        if (e.move > 0) {
            e.f.x = 1;
        } else if (e.move < 0) {
            e.f.x = -1;
        }

        // Dynamic coins stop here, before the sprite flips and animator updates.
        if(e.type == EntityType.CoinDynamic) {
            return;
        }

        if (e.go != null && e.type != EntityType.Mushroom) {
            for (int i = 0; i < e.go.childCount; ++i) {
                // Children 0 and 1 face the movement direction, and decoration children from 2 up
                // are flipped the opposite way. Mushrooms are not flipped.
                bool flip = e.f.x < 0;
                if (i != 0 && i != 1) {
                    flip = !flip;
                }
                
                e.go.GetChild(i).GetComponent<SpriteRenderer>().flipX = flip;
            }
        }

        if (e.v.x != 0) {
            InterruptIdle(e);
        }

        if(!e.dead) {
            GetAnimator(e).SetFloat("speed", Mathf.Abs(e.v.x));
        }
    }

    /// <summary>
    /// Starts the rise phase. It sets the impulse and both timers and leaves the ground at once, so
    /// the next update applies the impulse instead of ground friction. For the player it also sets
    /// the retrigger lock.
    /// </summary>
    private void TriggerJump(Entity e, float impulse) {
        if (e == player) {
            requireJumpRetrigger = true;
        }
        e.triggerJump = true;
        e.triggeredHighJump = false;
        e.triggerJumpTimer = jumpImpulseTimer;  // This many seconds you can hold down to jump higher
        e.jumpImpulse = impulse;
        e.triggerHighJumpTimer = highJumpImpulseTimer; // After this many seconds you will always jump higher than the first jump impulse amount (may want to varyit per-entity type)

        // Enter the air
        e.onGround = false;
        InterruptIdle(e);
        if (GetAnimator(e) != null) {
            GetAnimator(e).SetTrigger("jump");
        }
    }

    /// <summary>
    /// Knockback: sets the whole velocity and leaves the ground with no impulse phase, so gravity
    /// acts from the next update. Clearing the retrigger lock lets the player jump again after
    /// landing without releasing the button.
    /// </summary>
    private void TriggerImpulse(Entity e, Vector2 vel) {
        if(e == player) {
            requireJumpRetrigger = false;
        }
        e.onGround = false;
        e.v = vel;
    }

    #endregion

    #region Entity Update & Physics

    private Entity EntityFromGameObject(GameObject go) {
        return go.GetComponent<EntityRef>().e;
    }

    /// <summary>
    /// Moves one entity by its velocity for this update. For the living player it first resolves
    /// contact with other entities. For living moving entities it casts the collider along the path
    /// and handles walls, landings and head bumps. Finally it checks for a fall below y = 0, wraps
    /// x and moves the collider.
    /// </summary>
    private void UpdateEntity(Entity e) {
        Vector2 oldP = e.p;

        // Work out intended next position based on velocity.
        Vector2 nextP = e.p + e.v;
        Vector2 size = (e.worldCollider != null) ? e.worldCollider.size : Vector2.zero;

        if(e == player) {
            // Determine whether next to a toady.
            inRangeOfToad = false;
        }
        
        // The overlap test uses the next position, so contact is found before the move is made.
        if (e == player && !e.dead) {
            // Check if overlapping with a goomba.
            Collider2D[] colliders = Physics2D.OverlapBoxAll(nextP + e.collisionOffset, size, 0, GOOMBA_LAYER);
            // Each overlap is handled by type: dynamic coins are ignored, mushrooms and static
            // coins are eaten, the toad only marks range, and a goomba is either stomped or kills
            // the player. In the stomp rule && binds tighter than ||. On the ground the goomba
            // centre must be more than 0.5 lower; in the air the player must not be rising (v.y
            // under 0.01) and the centre must be less than 0.5 higher. Example: falling at -0.1
            // with op.y = 0.3 stomps.
            foreach (var c in colliders) {
                var g = EntityFromGameObject(c.gameObject);
                Vector3 cp = c.transform.position;
                // op is the other collider's centre measured from the player's collider centre at
                // nextP, so a negative y means the other entity sits lower.
                Vector2 op = new Vector2(cp.x, cp.y) - e.collisionOffset - nextP;

                if(g.type == EntityType.CoinDynamic) {
                    continue;
                }
                else if(g.type == EntityType.Mushroom) {
                    soundManager.Play(SoundManager.Sound.OneUp);
                    KillEntity(g, Reason.Eaten);
                    continue;
                }
                else if (g.type == EntityType.CoinStatic) {
                    soundManager.Play(SoundManager.Sound.Coin);
                    KillEntity(g, Reason.Eaten);
                    continue;
                }
                else if (g.type == EntityType.Toad) {
                    inRangeOfToad = true;
                }
                else if(e.onGround && op.y < -0.5f || !e.onGround && e.v.y < 0.01f && op.y < 0.5f) {
                    // Jump on enemy, thereby killing it.
                    if(respawnInvulnerabilityTimer <= 0) {
                        // A stomp bounces the player with a normal jump impulse.
                        TriggerJump(e, startJumpImpulse);
                        KillEntity(g, Reason.Squished);
                        if (Random.value > 0.5f) {
                            soundManager.Play(SoundManager.Sound.GoombaSquish);
                        }
                        else {
                            soundManager.Play(SoundManager.Sound.GoombaSquish2);
                        }
                    }
                    else {
                        // While the player is invulnerable, the goomba is knocked away from the
                        // player and smashed instead.
                        TriggerImpulse(g, new Vector2(op.x * 2, 0.3f));
                        KillEntity(g, Reason.Smashed);
                        soundManager.Play(SoundManager.Sound.GoombaSquish2);
                    }
                }
                else {
                    // Enemy kills player.
                    if (respawnInvulnerabilityTimer <= 0) {
                        // The player is knocked away from the goomba and dies; returning skips
                        // movement for this update.
                        TriggerImpulse(e, new Vector2(-op.x * 2, 0.3f));
                        soundManager.Play(SoundManager.Sound.Die);
                        KillPlayer(e, Reason.Goombaed);
                        return;
                    }
                    else {
                        TriggerImpulse(g, new Vector2(op.x * 2, 0.3f));
                        KillEntity(g, Reason.Smashed);
                        soundManager.Play(SoundManager.Sound.GoombaSquish2);
                    }
                }
            }
        }

        // Dead entities and dynamic coins skip collision and just move by their velocity, so
        // smashed goombas and pinged coins fall through tiles.
        bool canMove = !e.dead && e.type != EntityType.CoinDynamic;
        
        if(canMove) {
            // Returns before op is updated, so op keeps the position from the last update that
            // moved.
            if (nextP == oldP) {
                return;
            }

            // Check if collided with any ground.
            RaycastHit2D[] hits = Physics2D.BoxCastAll(oldP + e.collisionOffset, size, 0, (nextP - oldP).normalized, (nextP - oldP).magnitude, WORLD_LAYER);
            // v keeps the velocity from before any hit changed it, so the rising test below sees
            // the original direction. stop marks that a hit was handled: other entities only react
            // to the first hit of a cast, while the player reacts to all of them.
            Vector2 v = e.v;
            bool stop = false;
            foreach(var collision in hits) {
                if (stop && e != player) {
                    break;
                }
                // Next pos. should become current pos. if collision occurs.
                if (e.onGround) {
                    // While grounded, any hit blocks horizontal movement only; ground contact is
                    // handled by the check further down.
                    nextP.x = oldP.x;
                    e.v.x = 0;
                }
                else if(v.y > 0) {
                    // Hit something above
                    bool within = Mathf.Abs(collision.centroid.x - (nextP.x + e.collisionOffset.x)) < 0.3f;
                    // A head bump needs a downward-facing normal and the hit within 0.3 of the
                    // collider's horizontal centre.
                    if (collision.normal.y < -0.1f && within) {
                        TileIndex index = GetTileIndexFromCollider(collision.collider);
                        // collisionPos is the cell just above the bumped tile, where enemies
                        // standing on it would be and where its item comes out.
                        Vector2 collisionPos = new Vector2(index.x, index.y + 1);
                        bool bounce = false;
                        bool spawnEntity = false;
                        // Small bricks only bounce. Alternate bricks and question blocks also
                        // produce an item when the player hits them. Other tiles just stop the
                        // head.
                        switch (index.type) {
                            case TILE_BRICK_SMALL:
                                bounce = true;
                                break;
                            case TILE_BRICK_SMALL_ALT:
                            case TILE_QUESTION:
                                bounce = true;
                                // Only the player gets items from question blocks and alternate
                                // bricks. Other entities just make the block bounce.
                                spawnEntity = (e == player);
                                break;
                        }  
                        
                        if(bounce) {
                            Tile tile = index.go.GetComponent<Tile>();
                            tile.TriggerBounce();
                            // A bounced block knocks every entity standing in the cell above it,
                            // within 0.5 horizontally and 0.3 vertically, except coins and the
                            // toad. Goombas among them are smashed and mushrooms only pushed. The
                            // toad's empty branch leaves it untouched.
                            foreach (var g in goombas) {
                                if (g.type == EntityType.Toad)
                                {

                                }else if(g.type == EntityType.CoinStatic) {
                                    continue;
                                }
                                else if(g.type == EntityType.CoinDynamic) {
                                    continue;
                                }
                                else {
                                    Vector2 difference = g.p - collisionPos;
                                    if (Mathf.Abs(difference.y) <= 0.3f && Mathf.Abs(difference.x) <= 0.5f) {
                                        TriggerImpulse(g, new Vector2(difference.x * 2, 0.3f));
                                        if (g.type != EntityType.Mushroom) {
                                            if(e == player)
                                                soundManager.Play(SoundManager.Sound.GoombaSquish);
                                            KillEntity(g, Reason.Smashed);
                                        }
                                    }
                                }
                            }

                            // Item roll: below 0.75 a coin that hops and is collected at once,
                            // below 0.9 a mushroom, otherwise a goomba. Only the player spawns
                            // items, and the player is updated outside the loop in UpdateEntities,
                            // so goombas is not added to while it is being enumerated.
                            if (spawnEntity) {
                                float rolledValue = Random.value;
                                if (rolledValue < 0.75) {
                                    var coin = SpawnDynamicCoin(collisionPos);
                                    coin.manualTriggerJump = true;
                                    KillEntity(coin, Reason.Pinged);
                                    soundManager.Play(SoundManager.Sound.Coin);
                                }
                                else if (rolledValue < 0.9) {
                                    var mushroom = SpawnMushroom(collisionPos);
                                    mushroom.manualTriggerJump = true;
                                    soundManager.Play(SoundManager.Sound.GoombaSquish);
                                }
                                else {
                                    EntityType type;
                                    if (Random.value > 0.2) {
                                        type = worldInfo.goombaTypeNormal;
                                    }
                                    else {
                                        type = worldInfo.goombaTypeRare;
                                    }

                                    var goomba = SpawnGoomba(collisionPos, type);
                                    goomba.manualTriggerJump = true;
                                    soundManager.Play(SoundManager.Sound.Jump);
                                }

                                // The block changes both in world.tiles (row height - 1 - y) and
                                // in its TileIndex, and its mesh takes the target prefab's shared
                                // material.
                                if (index.type == TILE_QUESTION) {
                                    world.tiles[index.x, world.height - 1 - index.y] = TILE_EMPTY;
                                    index.type = TILE_EMPTY;
                                    index.go.GetComponent<MeshRenderer>().material = PrefabFromTileType(TILE_EMPTY).GetComponent<MeshRenderer>().sharedMaterial;
                                }
                                else if(index.type == TILE_BRICK_SMALL_ALT) {
                                    world.tiles[index.x, world.height - 1 - index.y] = TILE_BRICK;
                                    index.type = TILE_BRICK;
                                    index.go.GetComponent<MeshRenderer>().material = PrefabFromTileType(TILE_BRICK).GetComponent<MeshRenderer>().sharedMaterial;
                                }
                            }
                            else if(e == player) {
                                soundManager.Play(SoundManager.Sound.GoombaSquish);
                            }

                        }else {
                            if(e == player)
                                soundManager.Play(SoundManager.Sound.Hitbox);
                        }

                        // After any head hit the entity is sent down at once, and the jump hold is
                        // cancelled so it cannot keep pushing into the tile.
                        if (bounce) {
                            e.v.y = -0.1f;
                        }
                        else {
                            e.v.y = -0.15f;
                        }
                        e.triggerJump = false;
                        e.jumpImpulse = 0;
                        // The position snaps to just below the hit tile, so the next frame does
                        // not start inside it. The centroid is the cast box's centre, so the
                        // collision offset is taken off to get the feet.
                        nextP = collision.centroid - e.collisionOffset + new Vector2(0, -0.1f);
                        if(e == player && enteringShip) {
                            GetBackInShip();
                            return;
                        }
                    }
                    else if (collision.normal.x < -0.1f && e.f.x > 0) {
                        // In the air, a side hit only stops the entity when it faces into the
                        // wall.
                        nextP.x = oldP.x;
                        e.v.x = 0;
                    }
                    else if (collision.normal.x > 0.1f && e.f.x < 0) {
                        nextP.x = oldP.x;
                        e.v.x = 0;
                    }
                }
                else {
                    // When falling or level, side hits stop horizontal movement whatever the
                    // facing.
                    if (collision.normal.x < -0.1f) {
                        nextP.x = oldP.x;
                        e.v.x = 0;
                    }
                    else if (collision.normal.x > 0.1f) {
                        nextP.x = oldP.x;
                        e.v.x = 0;
                    }
                    // Land on ground
                    if (collision.normal.y > 0.1f) {
                        // Landing needs the hit within 0.3 of the collider's horizontal centre and
                        // a free cell above the tile (row height - 2 - y), so only surface tiles
                        // act as floor. The entity snaps x to the cast centroid and y to tile y +
                        // 1.
                        if (Mathf.Abs(collision.centroid.x - (nextP.x + e.collisionOffset.x)) < 0.3f) {
                            TileIndex tileIndex = collision.collider.GetComponent<TileIndex>();
                            int tileAbove = tileIndex.y < world.height - 1 ? world.tiles[tileIndex.x, world.height-2 - tileIndex.y] : 0;
                            if (!world.TileSolid(tileAbove)) {
                                e.triggerJump = false;
                                e.onGround = true;
                                e.v.y = 0;
                                nextP = new Vector2(collision.centroid.x, tileIndex.y + 1);
                                InterruptIdle(e);
                                GetAnimator(e).SetTrigger("onGround");
                            }
                        }
                    }
                }
                stop = true;
            }

            // Check whether on ground
            if (e.onGround) {
                Vector2 direction = new Vector2(0, -1);
                Vector2 size2 = size;
                size2.x *= 0.8f;
                // Grounded entities probe 0.8 down with a box 80% as wide. If nothing is hit the
                // ground has gone, so they start to fall and lose any impulse.
                RaycastHit2D hit = Physics2D.BoxCast(nextP + e.collisionOffset, size2, 0, direction, 0.8f, WORLD_LAYER);
                if(hit.collider == null) {
                    e.onGround = false;
                    e.jumpImpulse = 0;
                    InterruptIdle(e);
                    GetAnimator(e).SetTrigger("fall");
                }
            }
        }

        // Falling below y = 0 removes a non-player entity. The player dies, or in standalone play
        // without dying is thrown back up with an impulse of 2.0.
        if (!e.dead && e.type != EntityType.CoinDynamic) {
            // Check if entity fell out of the level.
            if (nextP.y < 0) {
                if (e != player) {
                    KillEntity(e, Reason.OutOfBounds);
                }
                else {
                    if(StandalonePlay && !StandaloneCanDie) {
                        TriggerJump(e, 2.0f);
                        soundManager.Play(SoundManager.Sound.Jump);
                    }
                    else {
                        KillPlayer(e, Reason.OutOfBounds);
                        soundManager.Play(SoundManager.Sound.Die);
                    }
                }
            }
        }

        // op takes the old position before p moves; the AI uses it to detect being stuck.
        e.op = e.p;
        e.p.x = WrapX(nextP.x);
        e.p.y = nextP.y;
        if(e.worldCollider != null) {
            e.worldCollider.transform.localPosition = e.p + e.collisionOffset;
        }
        
        
    }

    /// <summary>
    /// Only marks a death when dying is allowed. It records the death point for respawn, plays the
    /// die animation only for goomba deaths and switches Update to Dying. The collider is kept, and
    /// RespawnPlayer reuses it.
    /// </summary>
    private void KillPlayer(Entity e, Reason reason) {
        if (!StandalonePlay || (StandalonePlay && StandaloneCanDie)) {
            e.dead = true;
            playerDiePosition = player.p;
            if (reason == Reason.Goombaed) {
                GetAnimator(e).SetTrigger("die");
            }
            mode = Mode.Dying;
        }
    }

    /// <summary>
    /// A second kill of the same entity, such as two overlaps in one update, returns at once. The
    /// world collider is destroyed at the end of the frame, as Destroy does, so later frames' casts
    /// and overlaps no longer find the entity.
    /// </summary>
    private void KillEntity(Entity e, Reason reason) {
        if (e.dead) {
            return;
        }
        
        e.dead = true;
        Destroy(e.worldCollider.gameObject);
        e.worldCollider = null;

        // goombaCount tracks living goombas, so every goomba kill lowers it, including falls out
        // of the world.
        if (e.type == EntityType.GoombaAlwaysJump
            || e.type == EntityType.GoombaCanJump
            || e.type == EntityType.GoombaStandard
            ) {
            if(worldInfo != null)
                worldInfo.goombaCount--;
        }

        if (reason == Reason.OutOfBounds) {
            e.dyingTimer = 1;
            e.move = 0;
            e.jump = 0;
        } else if (reason == Reason.Squished) {
            if(gmu) {
                gmu.OnGoombaSquished();
            }
            e.dyingTimer = 4;
            e.move = 0;
            e.jump = 0;
            if (e.onGround) {
                e.v = Vector2.zero;
            }
            // Squished shows child 0 and hides the body and decorations, the reverse of what
            // SpawnGoomba does.
            e.go.GetChild(0).gameObject.SetActive(true);
            e.go.GetChild(1).gameObject.SetActive(false);
            for (int i = 2; i < e.go.childCount; ++i) {
                e.go.GetChild(i).gameObject.SetActive(false);
            }
        } else if (reason == Reason.Smashed) {
            e.dyingTimer = 2;
            e.move = 0;
            e.jump = 0;
        } else if (reason == Reason.Eaten) {
            if(gmu != null) {
                if(e.type == EntityType.Mushroom) {
                    gmu.OnLivesIncreased();
                }
                if(e.type == EntityType.CoinStatic) {
                    gmu.OnCoinCollected();
                    // A collected coin's entry is marked with x = -1, which CreateWorldGeometry
                    // skips when spawning coins. Both the rewards and this mark only happen when a
                    // universe manager exists.
                    world.coins[e.coinIndex] = new Vector2(-1, 0);
                }
            }
            e.dyingTimer = 0.05f;
            e.move = 0;
            e.jump = 0;
        } else if (reason == Reason.Pinged) {
            if(gmu) {
                gmu.OnCoinCollected();
            }
            e.dyingTimer = 0.75f;
            // A pinged coin keeps jump at 0.5, which UpdateEntityControl turns into a rise of 0.1
            // per update; the coin is destroyed 0.75 s later.
            e.jump = 0.5f;
        } else {
            Debug.LogError("Unknown kill mode");
        }
    }

    /// <summary>
    /// Updates every entity in goombas once per frame. Dead ones count down and are destroyed;
    /// living ones get input from the AI and then go through UpdateEntityControl and UpdateEntity.
    /// Dead entities keep moving until their timer ends.
    /// </summary>
    private void UpdateEntities() {
        float seconds = Time.fixedDeltaTime;

        foreach (var e in goombas) {
            bool skipUpdateEntityControl = false;
            if (e.dead) {
                // When the timer crosses zero the object is destroyed and the entity is queued for
                // removal. skipUpdateEntityControl then keeps it from being updated again, because
                // its go is now null.
                if (e.dyingTimer > 0) {
                    e.dyingTimer -= seconds;
                    if (e.dyingTimer < 0) {
                        skipUpdateEntityControl = true;
                        e.dyingTimer = 0;
                        killList.Add(e);
                        Destroy(e.go.gameObject);
                        e.go = null;
                    }
                }
            }
            else if (e.type == EntityType.CoinStatic) {
                continue;
            }
            else if (e.type == EntityType.Toad) {
                continue;
            }
            else {
                
                // Manual jump
                if (e.manualTriggerJump) {
                    e.jump = 1;
                    e.manualTriggerJump = false;
                }
                else if (e.type == EntityType.Mushroom)
                {
                    // Mushrooms walk straight and, at each 0.1 s check, reverse when p equals op,
                    // meaning the last update did not move them.
                    e.decisionTimer -= seconds;
                    if(e.decisionTimer < 0) {
                        if(e.p == e.op) {
                            // If stuck, go in the opposite way.
                            e.f.x = -e.f.x;
                        }
                        e.decisionTimer = 0.1f;
                    }
                    e.move = e.f.x * 0.5f;
                    e.jump = 0;
                }
                else if (e.type == EntityType.CoinDynamic) {
                    e.jump = 0;
                }
                else {
                
                    // Set goomba input.
                    e.decisionTimer -= seconds;
                    // Standard goombas walk like mushrooms. Jumping kinds decide only on the
                    // ground, every 0.5 s for always-jumpers and every 2 to 4 s otherwise: they
                    // reverse with a 20% or 70% chance, or else pick a random direction, then jump
                    // always or with a 15% chance. Jump is held for just that update, so goombas
                    // never reach the high jump.
                    switch (e.type)
                    {

                        case EntityType.GoombaStandard:
                            if (e.decisionTimer < 0) {
                                if (e.p == e.op) {
                                    // If stuck, go in the opposite way.
                                    e.f.x = -e.f.x;
                                }
                                e.decisionTimer = 0.1f;
                            }
                            e.move = e.f.x * 0.5f;
                            break;
                        case EntityType.GoombaCanJump:
                        case EntityType.GoombaAlwaysJump:
                            bool alwaysJump = e.type == EntityType.GoombaAlwaysJump;
                            if (e.decisionTimer < 0 && e.onGround) {
                                if (Random.value > (alwaysJump ? 0.8f : 0.3f)) {
                                    if (e.f.x > 0) {
                                        e.f.x = -1;
                                    } else {
                                        e.f.x = 1;
                                    }
                                } else {
                                    e.f.x = (Random.value > 0.5) ? -1 : 1;
                                }
                                e.decisionTimer = (alwaysJump) ? 0.5f : Random.Range(2.0f, 4.0f);
                                if (alwaysJump || Random.value > 0.85f) {
                                    e.jump = 1;
                                } else {
                                    e.jump = 0;
                                }
                            } else {
                                e.jump = 0;
                            }
                            e.move = e.f.x * 0.5f;
                            break;
                    }

                }
            }
            
            // Checked again because dead entities of these types skip the first branch; this keeps
            // dead static coins and toads out of UpdateEntityControl.
            if (e.type == EntityType.CoinStatic) {
                continue;
            }
            else if (e.type == EntityType.Toad) {
                continue;
            }

            if (!skipUpdateEntityControl) {
                // Update control state
                UpdateEntityControl(e);
                UpdateEntity(e);
            }
        }
    }

    #endregion

    #region Transform to universe

    /// <summary>
    /// In standalone watching the camera follows the first living goomba found and keeps its
    /// previous position if there is none; otherwise it follows the player. The height is fixed at
    /// 8 except during the ship easing. Example: with timeSinceLeftShip = 0.25 and the player at y
    /// = 20, the camera starts at Lerp(20, 8, 0.75) = 11 and reaches 8 as the timer hits zero.
    /// </summary>
    private void UpdateCamera() {
        float CameraHeight = 8;

        if (StandaloneMode && !StandalonePlay) {
            foreach (var e in goombas) {
                if (e.type == EntityType.GoombaAlwaysJump || e.type == EntityType.GoombaCanJump || e.type == EntityType.GoombaStandard) {
                    if (!e.dead) {
                        cameraPosition = e.p;
                        cameraPosition.y = CameraHeight;
                        break;
                    }
                }
            }
        } else {
            cameraPosition = player.p;
            if(timeSinceLeftShip > 0.0f) {
                timeSinceLeftShip -= Time.deltaTime;
                if(timeSinceLeftShip < 0) {
                    timeSinceLeftShip = 0;
                }
                float ratio = 1f - timeSinceLeftShip;
                float y = Mathf.Lerp(player.p.y, CameraHeight, ratio);
                cameraPosition.y = y;
            }
            else {
                cameraPosition.y = CameraHeight;
            }
        }
    }

    /// <summary>
    /// Maps flat positions onto the planet each frame. Entity objects go half a tile below p, with
    /// rotation. The camera goes in absolute coordinates, smoothed unless StandalonePlay is on.
    /// </summary>
    private void TransformToUniverse() {        
        float playerOffsetY = -0.5f;
        if (mode == Mode.Playing || mode == Mode.Dying) {
            // The player is only placed in Playing and Dying; in other modes player may be null.
            TransformWorldToUniverse(player.p + new Vector2(0, playerOffsetY), player.go.transform, true);
        }
        // Entities whose objects were destroyed this frame were already removed through killList,
        // so a null go is not reached here.
        foreach (var e in goombas) {
            TransformWorldToUniverse(e.p + new Vector2(0, playerOffsetY), e.go.transform, true);
        }
        if (mode == Mode.Playing || mode == Mode.Dying || StandaloneMode && !StandalonePlay) {
            TransformWorldToUniverse(cameraPosition, Camera.main.transform, true, !StandalonePlay, true);
        }
    }

    /// <summary>
    /// Gets the planet position and angle from the three-argument overload and keeps tr's current
    /// z. It writes either the world position relative to worldRoot or the local position. With
    /// smoothing, the rotation turns toward the target by at most 45 degrees times fixedDeltaTime
    /// per call.
    /// </summary>
    private void TransformWorldToUniverse(Vector2 p, Transform tr, bool rotate, bool smooth = false, bool absolute = false) {
        Vector2 position;
        float rotation;
        TransformWorldToUniverse(p, out position, out rotation);
        Vector3 sphereCoord = new Vector3(position.x, position.y, tr.localPosition.z);
        if(absolute) {
            tr.position = worldRoot.position + sphereCoord;
        }
        else {
            tr.localPosition = sphereCoord;
        }
        if (rotate) {
            Quaternion desired = Quaternion.Euler(0, 0, rotation);
            float speedDegreesPerSecond = 45;
            if (smooth) {
                desired = Quaternion.RotateTowards(absolute ? tr.rotation : tr.localRotation, desired, Time.fixedDeltaTime * speedDegreesPerSecond);
            }
            if(absolute)
                tr.rotation = desired;
            else
                tr.localRotation = desired;
        }
    }

    /// <summary>
    /// Inverse of the circle mapping for points in universe space: the angle from the planet centre
    /// picks the column, and the distance beyond worldRadius becomes y. Column 0 is straight up and
    /// columns increase clockwise; angle 0 (right) gives x = width / 4, and angle π gives 0.75 of
    /// the width.
    /// </summary>
    private Vector2 TransformUniverseToWorld(Vector2 p) {

        Vector3 worldRootPos = worldRoot.transform.position;

        Vector2 v = p - new Vector2(worldRootPos.x, worldRootPos.y);
        float angle = Mathf.Atan2(v.y, v.x);

        // Height above the surface. Points inside the planet give a negative y, which
        // GetRandomSpawnPositionNear clamps when searching.
        float radius = v.magnitude - worldRadius;

        // Straight forward spherical projection
        float tileX = (0.25f - angle / (2 * Mathf.PI));
        if (tileX < 0) {
            tileX += 1;
        }
        if (tileX >= 1) tileX -= 1;

        // Work out spawnposition
        return new Vector2(tileX * world.width, radius);
    }
    #endregion

    /// <summary>
    /// Per-planet record for the universe side: identity, radii, whether Populate has run, and the
    /// goomba and gravity settings rolled in GenerateBasicWorld. KillEntity lowers goombaCount as
    /// goombas die, and CreateWorld leaves world null.
    /// </summary>
    public class WorldInfo {
        public int seed;
        public int x;
        public int y;
        public GameManagerUniverse.World.Type type;
        public float atmosphericRadius;
        public float worldRadius;
        public bool populated;
        public World world;

        public int goombaCount;
        public EntityType goombaTypeNormal;
        public EntityType goombaTypeRare;
        public int goombaNormalDecoration;
        public int goombaRareDecoration;

        /// <summary>
        /// Defaults of 1 mean unchanged size, speed and gravity; GenerateBasicWorld only overrides
        /// them on some rolls.
        /// </summary>
        public float goombaScale = 1;
        public float goombaSpeed = 1;

        public float gravityModifier = 1;
    }
}
