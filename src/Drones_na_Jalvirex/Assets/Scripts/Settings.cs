/*
 * Keeps two volume sliders in sync with the game's audio levels. Start fills the sliders by
 * dividing the current levels by their multipliers, and Update multiplies back, so a global slider
 * at 1 yields 0.6. Update then pushes changed values to LevelManager. The global volume is also
 * saved to PlayerPrefs and applied to AudioListener, while music goes through setMusicVolume.
 */
using UnityEngine;
using UnityEngine.UI;

public class Settings : MonoBehaviour {
	public Slider globalVolumeSlider;
	public Slider musicVolumeSlider;
	float globalVolumeMultiplier = 0.6f;
	float musicVolumeMultiplier = 2f;
	float globalVolume;
	float musicVolume;

	// Start is called before the first frame update
	void Start() {
		globalVolumeSlider.value = AudioListener.volume / globalVolumeMultiplier;
		musicVolumeSlider.value = LevelManager.Instance.musicVolume / musicVolumeMultiplier;
	}

	// Update is called once per frame
	void Update() {
		globalVolume = globalVolumeSlider.value * globalVolumeMultiplier;
		musicVolume = musicVolumeSlider.value * musicVolumeMultiplier;

		// Writes only when the value differs, so PlayerPrefs is not rewritten every frame.
		if (globalVolume != LevelManager.Instance.globalVolume) {
			LevelManager.Instance.globalVolume = globalVolume;
			PlayerPrefs.SetFloat("globalVolume", globalVolume);
			AudioListener.volume = globalVolume;
		}
		if (musicVolume != LevelManager.Instance.musicVolume) {
			LevelManager.Instance.setMusicVolume(musicVolume);
		}
	}
}
