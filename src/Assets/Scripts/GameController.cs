/*
 * Keeps the match's scores, clock and half, and drives its course through MatchController and
 * GUIManager, whose instances Start collects after every Awake has set its singleton. Update adds
 * scaled frame time to MatchTime while MatchController reports a match in play, and at
 * HalfDuration starts EndHalf. StartMatch resets scores and clock, names players from
 * TeamDataObjects and gives kick-off to the home side; EndHalf starts the second half, goes to
 * penalties, or records the winner and shows the end panels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameController : MonoBehaviour
{
    public static GameController instance;

    private MatchController matchController;
    private GUIManager guiManager;

    public TeamDataObject[] TeamDataObjects;
    public int CurrentHomeTeamID;
    public int CurrentAwayTeamID;
    public int TournamentTeamID;
    public int TrophyID;
    public int CurrentMatchID;

    public int HomeScore;
    public int AwayScore;
    public int HomePenaltyScore;
    public int AwayPenaltyScore;

    public float HalfDuration = 90f;
    public float MatchTime;
    public int Half;

    public AudioSource[] AudioSources;
    public ParticleSystem GoalParticles;
    public SmoothFollow cameraSmoothFollow;
    public GameObject RefereeParent;
    public GameObject[] CharactersPrefabs;
    public Vector3 CharactersScale;
    public bool playerGenerated;

    private Dictionary<int, int> winnerTeamIDs = new Dictionary<int, int>();

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        matchController = MatchController.instance;
        guiManager = GUIManager.instance;
    }

    private void Update()
    {
        if(matchController.PlayingMatch)
        {
            MatchTime += Time.deltaTime;
            // With HalfDuration 90 and timeScale 0.65 a half lasts about 138 seconds of unscaled
            // time.
            if(MatchTime >= HalfDuration)
            {
                StartCoroutine(EndHalf());
            }
        }
    }

    public void StartMatch()
    {
        if(!playerGenerated)
        {
            matchController.GeneratePlayers();
        }

        for(int i = 0; i < matchController.HomeTeamPlayers.Length; i++)
        {
            matchController.HomeTeamPlayers[i].gameObject.SetActive(true);
            matchController.AwayTeamPlayers[i].gameObject.SetActive(true);
        }
        matchController.CelebrationScenaryObject.SetActive(false);

        PlayerCustomization();

        HomeScore = 0;
        AwayScore = 0;
        HomePenaltyScore = 0;
        AwayPenaltyScore = 0;
        MatchTime = 0f;
        Half = 0;
        UpdateScoreBoard();

        cameraSmoothFollow.positionID = 0;

        matchController.IsHomeBall = true;
        matchController.ResetPlayers(true);

        guiManager.EnablePanel(13);
        guiManager.EnablePanel(17);
        UltimateJoystick.EnableJoystick("General");

        AudioSources[1].Play();
        // Slows scaled time to 65%, which stretches both the match clock and movement.
        Time.timeScale = 0.65f;

        matchController.RunMatch();
    }

    public IEnumerator EndHalf()
    {
        matchController.StopMatch();
        UltimateJoystick.DisableJoystick("General");
        AudioSources[2].Play();

        yield return new WaitForSeconds(2f);

        // After the first half the second starts with the away side's kick-off; a draw after that
        // goes to penalties only when there are more than 20 teams, otherwise the match ends. With
        // 21 teams a 1-1 draw starts PenaltyInit; with 20 it is recorded as drawn.
        if(!matchController.IsPenaltyShooting && Half == 0)
        {
            Half = 1;
            MatchTime = 0f;
            matchController.IsHomeBall = false;
            matchController.ResetPlayers(false);
            UltimateJoystick.EnableJoystick("General");
            matchController.RunMatch();
        }
        else if(!matchController.IsPenaltyShooting && TeamDataObjects.Length > 20 && HomeScore == AwayScore)
        {
            StartCoroutine(matchController.PenaltyInit());
        }
        else
        {
            matchController.IsPenaltyShooting = false;

            int homeTotal = HomeScore + HomePenaltyScore;
            int awayTotal = AwayScore + AwayPenaltyScore;
            // Totals include penalty goals: 2-2 with penalties 4-3 records the home team; an equal
            // total records -1.
            winnerTeamIDs[CurrentMatchID] = homeTotal > awayTotal ? CurrentHomeTeamID : awayTotal > homeTotal ? CurrentAwayTeamID : -1;

            guiManager.DisablePanel(13);
            guiManager.DisablePanel(17);
            guiManager.EnablePanel(1);
            guiManager.EnablePanel(2);
        }
    }

    public int GetWinnerTeamID(int matchID)
    {
        int winnerTeamID;
        if(winnerTeamIDs.TryGetValue(matchID, out winnerTeamID))
        {
            return winnerTeamID;
        }

        // -1 for a match with no recorded result, the same as a draw.
        return -1;
    }

    public void UpdateScoreBoard()
    {
        guiManager.UpdateLabelText(0, HomeScore.ToString() + " x " + AwayScore.ToString());
    }

    public void PlayerCustomization()
    {
        for(int i = 0; i < matchController.HomeTeamPlayers.Length; i++)
        {
            // Player i on each side takes the i-th PlayerData, so every team needs at least as
            // many players as the side (11 in the example scene).
            matchController.HomeTeamPlayers[i].PlayerName.text = TeamDataObjects[CurrentHomeTeamID].TeamPlayers[i].PlayerName;
            matchController.AwayTeamPlayers[i].PlayerName.text = TeamDataObjects[CurrentAwayTeamID].TeamPlayers[i].PlayerName;
        }
    }
}
