/*
 * Plays GameController audio source 6 when the ball strikes this object's collider.
 */
using UnityEngine;

public class TraveObject : MonoBehaviour {
    void OnCollisionEnter(Collision collision) {
        if (collision.gameObject == MatchController.instance.BallTransform.gameObject) {
            GameController.instance.AudioSources[6].Play();
        }
    }
}
