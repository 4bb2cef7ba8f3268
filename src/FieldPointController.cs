/*
 * Every 0.1 seconds, moves this UI point from its starting position using two sliders, scaling it
 * toward the start as slider rises and shifting x by sliderForward.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class FieldPointController : MonoBehaviour {
	public Slider slider;
	public Slider sliderForward;

	private float initialX;
	private float initialY;

	private RectTransform thisRect;

	void Start () {
		thisRect = GetComponent<RectTransform>();

		initialX = thisRect.localPosition.x;
		initialY = thisRect.localPosition.y;

        StartCoroutine("UpdatePosition");
    }

    IEnumerator UpdatePosition() {
        // x = initialX*(0.5+0.5*slider) - 25 + 50*forward; y = initialY*(0.8+0.2*slider). E.g.
        // initialX 100, slider 0.5, forward 0.5 gives 75+25-25 = 75.
        thisRect.localPosition = new Vector3(initialX * 0.5f + initialX * slider.value * 0.5f - 25f + 50f * sliderForward.value, initialY * 0.8f + initialY * slider.value * 0.2f, thisRect.localPosition.z);
        yield return new WaitForSeconds(0.1f);
        StartCoroutine("UpdatePosition");
    }
}
