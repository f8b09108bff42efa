using UnityEngine;

/// <summary>
/// The universe manager's side of a world: it counts what the world reports and brings the player
/// back after a death. There is no universe view and no flight here.
/// </summary>
public class GameManagerUniverse : MonoBehaviour {

    public class World {
        public enum Type {
            World_1_1,
            Desert,
        }
    }

    public GameManagerWorld gameManagerWorld;

    public int coins;
    public int lives = 3;
    public int goombasSquished;
    public string message;
    public bool marioInShip;

    private bool respawnMario;

    void Update() {
        // The world waits after reporting a death, and the player comes back on the next frame.
        if (respawnMario) {
            respawnMario = false;
            gameManagerWorld.RespawnMarioAndTakeControl();
        }
    }

    #region Callbacks from the world

    public void OnCoinCollected() {
        ++coins;
    }

    public void OnLivesIncreased() {
        ++lives;
    }

    public void OnGoombaSquished() {
        ++goombasSquished;
    }

    public void ShowMessage(string text) {
        message = text;
    }

    public void OnMarioInShip() {
        marioInShip = true;
    }

    public void OnMarioDied() {
        --lives;
        respawnMario = true;
    }

    #endregion
}
