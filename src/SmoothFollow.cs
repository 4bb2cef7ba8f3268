/*
 * Camera mover driven by positionID while isActive. 0 eases toward the followed object, 4 slides x
 * toward cameraTransforms[3], 99 snaps to tempPosition and tempRotation, and any other id snaps to
 * cameraTransforms[id-1]. Mode 0 is the only one that resets rotation.
 */
using UnityEngine;

public class SmoothFollow : MonoBehaviour {

	public GameObject objectToFollow;
	public bool isActive;
	public int positionID;

	public Transform[] cameraTransforms;

	public Vector3 initialPosition;
	private Quaternion initialRotation;

	public Vector3 tempPosition;
	public Quaternion tempRotation;

	private float initialZ;

	void Start () {
		// The start z is kept as an offset added to the target's z.
		initialZ = this.transform.position.z;
		initialPosition = this.transform.position;
		initialRotation = this.transform.rotation;
	}

	private float speed = 2.0f;
    
	void Update () {
		if (isActive) {
			if (positionID == 0) {
				// Lerp fraction speed*deltaTime: at 60 fps about 0.033 of the remaining gap per
				// frame.
				float acceleration = speed * Time.deltaTime;

				float toX = objectToFollow.transform.position.x;
				float toZ = objectToFollow.transform.position.z + initialZ;
				// Shifts the camera 5 units in x, its sign set by IsHomeBall.
				float centerPoint = MatchController.instance.IsHomeBall ? 5f : -5f;
				
				Vector3 movingPosition = transform.position;
				// Clamps x to ±47 and z to at least -50 before easing.
				if (toX > 47f) {
					toX = 47f;
				} 
				if (toX < -47f) {
					toX = -47f;
				}
				if (toZ < -50f) {
					toZ = -50f;
				}

				movingPosition.x = Mathf.Lerp(transform.position.x, toX + centerPoint, acceleration);
				movingPosition.z = Mathf.Lerp(transform.position.z, toZ, acceleration);
				transform.position = movingPosition;
				transform.rotation = initialRotation;
			} else if (positionID == 4) {
				// A twelfth of mode 0's rate, giving a much slower drift.
				float acceleration = speed * Time.deltaTime / 12;

				float toX = cameraTransforms[3].position.x - 12;

				Vector3 movingPosition = transform.position;
				movingPosition.x = Mathf.Lerp(transform.position.x, toX, acceleration);
				transform.position = movingPosition;
			} else if (positionID == 99) {
				transform.position = tempPosition;
				transform.rotation = tempRotation;
			} else {
				// Acts as cameraTransforms[positionID-1]; an id outside the array matches nothing
				// and the camera stays put.
				for (int i=0; i<cameraTransforms.Length; i++) {
					if (positionID - 1 == i) {
						transform.position = cameraTransforms[i].position;
						transform.rotation = cameraTransforms[i].rotation;
					}
				}
			}
		}
	}

	/// <summary>
	/// Indexes cameraTransforms by positionID directly, without Update's minus one.
	/// </summary>
	public void SetInitialPositionByID(int positionID) {
		transform.position = cameraTransforms[positionID].position;
		transform.rotation = cameraTransforms[positionID].rotation;
	}
}
