/*
 * Updates the craft's cosmetic effects every frame while play is running. Reactor glow and
 * particle opacity follow speed as a fraction of the boosted top speed, and a short light flash
 * and camera shake follow the start of a boost. The snow emitter and wind zone follow the
 * velocity. StartTrails and StopTrails switch trail emission on and off for outside callers.
 */
using UnityEngine;

public class PlayerVisuals : MonoBehaviour {
	public Player player;
	public Rigidbody rb;
	public float reactorLightBrightness = 0.3f;
	public Material reactorMat;
	public Material reactorParticlesMat;
	public TrailRenderer[] trails;
	public WindZone snowDirectionEffect;
	public ParticleSystem snow;
	public ParticleSystem reactorBoostParticles;
	public float boostFlashOfLightDuration = 0.2f;
	public float brightnessBoostFlashMultiplier = 3f;
	public float snowWindForce = 0.5f;
	public float snowDisplacementMultiplier = 1.5f;
	Vector3 originalSnowOffset;
	public Cinemachine.CinemachineVirtualCamera vcam;
	Cinemachine.CinemachineBasicMultiChannelPerlin vcamNoise;
	public float cameraShakeOnBoost = 2;

	void Start()
	{
		originalSnowOffset = snow.transform.position - transform.position;
		vcamNoise = vcam.GetCinemachineComponent<Cinemachine.CinemachineBasicMultiChannelPerlin>();
		if (!vcamNoise) {
			Debug.Log("Failed to access noise component of virtual camera !");
		}
	}

	void setCameraShake(float amount)
	{
		vcamNoise.m_AmplitudeGain = amount;
		vcamNoise.m_FrequencyGain = amount;
	}

	void handleReactor()
	{
		// t is speed divided by maxForwardVelocity × boostValue, clamped to 0..1.
		var t = Mathf.InverseLerp(0, player.maxForwardVelocity * player.boostValue, Mathf.Clamp(rb.velocity.magnitude, 0, player.maxForwardVelocity * player.boostValue));
		var dark = new Color(0f, 0f, 0f, 0f);
		var opaqueDark = new Color(0f, 0f, 0f);
		var bright = new Color(0f, 175f, 255f);
		reactorMat.color = Color.Lerp(dark, bright, t * reactorLightBrightness);

		float usedBrightness = reactorLightBrightness;
		// In the first flash window, t2 rises from 0 to 1 as boostRemaining drops below boostTime
		// by up to boostFlashOfLightDuration. For example, boostTime 3, duration 0.2 and remaining
		// 2.9 give t2 0.5, so brightness is multiplied by 2.5 when the multiplier is 3.
		if (player.boostRemaining > player.boostTime - boostFlashOfLightDuration) {
			float t2 = Mathf.InverseLerp(player.boostTime, player.boostTime - boostFlashOfLightDuration, player.boostRemaining);
			usedBrightness *= 1 + (brightnessBoostFlashMultiplier * t2);
			setCameraShake(Mathf.Lerp(0, cameraShakeOnBoost, t2));
		} else if (player.boostRemaining > player.boostTime - (boostFlashOfLightDuration * 3.5f)) {
			float t2 = Mathf.InverseLerp(player.boostTime - (boostFlashOfLightDuration * 3.5f), player.boostTime - boostFlashOfLightDuration, player.boostRemaining);
			usedBrightness *= 1 + (brightnessBoostFlashMultiplier * t2);
			setCameraShake(Mathf.Lerp(0, cameraShakeOnBoost, t2 * t2));
		}
		reactorMat.SetColor("_EmissionColor", Color.Lerp(dark, bright, t) * usedBrightness);

		// Particles stay transparent while t is below 0.25 and become opaque black at 0.75 and
		// above.
		reactorParticlesMat.SetColor("_BaseColor", Color.Lerp(dark, opaqueDark, Mathf.Clamp(t * 2 - .5f, 0, 1)));

		if (player.boost) { if (!reactorBoostParticles.isEmitting) { reactorBoostParticles.Play(); } }
		else if (reactorBoostParticles.isEmitting) { reactorBoostParticles.Stop(); }
	}

	void handleSnowEffect()
	{
		if (snowDirectionEffect) {
			snowDirectionEffect.windMain = rb.velocity.magnitude * snowWindForce;
		}

		var t = Mathf.Clamp(rb.velocity.magnitude / (player.maxForwardVelocity * player.boostValue), 0, 1);
		// Shifts the snow ahead along the velocity by up to the shape width ×
		// snowDisplacementMultiplier at full boosted speed, on top of the offset captured in
		// Start.
		snow.transform.position = transform.position + originalSnowOffset + (rb.velocity.normalized * t * snow.shape.scale.x * snowDisplacementMultiplier);
	}

	void Update()
	{
		if (!GameManager.Instance.gameIsOver && !GameManager.Instance.paused) {
			handleReactor();
			handleSnowEffect();
		}
	}

	public void StopTrails()
	{
		foreach (var trail in trails) {
			trail.emitting = false;
		}
	}

	public void StartTrails()
	{
		foreach (var trail in trails) {
			trail.emitting = true;
		}
	}
}
