/*
 * Scrolls and generates the play field. Each physics step moves the game and ground-item layers
 * left at gameSpeed times standardSpeed and moves the sky, background and cloud layers by their
 * own factors. It then recycles children left of startupTile, and when the game layer holds fewer
 * than layerTileCount children it adds one tile and runs a reward step. Ground follows a Left,
 * Middle run, Right, Blank run pattern driven by counters, and queued ground items are placed only
 * on long enough Middle runs. OnGameStart resets this state and is called again by GameLogic on
 * restart.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LayerController : MonoBehaviour {

    public GameObject gameLayer;
    public GameObject groundItemLayer;
    /// <summary>
    /// Reset to the ground item layer's position, and the first entry parents rewards and landing
    /// smoke so they scroll with the ground.
    /// </summary>
    public GameObject[] moveWithGroundLayers;

    public GameObject skyItemLayer;
    public float skyItemLayerMoveFactor;

    public GameObject backgroundLayer;
    public float backgroundMoveFactor;

    public GameObject cloudLayer;
    public float cloudLayerMoveFactor;

    /// <summary>
    /// Items wait here until placed: AddGroundItem appends and SpawnGroundItem removes from the
    /// front.
    /// </summary>
    private List<GameObject> groundItemGenerateQueue;

    public float standardSpeed;

    private float tileWidth = 4;
    private float tileHeight = 3;

    /// <summary>
    /// The startup tile's y, the base height to which level * levelHeight is added.
    /// </summary>
    private float startUpY;
    public int layerTileCount = 9;


    private int level;
    public GameObject startupTile;

    private GameObject lastTile;

    public float levelHeight = 3;

    public GameObject groundLeftPerfab;
    public GameObject groundMiddlePerfab;
    public GameObject groundRightPerfab;
    public GameObject groundBlankPerfab;
    public GameObject rewardPerfab;

    /// <summary>
    /// Blank and middle counters hold the tiles still to place in the current run.
    /// </summary>
    private int blankCounter;
    private int leftCounter;
    private int middleCounter;
    private int rightCounter;

    /// <summary>
    /// Counts tiles placed since the last Left tile.
    /// </summary>
    private int leftDistanceCounter;

    private int tileCounter;
    /// <summary>
    /// Set to tileCounter after each placement attempt, so attempts are spaced by tile count.
    /// </summary>
    private int lastSpawnItemCounter;

    private int rewardCounter;


    private GameBalance gameBalance;

    private int shouldSpawn;
    private int acturallySpawn;



    // Use this for initialization
    void Start () {
        OnGameStart();
    }
    public void OnGameStart() {
        shouldSpawn = 0;
        acturallySpawn = 0;

        level = 0;
        blankCounter = 0;
        leftCounter = 0;
        middleCounter = 0;
        rightCounter = 0;
        leftDistanceCounter = 0;
        tileCounter = 0;

        lastSpawnItemCounter = 0;
        rewardCounter = 0;

        gameBalance = GetComponent<GameBalance>();


        // Force recycles every pooled child regardless of position, so the previous run's objects
        // go back to the pool before fresh ground is laid.
        ReycyleAllLayers(true);

        foreach(GameObject perfab in moveWithGroundLayers){
            perfab.transform.position = groundItemLayer.transform.position;

            ResetLayerPosition(perfab);
        }

        ResetLayerPosition(gameLayer);
        ResetLayerPosition(groundItemLayer);

        ResetLayerPosition(skyItemLayer);
        ResetLayerPosition(cloudLayer);

		// New tiles are placed one tileWidth right of lastTile, so the first one goes right after
		// the startup tile.
		lastTile = startupTile;

        startUpY = lastTile.transform.position.y;

        FillGround();

        // Rebuilt on each start, so items queued in a previous run are dropped.
        groundItemGenerateQueue = new List<GameObject>();
    }

    void ReycyleAllLayers(bool force) {
        foreach (GameObject perfab in moveWithGroundLayers) {
            perfab.transform.position = groundItemLayer.transform.position;
            RecycleDetect(perfab, force);
        }

        RecycleDetect(gameLayer, force);
        RecycleDetect(groundItemLayer, force);
        RecycleDetect(skyItemLayer, force);
        RecycleDetect(cloudLayer, force);
    }

    void ResetLayerPosition(GameObject layerObject) {
        layerObject.transform.position = Vector3.zero;
    }
	
    /// <summary>
    /// Children are copied first because Recycle clears the parent, which would change the child
    /// list while it is being enumerated. Children without Recyclable are left alone.
    /// </summary>
    void RecycleDetect(GameObject layerObject,bool force) {
        List<Transform> childs = new List<Transform>();

        foreach (Transform childTransform in layerObject.transform) {
            childs.Add(childTransform);
        }

        foreach (Transform childTransform in childs) {

            Recyclable recyclable = childTransform.GetComponent<Recyclable>();

            if (recyclable == null) {
                continue;
            }

            if (force) {
                recyclable.Recycle();
                continue;
            }

            if (childTransform.position.x < startupTile.transform.position.x) {
                recyclable.Recycle();
            }
        }
    }

    void FixedUpdate() {
        if (GameLogic.GetInstance().GetPause()) {
            return;
        }

        float speed = GameLogic.GetInstance().gameSpeed * standardSpeed;

        // Moves left by speed * fixedDeltaTime; e.g. gameSpeed 1 and standardSpeed 5 at a 0.02 s
        // step move 0.1 units.
        gameLayer.transform.position = new Vector2(
                gameLayer.transform.position.x - speed * Time.fixedDeltaTime, gameLayer.transform.position.y);

        groundItemLayer.transform.position = gameLayer.transform.position;

        skyItemLayer.transform.position = new Vector2(
                skyItemLayer.transform.position.x - skyItemLayerMoveFactor * speed * Time.fixedDeltaTime, gameLayer.transform.position.y);

        // The C# remainder keeps the sign, so once x is negative it stays in (-168, 0]; e.g.
        // -168.05 wraps to -0.05.
        float bgX = (backgroundLayer.transform.position.x - backgroundMoveFactor * speed * Time.fixedDeltaTime) % 168;

        backgroundLayer.transform.position = new Vector2(
            bgX,gameLayer.transform.position.y);


        cloudLayer.transform.position = new Vector2(
            cloudLayer.transform.position.x - cloudLayerMoveFactor * speed * Time.fixedDeltaTime, gameLayer.transform.position.y);

        ReycyleAllLayers(false);

        // Adds at most one tile per physics step, so the field refills gradually as tiles are
        // recycled.
        if (gameLayer.transform.childCount < layerTileCount) {
            SpawnTile();
            SpawnReward();
        }

        if (groundItemGenerateQueue.Count > 0) {

            SpawnGroundItem();
        }
    }

    /// <summary>
    /// An item needs a Middle tile as lastTile, at least minDistance tiles since the last Left, at
    /// least minDistance - 1 Middle tiles still to come and minDistance tiles since the last
    /// attempt. minDistance is drawn from minRoadblock to round(minRoadWidth *
    /// maxRoadWidthPercent). A failed roll keeps the item queued but still delays the next attempt.
    /// </summary>
    void SpawnGroundItem() {

        if (lastTile.GetComponent<GroundTile>().type != GroundTile.GroundTileType.Middle) {
            return;
        }

        int minDistance = UnityEngine.Random.Range(gameBalance.minRoadblock, Mathf.RoundToInt(gameBalance.minRoadWidth * gameBalance.maxRoadWidthPercent) + 1);

        if (leftDistanceCounter < minDistance) {
            return;
        }

        if (middleCounter < minDistance - 1) {
            return;
        }

        int lastSpawnDistance = tileCounter - lastSpawnItemCounter;

        if (lastSpawnDistance < minDistance) {

            return;
        }

        int r = UnityEngine.Random.Range(0, 100);

        // E.g. a roadblockRate of 0.3 gives 30, and r in 0..99 falls below it 30% of the time.
        int rate = Mathf.RoundToInt(gameBalance.roadblockRate * 100);

        shouldSpawn++;

        if (r < rate) {
            acturallySpawn++;
            GameObject perfab = groundItemGenerateQueue[0];

            GameObject newGameObject = RecyclePool.getInstance().ReuseObject(RecyclePool.PoolType.All, perfab);

            newGameObject.transform.parent = groundItemLayer.transform;

            // The item goes one unit above the newest tile.
            newGameObject.transform.position = lastTile.transform.position + new Vector3(0, 1, 0);

            newGameObject.SetActive(true);

            groundItemGenerateQueue.RemoveAt(0);
        }

        lastSpawnItemCounter = tileCounter;
    }

    public void AddGroundItem(GameObject perfab) {
        groundItemGenerateQueue.Add(perfab);
    }

    /// <summary>
    /// A placed reward sits one slot right of the newest tile, at that ground height plus
    /// rewardHeight. A successful roll only sets how many rewards follow, from minReward to
    /// maxReward inclusive, and the first appears on the next tile.
    /// </summary>
    void SpawnReward() {

        if (rewardCounter > 0) {

            GameObject perfab = RecyclePool.getInstance().ReuseObject(RecyclePool.PoolType.All, rewardPerfab);

            perfab.transform.parent = moveWithGroundLayers[0].transform;

            perfab.transform.position = new Vector3(lastTile.transform.position.x + tileWidth,
                startUpY + level * levelHeight + gameBalance.rewardHeight, 0);

            perfab.SetActive(true);

            rewardCounter--;
        }
        else {
            int r = UnityEngine.Random.Range(0, 100);

            int rate = Mathf.RoundToInt(gameBalance.rewardRate * 100);

            if (r < rate) {
                rewardCounter = UnityEngine.Random.Range(gameBalance.minReward, gameBalance.maxReward + 1);
            }
        }

    }

    /// <summary>
    /// Pending blank and middle tiles come first. Otherwise the last tile type decides: after Blank
    /// the level changes and a Left tile starts a new road, after Middle a Right tile ends it, and
    /// after Right only the gap length is set, so no tile is placed that step.
    /// </summary>
    void SpawnTile() {

        if (blankCounter > 0) {
            SetTile(GroundTile.GroundTileType.Blank);
            blankCounter--;

            return;
        }

        if (middleCounter > 0) {
            SetTile(GroundTile.GroundTileType.Middle);
            middleCounter--;

            return;
        }

        GroundTile lastGroundTile = lastTile.GetComponent<GroundTile>();

        if (lastGroundTile.type == GroundTile.GroundTileType.Blank) {

            ChangeLevel();

            SetTile(GroundTile.GroundTileType.Left);

            // E.g. minRoadWidth 6 and maxRoadWidthPercent 1.5 give 4 to 9 Middle tiles, so with
            // Left and Right a road is 6 to 11 tiles.
            middleCounter = UnityEngine.Random.Range(gameBalance.minRoadWidth - 2, Mathf.RoundToInt(gameBalance.minRoadWidth * gameBalance.maxRoadWidthPercent) + 1);
        }
        else if (lastGroundTile.type == GroundTile.GroundTileType.Right) {
            blankCounter = UnityEngine.Random.Range(GameBalance.minGap, gameBalance.maxGap + 1);
        }
        else if (lastGroundTile.type == GroundTile.GroundTileType.Middle) {
            SetTile(GroundTile.GroundTileType.Right);
        }
    }

    void ChangeLevel() {
        // E.g. level 1 with a step of -2 and minLevel 0 clamps to 0.
        int newLevelStep = UnityEngine.Random.Range(-gameBalance.maxLevelStep, gameBalance.maxLevelStep + 1);

        level = Mathf.Clamp(level + newLevelStep, GameBalance.minLevel, GameBalance.maxLevel);
    }

    /// <summary>
    /// Lays 22 tiles at the current level, so the run starts on solid ground. A Right tile is last,
    /// which makes the next SpawnTile choose a gap.
    /// </summary>
    void FillGround() {
        SetTile(GroundTile.GroundTileType.Left);

        for (int i = 0; i < 20; i++) {
            SetTile(GroundTile.GroundTileType.Middle);
        }

        SetTile(GroundTile.GroundTileType.Right);
    }

    /// <summary>
    /// leftDistanceCounter resets on Left and rises on every other type. lastTile is a child of the
    /// scrolling game layer, so placing from its world x keeps new tiles flush with the scrolled
    /// ground.
    /// </summary>
    void SetTile(GroundTile.GroundTileType type) {
        GameObject perfab = null;
        switch (type) {
            case GroundTile.GroundTileType.Left:

                perfab = RecyclePool.getInstance().ReuseObject(RecyclePool.PoolType.All, groundLeftPerfab);

                leftDistanceCounter = 0;
                break;

            case GroundTile.GroundTileType.Middle:

                perfab = RecyclePool.getInstance().ReuseObject(RecyclePool.PoolType.All, groundMiddlePerfab);

                leftDistanceCounter++;
                break;

            case GroundTile.GroundTileType.Right:

                perfab = RecyclePool.getInstance().ReuseObject(RecyclePool.PoolType.All, groundRightPerfab);

                leftDistanceCounter++;
                break;

            case GroundTile.GroundTileType.Blank:

                perfab = RecyclePool.getInstance().ReuseObject(RecyclePool.PoolType.All, groundBlankPerfab);

                leftDistanceCounter++;
                break;
        }

        perfab.transform.parent = gameLayer.transform;

        perfab.transform.position = new Vector3(lastTile.transform.position.x + tileWidth, startUpY + level * levelHeight, 0);

        perfab.SetActive(true);

        lastTile = perfab;

        tileCounter++;
    }

    public int GetTileCounter() {
        return tileCounter;
    }

    public int GetGroundItemQueueCount() {
        return groundItemGenerateQueue.Count;
    }

    public GameObject GetLastTile() {
        return lastTile;
    }
}
