/*
 * Handles the player's per-frame input, boost timing, engine audio and speed UI. While the game is
 * neither over nor paused, Update reads the movement axes, tracks how long each axis value stays
 * unchanged, and sets the braking flag. It then counts down the boost and scales engine volume and
 * pitch by speed. Last, it refreshes a segmented power bar on a cooldown. Boost() starts a timed
 * boost and also triggers the PlayerVisuals and PlayerPhysics boosts, while Start records the
 * engine's starting volume as its full-speed level.
 */
using UnityEngine;
using UnityEngine.UI;

public class Player : MonoBehaviour
{
	public Rigidbody rb;
	public float speed;
	public float maneuverability;
	public float maxForwardVelocity = 20;
	public float maxBackwardVelocity = 5;
	public float maneuverabilityBoostBonus;
	public float rotationSpeed;
	[HideInInspector] public static Player Instance;

	[HideInInspector] public Vector2 movementInput = Vector2.zero;
	public Vector2 movementInputPersistence = Vector2.zero;

	[HideInInspector] public bool boost;
	[HideInInspector] public float boostRemaining;
	public float boostValue = 1.5f;
	public float boostTime = 5;
	public Slider boostBarLeft;
	public Slider boostBarRight;
	public Material crystalInterface;

	public AudioSource engineSound;
	float engineFullVolume;
	public float engineSoundMinimumPitch;
	public float engineSoundMaximumPitch;
	public AudioSource boostSound;
	public AudioSource coinPickupSound;

	public PlayerVisuals playerVisuals;
	public PlayerPhysics playerPhysics;

	[HideInInspector] public bool braking;

	public Image[] powerBarElements;
	public Material powerBarEdgeMat;
	public Material powerBarMiddleMat;
	public float powerBarUpdateCooldown = 0.25f;
	float powerBarUpdateTimer;

	public Transform coinTarget;

	private void Start()
	{
		Instance = this;
		engineFullVolume = engineSound.volume;
	}

	void handleInterfacePowerBar()
	{
		// Refreshes only when the timer is exactly zero, which works because the countdown is
		// clamped with Max so it lands on zero.
		if (powerBarUpdateTimer == 0) {
			// Speed is normalized against the boosted top speed and squared, e.g. speed 15 with
			// max 20 and boost 1.5 gives 0.5, then 0.25, so 2 of 8 segments light.
			var t = Mathf.Clamp(rb.velocity.magnitude / (maxForwardVelocity * boostValue), 0, 1);
			t = t * t;
			for (int i = 0; i < powerBarElements.Length; i++) {
				if (i / (float)powerBarElements.Length < t) { powerBarElements[i].enabled = true; } else { powerBarElements[i].enabled = false; }
			}
			powerBarUpdateTimer = powerBarUpdateCooldown;
		} else { powerBarUpdateTimer = Mathf.Max(0, powerBarUpdateTimer - Time.deltaTime); }
	}

	void handleInputs()
	{
		// Persistence adds seconds while the axis reads the same nonzero value as last frame and
		// resets otherwise, so it must run before movementInput is overwritten below.
		movementInputPersistence.x = movementInput.x != 0 && movementInput.x == Input.GetAxisRaw("Horizontal") ? movementInputPersistence.x + Time.deltaTime : 0;
		movementInputPersistence.y = movementInput.y != 0 && movementInput.y == Input.GetAxis("Vertical")          ? movementInputPersistence.y + Time.deltaTime : 0;

		movementInput.x = Input.GetAxisRaw("Horizontal");
		movementInput.y = Input.GetAxis("Vertical");

		var forwardVelocity = transform.InverseTransformDirection(rb.velocity).z;

		// Braking means pulling back while still moving forward faster than 0.1 in local z, or
		// holding Space.
		if ((movementInput.y < 0 && forwardVelocity > 0.1f) || Input.GetKey(KeyCode.Space)) {
			braking = true;
		} else { braking = false; }
	}

	void handleBoost()
	{
		// The else branch decrements every frame, even when not boosting, and the clamps below
		// keep the bars at zero then.
		if (boost && boostRemaining <= 0f) {
			playerVisuals.StopTrails();
			boost = false;
		} else { boostRemaining -= Time.deltaTime; }

		// Fraction of boost left, e.g. 2 of 5 seconds gives 0.4 on both bars and 0.6 on the
		// crystal material.
		boostBarLeft.value = Mathf.Clamp(boostRemaining / boostTime, 0, 1);
		boostBarRight.value = Mathf.Clamp(boostRemaining / boostTime, 0, 1);

		crystalInterface.SetFloat("Vector1_A12DE4E4", Mathf.Clamp(1 - (boostRemaining / boostTime), 0, 1));
	}

	void handleSounds()
	{
		// Uses the same normalization as the power bar but unsquared, so volume and pitch rise
		// linearly with speed.
		var lerp = Mathf.Clamp(rb.velocity.magnitude / (maxForwardVelocity * boostValue), 0, 1);
		engineSound.volume = Mathf.Lerp(0, engineFullVolume, lerp);
		engineSound.pitch = Mathf.Lerp(engineSoundMinimumPitch, engineSoundMaximumPitch, lerp);
	}

	private void Update()
	{
		if (!GameManager.Instance.gameIsOver && !GameManager.Instance.paused) {
			handleInputs();
			handleBoost();
			handleSounds();
			handleInterfacePowerBar();
		}
	}

	public void Boost()
	{
		boost = true;
		boostRemaining = boostTime;

		boostSound.Play();
		playerVisuals.StartTrails();
		playerPhysics.Boost();
	}
}
