/*
 * Debug actions for the game, with team IDs taken from input fields. Start caches the
 * GameController, MatchController and GUIManager singletons, so the public methods work only after
 * Start has run. CheckDataBase logs a game mode based on the team count and reports out-of-range
 * appearance codes for the first eleven players of each team. TestTitleScene reads a home team ID
 * and runs a timed sequence that starts the celebration, toggles GUI panels and hides all players.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DebugController : MonoBehaviour {

    private GameController gameController;
    private MatchController matchController;
    private GUIManager guiManager;

    public InputField homeTeamIDField;
    public InputField awayTeamIDField;

	// Use this for initialization
	void Start () {
        this.gameController = GameController.instance;
        this.matchController = MatchController.instance;
        this.guiManager = GUIManager.instance;
    }
	
	public void CheckDataBase ()
    {
        // With more than 20 teams the first message is logged; with 20 or fewer, the second. For
        // example, 32 teams gives the first.
        if(gameController.TeamDataObjects.Length > 20)
        {
            Debug.Log("Modo de Jogo: Copa. Número de Times: " + gameController.TeamDataObjects.Length.ToString());
        }
        else
        {
            Debug.Log("Modo de Jogo: Pontos Corridos. Número de Times: " + gameController.TeamDataObjects.Length.ToString());
        }

        for (int t = 0; t < gameController.TeamDataObjects.Length; t++)
        {
            // Indices 0 to 10 only, so every team needs at least 11 TeamPlayers entries or
            // indexing throws.
            for (int i = 0; i < 11; i++)
            {
                // Only upper bounds are checked: hair type above 8, eye color above 5, hair color
                // above 4 and skin color above 7 are logged; negative codes pass.
                if (gameController.TeamDataObjects[t].TeamPlayers[i].PlayerHairType > 8)
                {
                    Debug.Log("Cabelo com código (" + gameController.TeamDataObjects[t].TeamPlayers[i].PlayerHairType + ") inválido no Jogador " + i.ToString() + " do time " + t.ToString() + ".");
                }

                if (gameController.TeamDataObjects[t].TeamPlayers[i].PlayerEyesColor > 5)
                {
                    Debug.Log("Olho com código (" + gameController.TeamDataObjects[t].TeamPlayers[i].PlayerEyesColor + ") inválido no Jogador " + i.ToString() + " do time " + t.ToString() + ".");
                }

                if (gameController.TeamDataObjects[t].TeamPlayers[i].PlayerHairColor > 4)
                {
                    Debug.Log("Cor do Cabelo com código (" + gameController.TeamDataObjects[t].TeamPlayers[i].PlayerHairColor + ") inválido no Jogador " + i.ToString() + " do time " + t.ToString() + ".");
                }

                if (gameController.TeamDataObjects[t].TeamPlayers[i].PlayerSkinColor > 7)
                {
                    Debug.Log("Cor do Pele com código (" + gameController.TeamDataObjects[t].TeamPlayers[i].PlayerSkinColor + ") inválido no Jogador " + i.ToString() + " do time " + t.ToString() + ".");
                }
            }
        }

        // Logged every time, whether or not any invalid code was found.
        Debug.Log("Fim da checagem do Banco de Dados.");
    }

    public void TestTitleScene()
    {
        // int.Parse throws on empty or non-numeric text, so a bad ID stops here before the
        // coroutine starts.
        Debug.Log("Testando Cena do Título com o Time: " + int.Parse(homeTeamIDField.text));
        StartCoroutine(TestTitleSceneCoroutine());
    }

    public IEnumerator TestTitleSceneCoroutine()
    {
        this.gameController.CurrentHomeTeamID = int.Parse(homeTeamIDField.text);
        this.guiManager.DisableActivePanels();
        // Not awaited, so the celebration runs alongside the timed panel steps below.
        StartCoroutine(this.matchController.CelebrationInit(true));

        // Timeline from the start: panel 0 hidden at 1 s, shown again at 7 s, and panels 1 and 2
        // enabled at 8 s.
        yield return new WaitForSeconds(1.0f);
        this.guiManager.DisablePanel(0);

        yield return new WaitForSeconds(6.0f);
        this.guiManager.EnablePanel(0);

        yield return new WaitForSeconds(1.0f);
        this.guiManager.EnablePanel(1);
        this.guiManager.EnablePanel(2);

        // Uses the home array's length for both teams, so AwayTeamPlayers must be at least as
        // long.
        for (int t = 0; t < this.matchController.HomeTeamPlayers.Length; t++)
        {
            this.matchController.HomeTeamPlayers[t].gameObject.SetActive(false);
            this.matchController.AwayTeamPlayers[t].gameObject.SetActive(false);
        }
    }
}
