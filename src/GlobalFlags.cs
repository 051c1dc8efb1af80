/*
 * Inspector-set switches shared through the static instance that the constructor assigns. They
 * hold the inactivity notification toggle, spin-forcing options with reel stop and reel window
 * overrides, and the debug and production overrides that isDebug resolves.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalFlags : MonoBehaviour {
	public static GlobalFlags instance = null;

	public bool disableInactivityNotifications = false;

	/// <summary>
	/// A list wrapped in a serializable class lets the inspector edit a list of reels, each holding
	/// a list of symbols.
	/// </summary>
	[System.Serializable]
	public class Reel {
		public List<string> reel = new List<string>();
	}

	public bool useSpinForces;
	public bool spinForceWin;
	public bool spinForceBigWin;
	public bool spinForceMegaWin;
	public bool spinForceFreeSpins;
	public bool spinForceWilds;
	public bool spinForceBonus;
	public bool forceDebug;
	public bool forceProduction;
	public bool forceDontChangeReels;
	public bool forceAllMachinesOpen;
	public List<int> forceClientReelStops = new List<int>();
	public List<int> forceServerReelStops = new List<int>();
	public List<Reel> forceServerReelWindow = new List<Reel>();

	public GlobalFlags() {
		instance = this;
	}

	/// <summary>
	/// Returns the inner reel lists themselves, not copies, in inspector order.
	/// </summary>
	public List<List<string>> forceServerReelWindowAsDictionary {
		get {
			List<List<string>> reels = new List<List<string>>();
			foreach(Reel reel in forceServerReelWindow) {
				reels.Add(reel.reel);
			}
			return reels;
		}
	}

	public static bool isDebug {
		get {
			// Reads through the static instance, so a GlobalFlags component must have been
			// constructed.
			return instance._isDebug;
		}
	}
	
	public bool _isDebug {
		get {
			// forceProduction takes precedence, so with both force flags set the result is false.
			if(forceProduction) {
				return false;
			}
			return (forceDebug || UnityEngine.Debug.isDebugBuild);
		}
	}
}
