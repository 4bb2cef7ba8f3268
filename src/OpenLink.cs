/*
 * Opens the URL held in Link when clicked.
 */
using UnityEngine;

public class OpenLink : MonoBehaviour {
	public string Link;

    public void ButtonClick() {
		Application.OpenURL(Link);
	}
}
