/// <summary>
/// Where the game server is; ConfigManager fills it from the settings file.
/// </summary>
public class ServerData
{
	public string scheme = "http";
	public string host = "localhost";
	public int port = 80;
}
