/*
 * Pulls the crystal toward the player once the player enters its trigger, then hides it and boosts
 * the player when it comes within pickup range.
 */
using UnityEngine;

public class Crystal : MonoBehaviour {

    public float distanceToPickUp = 2f;
    public float pickupSpeed = 10f;

    bool beingPickedUp = false;

    void FixedUpdate() {
        if (beingPickedUp) {
            transform.position = Vector3.Lerp(transform.position, Player.Instance.transform.position, Mathf.Clamp(Time.fixedDeltaTime * pickupSpeed, 0, 1));
            if (Vector3.Distance(transform.position, Player.Instance.transform.position) < distanceToPickUp) {
                playerPicksUp();
            }
            // The pull grows 20% faster each physics step. For example, a 0.02 step gives a lerp
            // fraction of 0.2, then 0.24; once the fraction is clamped at 1, the crystal snaps
            // onto the player.
            pickupSpeed *= 1.2f;
        }
    }

    void OnTriggerEnter(Collider col) {
        if (col.CompareTag("Player")) {
            beingPickedUp = true;
        }
    }

    void playerPicksUp() {
        gameObject.SetActive(false);
        Player.Instance.Boost();
    }
}
