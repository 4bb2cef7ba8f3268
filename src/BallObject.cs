/*
 * Reports the ball leaving the field or entering a goal to MatchController, based on the layer of
 * the trigger it enters. JustCollide latches after the first reported hit, so later triggers are
 * ignored until something sets it false again.
 */
using UnityEngine;

public class BallObject : MonoBehaviour {
	private MatchController matchController;

	public bool JustCollide;

	public bool FollowParent;
	public Transform ParentTransform;

	void Start () {
		matchController = MatchController.instance;
	}

	void Update () {
		if (FollowParent) {
			// ParentTransform must be assigned whenever FollowParent is true.
			transform.position = ParentTransform.position;
		}
	}

    void OnTriggerEnter(Collider collider)
    {
		if (JustCollide) {
			return;
		}
		
		// Layers 11 and 12 call GoalScored with false and true; 13 and 14 call BallBottomExit with
		// true and false. Other layers are ignored and leave JustCollide unset.
		if (collider.gameObject.layer == 10) {
			JustCollide = true;
			matchController.BallSideExit(transform.position);
		} else if (collider.gameObject.layer == 11) {
			JustCollide = true;
			matchController.GoalScored(false);
		} else if (collider.gameObject.layer == 12) {
			JustCollide = true;
			matchController.GoalScored(true);
		} else if (collider.gameObject.layer == 13) {
			JustCollide = true;
			matchController.BallBottomExit(true, transform.position);
		} else if (collider.gameObject.layer == 14) {
			JustCollide = true;
			matchController.BallBottomExit(false, transform.position);
		}
    }
}
