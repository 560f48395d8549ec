using UnityEngine;

/// <summary>
/// Sits on the reward perfab, whose PlayerHitTrigger sends it OnPlayerGetReward. It adds the score,
/// plays the reward sound, sends a PeachEffect from here toward the progress bar and recycles the
/// reward.
/// </summary>
public class Reward : MonoBehaviour {

    public int score = 1;

    public GameObject peachEffectPerfab;

    public void OnPlayerGetReward() {
        GameLogic gameLogic = GameLogic.GetInstance();

        gameLogic.AddScore(score);
        gameLogic.reward.Play();

        GameObject peach = RecyclePool.getInstance().ReuseObject(RecyclePool.PoolType.All, peachEffectPerfab);
        peach.transform.parent = gameLogic.UIProgress.transform.parent;
        peach.GetComponent<PeachEffect>().worldPosition = transform.position;
        peach.SetActive(true);

        GetComponent<Recyclable>().Recycle();
    }
}
