/*
 * A confirmation window for betting the whole account balance on one free spin. Each time it
 * opens, the handler hooked in Awake shows the menu, hides the countdown, prints the balance and
 * disables the yes button when the balance is zero or less. Spin starts CoSpin, which hides the
 * menu and runs a 3-2-1-GO countdown, one second per step, with text animation and sounds. It then
 * asks the slot machine for a free spin whose total bet is the full balance, and closes the
 * window.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class AllInWindow : GenericWindow
{
	public static AllInWindow instance = null;

	public SlotMachine slotMachine;
	public Text coinsText;
	public Button yesButton;
	public GameObject menuContent;
	public GameObject counterContent;
	public TMPro.TextMeshProUGUI counterText;
	public TextFx.TextFxTextMeshProUGUI counterTextFX;

	/// <summary>
	/// The constructor stores the most recently created instance in the static field, which
	/// GameBarWindow uses to open this window.
	/// </summary>
	public AllInWindow() 
	{
		instance = this;
	}

	public override void Awake()
	{
		base.Awake();
		openingEvent += OnOpening;
	}

	public void OnOpening(GenericWindow p_window)
	{
		menuContent.gameObject.SetActive(true);
		counterContent.gameObject.SetActive(false);

		coinsText.text = Tools.FormatCurrency(AccountManager.main.accountData.balance, true, false);

		if(AccountManager.main.accountData.balance <= 0)
		{
			yesButton.interactable = false;
		}
		else
		{
			yesButton.interactable = true;
		}
	}

	public void Spin(string p_origin)
	{
		StartCoroutine(CoSpin(p_origin));
	}

	public IEnumerator CoSpin(string p_origin)
	{
		menuContent.gameObject.SetActive(false);
		yield return new WaitForSeconds(1.0f);

		counterContent.gameObject.SetActive(true);
		
		// First Breath //
		counterText.text = "3";
		counterTextFX.AnimationManager.PlayAnimation(0.0f);
		AudioController.Play("CountDown3");
		yield return new WaitForSeconds(1.0f);

		// Second Breath //
		counterText.text = "2";
		counterTextFX.AnimationManager.PlayAnimation(0.0f);
		AudioController.Play("CountDown2");
		yield return new WaitForSeconds(1.0f);

		// Third Breath //
		counterText.text = "1";
		counterTextFX.AnimationManager.PlayAnimation(0.0f);
		AudioController.Play("CountDown1");
		yield return new WaitForSeconds(1.0f);

		// GOOO!!! //
		counterText.text = "GO!";
		counterTextFX.AnimationManager.PlayAnimation(0.0f);
		AudioController.Play("CountDownGo");
		yield return new WaitForSeconds(1.0f);

		// Spin //
		if(slotMachine != null)
		{
			// totalBet reads the balance at spin time, five seconds after Spin was called, not the
			// value shown when the window opened.
			slotMachine.Spin(
				new SlotMachine.SpinConfig
					{
						totalBet = AccountManager.main.accountData.balance,
						lines = slotMachine.gameData.numLines,
						reel = slotMachine.reelsName,
						free = true
					}
				);
		}
				
		Close(p_origin);
	}
}
