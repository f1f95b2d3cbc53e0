using UnityEngine;

/// <summary>
/// The score of the current run, and the best score, which is kept across runs.
/// </summary>
public class ScoreManager : MonoBehaviour
{
    private const string BestScoreKey = "BestScore";

    public static ScoreManager Instance { get; private set; }

    public int Score { get; private set; }

    public int BestScore { get; private set; }

    private void Awake()
    {
        Instance = this;
        BestScore = PlayerPrefs.GetInt(BestScoreKey, 0);
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void Reset()
    {
        Score = 0;
    }

    public void AddScore(int amount)
    {
        Score += amount;

        if (Score > BestScore)
        {
            BestScore = Score;
            PlayerPrefs.SetInt(BestScoreKey, BestScore);
        }
    }
}
