/*
 * Plays the pick'em bonus game on the pirates machine, both through mouse presses on the pick
 * tiles and through direct Pick calls. It checks targets, locks, multipliers, the greyed reveal of
 * the remaining picks, the end window and the credited grant.
 */
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using SlotMachineInstructions;
using UnityEngine;
using Xunit;

public class BonusGameTests
{
	/// <summary>
	/// Forces a bonus on the next spin and waits for the start window. The game object is looked up
	/// only once that window is open.
	/// </summary>
	static PickemBonusGame Start(SlotMachine p_machine)
	{
		GlobalFlags.instance.useSpinForces = GlobalFlags.instance.spinForceBonus = true;
		GameBarWindow.instance.Spin();
		Play.Until(() => GameBonusGameStartWindow.instance.isOpen, "the start window");
		return Object.FindObjectOfType<PickemBonusGame>();
	}

	[Fact]
	public void PicksOpenLocksAndMultiplyUntilTheWinningPickThenTheClaimCreditsTheGrant()
	{
		SlotMachine m = Play.Open("pirates");
		bool done = false;
		m.spinCompleteEvent += (s, c) => done = true;
		PickemBonusGame game = Start(m);
		JObject data = m.instructionsManager.GetInstructionOfType<BonusGame>().data.data;
		long grant = (long)data["grant"]["coins"];
		// The winning target is the one named by the first scripted pick: key "a" means target 0,
		// and any other key means target 1.
		int winner = (string)data["picks"][0]["k"] == "a" ? 0 : 1;
		long balance = AccountManager.main.accountData.balance;
		EngineHost.RunFrames(15);
		// Fifteen frames after the start window opens, the machine is expected to be hidden behind
		// the game.
		Assert.False(m.machineGameObject.activeSelf);
		GameBonusGameStartWindow.instance.OnStartButton();

		// Picks: winner, multiplier, other, winner, winner (the winning pick).
		for(int i = 0; i < 5; i++)
		{
			Input.PressMouse(game.picks[i].transform.position);
			EngineHost.RunFrames(90);
		}
		Assert.Equal(3, game.targets[winner].progress);
		Assert.All(game.targets[winner].targetLocks, l => Assert.False(l.locked));
		// The losing target got one letter pick, so only the first of its three locks is open.
		Assert.Equal(new[] { false, true, true }, game.targets[1 - winner].targetLocks.Select(l => l.locked));
		Play.Until(() => game.GetComponentsInChildren<_2dxFX_ColorChange>().Length == 4, "the rest revealed greyed");
		Assert.All(game.GetComponentsInChildren<_2dxFX_ColorChange>(), c => Assert.Equal(0f, c._Saturation));

		Play.Until(() => GameBonusGameEndWindow.instance.isOpen, "the end window");
		Assert.Equal(Tools.FormatCurrency(grant, true, false), GameBonusGameEndWindow.instance.coinsText.text);
		EngineHost.RunFrames(15);
		Assert.True(m.machineGameObject.activeSelf);
		// Unity's overloaded == reports a destroyed object as null, which is how the removal of
		// the game is checked.
		Assert.True(game == null);
		// The spin is not expected to complete until the grant is collected.
		Assert.False(done);
		GameBonusGameEndWindow.instance.OnCollectButton();
		Play.Until(() => done, "the claim");
		Assert.Equal(balance + grant, AccountManager.main.accountData.balance);
	}

	[Fact]
	public void APickOfALetterOpensItsTargetAndMultipliersCompound()
	{
		SlotMachine m = Play.Open("pirates");
		PickemBonusGame game = Start(m);
		// The multiplier is private, so the test reads it by reflection.
		FieldInfo multiplier = typeof(PickemBonusGame).GetField("multiplier", BindingFlags.NonPublic | BindingFlags.Instance);
		PickemBonusGamePick tile = game.picks[3];

		PickemBonusGame.PickResult result = game.Pick(new PickemBonusGame.GameData.Pick { k = "x2" }, tile);
		Assert.Null(result.target);
		Assert.Equal("X2Pick(Clone)", result.pickResultGameObject.name);
		Assert.Equal(tile.transform.position, result.pickResultGameObject.transform.position);
		game.Pick(new PickemBonusGame.GameData.Pick { k = "x3" }, tile);
		// Multipliers compound as a product: x2 then x3 gives 6.
		Assert.Equal(6L, multiplier.GetValue(game));

		result = game.Pick(new PickemBonusGame.GameData.Pick { k = "b" }, tile);
		Assert.Same(game.targets[1], result.target);
		Assert.Equal("Target1Pick(Clone)", result.pickResultGameObject.name);
		Assert.Same(game.targets[0], game.Pick(new PickemBonusGame.GameData.Pick { k = "a" }, tile).target);
		// Letter picks leave the multiplier unchanged.
		Assert.Equal(6L, multiplier.GetValue(game));

		// A pick for a target whose locks are all open already lets the round go on.
		JObject data = m.instructionsManager.GetInstructionOfType<BonusGame>().data.data;
		PickemBonusGameTarget opened = game.targets[(string)data["picks"][0]["k"] == "a" ? 0 : 1];
		opened.progress = opened.targetLocks.Count;
		EngineHost.RunFrames(15);
		GameBonusGameStartWindow.instance.OnStartButton();
		Input.PressMouse(game.picks[0].transform.position);
		EngineHost.RunFrames(90);
		Input.PressMouse(game.picks[1].transform.position);
		// The second tile being hidden is the sign that the round went on after the pick on the
		// opened target.
		Play.Until(() => !game.picks[1].gameObject.activeSelf, "the next pick");
	}
}
