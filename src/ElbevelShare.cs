using UnityEngine;

/// <summary>
/// Keeps in PlayerPrefs whether the next round start gives the share reward.
/// </summary>
public class ElbevelShare {

    private const string NEED_REWARD_KEY = "NeedReward";

    public static void SaveNeedReward(bool needReward) {
        PlayerPrefs.SetInt(NEED_REWARD_KEY, needReward ? 1 : 0);
    }

    public static bool IsNeedRewarded() {
        return PlayerPrefs.GetInt(NEED_REWARD_KEY, 0) == 1;
    }
}
