/*
 * On click, closes the listed GUIManager panels only when panel ActivePanelCondition is currently
 * active; otherwise nothing changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonPanelDisableCondition : MonoBehaviour {
	public int[] DisablePanels;

	public int ActivePanelCondition;

    public void ButtonClick() {
		if (GUIManager.instance.activePanels.Contains(ActivePanelCondition)) {
			for (int i=0; i<DisablePanels.Length; i++) {
				GUIManager.instance.DisablePanel(DisablePanels[i]);
			}

		}		
	}	
}
