/*
 * Keeps the player's coin count in PlayerPrefs under one key. Awake loads it (0 when absent) and
 * publishes the instance, AddCoins changes and saves it at once, and OnDestroy clears Instance
 * only while it still points here.
 */
using UnityEngine;

namespace BeltezaGames
{
    /// <summary>
    /// The player's coins, kept across runs.
    /// </summary>
    public class CoinManager : MonoBehaviour
    {
        private const string CoinsKey = "Coins";

        public static CoinManager Instance { get; private set; }

        public int Coins { get; private set; }

        private void Awake()
        {
            Instance = this;
            Coins = PlayerPrefs.GetInt(CoinsKey, 0);
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void AddCoins(int amount)
        {
            Coins += amount;
            PlayerPrefs.SetInt(CoinsKey, Coins);
        }
    }
}
