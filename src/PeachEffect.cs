/*
 * Moves a UI sprite from the screen point of worldPosition toward the centre of the progress bar's
 * anchor area, easing each frame, and recycles it 0.4 s after it is enabled. worldPosition has to
 * be set before enabling, because OnEnable reads it.
 */
using UnityEngine;

public class PeachEffect : MonoBehaviour {

	private RectTransform rectTransform;
    private Vector2 viewPoint;

	private Vector3 targetAnchorPoint;

    public Vector3 worldPosition;

    private Camera uicamera;

    public float moveSpeed;

	// Use this for initialization
	void OnEnable () {
        RectTransform progressRect = GameLogic.GetInstance().UIProgress.GetComponent<RectTransform>();

        uicamera = GameLogic.GetInstance().UICamera.GetComponent<Camera>();

		rectTransform = GetComponent<RectTransform> ();

        Vector3 viewPointStart = Camera.main.WorldToScreenPoint(worldPosition);

        rectTransform.anchoredPosition = viewPointStart;

        viewPoint = new Vector2((progressRect.anchorMax.x + progressRect.anchorMin.x) / 2,
							  (progressRect.anchorMax.y + progressRect.anchorMin.y) / 2);

        targetAnchorPoint = new Vector3(
           viewPoint.x * Screen.width, viewPoint.y * Screen.height, 0);


		// Scales the sprite against a 1024x768 screen; e.g. 2048x1536 doubles it.
		transform.localScale = new Vector3 (Screen.width / 1024f, Screen.height / 768f, 1);

        GetComponent<Recyclable>().RecyleAfter(0.4f);

	}
	
	// Update is called once per frame
	void Update () {

        // Each frame covers moveSpeed * deltaTime of the remaining distance, so the sprite slows
        // as it nears the target.
        rectTransform.anchoredPosition3D = Vector2.Lerp(rectTransform.anchoredPosition3D, targetAnchorPoint, moveSpeed * Time.deltaTime);

	}

}
