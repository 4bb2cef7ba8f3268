/*
 * Holds a team's players, read from the team JSON by Scene.LoadTeams.
 */
using UnityEngine;

public class TeamDataObject : ScriptableObject {
	public PlayerData[] TeamPlayers;
	public int PlayerCaptainID;
}
