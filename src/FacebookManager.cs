/*
 * Opens a web share page for the store link. FacebookShare reads AppUrl from ShareManager's live
 * instance, so that manager must exist, escapes the link as a query value and appends it. Awake
 * and OnDestroy keep Instance current.
 */
using System;
using UnityEngine;

namespace BeltezaGames
{
    /// <summary>
    /// Shares the store page on Facebook through its web share address.
    /// </summary>
    public class FacebookManager : MonoBehaviour
    {
        private const string ShareUrl = "https://www.facebook.com/sharer/sharer.php?u=";

        public static FacebookManager Instance { get; private set; }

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

        public void FacebookShare()
        {
            Application.OpenURL(ShareUrl + Uri.EscapeDataString(ShareManager.Instance.AppUrl));
        }
    }
}
