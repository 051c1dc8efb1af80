/// <summary>
/// Where the game server and the offer banners are; ConfigManager fills it from the settings file.
/// </summary>
public class ServerData
{
	public string scheme = "http";
	public string host = "localhost";
	public int port = 80;
	public string bannerHost = "s3-us-west-2.amazonaws.com";
	public int bannerPort = 80;
}
