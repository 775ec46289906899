/*
 * Pulls a coin toward the player after the player's trigger touches it, then hides and destroys
 * it. OnTriggerEnter moves it from IDLE to ORBITING and sets drawnToPlayer. FixedUpdate then lerps
 * it each physics step toward Player.Instance.coinTarget, speeding up as it goes, while shrink
 * scales it by distance. Inside distanceToSound it plays its sound and raises OnPickup, and inside
 * distanceToPickUp playerPicksUp disables its parts and schedules destruction. Start must run
 * first, because shrink and the speed cap use values it captures.
 */
using UnityEngine;

public class Coin : MonoBehaviour {

    #region VARIABLES

    public float distanceToPickUp = 2f;
    public float distanceToMerging = 5.0f;
    public float mergingTime = 0.5f;
    public float shrinkDistance = 10f;
    /// <summary>
    /// Set in Start to 1000 times the inspector pickupSpeed, so a speed of 10 gives a cap of 10000.
    /// </summary>
    float maxPickupSpeed;
    public float pickupSpeed = 10f;
    float maxPickupForce;
    public float pickupForce = 1f;
    public float sizeOnPickup = 0.2f;
    public Animator animator;
    public MeshRenderer bodyMeshRenderer;
    public Rigidbody rb;
    public Collider sphereCollider;
    public objectPhysics op;
    public TrailRenderer trail;
    bool drawnToPlayer = false;
    bool hasBeenPickedUp = false;
    /// <summary>
    /// Captured in Start; shrink always scales from this, so repeated calls don't compound.
    /// </summary>
    Vector3 originalScale;

    [Header("GRAVITY VARIABLES")]
    public float playerGravity = 10f;
    public float playerGravityMax;
    public float maxDistanceGravity = 25f;
    public float minDistanceGravity = 4f;
    float orbitingTime = 0;
    public float timeToTotalGravityForceVectorCorrection = 3f;
    State state = State.IDLE;
    Vector3 mergingStartOffset;
    float mergingTimer;
    public enum State {
        IDLE, ORBITING, MERGING, NONE
    }
    #endregion
    #region SOUND
    public AudioSource coinPickupSound;
    public float distanceToSound = 8.0f;
    public bool soundPlayed = false;
    #endregion
    #region Pickup Action
    /// <summary>
    /// Raised once, guarded by soundPlayed, when the coin enters distanceToSound; GameManager
    /// counts coins through it.
    /// </summary>
    public event System.Action<Coin> OnPickup;
    #endregion

    #region UNITY FUNCTIONS
    void Start() {
        maxPickupSpeed = pickupSpeed * 1000f;
        maxPickupForce = pickupForce * 5f;
        playerGravityMax = playerGravity * 10f;
        originalScale = transform.localScale;
    }



    /// <summary>
    /// Maps distance to a scale between sizeOnPickup and full size. With pickup 2, merging 5 and
    /// size 0.2, a distance of 3.5 gives InverseLerp 0.5 and a scale of 0.6 times originalScale; 5
    /// or more keeps full size, 2 or less gives 0.2.
    /// </summary>
    void shrink(float distanceToTarget) {
        transform.localScale = originalScale * Mathf.Lerp(sizeOnPickup, 1f, Mathf.InverseLerp(distanceToPickUp, distanceToMerging, Mathf.Clamp(distanceToTarget, distanceToPickUp, distanceToMerging)));
    }

    void correctVelocity(Vector3 vectorToTarget) {
        Vector3 targetVelocity = vectorToTarget * rb.velocity.magnitude;
        float correctionAlpha = Mathf.InverseLerp(0f, timeToTotalGravityForceVectorCorrection, Mathf.Clamp(orbitingTime, 0f, timeToTotalGravityForceVectorCorrection));
        rb.velocity = Vector3.Lerp(rb.velocity, targetVelocity, correctionAlpha);
    }

    void orbits() {
        orbitingTime += Time.fixedDeltaTime;
        float distance = Vector3.Distance(transform.position, Player.Instance.transform.position);
        Vector3 vectorToPlayer = (Player.Instance.transform.position - transform.position).normalized;
        float clampedDistance = Mathf.Clamp(distance, minDistanceGravity, maxDistanceGravity);
        float gravity = playerGravity / clampedDistance;
        rb.AddForce(vectorToPlayer * gravity * Time.fixedDeltaTime);
        correctVelocity(vectorToPlayer);
        if (playerGravity < playerGravityMax) {
            playerGravity *= 1.01f;
        }
        if (!hasBeenPickedUp && distance < distanceToMerging) {
            rb.velocity = Vector3.zero;
            state = State.MERGING;
            coinPickupSound.Play();
            OnPickup?.Invoke(this);
            mergingStartOffset = transform.position - Player.Instance.transform.position;
            mergingTimer = mergingTime;
            trail.emitting = false;
        }
    }

    void merges() {
        mergingTimer = Mathf.Max(0f, mergingTimer - Time.fixedDeltaTime);
        Vector3 target = Player.Instance.transform.position + Vector3.Lerp(Vector3.zero, mergingStartOffset, Mathf.InverseLerp(0f, mergingTime, mergingTimer));
        if (Vector3.Distance(transform.position, target) < Vector3.Distance(transform.position, Player.Instance.transform.position)) {
            transform.position = target;
        }
        float distance = Vector3.Distance(transform.position, Player.Instance.transform.position);
        shrink(distance);
        if (!hasBeenPickedUp && distance < distanceToPickUp) {
            playerPicksUp();
        }
    }

    void FixedUpdate() {

        if (drawnToPlayer && !hasBeenPickedUp) {


            float distance = Vector3.Distance(transform.position, Player.Instance.coinTarget.position);
            shrink(distance);
            // The lerp factor is fixedDeltaTime times pickupSpeed, clamped to 1. With a 0.02 step
            // and speed 10 the coin closes 20% of the gap per step; once speed passes 50 it lands
            // on the target every step.
            transform.position = Vector3.Lerp(transform.position, Player.Instance.coinTarget.position, Mathf.Clamp(Time.fixedDeltaTime * pickupSpeed, 0, 1));
            if (pickupSpeed < maxPickupSpeed) {
                // Grows 11% per physics step, so a speed of 10 passes 50 after 16 steps.
                pickupSpeed *= 1.11f;
            }
            // Fires at distanceToSound (8 by default), before pickup range, so the coin is counted
            // while it is still moving.
            if (!soundPlayed && distance < distanceToSound) {
                soundPlayed = true;
                coinPickupSound.Play();
                OnPickup?.Invoke(this);
            }
            if (!hasBeenPickedUp && distance < distanceToPickUp) {
                playerPicksUp();
            }
        }
    }

    void OnTriggerEnter(Collider col) {
        if (state == State.IDLE && col.CompareTag("Player")) {
            drawnToPlayer = true;
            state = State.ORBITING;
        }
    }

    void destroyGameObject() {
        Destroy(gameObject);
    }

    void playerPicksUp() {
        hasBeenPickedUp = true;
        animator.enabled = false;
        sphereCollider.enabled = false;
        op.enabled = false;
        bodyMeshRenderer.enabled = false;
        state = State.NONE;
        // Called by method name, so renaming destroyGameObject breaks this without an error; the
        // hidden coin stays in the scene 1.5 seconds first.
        Invoke("destroyGameObject", 1.5f);
    }
    #endregion
}
