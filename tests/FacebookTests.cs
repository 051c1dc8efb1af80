/*
 * Walks the Facebook connect flow, starting from the error window left by the boot. A login with
 * no scripted answer is cancelled, and a failing answer raises the failure event. A successful
 * answer links the account and opens the success window, and collecting there claims and credits
 * the connect grant.
 */
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;

public class FacebookTests
{
	[Fact]
	public void LoginLinksTheAccountAndTheFirstConnectionOpensTheSuccessWindowWhoseCollectCreditsAndClaims()
	{
		Play.Boot();
		// The boot's cancelled connect offer, with a grant to offer, opened the error window.
		FacebookConnectErrorWindow error = Object.FindObjectOfType<FacebookConnectErrorWindow>();
		FacebookConnectSuccessWindow success = Object.FindObjectOfType<FacebookConnectSuccessWindow>();
		Assert.True(error.isOpen);
		int openings = 0, loggedIn = 0, failed = 0, canceled = 0;
		success.openingEvent += w => openings++;
		FacebookManager.loggedInEvent += () => loggedIn++;
		FacebookManager.loginFailedEvent += () => failed++;
		FacebookManager.loginCanceledEvent += () => canceled++;
		GameServer.Account account = Play.server.accounts.Last();
		long balance = account.balance;

		FacebookManager.StandardLoginToFacebook();
		// No login answer has been scripted yet, so the standard login ends as cancelled.
		Assert.Equal(1, canceled);

		FB.SetLoginAnswer(null, null, null, "no network");
		error.ConnectToFacebook();
		Assert.Equal(1, failed);
		// A failure closes the error window and tracks a connect error.
		Assert.False(error.isOpen);
		Assert.Equal("facebook_connect_error", AppsFlyer.trackedEvents.Last().Key);
		FacebookManager.StandardLoginToFacebook();
		Assert.Equal(2, failed);

		FB.SetLoginAnswer("fb42", "Ann", "token42");
		error.ConnectToFacebook();
		Play.Until(() => success.isOpen, "the success window");
		Assert.Equal("fb42", account.facebookId);
		Assert.Equal("fb42", AccountManager.main.accountData.facebookId);
		Assert.Equal("Welcome, Ann! Here are your 5,000 free coins.", success.messageText.text);
		Assert.Equal(1, loggedIn);

		success.Collect();
		Play.Until(() => account.facebookGrantClaimed && !success.canvas.enabled, "the claim");
		// The client's balance lags behind the server's claim, so the test polls until the two
		// match.
		Play.Until(() => AccountManager.main.accountData.balance == account.balance, "the claim's account");
		Assert.Equal(balance + GameServer.Server.facebookGrant, AccountManager.main.accountData.balance);
		Assert.Equal(1, openings);
		// The first-time connection is reported to DeltaDNA exactly once.
		Assert.Equal(1, DeltaDNA.DDNA.Instance.requestedEngagements.Count(e => e.DecisionPoint == "Client_Facebook_Connected_FirstTime"));
		Assert.Equal("facebook_connect_successful", AppsFlyer.trackedEvents.Last().Key);
	}
}
