/*
 * A GenericGameWinWindow that keeps its most recently constructed instance in a static field.
 */
using UnityEngine;

public class GameBigWinWindow : GenericGameWinWindow 
{
	public static GameBigWinWindow instance;

	public GameBigWinWindow() : base()
	{
		instance = this;
	}
}
