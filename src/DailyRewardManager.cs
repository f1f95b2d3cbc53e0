using System;
using UnityEngine;

namespace BeltezaGames
{
    /// <summary>
    /// A reward of random coins, due again a set number of hours after it was taken; the due time is kept across
    /// runs.
    /// </summary>
    public class DailyRewardManager : MonoBehaviour
    {
        private const string NextRewardTimeKey = "NextRewardTime";

        [SerializeField] private float hoursBetweenRewards = 24f;
        [SerializeField] private int minRewardCoins = 20;
        [SerializeField] private int maxRewardCoins = 100;

        public static DailyRewardManager Instance { get; private set; }

        /// <summary>
        /// Negative once the reward is due; with nothing stored it is due now.
        /// </summary>
        public TimeSpan TimeUntilNextReward
        {
            get
            {
                long ticks = long.Parse(PlayerPrefs.GetString(NextRewardTimeKey, DateTime.UtcNow.Ticks.ToString()));
                return new DateTime(ticks, DateTimeKind.Utc) - DateTime.UtcNow;
            }
        }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public bool CanRewardNow()
        {
            return TimeUntilNextReward <= TimeSpan.Zero;
        }

        public void ResetNextRewardTime()
        {
            PlayerPrefs.SetString(NextRewardTimeKey, DateTime.UtcNow.AddHours(hoursBetweenRewards).Ticks.ToString());
        }

        public int GetRandomReward()
        {
            return UnityEngine.Random.Range(minRewardCoins, maxRewardCoins + 1);
        }
    }
}
