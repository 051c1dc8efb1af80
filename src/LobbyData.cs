using System.Collections.Generic;

/// <summary>
/// The games the lobby lists (reply key "lobby").
/// </summary>
public class LobbyData : DataObject<LobbyData>
{
	public List<LobbyGameData> games = new List<LobbyGameData>();
}
