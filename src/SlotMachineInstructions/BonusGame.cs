/*
 * Implements a slot machine instruction that runs the pick-em bonus round and then claims it.
 * CoRunInstruction instantiates the BonusGame prefab, adds PickemBonusGame, stacks the "BonusGame"
 * window state and passes the raw JSON to Init. It polls complete each frame. It then sends
 * claimToken to claimUrl and waits for the request to finish before raising the
 * instruction-complete event. SkipInstruction runs the same full sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SlotMachineInstructions {
	/// <summary>
	/// Show the BonusGame window.
	/// </summary>
	public class BonusGameData : InstructionData<BonusGameData> {
		/// <summary>
		/// Handed whole to PickemBonusGame, which populates its GameData from it.
		/// </summary>
		public JObject	data;	// Pass the whole data object for protobuilds
		public string 	claimUrl = string.Empty;
		public string 	claimToken = string.Empty;
	}

	/// <summary>
	/// Show the BonusGame.
	/// </summary>
	public class BonusGame : Instruction<BonusGameData> {

		public override IEnumerator CoRunInstruction(bool p_isInitState) {

			GameObject bonusGamePrefab = this.slotMachine.assetsManager.GetAsset<GameObject>("BonusGame.prefab");
			GameObject bonusGameGameObject = Instantiate(bonusGamePrefab);
			PickemBonusGame bonusGame = bonusGameGameObject.AddComponent<PickemBonusGame>();
			WindowsManager.instance.stateMachine.StackState("BonusGame");

			bonusGame.Init(slotMachine, data.data);

			// complete is set only by the game's end-window closed handler, so the claim request
			// waits until the round's end window has closed.
			while (!bonusGame.complete) {
				yield return new WaitForEndOfFrame();
			}
		
			ComManager.RequestConfig requestConfig = new ComManager.RequestConfig() {
				requestBodyDictionary = new Dictionary<string, object>() {
					{ "claimToken", data.claimToken }
				}	
			};
			ComManager.main.SendRequest(this.data.claimUrl, requestConfig);

			while (!requestConfig.isComplete) {
				yield return new WaitForEndOfFrame();
			}

		RaiseInstructionCompleteEvent();
		}

		public override void ClearInstruction(){
			base.ClearInstruction();
		}

		/// <summary>
		/// Ends the window was closed.
		/// </summary>
		/// <param name="p_window">P window.</param>
		public void EndWindowClosed(GenericWindow p_window) {
		}

		/// <summary>
		/// Skip the instruction.
		/// </summary>
		public override IEnumerator SkipInstruction() {
			// Skipping still plays the whole bonus round and sends the claim.
			yield return CoRunInstruction(false);
		}
	}
}
