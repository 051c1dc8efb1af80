/// <summary>
/// The grant for connecting to Facebook (reply key "connectToFacebook"); no coins once claimed.
/// </summary>
public class ConnectToFacebookData : DataObject<ConnectToFacebookData>
{
	public GrantData grant = new GrantData();
}
