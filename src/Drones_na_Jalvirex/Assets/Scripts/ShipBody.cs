/*
 * Tilts the ship body each physics step from its local velocity. Sideways speed sets the roll and
 * upward speed sets the pitch. The body eases toward that target faster the longer horizontal
 * input has been held on the Player.
 */
using UnityEngine;

public class ShipBody : MonoBehaviour {
	public Rigidbody rb;
	public Player player;
	[SerializeField] private float zRotationLerpValue;
	public float rotationLimitZ = 20f;
	public float rotationLimitX = 60f;
	public float baselineMaxVelocityToMaxAngle = 10f;
	float maxVelocityToMaxAngle;
	public float lerpValue = 1;
	public float minLerpValue = 0.05f;
	public float maxLerpValue = 0.5f;
	public float maxAngleToMaxInclination = 45;
	public float maxInputPersistence = 1;

	void FixedUpdate() {
		Vector3 relativeVelocity = transform.InverseTransformDirection(rb.velocity);
		maxVelocityToMaxAngle = baselineMaxVelocityToMaxAngle;
		// With the defaults, sideways speed clamped to ±10 maps to ±20 degrees of roll, e.g. 5
		// gives 10 degrees.
		var zRotation = Mathf.Lerp(-rotationLimitZ, rotationLimitZ, Mathf.InverseLerp(-maxVelocityToMaxAngle, maxVelocityToMaxAngle, Mathf.Clamp(relativeVelocity.x, -maxVelocityToMaxAngle, maxVelocityToMaxAngle)));
		// Upward speed from 0 to 20 maps to 0 to -60 degrees of pitch, e.g. 10 gives -30, and
		// downward speed gives none.
		var xRotation = -Mathf.Lerp(0, rotationLimitX, Mathf.InverseLerp(0, maxVelocityToMaxAngle * 2, Mathf.Clamp(relativeVelocity.y, 0, maxVelocityToMaxAngle * 2)));

		if (rb.velocity.magnitude > 0) {
			// Roll scales with the sideways share of speed and reaches full at 25%, e.g. 2 of 16
			// gives half; the zero check avoids dividing by zero.
			zRotationLerpValue = Mathf.InverseLerp(0, 0.25f, Mathf.Clamp(Mathf.Abs(relativeVelocity.x) / rb.velocity.magnitude, 0, 0.25f));
		} else {
			zRotationLerpValue = 0;
		}
		var zRotationLerp = Mathf.Lerp(0, zRotation, zRotationLerpValue);

		lerpValue = Mathf.Lerp(minLerpValue, maxLerpValue, Mathf.InverseLerp(0, maxInputPersistence, Mathf.Clamp(player.movementInputPersistence.x, 0, maxInputPersistence)));
		// At a 0.02 fixed step, 50 times fixedDeltaTime is 1, so each step moves lerpValue of the
		// way.
		transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.Euler(xRotation, 0, zRotationLerp), lerpValue * 50 * Time.fixedDeltaTime);
	}
}
