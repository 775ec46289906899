/*
 * Drives a hovering craft's Rigidbody each physics step. Downward rays from several sensors give a
 * ground distance, which sets a height-dependent gravity and a lift toward hover height. Steering,
 * thrust, drag and braking are applied after that. FixedUpdate runs handlePhysics only while the
 * game is neither over nor paused, and the order inside matters because customGravity stores
 * groundDistance, which lerpToHover then reads. Steering and braking keep state across steps, and
 * outside code calls Boost for an instant forward surge.
 */
using UnityEngine;

public class PlayerPhysics : MonoBehaviour {
	public Player player;
	public Rigidbody rb;
	float originalDrag;
	public LayerMask groundLayerMask;
	public float lerpToHoverLerpValue = 0.1f;
	public float wallSensorLength = 2;
	[System.Serializable]
	public struct Gravity {
		public float maxGravity;
		public float maxGravityDistance;
		public float zeroGravityDistance;
		public float minGravity;
		public float minGravityDistance;
		public float gravityChangeAccelerationUp;
		public float gravityChangeAccelerationDown;
	}
	public Gravity g;
	[System.Serializable]
	public struct LerpHover {
		public float lerpValue;
		public float minLerp;
		public float maxLerp;
		public float minLerpVelocity;
		public float maxLerpVelocity;
	}
	public LerpHover lerpHover;
	public float rotationAcceleration = 1.01f;
	public float maxRotation = 2;
	private Vector3 rotation = Vector3.zero;
	[System.Serializable]
	public struct Sensor {
		public Transform groundSensor;
		public Transform wallSensor;
		public Vector3 wallSensorVector;
		public GameObject debugIndicator;
	}
	public Sensor[] sensors;
	public bool debugSensors;
	[Header("Sensors")]
	public Transform[] groundSensors;
	public Transform forwardGroundSensor;
	public Transform[] wallSensors;
	public GameObject WallSensorIndicator;
	float brakingStrength = .000150f;
	[SerializeField] private float brakingValue;
	float maxBrakingValue = 0.004f;
	public GameObject ceiling;

	public Vector3 debugVelocity;
	public float debugVelocityMagnitude;

	public float maxVelocityY = 20f;
	public bool maxVelocityYEnabled = true;
	public float highestVelocityY;

	float groundDistance;

