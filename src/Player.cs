/*
 * Controls one playable character. Update reads jump input and allows two jumps, or three for the
 * Bird type. FixedUpdate checks an area over the collider: a DeadArea ends the game, and other
 * non-Ground objects with a PlayerHitTrigger are told about the hit. Landing on Ground resets the
 * jump count, and enabling or disabling the character toggles its enemy generator group, so
 * GameLogic's character switch also swaps enemy generation.
 */
using UnityEngine;

public class Player : MonoBehaviour {

    public enum PlayerType {
        Monkey,
        Tiger,
        Bird
    }

 	BoxCollider2D collider2D;
    public int jumpCount;
    private bool isOnGround;

    public float jumpVelocity = 10f;

    private bool pressJump;

    private Animator animator;

    public GameObject enemyGeneratorGroup;

    public string dieAnimationName;

    public ParticleSystem dieSmoke;
    public ParticleSystem landSmoke;

    public PlayerType playerType;

	// Use this for initialization
	void Start () {
 		collider2D = GetComponent<BoxCollider2D>();
        animator = GetComponentInChildren<Animator>();
	}

    void OnEnable() {
        enemyGeneratorGroup.SetActive(true);
        jumpCount = 0;
    }

    void OnDisable() {
        enemyGeneratorGroup.SetActive(false);
    }

    // Update is called once per frame
    void Update() {

        if (GameLogic.GetInstance().GetPause()) {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0) || Input.GetButtonDown("Submit")) {

            pressJump = true;
            // jumpCount 0 gives the first jump, 1 the second, and 2 a third only for Bird.
            if (jumpCount <= 0) {

                animator.Play("jump");

                Jump();
            }
            else if (jumpCount == 1) {

                if (playerType == PlayerType.Bird) {
                    animator.Play("jump");
                }
                else {
                    animator.Play("doublejump");
                }

                Jump();
            }
            else {
                if (jumpCount == 2 && playerType == PlayerType.Bird) {

                    animator.Play("jump");

                    Jump();
                }
            }
        }
        else {
            pressJump = false;
        }
    }

	void FixedUpdate () {

        if (GameLogic.GetInstance().GetPause()) {
            return;
        }

		Vector2 center = Utils.ToVector2(transform.position);
		// The area spans the collider's width and reaches from the transform's y up by the
		// collider's height; e.g. size (1, 2) at (5, 0) covers (4.5, 0) to (5.5, 2).
		Vector2 bottomLeft = new Vector2 (center.x - collider2D.size.x / 2, center.y);
		Vector2 topRight =  new Vector2 (center.x + collider2D.size.x / 2, center.y + collider2D.size.y);

		Collider2D [] list = Physics2D.OverlapAreaAll (bottomLeft, topRight);
	
		foreach (Collider2D other in list) {
			if (other && other != collider2D) {

                if (other.gameObject.tag == "DeadArea") {
                    GameLogic.GetInstance().OnPlayerDie();
                    // Returning stops the other overlaps in this step from being handled after
                    // death.
                    return;
                }

				if(other.gameObject.tag != "Ground"){
                    PlayerHitTrigger hitTrigger = other.GetComponent<PlayerHitTrigger>();
                    if (hitTrigger != null) {
                        hitTrigger.OnPlayerHit(collider2D);
                    }
                }
            }
        }
    

        // Falling clears isOnGround, so the next Ground contact counts as a landing.
        if (GetComponent<Rigidbody2D>().velocity.y < 0f) {
            isOnGround = false;
        }
	}

    void OnCollisionEnter2D(Collision2D coll) {
        if (GameLogic.GetInstance().GetPause()) {
            return;
        }
        // Contact while a jump is being pressed is ignored, so takeoff does not reset jumpCount.
        if (pressJump) {
            return;
        }
        if (coll.gameObject.tag == "Ground" && isOnGround == false) {

            isOnGround = true;
			jumpCount = 0;

            // The smoke is reparented to the ground layer so it scrolls away with the ground
            // instead of following the character.
            landSmoke.transform.parent = GameLogic.GetInstance().GetComponent<LayerController>().moveWithGroundLayers[0].transform;
            landSmoke.transform.position = transform.position;
            landSmoke.Play();

            if (GameLogic.GetInstance().land.isPlaying == false) {
                GameLogic.GetInstance().land.Play();
            }

            animator.Play("run");
        }
    }

	void Jump() {
		
		isOnGround = false;

        // Vertical speed is set, not added, so every jump starts with the same upward speed even
        // when falling.
        GetComponent<Rigidbody2D>().velocity = new Vector2(0, jumpVelocity);

        jumpCount++;

        GameLogic.GetInstance().jump.Play();
	}

    public void PlayDieAnimation() {
        animator.Play(dieAnimationName);
        dieSmoke.Play();
        Debug.Log("play animation :" + dieAnimationName);
    }

    public void PlayJumpAnimation() {

        if(animator){
            animator.Play("jump");
        }
    }

    /// <summary>
    /// Reached through SendMessage from PlayerHitTrigger, and only objects with an Enemy component
    /// cause a downgrade.
    /// </summary>
    public void OnHit(GameObject obj) {

        if (GameLogic.GetInstance().GetPause()) {
            return;
        }

        if (obj.GetComponent<Enemy>()) {

            GameLogic.GetInstance().PlayerDowngrade();
        }
    }
}
