/*
 * Records the referee's starting position; ResetPosition moves him back there.
 */
using UnityEngine;

public class RefereeController : MonoBehaviour {
	private Vector3 initialPosition;

	void Start () {
		initialPosition = transform.position;
	}

	public void ResetPosition () {
		transform.position = initialPosition;
	}
}
