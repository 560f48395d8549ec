/*
 * Reacts when a Player's overlap check reports a hit. It sends OnHit to the player's object, then
 * plays the optional animation, particle and sound and sends triggerFunction to triggerObject. A
 * one-shot trigger fires once per enable, and a repeating one fires at most once per
 * repeatTriggerInterval seconds.
 */
using UnityEngine;

public class PlayerHitTrigger : MonoBehaviour {

    public string triggerFunction = "OnEnemyHitPlayer";
    public bool triggerRepeat = false;
    private bool triggered = false;

    public Animator triggerAnimator;
    public string animationName;

    public ParticleSystem triggerParticle;

    public GameObject triggerObject;

    public AudioSource triggerSound;

    private float lastTriggerTime;

    public float repeatTriggerInterval = 1f;

    public void OnEnable() {
        // The interval counts from enable, so a repeating trigger cannot fire during its first
        // repeatTriggerInterval seconds.
        lastTriggerTime = Time.time;
        triggered = false;

        GetComponent<Collider2D>().enabled = true;
    }

    public void OnPlayerHit(Collider2D other) {

        if (GameLogic.GetInstance().GetPause()) {
            return;
        }

        if (triggered && !triggerRepeat) {
            // only trigger once
            return;
        }

        if (triggerRepeat && Time.time - lastTriggerTime < repeatTriggerInterval) {
            return;
        }

        triggered = true;
        lastTriggerTime = Time.time;

        // A one-shot trigger turns its collider off until OnEnable; a repeating one keeps it on.
        GetComponent<Collider2D>().enabled = triggerRepeat;

        other.gameObject.SendMessage("OnHit", gameObject, SendMessageOptions.DontRequireReceiver);

        if (triggerAnimator) {
            triggerAnimator.Play(animationName);
        }

        if (triggerParticle) {
            triggerParticle.Play();
        }

        if (triggerObject) {
            triggerObject.SendMessage(triggerFunction);
        }

        if (triggerSound) {
            triggerSound.Play();
        }
    }
}
