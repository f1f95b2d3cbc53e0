using System.Collections;
using System.Collections.Generic;
using Services;
using UnityEngine;

namespace BeltezaGames
{
    /// <summary>
    /// Shows the rewarded video, which revives the ball or gives free coins, and the interstitials that the
    /// ShowAdConfig entries call for. The first manager lives on across scene loads, so the counts survive a restart.
    /// </summary>
    public class AdManager : MonoBehaviour
    {
        [SerializeField] private List<ShowAdConfig> showAdConfigs = new List<ShowAdConfig>();
        [SerializeField] private int rewardedCoins = 50;

        private int[] gameStateCounts;

        public static AdManager Instance { get; private set; }

        private void Awake()
        {
            if (Instance != null)
            {
                DestroyImmediate(gameObject);
                return;
            }

            Instance = this;
            gameStateCounts = new int[showAdConfigs.Count];
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void OnEnable()
        {
            GameManager.GameStateChanged += GameManager_GameStateChanged;
        }

        private void OnDisable()
        {
            GameManager.GameStateChanged -= GameManager_GameStateChanged;
        }

        private void GameManager_GameStateChanged(GameState obj)
        {
            for (int i = 0; i < showAdConfigs.Count; i++)
            {
                if (showAdConfigs[i].GamestateForShowAd == obj)
                {
                    gameStateCounts[i]++;

                    // The count starts again each time it reaches the config's count.
                    if (gameStateCounts[i] >= showAdConfigs[i].GameStateCountForShowAd)
                    {
                        gameStateCounts[i] = 0;
                        StartCoroutine(ShowingInterstitialAd(showAdConfigs[i]));
                    }
                }
            }
        }

        private IEnumerator ShowingInterstitialAd(ShowAdConfig config)
        {
            yield return new WaitForSeconds(config.ShowAdDelay);
            AdNetwork.ShowInterstitial(config.AdType.ToString());
        }

        public bool IsRewardedVideoAdReady()
        {
            return AdNetwork.IsRewardedReady;
        }

        public void ShowRewardedVideoAd()
        {
            AdNetwork.ShowRewarded(OnRewardedVideoCompleted);
        }

        /// <summary>
        /// The reward revives the ball while the game waits in Revive; at any other time it gives free coins.
        /// </summary>
        private void OnRewardedVideoCompleted()
        {
            if (GameManager.Instance.GameState == GameState.Revive)
            {
                GameManager.Instance.SetContinueGame();
            }
            else
            {
                UIManager.Instance.StartReward(0.5f, rewardedCoins);
            }
        }
    }
}
