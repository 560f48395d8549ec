/*
 * Shows a rewarded video ad when the watch button is clicked, and only a finished ad opens the
 * confirmation panel and saves the reward flag. On supported platforms it checks every five
 * seconds, starting after one second, whether an ad is ready, and shows the watch button only
 * while one is.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using SmartLocalization;

public class ElbevelAdRewards : MonoBehaviour {

	[SerializeField] private string unityAdGameId;
	[SerializeField] private GameObject rewardsConfirmPanel;

	[SerializeField] private GameObject watchAdsButton;
	private const string CLICK_EVENT_KEY = "ClickAdRewardsButton";

	void Awake() {
		if (Advertisement.isSupported) {
			Advertisement.Initialize(unityAdGameId, false); 
			InvokeRepeating ("CheckAdReady", 1f, 5f);
		}
		else {
			Debug.Log("Platform not supported");

		}
	}

	public void CheckAdReady() {
		watchAdsButton.SetActive (Advertisement.IsReady());
	}

	public void OnWatchAdButtonClick() {

		// Records an analytics event for each click, before the ad result is known.
		Umeng.Analytics.Event(CLICK_EVENT_KEY);

		ShowOptions showOptions = new ShowOptions();
		// Only a finished ad sets the confirm panel and the reward flag. The reward is given at the
		// next OnGameStart.
		showOptions.resultCallback = (result) => {
			Debug.Log(result.ToString());
			if (result == ShowResult.Finished) {
				rewardsConfirmPanel.SetActive(true);

				ElbevelShare.SaveNeedReward(true);
			}
		};

		Advertisement.Show(null, showOptions);
	}
}
