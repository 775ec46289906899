/*
 * Drives the game through Program.Run with scripted input lines, then checks the scene index,
 * singleton state, UI text, audio and saved PlayerPrefs. Play feeds lines in order and hands back
 * only the status string from the last one, which tests search for panel names, field values or an
 * "error" prefix. Most tests begin with Program.Start, and ToLevel also clicks Play and waits
 * until scene 1 is active. Until repeats a line, "1 W" by default, until a condition holds. Game
 * and Ship are re-read on every access, so they follow a reloaded scene, while a local copy keeps
 * the old instance.
 */
using System;
using System.Linq;
using Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine's state is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the example's scenes on the stand-in's frames, with the lines a player types.
public class GameTests {
    /// <summary>
    /// shown starts as null, so calling with no lines returns null; the output of every line except
    /// the last is discarded.
    /// </summary>
    static string Play(params string[] lines) {
        string shown = null;
        foreach (var line in lines) {
            shown = Program.Run(line);
        }
        return shown;
    }
    /// <summary>
    /// The tests treat 0 as the main menu, 1 as the level and 2 as the score screen.
    /// </summary>
    static int Scene => SceneManager.GetActiveScene().buildIndex;
    static GameManager Game => GameManager.Instance;
    static Player Ship => Player.Instance;
    static float Speed => Ship.rb.velocity.magnitude;
    static string Timer => Game.timerText.text;

    /// <summary>
    /// The condition is checked before each run, so one that already holds runs nothing. The 10000
    /// cap makes a condition that never comes true fail with "never happened" instead of looping
    /// forever.
    /// </summary>
    static void Until(Func<bool> done, string line = "1 W") {
        for (int i = 0; !done(); i++) {
            Assert.True(i < 10000, "never happened");
            Program.Run(line);
        }
    }

    /// <summary>
    /// The trailing "60" gives the scene change time to finish, and the assert stops later steps
    /// from running in the menu by mistake.
    /// </summary>
    static void ToLevel() {
        Program.Start();
        Play("click Play", "60");
        Assert.Equal(1, Scene);
    }

    /// <summary>
    /// This is the distance between the unit forward vector and the unit direction to the target.
    /// It is 0 when pointing straight at it and 2 when pointing straight away. For example, forward
    /// (0,0,1) with the target along +x gives (1,0,0) and sqrt(2) ≈ 1.414. The tests use &lt; 0.001
    /// to mean "aims at".
    /// </summary>
    static float Toward(Transform from, Transform to) => Vector3.Distance(from.forward, (to.position - from.position).normalized);

    [Fact]
    public void MainMenuShowsPanelsPlaysAndQuits() {
        Program.Start();
        Assert.EndsWith("panels=Settings", Play("click Settings"));
        Assert.EndsWith("panels=Main", Play("click Back"));
        Play("mouse 960 540");
        Assert.Equal(0, Vector3.Distance(CustomMouseCursor.Instance.transform.position, new Vector3(0, 0, 90)), 3);
        Play("mouse 1440 810");
        Assert.True(CustomMouseCursor.Instance.transform.position.x > 10 && CustomMouseCursor.Instance.transform.position.y > 10);
        // Resume is not a button on the main menu, so the status begins with "error".
        Assert.StartsWith("error", Play("click Resume"));
        // The "50" lets the opening fade settle; 25 lines after clicking Play, the black screen is
        // partly opaque, and after 30 more the level is active.
        Play("50", "click Play", "25");
        Assert.InRange(LevelManager.Instance.transitionBlackScreen.alpha, 0.1f, 0.9f);
        Play("30");
        Assert.Equal(1, Scene);

        Program.Start();
        Play("click Quit");
        Assert.True(Engine.Quit);
    }

