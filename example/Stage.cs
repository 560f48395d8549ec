/*
 * Build runs Create inside Engine.Load, so no Awake or OnEnable fires until every field and child
 * is in place. Create wires the stage through small helpers that name, tag, parent and activate
 * objects, size box colliders and write private fields by reflection. Templates stay inactive and
 * carry a Recyclable tag equal to their name. The returned GameLogic shares its object with
 * LayerController, GameBalance and an Animator.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the stage as loading the game scene would (no scene file is written; this code stands for
/// one): the logic object, the three forms, the layers, the perfabs, the UI, the effects and the
/// sounds. Perfabs stay inactive, as assets do. The tuning values are plain ones of this example.
/// </summary>
public static class Stage {

    public static GameLogic Build() {
        GameLogic logic = null;
        // During Load, SetActive and AddComponent send no messages. Once Create returns, each
        // active new object gets Awake and OnEnable with every field below already set.
        Engine.Load(() => logic = Create());
        return logic;
    }

    static GameObject Make(string name, GameObject parent = null, bool active = true, string tag = "Untagged") {
        GameObject go = new GameObject(name) { tag = tag };
        // A null parent tests false, so the object stays at the root.
        if (parent) {
            go.transform.parent = parent.transform;
        }
        // Passing false keeps templates and hidden panels inactive. While loading, this sends no
        // OnDisable.
        go.SetActive(active);
        return go;
    }

    static T Add<T>(string name, GameObject parent = null, bool active = true) where T : Component, new() {
        return Make(name, parent, active).AddComponent<T>();
    }

    // The scene sets [SerializeField] private fields too.
    static void Set(object target, string field, object value) {
        // The field must be a non-public instance field the type can see. A misspelt name makes
        // GetField return null, and SetValue then throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    static BoxCollider2D Box(GameObject go, float width, float height, float offsetY) {
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        // The offset moves the box up or down from the position. For example, a tile at y 0 with a
        // 4 by 3 box and offset -1.5 spans y -3 to 0.
        box.offset = new Vector2(0, offsetY);
        return box;
    }

    static GameObject Perfab(string name) {
        GameObject go = Make(name, null, false);
        // RecyclePool matches by this tag, so a recycled copy is handed back only for a template
        // of the same name.
        go.AddComponent<Recyclable>().recycleTag = name;
        return go;
    }

    /// <summary>A tile whose top is at its position; the Blank tile has no collider.</summary>
    static GameObject Tile(string name, GroundTile.GroundTileType type) {
        GameObject go = Perfab(name);
        go.AddComponent<GroundTile>().type = type;
        // A Blank tile has no collider or Ground tag, so a form over it falls until it rests on
        // DeadArea, whose top is at y -7.5.
        if (type != GroundTile.GroundTileType.Blank) {
            go.tag = "Ground";
            Box(go, 4, 3, -1.5f);
        }
        return go;
    }

    static GameLogic Create() {
        GameObject logicObject = Make("Logic");
        GameLogic logic = logicObject.AddComponent<GameLogic>();
        LayerController layers = logicObject.AddComponent<LayerController>();
        GameBalance balance = logicObject.AddComponent<GameBalance>();
        logicObject.AddComponent<Animator>();

        balance.rewardHeight = 1;
        balance.rewardRate = 0.3f;
        balance.minReward = 3;
        balance.maxReward = 5;
        balance.minRoadWidth = 4;
        balance.maxRoadWidthPercent = 2;
        balance.maxGap = 2;
        balance.maxLevelStep = 1;
        balance.minRoadblock = 2;
        balance.roadblockRate = 0.3f;

        layers.gameLayer = Make("GameLayer");
        layers.groundItemLayer = Make("GroundItemLayer");
        // Only one layer moves with the ground here.
        layers.moveWithGroundLayers = new[] { Make("RewardLayer") };
        layers.skyItemLayer = Make("SkyItemLayer");
        layers.skyItemLayerMoveFactor = 0.5f;
        layers.backgroundLayer = Make("BackgroundLayer");
        layers.backgroundMoveFactor = 0.2f;
        layers.cloudLayer = Make("CloudLayer");
        layers.cloudLayerMoveFactor = 0.3f;
        layers.standardSpeed = 5;
        layers.layerTileCount = 30;
        layers.startupTile = Make("StartupTile");
        layers.startupTile.transform.position = new Vector3(-12, 0, 0);
        layers.groundLeftPerfab = Tile("Left", GroundTile.GroundTileType.Left);
        layers.groundMiddlePerfab = Tile("Middle", GroundTile.GroundTileType.Middle);
        layers.groundRightPerfab = Tile("Right", GroundTile.GroundTileType.Right);
        layers.groundBlankPerfab = Tile("Blank", GroundTile.GroundTileType.Blank);

        // Below the lowest level, across the whole run.
        Box(Make("DeadArea", null, true, "DeadArea"), 100000, 1, 0).transform.position = new Vector3(0, -8, 0);

        GameObject canvas = Make("Canvas");
        logic.UILabDistance = Add<Text>("Distance", canvas);
        logic.UIProgress = Make("Progress", canvas);
        // The RectTransform sits beside the Transform on the same object.
        RectTransform progressRect = logic.UIProgress.AddComponent<RectTransform>();
        progressRect.anchorMin = new Vector2(0, 0.9f);
        progressRect.anchorMax = new Vector2(1, 1);
        logic.UIProgressBarImage = Add<Image>("ProgressBar", logic.UIProgress);
        // Both panels start inactive, so the status line lists them only after something opens
        // them.
        logic.UIPanelMenu = Add<Animator>("PanelMenu", canvas, false).gameObject;
        logic.UIPanelResult = Add<Animator>("PanelResult", canvas, false).gameObject;
        logic.UICamera = Add<Camera>("UICamera").gameObject;
        Make("MainCamera", null, true, "MainCamera").AddComponent<Camera>();

        ElbevelAdRewards adRewards = Add<ElbevelAdRewards>("AdRewards");
        Set(adRewards, "unityAdGameId", "example-game");
        // These start hidden and are written into private fields, as the scene would.
        Set(adRewards, "watchAdsButton", Make("WatchAdButton", canvas, false));
        Set(adRewards, "rewardsConfirmPanel", Make("RewardsConfirmPanel", canvas, false));
        Add<GameShare>("Share");
        Set(logic, "shareRewardsGroup", Make("ShareRewards", canvas, false));
        // This template gets no Recyclable, unlike those made by Perfab.
        Set(logic, "shareRewardPerfab", Make("ShareReward", null, false));

        GameObject peach = Perfab("PeachEffect");
        peach.AddComponent<RectTransform>();
        peach.AddComponent<PeachEffect>().moveSpeed = 10;

        GameObject rewardPerfab = Perfab("Reward");
        Box(rewardPerfab, 1, 1, 0);
        PlayerHitTrigger rewardTrigger = rewardPerfab.AddComponent<PlayerHitTrigger>();
        // Instantiate remaps references into the copied object, so each reward copy's trigger
        // points at that copy and not at the template.
        rewardTrigger.triggerObject = rewardPerfab;
        rewardTrigger.triggerFunction = "OnPlayerGetReward";
        // The peach template lies outside the reward's tree, so every copy keeps pointing at this
        // one template.
        rewardPerfab.AddComponent<Reward>().peachEffectPerfab = peach;
        layers.rewardPerfab = rewardPerfab;

        logic.players = new List<Player>();
        // The order matters: players[0], the Monkey, becomes the default form.
        foreach (Player.PlayerType type in new[] { Player.PlayerType.Monkey, Player.PlayerType.Tiger, Player.PlayerType.Bird }) {
            GameObject enemy = Perfab(type + "Enemy");
            enemy.AddComponent<Enemy>();
            enemy.AddComponent<PlayerHitTrigger>();
            Box(enemy, 1, 1, 0);

            // The form starts inactive and is tagged Player. Its name, such as Tiger, is what the
            // status line prints.
            GameObject form = Make(type.ToString(), null, false, "Player");
            Player player = form.AddComponent<Player>();
            player.playerType = type;
            // The box spans from the position to one unit above it. On a tile whose top is at 0,
            // Physics2D rests it at 0 - 0.5 + 0.5 = 0.
            Box(form, 1, 1, 0.5f);
            // Only objects with a Rigidbody2D fall and land in Physics2D.Step.
            form.AddComponent<Rigidbody2D>();
            Add<Animator>(type + "Body", form);
            player.dieAnimationName = "die";
            player.dieSmoke = Add<ParticleSystem>(type + "DieSmoke", form);
            player.landSmoke = Add<ParticleSystem>(type + "LandSmoke", form);
            // The group is an inactive root object, so its generator's Update runs only once
            // something activates the group.
            player.enemyGeneratorGroup = Make(type + "EnemyGenerators", null, false);
            Add<EnemyGenerator>(type + "EnemyGenerator", player.enemyGeneratorGroup).enemyPerfab = enemy;
            logic.players.Add(player);
        }
        // Both fields refer to the Monkey form.
        logic.defaultPlayer = logic.currentPlayer = logic.players[0];
        // Only the default form gets an ActorMover. Its start is also where the door is placed
        // below.
        ActorMover mover = logic.defaultPlayer.gameObject.AddComponent<ActorMover>();
        mover.startPosition = new Vector3(-4, 0, 0);
        mover.endPosition = Vector3.zero;
        logic.defaultPlayer.transform.position = mover.startPosition;
        logic.upgradeScores = new[] { 5, 5, 5 };
        // Speed is 1 at distance 0 and 2 at 1000, flat beyond. In this example, 250 gives 1 + 1 ×
        // 250 / 1000 = 1.25.
        logic.speedWithDistance = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1000, 2));

        logic.handAnimator = Add<Animator>("Hand");
        logic.handSmoke = Add<ParticleSystem>("HandSmoke");
        logic.upgradeSmoke = Add<ParticleSystem>("UpgradeSmoke");
        logic.downgradeSmoke = Add<ParticleSystem>("DowngradeSmoke");
        logic.doorAnimator = Add<Animator>("Door");
        logic.doorAnimator.transform.position = mover.startPosition;
        logic.doorEffect = Add<ParticleSystem>("DoorEffect");
        // Each sound is named, so a play shows up as a line such as AudioSource JumpSound.
        logic.tiger = Add<AudioSource>("TigerSound");
        logic.bird = Add<AudioSource>("BirdSound");
        logic.door = Add<AudioSource>("DoorSound");
        logic.land = Add<AudioSource>("LandSound");
        logic.reward = Add<AudioSource>("RewardSound");
        logic.jump = Add<AudioSource>("JumpSound");
        logic.hand = Add<AudioSource>("HandSound");
        return logic;
    }
}
