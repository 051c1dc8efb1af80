/// <summary>
/// What the server grants: coins.
/// </summary>
public class GrantData
{
	public long coins;
}
