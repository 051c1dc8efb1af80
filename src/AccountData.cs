/// <summary>
/// The player's account as the server last sent it (balance and xp also change locally on a spin).
/// </summary>
public class AccountData : DataObject<AccountData>
{
	public string id = string.Empty;
	public long balance;
	public long xp;
	public long xpForNextLevel;
	public int level;
	public string facebookId = string.Empty;
}
