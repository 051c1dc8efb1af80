/*
 * Drives one missions scenario end to end in the blackjack game. Lowering the server's mission
 * targets lets a single forced winning spin complete all three missions. The mission rows are
 * checked in English and again after the localization language switches to Spanish. The reward is
 * then collected, and the claim must reach both the client balance and the server's account
 * record. The try/finally restores the targets because the server object is shared by every test
 * in the run.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MissionsTests
{
	/// <summary>
	/// Reads the mission rows in child order, each as its title text plus its progress text, so one
	/// array comparison checks both the labels and the counts.
	/// </summary>
	static string[] Rows(DailyMissionsWindow p_window)
	{
		return Enumerable.Range(0, p_window.contentContainer.childCount).Select(i => p_window.contentContainer.GetChild(i).GetComponent<DailyMissionsWindowMission>())
			.Select(m => m.titleText.text + " " + m.valueProgressText.text).ToArray();
	}

	[Fact]
	public void MissionsListProgressRelocaliseAndCollectingCreditsClaimsAndReports()
	{
		long[] max = Play.server.missionMax;
		// With targets of 1, 100 and 100, the default bet of one forced win is expected to fill
		// every mission, as the rows later show 1/1, 100/100 and 100/100.
		Play.server.missionMax = new long[] { 1, 100, 100 };
		try
		{
			Play.Open("blackjack");
			DailyMissionsWindow window = Object.FindObjectOfType<DailyMissionsWindow>();
			window.Open("TopBarWindow_MissionsButton");
			Assert.Equal(new[] { "Spin 1 times 0/1", "Win 100 coins 0/100", "Bet 100 coins 0/100" }, Rows(window));
			Assert.Equal("Complete all 3 missions", window.completeTasksText.text);
			Assert.Same(window.progressImages[0], window.progressImage.sprite);
			// The open window is expected to relocalise without being reopened.
			I2.Loc.LocalizationManager.CurrentLanguage = "Spanish";
			Assert.Equal(new[] { "Gira 1 veces 0/1", "Gana 100 monedas 0/100", "Apuesta 100 monedas 0/100" }, Rows(window));
			Assert.Equal("Gana 10,000 monedas", window.coinsText.text);
			window.Close();

			GlobalFlags.instance.useSpinForces = GlobalFlags.instance.spinForceWin = true;
			GameBarWindow.instance.Spin();
			DailyMissionsCompleteWindow complete = DailyMissionsCompleteWindow.instance;
			Play.Until(() => complete.isOpen, "the missions complete window");
			Assert.Equal(new[] { "Gira 1 veces 1/1", "Gana 100 monedas 100/100", "Apuesta 100 monedas 100/100" }, Rows(window));
			Assert.Same(window.progressImages[3], window.progressImage.sprite);
			Assert.Equal("¡Misiones completadas! Recoge 10000 monedas.", complete.bonusText.text);
			// The balance is read after completion but before collecting, so the difference
			// afterwards is exactly the grant.
			long balance = AccountManager.main.accountData.balance;

			complete.CollectCoins();
			Assert.False(complete.collectButton.interactable);
			// The claim finishes asynchronously, so the test waits for its analytics event before
			// comparing balances.
			Play.Until(() => DeltaDNA.DDNA.Instance.recordedEvents.Any(e => e.Key == "dailyMissionsCollected"), "the claim");
			Assert.Equal(balance + GameServer.Server.missionsGrant, AccountManager.main.accountData.balance);
			Assert.Equal(Play.server.accounts.Last().balance, AccountManager.main.accountData.balance);
			Assert.False(complete.isOpen);
			// After the claim, the missions start again from zero progress.
			Assert.Equal("Gira 1 veces 0/1", Rows(window)[0]);
		}
		finally
		{
			Play.server.missionMax = max;
		}
	}
}
