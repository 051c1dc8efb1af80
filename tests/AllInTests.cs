/*
 * Opens the all-in window on a machine and forces a losing spin that bets the whole balance. It
 * then checks that a player left with no coins is sent to the store.
 */
using System.Linq;
using Xunit;

public class AllInTests
{
	[Fact]
	public void AllInShowsTheBalanceAndTheCountdownSpinsTheWholeBalance()
	{
		SlotMachine machine = Play.Open("blackjack");
		AllInWindow window = AllInWindow.instance;
		long balance = AccountManager.main.accountData.balance;
		GameBarWindow.instance.OnAllInButton();
		Assert.True(window.isOpen);
		// The account starts this test with 100,000 coins, and the window shows that balance
		// formatted.
		Assert.Equal("100,000", window.coinsText.text);
		Assert.True(window.yesButton.interactable);

		// A losing window, so the whole balance is gone.
		GlobalFlags.instance.useSpinForces = true;
		GlobalFlags.instance.forceServerReelStops.AddRange(new[] { 0, 0, 0, 0, 0 });
		Play.UntilSpinComplete(machine, () => window.Spin("AllInWindow_YesButton"));
		Assert.Equal("GO!", window.counterText.text);
		Assert.Equal(balance, machine.lastSpinConfig.totalBet);
		Assert.False(window.isOpen);
		Assert.Equal(0, AccountManager.main.accountData.balance);
		Assert.Equal(0, Play.server.accounts.Last().balance);

		// With a zero balance the all-in button opens the store instead of the window. Opening the
		// window directly then shows 0 with Yes disabled.
		GameBarWindow.instance.OnAllInButton();
		Assert.True(StoreWindow.instance.isOpen);
		window.Open("GameBarWindow_AllInButton");
		Assert.Equal("0", window.coinsText.text);
		Assert.False(window.yesButton.interactable);
	}
}
