/*
 * Keeps one persistent object that fades a black screen and per-scene looping music across scene
 * loads. LoadScene starts a fade-out and a coroutine that waits transitionTime before loading. The
 * sceneLoaded callback then resets the screen to black, starts a fade-in and picks the new scene's
 * music by build index. Update steps Fade each frame while a transition is active, using speeds
 * and targets set by those calls.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelManager : MonoBehaviour {

    public float transitionTime = 1f;
    public CanvasGroup transitionBlackScreen;
    public AudioSource[] levelLoopingAudio;
    public AudioSource[] otherSounds;
    AudioSource currentSceneAudio;
    public AudioSource CurrentSceneAudio { get { return currentSceneAudio; } }
    int currentSceneIndex;
    float targetVolume;
    float volumeRange;
    TransitionState transitionState;
    float alphaChange;
    float alphaRange;
    public static LevelManager Instance;
    float[] audioVolumes;
    [HideInInspector]
    public float musicVolume;
    [HideInInspector]
    public float globalVolume;

    public enum TransitionState {
        NONE,
        FADE_IN,
        FADE_OUT
    }
    void Awake() {
        // A copy that arrives with a reloaded scene destroys itself, so Instance keeps the first
        // object and its playing music.
        if (Instance != null) {
            Destroy(gameObject);
            Destroy(this);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += OnSceneLoaded;

        currentSceneAudio = getSceneAudio(0);
        musicVolume = PlayerPrefs.GetFloat("musicVolume", 1f);
        globalVolume = PlayerPrefs.GetFloat("globalVolume", AudioListener.volume);
        AudioListener.volume = globalVolume;
        // Inspector volumes are kept as base levels; each music target is its base level times
        // musicVolume, clamped to 0..1.
        audioVolumes = new float[levelLoopingAudio.Length];
        for (int i = 0; i < levelLoopingAudio.Length; i++) {
            audioVolumes[i] = levelLoopingAudio[i].volume;
        }
    }

    void Fade() {
        // Over transitionTime seconds the alphaChange values add up to 1, so each ramp below
        // completes in about transitionTime.
        alphaChange = Time.deltaTime / transitionTime;
        if (transitionState == TransitionState.FADE_IN) {
            if (currentSceneAudio && currentSceneAudio.volume < targetVolume) {
                currentSceneAudio.volume = Mathf.Min(currentSceneAudio.volume + targetVolume * alphaChange, targetVolume);
            }
            transitionBlackScreen.alpha = Mathf.Max(0, transitionBlackScreen.alpha - alphaChange);
            if (transitionBlackScreen.alpha == 0) {
                transitionState = TransitionState.NONE;
            }
        } else if (transitionState == TransitionState.FADE_OUT) {
            if (currentSceneAudio && currentSceneAudio.volume > targetVolume) {
                // volumeRange holds the volume at the start of the load, so the music also reaches
                // 0 in transitionTime.
                currentSceneAudio.volume = Mathf.Max(currentSceneAudio.volume - volumeRange * alphaChange, 0);
            }
            // Scaled by alphaRange so a screen that starts partly dark still reaches full black in
            // transitionTime. Starting at 0.4, alphaRange is 0.6, and alpha climbs 0.6 per
            // transitionTime.
            transitionBlackScreen.alpha = Mathf.Min(1, transitionBlackScreen.alpha + (alphaChange * alphaRange));
            if (transitionBlackScreen.alpha == 1) {
                transitionState = TransitionState.NONE;
            }
        }
    }

    void startMusicFadeIn() {
        targetVolume = Mathf.Clamp(audioVolumes[currentSceneIndex] * musicVolume, 0f, 1f);
        currentSceneAudio.volume = 0;
        currentSceneAudio.Play();
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode) {

        transitionBlackScreen.alpha = 1f;
        transitionState = TransitionState.FADE_IN;
        transitionBlackScreen.blocksRaycasts = false;

        int sceneIndex = SceneManager.GetActiveScene().buildIndex;
        if (currentSceneIndex != sceneIndex) {
            AudioSource previousSceneAudio = getSceneAudio(currentSceneIndex);
            currentSceneAudio = getSceneAudio(sceneIndex);
            currentSceneIndex = sceneIndex;

            // Music restarts from silence only if the new scene uses a different source or the
            // shared one has stopped; scenes mapped to the same source keep playing without a
            // break.
            if (currentSceneAudio && (currentSceneAudio != previousSceneAudio || !currentSceneAudio.isPlaying)) {
                startMusicFadeIn();
            }
        } else if (sceneIndex == 0 && currentSceneAudio && !currentSceneAudio.isPlaying) {
            startMusicFadeIn();
        }
    }

    void Update() {

        if (transitionState != TransitionState.NONE) {
            Fade();
        }
    }

    public void LoadScene(int sceneIndex) {
        transitionBlackScreen.blocksRaycasts = true;
        transitionState = TransitionState.FADE_OUT;
        alphaRange = 1f - transitionBlackScreen.alpha;
        StartCoroutine(LoadSceneCoroutine(sceneIndex));
    }

    AudioSource getSceneAudio(int index) {
        AudioSource audioSource = null;
        // A build index past the array gets null, which means no music for that scene.
        if (index < levelLoopingAudio.Length) {
            audioSource = levelLoopingAudio[index];
        }
        return audioSource;
    }

    IEnumerator LoadSceneCoroutine(int sceneIndex) {

        AudioSource nextSceneAudio = getSceneAudio(sceneIndex);
        // Music fades out only when the next scene uses a different source; otherwise targetVolume
        // stays and the track carries over.
        if (currentSceneAudio && currentSceneAudio != nextSceneAudio) {
            targetVolume = 0;
            volumeRange = currentSceneAudio.volume;
        }

        // WaitForSeconds uses scaled time, so this stalls while timeScale is 0.
        yield return new WaitForSeconds(transitionTime);

        if (currentSceneAudio && currentSceneAudio != nextSceneAudio) {
            currentSceneAudio.Stop();
        }
        SceneManager.LoadScene(sceneIndex);
    }

    public void setMusicVolume(float newVolume) {
        PlayerPrefs.SetFloat("musicVolume", newVolume);
        musicVolume = newVolume;
        targetVolume = Mathf.Clamp(audioVolumes[currentSceneIndex] * musicVolume, 0f, 1f);

        // A volume change during a fade-in ends the fade and clears the black screen at once, so
        // the ramp cannot override the new volume.
        if (transitionState == TransitionState.FADE_IN) {
            transitionState = TransitionState.NONE;
            transitionBlackScreen.alpha = 0;
        }
        currentSceneAudio.volume = targetVolume;
    }
}
