/*
 * Holds a rigidbody near hoverDistance above the ground: each physics step it casts straight down
 * against groundLayerMask and moves a lerpToHoverValue fraction toward that height.
 */
using UnityEngine;

public class objectPhysics : MonoBehaviour {

    public Rigidbody rb;
    public LayerMask groundLayerMask;
    public float hoverDistance = 2f;
    public float lerpToHoverValue = 0.1f;

    void FixedUpdate() {
        RaycastHit hit;
        if (Physics.Raycast(transform.position, -Vector3.up, out hit, Mathf.Infinity, groundLayerMask)) {
            var hoverPosition = transform.position + Vector3.up * (hoverDistance - hit.distance);
            rb.MovePosition(Vector3.Lerp(transform.position, hoverPosition, lerpToHoverValue));
        }
    }
}
