using UnityEngine;

/// <summary>
/// The tuning of the ground that LayerController reads, and the game speed that GameLogic copies
/// into gameSpeed every frame: GameLogic's speedWithDistance curve at the round's distance.
/// </summary>
public class GameBalance : MonoBehaviour {

    public const int minGap = 1;
    public const int minLevel = -1;
    public const int maxLevel = 1;

    public float rewardHeight;
    public float rewardRate;
    public int minReward;
    public int maxReward;

    public int minRoadWidth;
    public float maxRoadWidthPercent;
    public int maxGap;
    public int maxLevelStep;

    public int minRoadblock;
    public float roadblockRate;

    public float speed {
        get {
            GameLogic gameLogic = GetComponent<GameLogic>();
            return gameLogic.speedWithDistance.Evaluate(gameLogic.distance);
        }
    }
}
