using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BeltezaGames
{
    /// <summary>
    /// The reward panel: shows the coins given, adds them, and closes itself after a moment.
    /// </summary>
    public class RewardedCoinsController : MonoBehaviour
    {
        [SerializeField] private Text coinsTxt;
        [SerializeField] private float showTime = 1.5f;

        public void StartReward(int coins)
        {
            coinsTxt.text = "+" + coins;
            CoinManager.Instance.AddCoins(coins);
            StartCoroutine(Closing());
        }

        private IEnumerator Closing()
        {
            yield return new WaitForSeconds(showTime);
            gameObject.SetActive(false);
        }
    }
}
