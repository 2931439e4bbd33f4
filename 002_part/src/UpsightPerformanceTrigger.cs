/*
 * Button handlers that send Upsight content requests for menu placements; on devices flagged by
 * UpsightController.IsAmazonDevice they instead open a store page or do nothing. A failed
 * "game_moregames" request swaps the buttons panel for the connection-error panel. The failure
 * handler sits on a static event, so it is added in Awake and removed in OnDestroy to keep calls
 * from reaching a destroyed object.
 */
using UnityEngine;

public class UpsightPerformanceTrigger : MonoBehaviour 
{
	public GameObject ButtonsPanel;
	public GameObject MoreGamesConnectionError;

	public void Awake ()
	{
		UpsightManager.contentRequestFailedEvent += OnRequestFailed;
	}

	public void OnDestroy ()
	{
		UpsightManager.contentRequestFailedEvent -= OnRequestFailed;
	}

	void OnRequestFailed (string placement, string error)
	{
		// Failures for other placements are ignored here.
		if (placement == "game_moregames")
		{
			ButtonsPanel.SetActive (false);
			MoreGamesConnectionError.SetActive (true);
		}
	}

	public void MoreGames ()
	{
		if (UpsightController.IsAmazonDevice () == true)
		{
			// Flagged devices send no Upsight request that could fail, so reachability is checked
			// directly to show the same error panel.
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				ButtonsPanel.SetActive (false);
				MoreGamesConnectionError.SetActive (true);
			}
			else
			{
				Application.OpenURL ("http://www.amazon.com/s/ref=bl_sr_mobile-apps?_encoding=UTF8&field-brandtextbin=Cartoon%20Network&node=2350149011");
			}
		}
		else
		{
			Upsight.sendContentRequest("game_moregames",true,true,null);
		}
	}

	public void StartedGame ()
	{
		if (UpsightController.IsAmazonDevice () == true)
		{
			return;
		}


		Upsight.sendContentRequest("game_play",true,true,null);
	}
	
	public void GameCentre ()
	{
		if (UpsightController.IsAmazonDevice () == true)
		{
			return;
		}
		Upsight.sendContentRequest("game_gamecenter",true,true,null);
	}

	public void TallaVexMenu ()
	{
		if (UpsightController.IsAmazonDevice () == true)
		{
			// Flagged devices open the same store page as MoreGames, but without the reachability
			// check.
			Application.OpenURL ("http://www.amazon.com/s/ref=bl_sr_mobile-apps?_encoding=UTF8&field-brandtextbin=Cartoon%20Network&node=2350149011");
		}
		else
		{
			Upsight.sendContentRequest("game_menu",true,true,null);
		}
	}
}
