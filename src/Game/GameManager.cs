/*
 * Runs a timed level: it counts down the clock, tracks coins collected, steps through an ordered
 * list of destinations, and handles pause, win and loss. Awake publishes the static Instance and
 * picks the first destination. OnEnable subscribes to each listed coin's OnPickup. Update drives
 * the timer, the pause key and the arrow aimed at currentDestination. Destinations call
 * SetNextDestination when reached: passing the last one wins, and the timer reaching zero loses.
 * Both outcomes and the menu actions hand scene loading to LevelManager.Instance.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Linq;

public class GameManager : MonoBehaviour {

    #region VARIABLES

    [Header("GAME")]
    public float startingTimer = 120f;
    public TextMeshProUGUI timerText;
    public AudioSource timerSound;
    float originalTimerSoundVolume;
    public AudioSource selectSound;
    public GameObject arrow;
    public Vector3 arrowTargetOffset;
    public TextMeshProUGUI coinsCollectedText;
    public Animator coinAnimator;
    [SerializeField]
    List<Coin> coins;
    List<Coin> coinsRemaining;
    int coinsCollected;
    int totalCoins;

    [Header("PROGRESSION")]
    public static GameManager Instance;
    public Destination[] destinations;
    [HideInInspector]
    public Destination currentDestination;
    int destinationIndex = 0;
    [HideInInspector]
    public bool gameIsOver = false;
    [HideInInspector]
    public float timer;

    [Header("PAUSE")]
    public GameObject pauseMenu;
    public GameObject[] toDisableOnPause;
    [HideInInspector]
    public bool paused = false;


    [Header("DEBUG & FPS")]

    public bool DebugFPSenabled = false;
    [SerializeField]
    float debugFPS;
    public TextMeshProUGUI debugFPSText;
    float fpsUpdateTimer;

    #endregion

    [ContextMenu("AutoFill Coins")]
    void AutoFillCoins() {
        coins = FindObjectsOfType<Coin>().ToList();
    }

    void OnEnable() {
        coinsRemaining = new List<Coin>(coins);
        foreach (var coin in coinsRemaining) {
            coin.OnPickup += OnCoinPickUp;
        }
    }

    void Awake() {
        Instance = this;
        destinationIndex = 0;
        if (destinations.Length > 0) {
            currentDestination = destinations[0];
        }
        timer = startingTimer;
        totalCoins = coins.Count;
        coinsCollectedText.text = coinsCollected + " / " + totalCoins;
        originalTimerSoundVolume = timerSound.volume;

        // Sets timeScale to 1 and hides the pause menu at load; false skips the select sound and
        // the cursor change.
        UnPause(false);
    }

    // Start is called before the first frame update
    void Start() {

        CustomMouseCursor.Instance.HideMouseCursor();
    }

    void handleTimer() {
        timer = Mathf.Max(timer - Time.deltaTime, 0f);
        // Adding 0.99 before flooring shows the timer rounded up. For example, 65.3 becomes 66.29
        // and displays "1 : 06", 9.2 displays "10", and 0 appears only in the last hundredth of a
        // second.
        float roundedTimer = timer + 0.99f;
        string minutesText = roundedTimer >= 60 ? Mathf.FloorToInt(roundedTimer / 60).ToString() + " : " : "";
        string secondsText = Mathf.FloorToInt(roundedTimer % 60).ToString();
        secondsText = roundedTimer >= 60 && secondsText.Length == 1 ? "0" + secondsText : secondsText;
        string result = minutesText + secondsText;

        // The text changes once per displayed second, so the tick plays once per second; the 0.2
        // second guard keeps it from ticking on the first frames.
        if (timerText.text != result && Time.time > 0.2f) {
            timerText.text = result;
            timerSound.Play();
        }

        // In the last ten seconds the tick volume compounds by 25% per second of frame time, until
        // it passes five times its starting volume or reaches 1.
        if (timer <= 10f && timerSound.volume < originalTimerSoundVolume * 5) {
            timerSound.volume = Mathf.Clamp(timerSound.volume * (1f + 0.25f * Time.deltaTime), 0, 1);
        }
    }

    void handleDebugFPS() {

        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Return)) {
            if (DebugFPSenabled) {
                debugFPSText.enabled = false;
                DebugFPSenabled = false;
            } else {
                debugFPSText.enabled = true;
                DebugFPSenabled = true;
            }
        }

        if (DebugFPSenabled && Time.timeScale > 0) {
            // Samples a single frame's deltaTime every 0.25 seconds instead of averaging, so the
            // shown value can jump between refreshes.
            if (fpsUpdateTimer == 0) {
                debugFPS = 1f / Time.deltaTime;
                debugFPSText.text = "FPS : " + ((int)debugFPS) + "\n" + "(left ctrl + enter to disable)";
                fpsUpdateTimer = 0.25f;
            } else {
                fpsUpdateTimer = Mathf.Max(fpsUpdateTimer - Time.deltaTime, 0f);
            }
        }
    }

    // Update is called once per frame
    void Update() {

        if (!gameIsOver) {
            if (timer <= 0) {
                gameOver(false);
            } else {
                handleTimer();
                if (!gameIsOver) {
                    if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Tab)) {
                        if (!paused) {
                            Pause();
                        } else {
                            UnPause(true);
                        }
                    }
                }
            }
        }

        if (currentDestination) {
            arrow.transform.LookAt(currentDestination.transform.position + arrowTargetOffset);
        }

        handleDebugFPS();
    }

    public void OnCoinPickUp(Coin coin) {
        // Each subscribed coin raises OnPickup once, so coinsCollected matches the coins picked
        // up.
        coinsRemaining.Remove(coin);
        coinsCollected++;
        coinsCollectedText.text = coinsCollected + " / " + totalCoins;
        coinAnimator.SetTrigger("PickUp");
    }

    public void SetNextDestination() {
        destinationIndex++;
        // With three destinations, reaching the third makes destinationIndex 3 and ends the game
        // as a win before the array is indexed past its end.
        if (destinationIndex == destinations.Length) {
            gameOver(true);
            return;
        } else {
            currentDestination = destinations[destinationIndex];
            currentDestination.Activate();
        }
    }
    void savePlayerScore() {
        // Uses the same 0.99 round-up as the display, so the saved time matches the last value
        // shown.
        int finalTime = Mathf.FloorToInt(timer + 0.99f);
        Score.setPlayerPrefsInt("Score_timer", (int)startingTimer);
        Score.setPlayerPrefsInt("Score_saot", finalTime);
        Score.setPlayerPrefsInt("Score_coins", coinsCollected);
    }

    public void gameOver(bool win) {
        gameIsOver = true;
        if (win) {
            savePlayerScore();
            // Needs LevelManager.otherSounds to hold a win sound at index 0 and a loss sound at
            // index 1. A win loads the next build index; a loss reloads the current one.
            LevelManager.Instance.otherSounds[0].Play();
            LevelManager.Instance.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex + 1);
        } else {
            LevelManager.Instance.otherSounds[1].Play();
            LevelManager.Instance.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        }
    }

    public void Pause() {
        Time.timeScale = 0f;
        if (Player.Instance) {
            Player.Instance.engineSound.Pause();
        }
        paused = true;
        foreach (var g in toDisableOnPause) {
            g.SetActive(false);
        }
        pauseMenu.SetActive(true);
        pauseMenu.GetComponent<Menu>().Init();
        CustomMouseCursor.Instance.ShowMouseCursor();
        if (selectSound) {
            selectSound.Play();
        }
    }
    public void UnPause(bool playerAction) {
        Time.timeScale = 1f;
        if (Player.Instance) {
            Player.Instance.engineSound.UnPause();
        }
        paused = false;
        foreach (var g in toDisableOnPause) {
            g.SetActive(true);
        }
        pauseMenu.SetActive(false);

        if (playerAction) {
            if (selectSound) {
                selectSound.Play();
            }
            CustomMouseCursor.Instance.HideMouseCursor();
        }
    }

    public void BackToMainMenu() {
        gameIsOver = true;
        // timeScale must be restored because LevelManager's fade steps by Time.deltaTime and its
        // load waits with WaitForSeconds, and both stall at zero; gameIsOver stops Update from
        // ending or pausing the game meanwhile.
        Time.timeScale = 1;
        LevelManager.Instance.LoadScene(0);
    }

    public void Restart() {
        gameIsOver = true;
        Time.timeScale = 1;
        LevelManager.Instance.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
    }
}
