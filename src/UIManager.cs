/*
 * Switches the game's panels in response to GameManager.GameStateChanged. Playing shows the
 * gameplay panel at once, while Revive and GameOver open their panels after half a second. Update
 * polls the score, coin, sound and daily-reward managers every frame to refresh texts and button
 * states. Button handlers forward to GameManager, AdManager, ShareManager, FacebookManager and
 * SoundManager. Instance is a static reference in which a newly awakened UIManager destroys the
 * previous one's GameObject and takes its place.
 */
using BeltezaGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;

public class UIManager : MonoBehaviour
{
    [SerializeField] GameObject gameplayUI;
    [SerializeField] Text scoreTxt;
    [SerializeField] Text coinsTxt;

    /// <summary>
    /// UpdateLifesUI shows or hides the first child of each heart object, not the heart object
    /// itself.
    /// </summary>
    [SerializeField] GameObject heart_0;
    [SerializeField] GameObject heart_1;
    [SerializeField] GameObject heart_2;
    [SerializeField] Image magnetTimeImg;

    [SerializeField] GameObject reviveUI;
    [SerializeField] Image reviveCoverImg;

    [SerializeField] GameObject gameOverUI;
    [SerializeField] Text gameNameTxt;
    [SerializeField] Text bestScoreTxt;
    [SerializeField] RawImage shareImage;
    [SerializeField] GameObject freeCoinsBtn;
    [SerializeField] Button dailyRewardBtn;
    [SerializeField] Text dailyRewardText;
    [SerializeField] GameObject playBtn;
    [SerializeField] GameObject restartBtn;
    [SerializeField] GameObject shareBtn;
    [SerializeField] GameObject soundOnBtn;
    [SerializeField] GameObject soundOffBtn;
    [SerializeField] GameObject musicOnBtn;
    [SerializeField] GameObject musicOffBtn;
    [SerializeField] RewardedCoinsController rewardedCoinsControl;

    [SerializeField] AnimationClip servicesBtns_Show;
    [SerializeField] AnimationClip servicesBtns_Hide;
    [SerializeField] AnimationClip settingBtns_Hide;
    [SerializeField] AnimationClip settingBtns_Show;
    [SerializeField] Animator settingAnim;
    [SerializeField] Animator servicesAnim;

    public static UIManager Instance { get; private set; }

    private void OnEnable()
    {
        // Subscribing in OnEnable and unsubscribing in OnDisable keeps a disabled or destroyed
        // manager from receiving state changes.
        GameManager.GameStateChanged += GameManager_GameStateChanged;
    }
    private void OnDisable()
    {
        GameManager.GameStateChanged -= GameManager_GameStateChanged;
    }

