/*
 * Trigger zone near the goalkeeper, reacting only to the ball and only while IsGoalkeeperBall is
 * false. With isAddForce it pushes the ball away from the keeper; otherwise it plays a left or
 * right jump. IsGoalkeeperJumping blocks any new jump for 0.8 seconds.
 */
using UnityEngine;
using System.Collections;

public class GoalkeeperSideJump : MonoBehaviour {
	public bool isRightJump;
	public bool isAddForce;
	public Animator GoalkeeperAnimator;

	public PlayerController GoalkeeperController;

	void OnTriggerEnter(Collider other) {
		if (other.gameObject == MatchController.instance.BallTransform.gameObject && !MatchController.instance.IsGoalkeeperBall) {			
			if (isAddForce) {
				// Direction runs from the keeper to this zone; after normalizing, the ball's speed
				// is 10 whatever the distance.
				Vector3 push = this.transform.position - GoalkeeperController.transform.position;
				push = push.normalized;
				MatchController.instance.BallTransform.gameObject.GetComponent<Rigidbody>().velocity = push * 10;
			} else {
				if (!GoalkeeperController.IsGoalkeeperJumping) {
					StartCoroutine("SideJumpCoroutine");
				}
			}
		}
	}

	IEnumerator SideJumpCoroutine() {
		GoalkeeperController.IsGoalkeeperJumping = true;
		Debug.Log("Foi buscar no canto!");
	
        if (isRightJump) {
            GoalkeeperAnimator.SetTrigger("goalkeeper-jump-right");
		    // Clears any pending run trigger so it cannot fire right after the jump.
		    GoalkeeperAnimator.ResetTrigger("run");
        } else {
            GoalkeeperAnimator.SetTrigger("goalkeeper-jump-left");
		    GoalkeeperAnimator.ResetTrigger("run");
        }

        // The flag stays set for this span, so overlapping triggers start no second jump.
        yield return new WaitForSeconds(0.8f);
		GoalkeeperController.IsGoalkeeperJumping = false;
	}
}