    [Fact]
    public void SettingsSlidersSetTheVolumes() {
        Program.Start();
        Play("50", "click Settings", "slide GlobalVolume 0.5", "slide MusicVolume 0.25");
        Assert.Equal(0.3f, AudioListener.volume, 3);
        Assert.Equal(0.3f, PlayerPrefs.GetFloat("globalVolume", 0), 3);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("musicVolume", 0), 3);
        Assert.Equal(0.25f, LevelManager.Instance.CurrentSceneAudio.volume, 3);
        // After Back the settings panel is hidden, so sliding returns an error status.
        Assert.StartsWith("error", Play("click Back", "slide MusicVolume 1"));
    }

    [Fact]
    public void ScenesFadeAndSwitchMusic() {
        Program.Start();
        var levelManager = LevelManager.Instance;
        var menuMusic = levelManager.CurrentSceneAudio;
        // Partway through the opening fade, both the black screen and the menu music are between
        // their end values. After 50 more, alpha is 0 and the volume is 0.5.
        Play("25");
        Assert.InRange(levelManager.transitionBlackScreen.alpha, 0.3f, 0.7f);
        Assert.InRange(menuMusic.volume, 0.1f, 0.4f);
        Play("50");
        Assert.Equal(0, levelManager.transitionBlackScreen.alpha);
        Assert.Equal(0.5f, menuMusic.volume, 3);
        Play("click Play", "25");
        Assert.InRange(levelManager.transitionBlackScreen.alpha, 0.3f, 0.7f);
        Assert.InRange(menuMusic.volume, 0.1f, 0.4f);
        // The menu music has stopped and the level music is playing but still below 0.5, so it is
        // fading in.
        Play("35");
        Assert.Equal(1, Scene);
        Assert.False(menuMusic.isPlaying);
        Assert.True(levelManager.CurrentSceneAudio.isPlaying && levelManager.CurrentSceneAudio.volume < 0.5f);
        // The same LevelManager survives the scene load, and it is the only one in the scene.
        Assert.Same(levelManager, LevelManager.Instance);
        Assert.Same(levelManager, UnityEngine.Object.FindObjectsOfType<LevelManager>().Single());
        Play("50");
        Assert.Equal(0, levelManager.transitionBlackScreen.alpha);
        Assert.Equal(0.5f, levelManager.CurrentSceneAudio.volume, 3);
    }

    [Fact]
    public void ShipFliesHoversTurnsAndReverses() {
        ToLevel();
        var visuals = Ship.playerVisuals;
        Play("100 W");
        Assert.True(Speed > 15 && Ship.transform.position.z > 10);
        Assert.Equal(2f, Ship.transform.position.y, 0.1f);
        // At this speed the first power bar element is lit and the fifth is not.
        Assert.True(Ship.engineSound.pitch > 1 && Ship.powerBarElements[0].enabled && !Ship.powerBarElements[4].enabled);
        Assert.True(visuals.reactorMat.color.b > 0 && visuals.snowDirectionEffect.windMain > 5);
        Assert.True(Vector3.Distance(visuals.snow.transform.position, Ship.transform.position) > 10);
        Play("25 W D");
        // The angles come back in [0, 360), so the 1..359 range on the body's roll accepts a tilt
        // either way and rejects only one near zero.
        Assert.InRange(Ship.transform.rotation.eulerAngles.y, 5, 90);
        Assert.InRange(UnityEngine.Object.FindObjectsOfType<ShipBody>().Single().transform.localRotation.eulerAngles.z, 1, 359);
        Play("100 S");
        // Converting to the ship's own frame makes a negative z mean moving backward, whatever the
        // heading.
        Assert.True(Ship.transform.InverseTransformDirection(Ship.rb.velocity).z < -1);
    }

    [Fact]
    public void CrystalGivesABoostThatRunsOut() {
        ToLevel();
        // Flying forward until the boost turns on reaches the crystal; the left bar is then full
        // and speed exceeds the normal forward cap.
        Until(() => Ship.boost);
        Assert.Equal(1, Ship.boostBarLeft.value, 2);
        Assert.True(Ship.playerVisuals.trails.All(t => t.emitting) && Speed > Ship.maxForwardVelocity);
        Play("10 W");
        Assert.True(Ship.playerVisuals.vcam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain > 1);
        // After 250 more lines the boost has ended, the trails have stopped, and the right bar is
        // empty.
        Play("250 W");
        Assert.False(Ship.boost || Ship.playerVisuals.trails.Any(t => t.emitting));
        Assert.Equal(0, Ship.boostBarRight.value);
    }

    [Fact]
    public void CoinsAreDrawnCountedOnceAndRemoved() {
        ToLevel();
        Assert.Equal("0 / 2", Game.coinsCollectedText.text);
        // The first coin is kept so that it can be checked after pickup.
        var first = UnityEngine.Object.FindObjectsOfType<Coin>().First();
        Until(() => Game.coinsCollectedText.text == "1 / 2");
        Play("10 W");
        Assert.Equal("1 / 2", Game.coinsCollectedText.text);
        // A z below 79 shows the coin was pulled toward the ship; the hidden body mesh shows it
        // was picked up. The count staying at 1 after 10 more lines shows it was counted once.
        Assert.True(first.transform.position.z < 79 && !first.bodyMeshRenderer.enabled, "drawn to the ship and picked up");
        Until(() => Game.coinsCollectedText.text == "2 / 2");
        Play("100 W");
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Coin>());
        // This passes only if the kept reference converts to false, which for a Unity object means
        // it was destroyed.
        Assert.False(first);
    }

    [Fact]
    public void CheckpointsActivateInOrderWithPromptAndArrow() {
        ToLevel();
        var destinations = Game.destinations;
        Assert.False(destinations[1].body.activeSelf || destinations[1].sphereCollider.enabled);
        // From (30,2,0), a single line is enough for the arrow to aim at the first checkpoint.
        Ship.transform.position = new Vector3(30, 2, 0);
        Play("1");
        Assert.True(Toward(Game.arrow.transform, destinations[0].transform) < 0.001f);
        Ship.transform.position = new Vector3(0, 2, 0);
        Until(() => Game.currentDestination == destinations[1]);
        Assert.True(destinations[1].body.activeSelf && destinations[1].sphereCollider.enabled);
        // The prompt starts almost transparent, fades in over the next 25 lines, and later clears
        // its text with alpha back at 0.
        var prompt = destinations[0].promptText.text;
        Assert.Equal("Checkpoint 1 / 3", prompt.text);
        Assert.InRange(prompt.color.a, 0, 0.05f);
        Play("25 W");
        Assert.InRange(prompt.color.a, 0.1f, 0.9f);
        Assert.True(Toward(Game.arrow.transform, destinations[1].transform) < 0.001f);
        Play("50 W");
        Assert.False(destinations[0].body.activeSelf || destinations[0].sphereCollider.enabled);
        Until(() => prompt.text == "");
        Assert.Equal(0, prompt.color.a);
    }

    [Fact]
    public void CheckpointCountsOnlyInItsTurnAndOnce() {
        ToLevel();
        var destinations = Game.destinations;
        // Standing on the second checkpoint out of turn leaves the first one current.
        Ship.transform.position = destinations[1].transform.position;
        Play("2");
        Assert.Same(destinations[0], Game.currentDestination);
        // The ship enters the first checkpoint, leaves 20 units along z, and enters again. Ending
        // on the second checkpoint, not the third, shows the first one counted once.
        foreach (var z in new[] { 0, 20, 0 }) {
            Ship.transform.position = destinations[0].transform.position + new Vector3(0, 0, z);
            Play("2");
        }
        Assert.Same(destinations[1], Game.currentDestination);
    }

    [Fact]
    public void TimerCountsDownAndLosesAtZero() {
        ToLevel();
        Play("50");
        Assert.Equal("1 : 59", Timer);
        Play("50");
        Assert.Equal("1 : 58", Timer);
        // The finished GameManager is kept here because Game will point at the reloaded scene's
        // instance.
        var lost = Game;
        // Starting from 0.5, the timer runs out within 30 lines; the lost state plays
        // otherSounds[1]. After 50 more, the level reloads with a fresh GameManager at 120.
        Game.timer = 0.5f;
        Play("30");
        Assert.True(lost.gameIsOver && LevelManager.Instance.otherSounds[1].isPlaying);
        Play("50");
        Assert.Equal(1, Scene);
        Assert.NotSame(lost, Game);
        Assert.Equal(120, Game.timer, 0);
    }

    [Fact]
    public void TimerTextOverAndUnderAMinute() {
        ToLevel();
        // 65 seconds shows as minutes and zero-padded seconds, "1 : 05", while 59 shows as bare
        // seconds.
        Game.timer = 65;
        Play("1");
        Assert.Equal("1 : 05", Timer);
        Game.timer = 59;
        Play("1");
        Assert.Equal("59", Timer);
    }

    [Fact]
    public void LastCheckpointSavesTheScoreAndLoadsTheScoreScreen() {
        ToLevel();
        Until(() => Game.gameIsOver);
        // Adding 0.99 before flooring rounds up any fraction, so 87.3 gives 88 and 87.0 gives 87;
        // this is the whole-second value expected in Score_saot.
        int left = Mathf.FloorToInt(Game.timer + 0.99f);
        // The win plays otherSounds[0], where running out of time plays otherSounds[1].
        Assert.True(LevelManager.Instance.otherSounds[0].isPlaying);
        Play("60");
        Assert.Equal(2, Scene);
        Assert.Equal(left, Score.getPlayerPrefsInt("Score_saot", 0));
        Assert.Equal(2, Score.getPlayerPrefsInt("Score_coins", 0));
        Assert.Equal(120, Score.getPlayerPrefsInt("Score_timer", 0));
    }

    [Fact]
    public void ScoreScreenAddsUpAndKeepsTheBest() {
        Program.Start();
        // With 90 seconds left and 2 coins, the expected texts give 900 for time and 30 for coins,
        // so 930 in total and 930 as best.
        Score.setPlayerPrefsInt("Score_saot", 90);
        Score.setPlayerPrefsInt("Score_coins", 2);
        SceneManager.LoadScene(2);
        var status = Play("1");
        foreach (var shown in new[] { "secondsLeftText=\"90\"", "timeScoreText=\"900\"", "coinScoreText=\"30\"", "scoreText1=\"930\"", "bestScoreText=\"930\"" }) {
            Assert.Contains(shown, status);
        }
        // With 10 seconds the expected total is 100 + 30 = 130. The best stays 930 because
        // PlayerPrefs keep the earlier best between the two loads.
        Score.setPlayerPrefsInt("Score_saot", 10);
        SceneManager.LoadScene(2);
        status = Play("60");
        Assert.Contains("scoreText2=\"130\"", status);
        Assert.Contains("bestScoreText=\"930\"", status);
        Play("click MainMenu", "60");
        Assert.Equal(0, Scene);
    }

    [Fact]
    public void PauseStopsTheGameAndResumesRestartsOrQuitsToMenu() {
        ToLevel();
        Play("50 W");
        var position = Ship.transform.position;
        // Escape shows the pause panel, sets the time scale to 0, shows the cursor image and stops
        // the engine sound. Holding W for 50 lines then moves neither the ship nor the timer.
        Assert.Contains("panels=Pause ship", Play("1 Escape"));
        Assert.True(Time.timeScale == 0 && Game.paused && CustomMouseCursor.Instance.cursorImage.enabled && !Ship.engineSound.isPlaying);
        var paused = Ship.transform.position;
        var timer = Game.timer;
        Play("50 W");
        Assert.Equal(paused, Ship.transform.position);
        Assert.Equal(timer, Game.timer);
        // Tab resumes: the pause panel goes, time scale returns to 1, the cursor hides and the
        // engine sound plays again.
        Assert.DoesNotContain("Pause", Play("1 Tab"));
        Assert.True(Time.timeScale == 1 && !CustomMouseCursor.Instance.cursorImage.enabled && Ship.engineSound.isPlaying);
        Play("1 Escape", "click Resume");
        Assert.False(Game.paused);
        // After Restart the ship is behind the position it had reached, which shows the level
        // reloaded.
        Play("1 Escape", "click Restart", "60");
        Assert.True(Ship.transform.position.z < position.z && Scene == 1 && !Game.paused);
        Play("1 Escape", "click MainMenu", "60");
        Assert.Equal(0, Scene);
    }

    [Fact]
    public void FpsDisplayTogglesWithLeftControlReturn() {
        ToLevel();
        // Return alone shows nothing. Each LeftControl with Return toggles the FPS text, first on
        // and then off.
        Assert.DoesNotContain("FPS", Play("1 Return"));
        Assert.Contains("FPS=\"FPS : 50 ", Play("1 LeftControl Return"));
        Assert.DoesNotContain("FPS", Play("1 LeftControl Return"));
    }

    [Fact]
    public void HoverGravityPullsBackToTheHoverHeight() {
        ToLevel();
        // Released at height 5, the ship is falling after 10 lines. After 150 more it is within
        // 0.2 of the hover height of 2. From height 1, one line already lifts it above 1.04.
        Ship.transform.position = new Vector3(0, 5, 0);
        Play("10");
        Assert.True(Ship.rb.velocity.y < 0);
        Play("150");
        Assert.Equal(2f, Ship.transform.position.y, 0.2f);
        Ship.transform.position = new Vector3(0, 1, 0);
        Play("1");
        Assert.True(Ship.transform.position.y > 1.04f);
        Play("150");
        Assert.Equal(2f, Ship.transform.position.y, 0.2f);
    }

    /// <summary>
    /// Each call restarts the level through ToLevel, builds speed with 75 forward lines and one
    /// idle line, then returns speed after the line divided by speed before. For example, 0.8 means
    /// 20% was lost.
    /// </summary>
    static float SpeedKeptAfter(string line) {
        ToLevel();
        Play("75 W", "1");
        float before = Speed;
        Play(line);
        return Speed / before;
    }

    [Fact]
    public void SpaceBrakesHarderThanCoasting() {
        // C# evaluates the left call first, so the Space run comes before the coasting run.
        // Braking must keep under 95% of the fraction coasting keeps. The boost check applies to
        // the coasting run, the last one played.
        Assert.True(SpeedKeptAfter("50 Space") < SpeedKeptAfter("50") * 0.95f);
        Assert.False(Ship.boost);
    }
}
