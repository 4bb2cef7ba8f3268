/*
 * On click, closes panels through GUIManager and then opens the EnablePanels indices.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonPanelController : MonoBehaviour {
	public int[] EnablePanels;
	public int[] DisablePanels;

	public bool DisabelAllPanels;

    public void ButtonClick() {
		// Closing runs before opening, so an index in both lists ends up open.
		if (DisabelAllPanels) {
			GUIManager.instance.DisableActivePanels();
		} else {
			for (int i=0; i<DisablePanels.Length; i++) {
				GUIManager.instance.DisablePanel(DisablePanels[i]);
			}
		}

		for (int i=0; i<EnablePanels.Length; i++) {
			GUIManager.instance.EnablePanel(EnablePanels[i]);
		}
	}	
}
