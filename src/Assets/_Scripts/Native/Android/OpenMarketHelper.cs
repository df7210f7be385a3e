/*
 * Opens the game's store listing through a market URI with Application.OpenURL.
 */
using UnityEngine;

public class OpenMarketHelper
{
	public static void OpenApp()
	{
		Application.OpenURL("market://details?id=com.example.game.free.superfarmers");
	}
}
