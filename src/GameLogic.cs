/*
 * Runs one play session: it resets and starts the level, advances distance while unpaused, and
 * tracks score toward per-character upgrade thresholds. It moves up and down the players list on
 * upgrade and downgrade. A static instance set in OnEnable and Start lets other components reach
 * it through GetInstance. Pause and Resume gate Update, and the ground, player and trigger scripts
 * check GetPause before acting. Timed steps such as the intro, the death sequence and panel
 * closing are chained with Invoke, which OnGameStart cancels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameLogic : MonoBehaviour {

    [SerializeField] private ElbevelReview elbevelReview;

    [SerializeField] private GameObject shareRewardsGroup;
    [SerializeField] private GameObject shareRewardPerfab;

    public GameObject UICamera;
    public GameObject UIProgress;
    public GameObject UIPanelMenu;
    public Text UILabDistance;
    public Image UIProgressBarImage;
    public GameObject UIPanelResult;

    /// <summary>
    /// Holds the last GameLogic to run OnEnable or Start, and stays null until one of them has run.
    /// </summary>
    private static GameLogic instance;

    public Player currentPlayer;
    public Player defaultPlayer;
    public List<Player> players;
    public bool canControl;

    public float distance;
    public int score;
    /// <summary>
    /// Indexed by a character's position in players, so it needs at least as many entries as
    /// players has.
    /// </summary>
    public int[] upgradeScores;
    public AnimationCurve speedWithDistance;
    private Animator logicAnimator;
    private float gameStartTime;


    public List<AnimationClip> logicClips;

    private bool _paused;

    public Animator handAnimator;
    public ParticleSystem handSmoke;
    public ParticleSystem upgradeSmoke;
    public ParticleSystem downgradeSmoke;

    public Animator doorAnimator;
    public ParticleSystem doorEffect;

    public AudioSource tiger;
    public AudioSource bird;
    public AudioSource door;
    public AudioSource land;
    public AudioSource reward;
    public AudioSource jump;
    public AudioSource hand;

    private GameBalance gameBalance;

    public float gameSpeed = 1f;

    void OnEnable() {
        instance = this;

        logicAnimator = GetComponent<Animator>();

        gameBalance = GetComponent<GameBalance>();
    }

    // Use this for initialization
    void Start () {
        instance = this;
        OnGameStart();
    }


    public void OnGameStart() {
        if (currentPlayer != null) {
            currentPlayer.gameObject.SetActive(false);
        }

        // Drops pending timers such as OnPlayerDie or the panel callbacks, so timers from the
        // previous run cannot fire into the new one.
        CancelInvoke();

        // Neither OnGameStart nor StartIntroAnimation calls Resume, so the session stays paused
        // until another caller resumes it.
        Pause();

        handAnimator.transform.position = currentPlayer.transform.position;
        handAnimator.Play("default");

        doorAnimator.Play("default");

        defaultPlayer.transform.position = defaultPlayer.GetComponent<ActorMover>().startPosition;

        UIPanelResult.SetActive(false);

        gameStartTime = Time.time;
        distance = 0;
        score = 0;
        UpdateUI();

        Invoke("StartIntroAnimation", 1f);

        GetComponent<Animator>().Play("start");

        // The share reward is used up here: a pending flag spawns one reward object under the
        // group, and the flag is then cleared so it is granted only once.
        if (shareRewardsGroup) {
            shareRewardsGroup.SetActive(ElbevelShare.IsNeedRewarded());

            if (ElbevelShare.IsNeedRewarded()) {
                GameObject perfab = Instantiate(shareRewardPerfab, shareRewardsGroup.transform.position, Quaternion.identity) as GameObject;
                perfab.transform.parent = shareRewardsGroup.transform;
                perfab.transform.localPosition = Vector3.zero;
                perfab.SetActive(true);
            }

            ElbevelShare.SaveNeedReward(false);
        }
    }

    public void StartIntroAnimation() {
        SwitchPlayer(defaultPlayer);

        doorAnimator.Play("break");
        doorEffect.Play();
        door.Play();

        defaultPlayer.GetComponent<ActorMover>().StartMove();
    }

    // Update is called once per frame
    void Update () {
        if (_paused) {
            return;
        }

        if (Input.GetButtonDown("Cancel")) {
            OpenPanelMenu();
        }

        // Distance uses the speed read on the previous frame, because gameSpeed is refreshed from
        // GameBalance only after this line; e.g. speed 1.5 at 60 fps adds 0.025 per frame.
        distance += Time.deltaTime * gameSpeed;

        gameSpeed = gameBalance.speed;

        UpdateUI();
    }

    private float GetGameTime(){
        return Time.time - gameStartTime;
    }

    void UpdateUI() {
        UILabDistance.text = Mathf.RoundToInt(distance).ToString();

        int currentPlayerIndex = players.IndexOf(currentPlayer);

        int levelScore = upgradeScores[currentPlayerIndex];

        // The float cast avoids integer division; e.g. score 30 against an upgradeScores entry of
        // 100 gives a fill of 0.3.
        float progress = (float)score / levelScore;

        UIProgressBarImage.fillAmount = progress;
    }

    public static GameLogic GetInstance() {
        return instance;
    }

    public void OpenPanelMenu() {
        Pause();
        UIPanelMenu.SetActive(true);
    }

    public void ClosePanelMenu() {
        UIPanelMenu.GetComponent<Animator>().Play("moveout");
        Invoke("OnPanelMenuMoveout", 0.75f);
    }

    public void OnPanelMenuMoveout() {
        UIPanelMenu.SetActive(false);
    }

    public void ClosePanelResult() {
        UIPanelResult.GetComponent<Animator>().Play("moveout");
        Invoke("OnPanelResultMoveOut", 0.75f);
    }

    public void OnPanelResultMoveOut() {
        UIPanelResult.SetActive(false);

    }

    /// <summary>
    /// Score resets even for the last character, which then stays unchanged; any other character
    /// steps up one, and steps 1 and 2 also play the tiger and bird sounds.
    /// </summary>
    public void PlayerUpgrade() {
        score = 0;

        int playerIndex = players.IndexOf(currentPlayer);

        if (playerIndex == players.Count - 1) {
            return;
        }

        upgradeSmoke.transform.position = currentPlayer.transform.position;
        upgradeSmoke.Play();


        playerIndex = Mathf.Clamp(++playerIndex, 0, players.Count - 1);

        if (playerIndex == 1) {
            tiger.Play();
        }
        else if (playerIndex == 2) {
            bird.Play();
        }

        SwitchPlayer(players[playerIndex]);

        players[playerIndex].PlayJumpAnimation();

    }

    /// <summary>
    /// Excess score is not carried over; e.g. threshold 50, score 45, adding 10 gives 55, which
    /// upgrades and resets score to 0.
    /// </summary>
    public void AddScore(int s) {
        score += s;

        int playerIndex = players.IndexOf(currentPlayer);

        int levelScore = upgradeScores[playerIndex];

        if (score >= levelScore) {
            PlayerUpgrade();
        }
    }

    /// <summary>
    /// On the first character a hit means death: the game pauses at once, so later hits are
    /// ignored, the hand claps after 0.8 s and the result panel opens after 1.8 s. Otherwise score
    /// resets and the character steps down one.
    /// </summary>
    public void PlayerDowngrade() {


        int playerIndex = players.IndexOf(currentPlayer);

        if (playerIndex == 0) {
            currentPlayer.PlayDieAnimation();

            Invoke("PlayHandAnimation", 0.8f);

            Pause();
            Invoke("OnPlayerDie", 1.8f);

            return;
        }

        score = 0;

        downgradeSmoke.transform.position = currentPlayer.transform.position;
        downgradeSmoke.Play();
        playerIndex = Mathf.Clamp(--playerIndex, 0, players.Count - 1);
        SwitchPlayer(players[playerIndex]);

    }

    /// <summary>
    /// The hand moves to where the character died, and its smoke follows 0.5 s after the clap.
    /// </summary>
    void PlayHandAnimation() {

        handAnimator.transform.position = currentPlayer.transform.position;
        handAnimator.Play("clap");

        hand.Play();
        Invoke("PlayHandSmoke", 0.5f);

    }

    void PlayHandSmoke() {
        handSmoke.Play();
    }

    /// <summary>
    /// The new character takes the old one's position before the old one is disabled, and Player's
    /// enable and disable handlers then swap the enemy generator groups and reset jumpCount.
    /// </summary>
    void SwitchPlayer(Player newPlayer) {

        newPlayer.transform.position = currentPlayer.transform.position;
        currentPlayer.gameObject.SetActive(false);
        currentPlayer = newPlayer;
        newPlayer.gameObject.SetActive(true);

        newPlayer.transform.localRotation = Quaternion.identity;

    }

    public void OnPlayerDie() {
        canControl = false;

        Pause();
        UIPanelResult.SetActive(true);

        Debug.Log("OnPlayerDie");
    }

    public bool GetPause() {
        return _paused;
    }

    public void Pause() {
        _paused = true;
        canControl = false;
    }

    public void Resume() {
        _paused = false;
        canControl = true;
    }

    public void RestartGame() {
        StartCoroutine(RestartGameTask());
    }

    /// <summary>
    /// The game pauses, then waits for the end of the frame and one physics step before the ground
    /// layers are rebuilt. Only after that is the session state reset.
    /// </summary>
    IEnumerator RestartGameTask() {
        Pause();

        yield return new WaitForEndOfFrame();

        yield return new WaitForFixedUpdate();

        GetComponent<LayerController>().OnGameStart();

        OnGameStart();

        yield return 1;
    }

    public void GoToMainMenu() {
        Application.LoadLevel("Stage_MainMenu");
    }

    public static void BroadcastAll(string fun, object msg) {
        // FindObjectsOfType returns only active objects.
        GameObject[] gameobject = (GameObject[])FindObjectsOfType(typeof(GameObject));

        foreach (GameObject go in gameobject) {
            // Only root objects get the broadcast, because BroadcastMessage already reaches every
            // descendant, so each object receives it once.
            if (go && go.transform.parent == null) {
                go.gameObject.BroadcastMessage(fun, msg, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
