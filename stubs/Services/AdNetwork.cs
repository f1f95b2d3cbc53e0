// Stand-in for the mobile ad service: nothing is downloaded or drawn; a rewarded video is always loaded and
// grants its reward when shown, and an interstitial only prints that it was shown.
using System;

namespace Services
{
    /// <summary>
    /// The ad service as the game sees it: one rewarded video and interstitials.
    /// </summary>
    public static class AdNetwork
    {
        private static bool isRewardedReady = true;

        public static bool IsRewardedReady
        {
            get { return isRewardedReady; }
        }

        /// <summary>
        /// How many rewarded videos and interstitials were shown in this process.
        /// </summary>
        public static int RewardedShown { get; private set; }

        public static int InterstitialsShown { get; private set; }

        /// <summary>
        /// A test's own call: makes the rewarded video (not) loaded.
        /// </summary>
        public static void SetRewardedReady(bool ready)
        {
            isRewardedReady = ready;
        }

        /// <summary>
        /// Shows the rewarded video when one is loaded; the viewer watches it to the end, so the reward is granted.
        /// </summary>
        public static void ShowRewarded(Action onRewarded)
        {
            if (!isRewardedReady)
            {
                Console.WriteLine("Ad: no rewarded video loaded");
                return;
            }
            RewardedShown++;
            Console.WriteLine("Ad: rewarded video shown");
            onRewarded();
        }

        public static void ShowInterstitial(string network)
        {
            InterstitialsShown++;
            Console.WriteLine("Ad: interstitial shown (" + network + ")");
        }
    }
}
