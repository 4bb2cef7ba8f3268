/*
 * Every 0.1 seconds, sets this UI element's width from the slider: value 0 gives 50, 1 gives 140,
 * e.g. 0.5 gives 95.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ArrowSizeController : MonoBehaviour {
	public Slider slider;
	private RectTransform thisRect;

    void Start () {
        thisRect = GetComponent<RectTransform>();
        StartCoroutine("UpdateSize");
    }

	IEnumerator UpdateSize() {
		yield return new WaitForSeconds(0.1f);

        float newX = 50 + 90 * slider.value;
        thisRect.sizeDelta = new Vector2(newX, thisRect.sizeDelta.y);

        // Each pass starts its own successor, so resizing repeats for the component's lifetime.
        StartCoroutine("UpdateSize");
	}
}