    private void GameManager_GameStateChanged(GameState obj)
    {
        if (obj == GameState.GameOver)
        {
            StartCoroutine(ShowGameOverUI(0.5f));
        }
        else if (obj == GameState.Playing)
        {
            gameplayUI.SetActive(true);
            // The magnet timer starts hidden each time play begins; CoutingDownMagnetTime shows it
            // when needed.
            magnetTimeImg.gameObject.SetActive(false);

            gameOverUI.SetActive(false);
            reviveUI.SetActive(false);
        }
        else if (obj == GameState.Revive)
        {
            StartCoroutine(ShowReviveUI(0.5f));
        }
    }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // DestroyImmediate runs the old instance's OnDestroy synchronously. Because Instance
            // still points at the old instance at that moment, its OnDestroy clears the reference,
            // and the next line then assigns this one.
            DestroyImmediate(Instance.gameObject);
            Instance = this;
        }
    }

    void OnDestroy()
    {
        // The check keeps a replaced instance from clearing the reference to its successor.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    // Use this for initialization
    void Start()
    {
        // On a fresh launch the game-over panel doubles as the start screen, showing only the play
        // button. After a restart this setup is skipped.
        if (GameManager.isRestart == false)
        {
            gameplayUI.SetActive(false);
            reviveUI.SetActive(false);
            rewardedCoinsControl.gameObject.SetActive(false);

            gameOverUI.SetActive(true);
            bestScoreTxt.gameObject.SetActive(false);
            shareImage.gameObject.SetActive(false);
            freeCoinsBtn.SetActive(false);
            dailyRewardBtn.gameObject.SetActive(false);
            restartBtn.SetActive(false);
            shareBtn.SetActive(false);
            playBtn.SetActive(true);
        }
    }

    // Update is called once per frame
    void Update()
    {
        UpdateMusicButtons();
        UpdateMuteButtons();

        scoreTxt.text = ScoreManager.Instance.Score.ToString();
        bestScoreTxt.text = "BEST: " + ScoreManager.Instance.BestScore.ToString();
        coinsTxt.text = CoinManager.Instance.Coins.ToString();

        // Daily reward button
        if (DailyRewardManager.Instance.CanRewardNow())
        {
            dailyRewardText.text = "Grap";
            dailyRewardBtn.interactable = true;
        }
        else
        {
            // TimeSpan components are not zero-padded, and Hours excludes whole days. One hour,
            // five minutes and three seconds shows as "1:5:3".
            var hour = DailyRewardManager.Instance.TimeUntilNextReward.Hours.ToString();
            var minute = DailyRewardManager.Instance.TimeUntilNextReward.Minutes.ToString();
            var second = DailyRewardManager.Instance.TimeUntilNextReward.Seconds.ToString();

            dailyRewardText.text = hour + ":" + minute + ":" + second;

            dailyRewardBtn.interactable = false;
        }
    }

    public void PlayButtonSound()
    {
        SoundManager.Instance.PlaySound(SoundManager.Instance.button);
    }

    public void PlayBtn()
    {
        GameManager.Instance.PlayingGame();
    }

    public void RestartBtn(float delay)
    {
        // Reloads the scene that is currently active, after the given delay.
        GameManager.Instance.LoadScene(SceneManager.GetActiveScene().name, delay);
    }

    public void ShareBtn()
    {
        ShareManager.Instance.ShareScreenshotWithText();
    }

    public void CharacterBtn()
    {
        GameManager.Instance.LoadScene("Character", 0.5f);
    }

    public void SettingBtn()
    {
        // Animator.Play is given the clip names, so the animator states must be named exactly like
        // these clips.
        servicesAnim.Play(servicesBtns_Hide.name);
        settingAnim.Play(settingBtns_Show.name);
    }

    public void ToggleSound()
    {
        SoundManager.Instance.ToggleMute();
    }

    public void ToggleMusic()
    {
        SoundManager.Instance.ToggleMusic();
    }

    public void RateAppBtn()
    {
        Application.OpenURL(ShareManager.Instance.AppUrl);
    }

    public void FacebookBtn()
    {
        FacebookManager.Instance.FacebookShare();
    }

    public void BackBtn()
    {
        settingAnim.Play(settingBtns_Hide.name);
        servicesAnim.Play(servicesBtns_Show.name);
    }

    public void DailyRewardBtn()
    {
        // The next reward time is reset first, so CanRewardNow reports false from the next Update
        // on and the button becomes non-interactable.
        DailyRewardManager.Instance.ResetNextRewardTime();
        StartReward(0.5f, DailyRewardManager.Instance.GetRandomReward());
    }

    public void FreeCoinsBtn()
    {
        // The button is hidden before the ad is requested; ShowGameOverUI decides again whether it
        // appears on the next game over.
        freeCoinsBtn.SetActive(false);
        AdManager.Instance.ShowRewardedVideoAd();
    }

    public void ReviveBtn()
    {
        // Hiding the panel makes ReviveCountDown exit at its activeInHierarchy check without
        // calling GameOver.
        reviveUI.SetActive(false);
        AdManager.Instance.ShowRewardedVideoAd();
    }

    public void SkipBtn()
    {
        reviveUI.SetActive(false);
        // The panel is hidden first for the same reason, so the running countdown exits instead of
        // calling GameOver a second time.
        GameManager.Instance.GameOver();
    }

    private void UpdateMuteButtons()
    {
        if (SoundManager.Instance.IsMuted())
        {
            soundOnBtn.gameObject.SetActive(false);
            soundOffBtn.gameObject.SetActive(true);
        }
        else
        {
            soundOnBtn.gameObject.SetActive(true);
            soundOffBtn.gameObject.SetActive(false);
        }
    }

    private void UpdateMusicButtons()
    {
        if (SoundManager.Instance.IsMusicOff())
        {
            musicOffBtn.gameObject.SetActive(true);
            musicOnBtn.gameObject.SetActive(false);
        }
        else
        {
            musicOffBtn.gameObject.SetActive(false);
            musicOnBtn.gameObject.SetActive(true);
        }
    }

    IEnumerator ShowGameOverUI(float delay)
    {
        yield return new WaitForSeconds(delay);

        gameplayUI.SetActive(false);
        gameOverUI.SetActive(true);

        gameNameTxt.gameObject.SetActive(false);
        bestScoreTxt.gameObject.SetActive(true);
        playBtn.SetActive(false);
        restartBtn.SetActive(true);
        // Shown only if a rewarded ad is ready at the moment the panel opens; it is not rechecked
        // later.
        freeCoinsBtn.SetActive(AdManager.Instance.IsRewardedVideoAdReady());
        dailyRewardBtn.gameObject.SetActive(true);
        shareBtn.SetActive(true);
        shareImage.gameObject.SetActive(true);
        shareImage.texture = GameManager.Instance.LoadedScrenshot();
    }

    IEnumerator ShowReviveUI(float delay)
    {
        yield return new WaitForSeconds(delay);

        reviveUI.SetActive(true);
        StartCoroutine(ReviveCountDown());
    }

    IEnumerator ReviveCountDown()
    {
        float t = 0;
        // The cover fill goes from 1 to 0 over ReviveWaitTime. With a 4 s wait, the fill is 0.5
        // after 2 s.
        while (t < GameManager.Instance.ReviveWaitTime)
        {
            if (!reviveUI.activeInHierarchy)
            {
                yield break;
            }
            t += Time.deltaTime;
            float factor = t / GameManager.Instance.ReviveWaitTime;
            reviveCoverImg.fillAmount = Mathf.Lerp(1f, 0f, factor);

            yield return null;
        }

        // Reached only when time runs out while the panel is still visible.
        reviveUI.SetActive(false);
        GameManager.Instance.GameOver();
    }

    public void StartReward(float delay, int coins)
    {
        StartCoroutine(RewardingCoins(delay, coins));
    }

    private IEnumerator RewardingCoins(float delay, int coins)
    {
        yield return new WaitForSeconds(delay);

        rewardedCoinsControl.gameObject.SetActive(true);
        rewardedCoinsControl.StartReward(coins);
    }

    /// <summary>
    /// Zero, one and two light that many hearts. Any other value, including 3 or more or a negative
    /// count, lights all three.
    /// </summary>
    public void UpdateLifesUI(int lifeCount)
    {
        if (lifeCount == 0)
        {
            heart_0.transform.GetChild(0).gameObject.SetActive(false);
            heart_1.transform.GetChild(0).gameObject.SetActive(false);
            heart_2.transform.GetChild(0).gameObject.SetActive(false);
        }
        else if (lifeCount == 1)
        {
            heart_0.transform.GetChild(0).gameObject.SetActive(true);
            heart_1.transform.GetChild(0).gameObject.SetActive(false);
            heart_2.transform.GetChild(0).gameObject.SetActive(false);
        }
        else if (lifeCount == 2)
        {
            heart_0.transform.GetChild(0).gameObject.SetActive(true);
            heart_1.transform.GetChild(0).gameObject.SetActive(true);
            heart_2.transform.GetChild(0).gameObject.SetActive(false);
        }
        else
        {
            heart_0.transform.GetChild(0).gameObject.SetActive(true);
            heart_1.transform.GetChild(0).gameObject.SetActive(true);
            heart_2.transform.GetChild(0).gameObject.SetActive(true);
        }
    }

    public void HandleMagnetTime(float time)
    {
        StartCoroutine(CoutingDownMagnetTime(time));
    }

    /// <summary>
    /// Each call starts its own coroutine; PlayerController.EnableMagnetMode calls it only while magnet
    /// mode is off, so one countdown runs on the image at a time.
    /// </summary>
    private IEnumerator CoutingDownMagnetTime(float time)
    {
        magnetTimeImg.gameObject.SetActive(true);

        float t = 0;
        while (t < time)
        {
            // When the player dies, the countdown stops early but still hides the image and resets
            // it.
            if (PlayerController.Instance.PlayerState == PlayerState.Die)
            {
                break;
            }

            t += Time.deltaTime;
            float factor = (t / time);
            // With a 10 s magnet, after 2.5 s the fill is 0.75.
            magnetTimeImg.fillAmount = Mathf.Lerp(1f, 0f, factor);

            yield return null;
        }

        magnetTimeImg.gameObject.SetActive(false);
        // The fill is reset to full so the next countdown starts from a full image.
        magnetTimeImg.fillAmount = 1;
    }
}
