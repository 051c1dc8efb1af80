/*
 * Implements an instruction that copies the received daily missions into the shared
 * DailyMissionsData object. When every mission is complete, it opens the completion window and
 * raises instruction complete only after the window closes; otherwise it completes at once.
 * SkipInstruction runs the same path and then clears the instruction.
 */
using UnityEngine;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SlotMachineInstructions {
	/// <summary>
	/// Show the DailyMissions window.
	/// </summary>
	public class DailyMissionsInstructionData : InstructionData<DailyMissionsInstructionData> {
		public DailyMissionsData dailyMissions = new DailyMissionsData();
	}
	
	/// <summary>
	/// Show the DailyMissions.
	/// </summary>
	public class DailyMissions : Instruction<DailyMissionsInstructionData> {
		public override IEnumerator CoRunInstruction(bool p_isInitState){
			// JToken.FromObject serializes the instruction's copy so the shared object is
			// populated from it.
			ComDataManager.main.GetDataObject<DailyMissionsData>().Populate(JToken.FromObject(data.dailyMissions));
			if (data.dailyMissions.allMissionsComplete) {
				DailyMissionsCompleteWindow.instance.Open("SlotMachineInstructions.DailyMissions");
				while (DailyMissionsCompleteWindow.instance.isOpen) {
					yield return new WaitForEndOfFrame();
				}
				RaiseInstructionCompleteEvent();
			} else {
				RaiseInstructionCompleteEvent();
			}
			yield return new WaitForEndOfFrame();
		}
		
		public override IEnumerator SkipInstruction() {
			yield return CoRunInstruction(false);
			ClearInstruction();
		}
	}
}
