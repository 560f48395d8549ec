using UnityEngine;

public class GameShare : MonoBehaviour {

	/// <summary>
	/// Opens the store page through the market URL scheme. This needs a store app to handle it.
	/// </summary>
	public void OnBtnReviewClick() {
		Application.OpenURL("market://details?id=com.pole.monkey");
	}
}
