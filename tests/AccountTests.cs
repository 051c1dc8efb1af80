/*
 * Boots the app twice against the test server. The first boot is expected to register a new
 * account and keep its access token. A second boot on the same device is expected to log in to
 * that account rather than create another one.
 */
using System.Linq;
using Xunit;

public class AccountTests
{
	[Fact]
	public void FirstRunRegistersAndKeepsTheTokenThenTheNextRunLogsInWithIt()
	{
		Play.Boot();
		GameServer.Account account = Play.server.accounts.Last();
		AccountData data = AccountManager.main.accountData;
		Assert.Equal(account.accessToken, ComManager.main.accessToken);
		Assert.Equal(account.id.ToString(), data.id);
		Assert.Equal(account.balance, data.balance);

		// These are changed on the server only, so the second boot has to fetch them at login to
		// pass the checks below.
		account.balance = 4321;
		account.level = 7;
		int accounts = Play.server.accounts.Count;
		Play.Boot(p_keepDevice: true);
		data = AccountManager.main.accountData;
		Assert.Equal(accounts, Play.server.accounts.Count);
		Assert.Equal(account.id.ToString(), data.id);
		Assert.Equal(4321, data.balance);
		Assert.Equal(7, data.level);
		Assert.Equal(DeltaDNA.DDNA.Instance.SessionID, AccountManager.main.sessionId);
	}
}
