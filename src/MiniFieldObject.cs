/*
 * While a match is playing, places this minimap marker from the target's x and z through a fixed
 * linear map.
 */
using UnityEngine;

public class MiniFieldObject : MonoBehaviour {
	public Transform TargetObjectTransform;

	private MatchController matchController;

	void Start () {
		matchController = MatchController.instance;
	}
	
	void Update () {
		if (matchController.PlayingMatch) {
			// World z drives the marker's y; the marker's z is held at 3.3.
			GetComponent<RectTransform>().localPosition = new Vector3(1.658f * TargetObjectTransform.localPosition.x - 0.9f, 1.56f * TargetObjectTransform.localPosition.z + 4.7f, 3.3f);
		}
	}
}