	void Start()
	{
		originalDrag = rb.drag;

		if (!debugSensors) {
			foreach (var s in sensors) {
				if (s.debugIndicator) s.debugIndicator.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Returns the shortest downward hit among sensors whose wall ray is clear, or Infinity when
	/// none hit, which customGravity clamps to maxGravityDistance and so treats as full gravity.
	/// </summary>
	float getGroundDistance()
	{
		float distance = Mathf.Infinity;
		RaycastHit hit;
		Vector3 wallSensorVector = Vector3.zero;

		foreach (var sensor in sensors) {
			if (sensor.wallSensor) wallSensorVector = transform.TransformDirection(sensor.wallSensorVector);
			if (sensor.wallSensor && Physics.Raycast(sensor.wallSensor.position, wallSensorVector, out hit, sensor.wallSensorVector.magnitude, groundLayerMask)) {
				if (debugSensors) sensor.debugIndicator.SetActive(true);
				continue;
			} else if (debugSensors && sensor.debugIndicator && sensor.debugIndicator.activeSelf) { sensor.debugIndicator.SetActive(false); }

			if (Physics.Raycast(sensor.groundSensor.position, -Vector3.up, out hit, 10000, groundLayerMask)) {
				if (hit.distance < distance) distance = hit.distance;
			}
		}

		return distance;
	}

	void customGravity()
	{
		var v = rb.velocity;

		groundDistance = getGroundDistance();

		float gravity;

		// Example: minGravityDistance 0.5, zeroGravityDistance 2, minGravity -10 and a distance of
		// 1.25 give InverseLerp 0.5 and gravity -5, which raises v.y below.
		if (groundDistance <= g.zeroGravityDistance) {
			gravity = Mathf.Lerp(g.minGravity, 0, Mathf.InverseLerp(g.minGravityDistance, g.zeroGravityDistance, Mathf.Clamp(groundDistance, g.minGravityDistance, g.zeroGravityDistance)));
		} else {
			gravity = Mathf.Lerp(0, g.maxGravity, Mathf.InverseLerp(g.zeroGravityDistance, g.maxGravityDistance, Mathf.Clamp(groundDistance, g.zeroGravityDistance, g.maxGravityDistance)));
		}

		float lerpMultiplier = 0;

		// When falling while gravity pushes up, vertical speed is damped by 20%, and the push is
		// scaled toward gravityChangeAccelerationUp (at least 1) as the distance nears
		// minGravityDistance.
		if (gravity < 0 && v.y < 0) {
			v.y *= 0.8f;
			if (groundDistance <= g.zeroGravityDistance) { lerpMultiplier = 1 - Mathf.InverseLerp(g.minGravityDistance, g.zeroGravityDistance, Mathf.Clamp(groundDistance, g.minGravityDistance, g.zeroGravityDistance)); }
			gravity *= Mathf.Lerp(1, Mathf.Clamp(g.gravityChangeAccelerationUp, 1, Mathf.Infinity), lerpMultiplier);
		}

		// When rising while gravity pulls down, vertical speed gets a slight damping, and the pull
		// is scaled toward gravityChangeAccelerationDown as the distance nears maxGravityDistance.
		if (gravity > 0 && v.y > 0) {
			v.y *= 0.999f;
			if (groundDistance > g.zeroGravityDistance) { lerpMultiplier = Mathf.InverseLerp(g.zeroGravityDistance, g.maxGravityDistance, Mathf.Clamp(groundDistance, g.zeroGravityDistance, g.maxGravityDistance)); }
			gravity *= Mathf.Lerp(1, Mathf.Clamp(g.gravityChangeAccelerationDown, 1, Mathf.Infinity), lerpMultiplier);
		}

		// Positive gravity lowers v.y and negative gravity raises it.
		v.y -= gravity * Time.fixedDeltaTime;

		rb.velocity = v;
	}

	/// <summary>
	/// Turns horizontal speed toward the facing direction while keeping its size and the vertical
	/// speed. Maneuverability is the fraction applied per step: with 0.1, a purely sideways 10 m/s
	/// moves a tenth of the way toward 10 m/s forward.
	/// </summary>
	void correctVelocityAccordingToManeuverability()
	{
		var v = rb.velocity;
		v.y = 0;
		v = transform.forward * v.magnitude;
		v.y = rb.velocity.y;
		var maneuverability = player.boost ? player.maneuverability + player.maneuverabilityBoostBonus : player.maneuverability;
		rb.velocity = Vector3.Lerp(rb.velocity, v, maneuverability);
	}

	void handleRotation()
	{
		// A changed steering value restarts rotation at the input, and a held value grows it
		// geometrically: at 1.01 per step, 1 reaches maxRotation 2 after about 70 steps.
		if (player.movementInput.x != lastInputX) {
			rotation = new Vector3(0, player.movementInput.x, 0);
		} else {
			rotation *= rotationAcceleration;
		}

		var maximum = maxRotation;
		if (rotation.magnitude > maximum) {
			rotation = rotation.normalized * maximum;
		}

		float lerpValue = player.boost ? .275f : .25f;

		float yRotation = rotation.y * player.rotationSpeed * Time.fixedDeltaTime;
		// With no input, the previous turn decays to 0.85 times itself minus 0.01, floored at 0,
		// so a positive turn eases out over several steps and a negative one stops at once.
		if (yRotation == 0 && lastRotation != 0) {
			yRotation = Mathf.Max(0, Mathf.Lerp(0, lastRotation, 0.85f) - 0.01f);
		}
		lastRotation = yRotation;

		var newRot = Quaternion.Euler(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y + yRotation, transform.rotation.eulerAngles.z);
		// Only a quarter of the step's turn is applied (0.275 when boosting), which smooths the
		// rotation.
		transform.rotation = Quaternion.Lerp(transform.rotation, newRot, lerpValue);
		lastInputX = player.movementInput.x;
	}

	/// <summary>
	/// Within zeroGravityDistance, the target lies zeroGravityDistance minus groundDistance above
	/// the craft, for example 2 - 0.5 = 1.5, the height where gravity reaches zero. A ceiling at or
	/// below that target disables the lift.
	/// </summary>
	void lerpToHover()
	{
		if (groundDistance <= g.zeroGravityDistance) {
			var result = 1 - Mathf.InverseLerp(0, g.zeroGravityDistance, Mathf.Clamp(groundDistance, 0, g.zeroGravityDistance));
			var hoverPosition = transform.position + Vector3.up * Mathf.Lerp(0, g.zeroGravityDistance, result);

			if (!ceiling || hoverPosition.y < ceiling.transform.position.y) {
				// Faster craft move a larger fraction of the way toward the target each step.
				var lerp01Value = Mathf.InverseLerp(lerpHover.minLerpVelocity, lerpHover.maxLerpVelocity, Mathf.Clamp(rb.velocity.magnitude, lerpHover.minLerpVelocity, lerpHover.maxLerpVelocity));
				lerpHover.lerpValue = Mathf.Lerp(lerpHover.minLerp, lerpHover.maxLerp, lerp01Value);
				rb.MovePosition(Vector3.Lerp(transform.position, hoverPosition, lerpHover.lerpValue));
			}
		}
	}

	void handlePhysics()
	{
		debugVelocity = rb.velocity;
		debugVelocityMagnitude = rb.velocity.magnitude;

		// Caps upward speed before gravity is applied.
		if (maxVelocityYEnabled && rb.velocity.y > maxVelocityY) {
			rb.velocity = new Vector3(rb.velocity.x, maxVelocityY, rb.velocity.z);
		}

		customGravity();
		lerpToHover();
		handleRotation();
		correctVelocityAccordingToManeuverability();

		forwardVelocity = transform.InverseTransformDirection(rb.velocity).z;

		Vector3 moveDirection = Vector3.zero;

		var maxForwardVelocity = player.boost ? (player.maxForwardVelocity * player.boostValue) : player.maxForwardVelocity;
		// Thrust is applied in the input's direction only while speed is under the forward cap
		// (multiplied by boostValue when boosting) or above the backward cap.
		if ((player.movementInput.y > 0 && forwardVelocity < maxForwardVelocity) || (player.movementInput.y < 0 && forwardVelocity > -player.maxBackwardVelocity)) {
			moveDirection = (transform.forward * player.movementInput.y).normalized;
		}

		if (moveDirection.magnitude > 0) {
			force = moveDirection * player.speed * (player.boost ? player.boostValue : 1);
			// Braking suppresses forward thrust but not reverse thrust.
			if (!player.braking || player.movementInput.y < 0) { rb.AddForce(force); }
			rb.drag = originalDrag;
		} else {
			// Drag is doubled when no thrust is requested or a speed cap is reached.
			rb.drag = originalDrag * 2;
		}

		// brakingValue ramps up by brakingStrength each step until it passes maxBrakingValue,
		// after about 27 steps, so velocity shrinks by up to about 0.4% per step. Releasing the
		// brake resets it.
		if (player.braking) {
			if (brakingValue < maxBrakingValue) {
				brakingValue += brakingStrength;
			}
			rb.velocity = rb.velocity * Mathf.Max(0, 1 - brakingValue);
		} else {
			brakingValue = 0;
		}

		lastInputY = player.movementInput.y;

		if (rb.velocity.y > highestVelocityY) highestVelocityY = rb.velocity.y;
	}

	float forwardVelocity;
	float lastInputX;
	float lastInputY;
	float lastRotation;
	Vector3 force;

	void FixedUpdate()
	{
		if (!GameManager.Instance.gameIsOver && !GameManager.Instance.paused) {
			handlePhysics();
		} else if (GameManager.Instance.gameIsOver) {
			// After game over the craft coasts to a stop, losing 4% of its velocity per step;
			// while paused, nothing changes.
			rb.velocity *= 0.96f;
		}
	}

	/// <summary>
	/// Raises local forward speed to at least 80% of the boosted cap, keeping any higher speed,
	/// then adds a forward force of 40 times the boosted thrust. For example, a cap of 20 and
	/// boostValue 1.5 give at least 24.
	/// </summary>
	public void Boost()
	{
		var v = transform.InverseTransformDirection(rb.velocity);
		v.z = Mathf.Max(player.maxForwardVelocity * player.boostValue * 0.8f, v.z);
		v = transform.TransformDirection(v);
		rb.velocity = v;

		rb.AddForce(transform.forward * player.speed * player.boostValue * 40);
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.white;
		// Draws the bands below the craft: white to minGravityDistance, green to
		// zeroGravityDistance, red to maxGravityDistance.
		Gizmos.DrawLine(transform.position, transform.position - Vector3.up * g.minGravityDistance);

		Gizmos.color = Color.green;
		Gizmos.DrawLine(transform.position - Vector3.up * g.minGravityDistance, transform.position - Vector3.up * g.zeroGravityDistance);

		Gizmos.color = Color.red;
		Gizmos.DrawLine(transform.position - Vector3.up * g.zeroGravityDistance, transform.position - Vector3.up * g.maxGravityDistance);

		if (sensors.Length > 0) {
			foreach (var s in sensors) {
				Gizmos.color = Color.blue;
				if (s.groundSensor) Gizmos.DrawSphere(s.groundSensor.position, 0.06f);
				if (s.groundSensor) Gizmos.DrawLine(s.groundSensor.position, s.groundSensor.position - Vector3.up * g.zeroGravityDistance);

				Gizmos.color = Color.red;
				if (s.wallSensor) {
					var v = transform.TransformDirection(s.wallSensorVector);
					Gizmos.DrawLine(s.wallSensor.position, s.wallSensor.position + v);
					Gizmos.DrawSphere(s.wallSensor.position, 0.15f);
					Gizmos.DrawSphere(s.wallSensor.position + v, 0.15f);
				}
			}
		}
	}
}
