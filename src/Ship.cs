/*
 * Shows or hides the ship by switching its GameObject active or inactive.
 */
using UnityEngine;

public class Ship : MonoBehaviour {

    public void Appear() {
        gameObject.SetActive(true);
    }

    public void Disappear() {
        gameObject.SetActive(false);
    }
}
