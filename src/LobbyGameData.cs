/// <summary>
/// One game of the lobby.
/// </summary>
public class LobbyGameData
{
	public string id = string.Empty;
	public string name = string.Empty;
	public string bundleName = string.Empty;
}
