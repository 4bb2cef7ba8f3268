/*
 * Drives UI panels by index into arrays set in the Inspector. Showing a panel activates its object
 * and fires "show". Hiding fires "hide", then deactivates the object two seconds later unless the
 * panel was shown again in the meantime. activePanels is the state that EnablePanel, DisablePanel
 * and the coroutine all consult.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GUIManager : MonoBehaviour {
	/// <summary>
	/// Assigned in Awake, so it is set only after this component has awoken.
	/// </summary>
	public static GUIManager instance;

	public Animator[]                                          panelAnimators;
	public Text[]                                              labelTexts;
	public Button[]                                            buttons;
	public Slider[]                                            sliders;
	public Image[]                                             images;
	public Animator[]                                          cameraAnimators;
	public GameObject[]                                        objects;
	[HideInInspector]
	public List<int>                                           activePanels        = new List<int>();

	private void Awake(){
		instance = this;
	}

	public void EnablePanel( int panelID ) {
		if ( !activePanels.Contains( panelID ) ) {
			activePanels.Add( panelID );

			panelAnimators[panelID].gameObject.SetActive( true );
			panelAnimators[panelID].SetTrigger( "show" );
		}
	}
	public void DisablePanel( int panelID ) {
		if ( activePanels.Contains( panelID ) ) {
			activePanels.Remove( panelID );
			panelAnimators[panelID].SetTrigger( "hide" );
			StartCoroutine( DisablePanelCoroutine( panelID ) );
		}
	}
	System.Collections.IEnumerator DisablePanelCoroutine( int panelID ) {
		yield return new WaitForSeconds( 2f );

		// Example: hidden at 0s and re-enabled at 1s, the panel is listed again at 2s and stays
		// active.
		if ( !activePanels.Contains( panelID ) ) {
			panelAnimators[panelID].gameObject.SetActive( false );
		}
	}
	public void TriggerPanel( int panelID, string triggerName ) {
		panelAnimators[panelID].SetTrigger( triggerName );
	}
	public void UpdateLabelText( int labelID, string textToChange ) {
		labelTexts[labelID].text = textToChange;
	}
	public void SetButtonInteractable( int buttonID, bool isInteractable ) {
		buttons[buttonID].interactable = isInteractable;
	}
	public void DisableActivePanels( int panelToKeep ) {
		int numOfActivePanels = activePanels.Count;
		// Captured before Clear, so panelToKeep is re-added only if it was already shown.
		bool doWeKeepPanel = activePanels.Contains( panelToKeep );
		for ( int i = 0; i < numOfActivePanels; i++ ) {
			// Unity's bool conversion skips unassigned or destroyed animators.
			if ( activePanels[i] != panelToKeep && panelAnimators[activePanels[i]] ) {
				panelAnimators[activePanels[i]].SetTrigger( "hide" );
				StartCoroutine( DisablePanelCoroutine( activePanels[i] ) );
			}
		}

		activePanels.Clear();
		if ( doWeKeepPanel ) {
			activePanels.Add( panelToKeep );
		}
	}
	public void DisableActivePanels() {
		int numOfActivePanels = activePanels.Count;
		for ( int i = 0; i < numOfActivePanels; i++ ) {
			if ( panelAnimators[activePanels[i]] ) {
				panelAnimators[activePanels[i]].SetTrigger( "hide" );
				StartCoroutine( DisablePanelCoroutine( activePanels[i] ) );
			}
		}

		activePanels.Clear();
	}
}
