using System.Collections;
using UnityEngine;

/// <summary>
/// Moves the form from startPosition, at the door, to endPosition in moveTime seconds and then
/// resumes the round.
/// </summary>
public class ActorMover : MonoBehaviour {

    public Vector3 startPosition;
    public Vector3 endPosition;
    public float moveTime = 0.5f;

    public void StartMove() {
        StartCoroutine(MoveTask());
    }

    IEnumerator MoveTask() {
        for (float t = 0; t < moveTime; t += Time.deltaTime) {
            transform.position = Vector3.Lerp(startPosition, endPosition, t / moveTime);
            yield return null;
        }

        transform.position = endPosition;

        GameLogic.GetInstance().Resume();
    }
}
