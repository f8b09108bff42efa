using UnityEngine;

public class SoundManager : MonoBehaviour {

    public enum Sound {
        Jump,
        Coin,
        OneUp,
        GoombaSquish,
        GoombaSquish2,
        Die,
        Hitbox,
        Dialogue,
        ShipStartup,
    }

    // One clip for each Sound, in the enum's order.
    public AudioClip[] clips;

    public void Play(Sound sound) {
        GetComponent<AudioSource>().PlayOneShot(clips[(int)sound]);
    }
}
