/*
 * On start, reads the last run's stored seconds and coins and computes the time score plus the
 * coin score. It saves the total, saves a new best only if the total is strictly higher, and fills
 * whichever result texts are assigned.
 */
using TMPro;
using UnityEngine;

public class Score : MonoBehaviour
{
	public TextMeshProUGUI secondsLeftText;
	[SerializeField] private int scorePerSecond = 10;
	public TextMeshProUGUI scorePerSecondText;
	public TextMeshProUGUI coinsText;
	[SerializeField] private int scorePerCoin = 15;
	public TextMeshProUGUI scorePerCoinText;
	public TextMeshProUGUI timeScoreText;
	public TextMeshProUGUI coinScoreText;
	public TextMeshProUGUI scoreText1;
	public TextMeshProUGUI scoreText2;
	public TextMeshProUGUI bestScoreText;

	private static string gameVersion = "2.0";

	/// <summary>
	/// Keys carry the game version as a prefix, so values stored under a different gameVersion are
	/// not read back.
	/// </summary>
	public static void setPlayerPrefsInt(string key, int value)
	{
		PlayerPrefs.SetInt("Version_" + gameVersion + "_" + key, value);
	}

	public static int getPlayerPrefsInt(string key, int defaultValue)
	{
		return PlayerPrefs.GetInt("Version_" + gameVersion + "_" + key, defaultValue);
	}

	// Start is called before the first frame update
	private void Start()
	{
		var timer = getPlayerPrefsInt("Score_timer", 0);
		var secondsLeft = getPlayerPrefsInt("Score_saot", 0);
		var coins = getPlayerPrefsInt("Score_coins", 0);
		// Example: 12 seconds × 10 = 120, plus 4 coins × 15 = 60, gives 180.
		var timeScore = secondsLeft * scorePerSecond;
		var coinScore = coins * scorePerCoin;
		var totalScore = timeScore + coinScore;
		setPlayerPrefsInt("Score_total", totalScore);

		var bestScore = getPlayerPrefsInt("Score_bestScore", 0);
		// A tie leaves the stored best unchanged.
		if (totalScore > bestScore) {
			bestScore = totalScore;
			setPlayerPrefsInt("Score_bestScore", totalScore);
		}

		if (secondsLeftText) {
			secondsLeftText.text = secondsLeft.ToString();
		}
		if (scorePerSecondText) {
			scorePerSecondText.text = scorePerSecond.ToString();
		}
		if (timeScoreText) {
			timeScoreText.text = timeScore.ToString();
		}
		if (coinsText) {
			coinsText.text = coins.ToString();
		}
		if (scorePerCoinText) {
			scorePerCoinText.text = scorePerCoin.ToString();
		}
		if (coinScoreText) {
			coinScoreText.text = coinScore.ToString();
		}
		if (scoreText1) {
			scoreText1.text = totalScore.ToString();
		}
		if (scoreText2) {
			scoreText2.text = totalScore.ToString();
		}
		if (bestScoreText) {
			bestScoreText.text = bestScore.ToString();
		}
	}
}
