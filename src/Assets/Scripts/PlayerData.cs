/// <summary>
/// One player's name and appearance values within a team roster.
/// </summary>
[System.Serializable]
public class PlayerData {
	public string PlayerName;
	public int PlayerHairType;
	public int PlayerEyesColor;
	public int PlayerHairColor;
	public int PlayerSkinColor;
}
