/*
 * Drives the player ball: it hops forward one stair per Bezier arc, is steered by horizontal
 * drags, and counts lives and bonus streaks. A GameManager Playing state calls PlayerLiving, which
 * starts MovingForward and DecreaseMovingPoints. Each landing is checked by a downward raycast,
 * and a miss or the last lost life leads to PlayerDie, which picks revive or game over.
 * movingPoints sets hop speed and is shared by MovingForward, DecreaseMovingPoints and the
 * crazy-mode methods. Items reach this through the static Instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BeltezaGames;
using System;

public enum PlayerState
{
    Prepare,
    Living,
    Die
}

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Starts with an empty delegate so Invoke works without subscribers.
    /// </summary>
    public static event Action<PlayerState> PlayerStateChanged = delegate {};

    #region reference variables
    [Header("Player References")]
    [SerializeField] private Transform fakeShadow;
    [SerializeField] private Transform trail;

    private Renderer render;
    private MeshRenderer meshRender;
    #endregion

    #region config variables
    [Header("Player Config")]
    [SerializeField] private int maxMovingPoints = 32;
    [SerializeField] private int minMovingPoints = 18;
    /// <summary>
    /// Every full block of this many points removes movingPointsDecreaseAmount. With the defaults,
    /// score 450 gives 32 - 2*2 = 28, and the floor of 18 is reached at score 1400.
    /// </summary>
    [SerializeField] private int scoreToDecreaseMovingPoints = 200;
    [SerializeField] private int movingPointsDecreaseAmount = 2;
    [SerializeField] private float bouncingHeight = 6;
    [SerializeField] private float swipeSpeed = 12;
    [SerializeField] private float crazyModeTime = 5f;
    [SerializeField] private float flashingDelay = 0.05f;
    [SerializeField] private float magnetTime = 10f;
    [SerializeField] private Color flashingColor = Color.white;
    [SerializeField] private Color greyOutColor = Color.black;
    #endregion

    #region other variables
    private Vector3 velocity = Vector3.zero;
    private Vector3 lastPosition = Vector3.zero;
    /// <summary>
    /// Starts as Die, so the first change to Prepare in Start raises PlayerStateChanged.
    /// </summary>
    private PlayerState playerState = PlayerState.Die;
    private float firstX;
    private int playerLifes = 3;
    private int movingPoints;
    private int bonusScoreCount = 1;
    private bool isOnCrazyMode;
    private bool isBonusScore;
    private bool isFlashing;
    #endregion

    /// <summary>
    /// Get singleton.
    /// </summary>
    public static PlayerController Instance { get; private set; }

    /// <summary>
    /// Get/Set player state.
    /// </summary>
    public PlayerState PlayerState
    {
        get
        {
            return this.playerState;
        } 
        private set
        {
            // The event fires only on a real change of state.
            if(value != this.playerState)
            {
                this.playerState = value;
                PlayerStateChanged.Invoke(this.playerState);
            }
        }
    }

    /// <summary>
    /// Get/Set current stair position.
    /// </summary>
    /// <value>The current stair position.</value>
    public Vector3 CurrentStairPos { get; private set; }

    /// <summary>
    /// Get is on magnet mode.
    /// </summary>
    public bool IsOnMagnetMode { get; private set; }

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
        if(obj == GameState.Playing)
        {
            // Start moving forward.
            PlayerLiving();
        }
    }

    private void Awake()
    {
        if(Instance == null)
        {
            Instance = this;
        }
        else
        {
            // DestroyImmediate runs the old instance's OnDestroy, which clears Instance, so this
            // object is assigned afterwards.
            DestroyImmediate(Instance.gameObject);
            Instance = this;
        }
    }

    private void OnDestroy()
    {
        if(Instance == this)
            Instance = null;
    }

    private void Start()
    {
        PlayerPrepare();
    }

    private void Update()
    {
        if(playerState == PlayerState.Living)
        {
            if(Input.GetMouseButtonDown(0))
            {
                // Remembers the press point in viewport x (0 to 1 across the screen).
                firstX = Camera.main.ScreenToViewportPoint(Input.mousePosition).x;
            }
            else if(Input.GetMouseButton(0))
            {
                var secondX = Camera.main.ScreenToViewportPoint(Input.mousePosition).x;

                float difference = Mathf.Abs(Mathf.Abs(secondX) - Mathf.Abs(firstX));

                // Ignores drags smaller than half a percent of the screen width per frame.
                if(difference >= 0.005f)
                {
                    // Swiping to right.
                    if(secondX > firstX)
                    {
                        // Setting position.
                        Vector3 targetPos = transform.position + Vector3.right * swipeSpeed * Time.deltaTime;
                        // The step is swipeSpeed * deltaTime, eased by SmoothDamp with a 0.025 s
                        // smoothing time and the shared velocity.
                        transform.position = Vector3.SmoothDamp(transform.position, targetPos, ref velocity, 0.025f);
                    }
                    // Swiping to left.
                    else if(secondX < firstX)
                    {
                        // Setting position.
                        Vector3 targetPos = transform.position + Vector3.left * swipeSpeed * Time.deltaTime;
                        transform.position = Vector3.SmoothDamp(transform.position, targetPos, ref velocity, 0.025f);
                    }
                }

                // Comparing against last frame's x makes the steering follow the drag
                // incrementally rather than relative to the press point.
                firstX = secondX;
            }

            // Reset every frame so the shadow stays flat (90° about x) and the trail unrotated in
            // world space while the ball rolls.
            fakeShadow.eulerAngles = new Vector3(90, 0, 0);
            trail.eulerAngles = Vector3.zero;
        }
    }

    /// <summary>
    /// Prepare player.
    /// </summary>
    private void PlayerPrepare()
    {
        this.PlayerState = PlayerState.Prepare;
        playerState = PlayerState.Prepare;

        render = GetComponent<Renderer>();
        meshRender = GetComponent<MeshRenderer>();

        // Copies the mesh and material of the selected character's prefab onto the ball.
        var character = CharacterManager.Instance.characters[CharacterManager.Instance.SelectedIndex].GetComponent<CharacterInfo>();

        // Get character information.
        GetComponent<MeshFilter>().mesh = character.GetComponent<MeshFilter>().sharedMesh;
        meshRender.material = character.GetComponent<MeshRenderer>().sharedMaterial;

        // Resets to the slowest hop, full lives and no crazy mode for a new run.
        movingPoints = maxMovingPoints;
        playerLifes = 3;
        isOnCrazyMode = false;
    }

    /// <summary>
    /// Player living.
    /// </summary>
    private void PlayerLiving()
    {
        this.PlayerState = PlayerState.Living;
        playerState = PlayerState.Living;

        // On a revive, the parts hidden at death are shown again and the ball returns to x 0 at
        // the last landing point. Lives come from GameManager, and the flashing makes obstacles
        // harmless at first.
        if(GameManager.Instance.IsRevived)
        {
            fakeShadow.gameObject.SetActive(true);
            trail.gameObject.SetActive(true);
            meshRender.enabled = true;

            transform.position = new Vector3(0, lastPosition.y, lastPosition.z);
            playerLifes = GameManager.Instance.LifesAfterRevived;

            UIManager.Instance.UpdateLifesUI(playerLifes);

            StartCoroutine(FlashingPlayer());
        }

        StartCoroutine(MovingForward());
        StartCoroutine(DecreaseMovingPoints());

        UIManager.Instance.UpdateLifesUI(playerLifes);
    }

    /// <summary>
    /// Player die.
    /// </summary>
    private void PlayerDie()
    {
        this.PlayerState = PlayerState.Die;
        playerState = PlayerState.Die;

        // A revive is offered only once per run, and only when a rewarded ad is ready; every other
        // case ends the game.
        if(!GameManager.Instance.IsRevived)
        {
            // If ads are ready.
            if(AdManager.Instance.IsRewardedVideoAdReady())
            {
                // Star revive.
                GameManager.Instance.Revive();
            }
            else
            {
                GameManager.Instance.GameOver();
            }
        }
        else
        {
            GameManager.Instance.GameOver();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if(playerState == PlayerState.Living)
        {
            // Objects tagged "Finish" are treated as obstacles and must have an
            // ObstacleController.
            if(other.CompareTag("Finish"))
            {
                // While flashing, obstacle hits cost no life.
                if(!isFlashing)
                {
                    // Play sound.
                    SoundManager.Instance.PlaySound(SoundManager.Instance.obstacle, true);

                    playerLifes--;

                    UIManager.Instance.UpdateLifesUI(playerLifes);

                    other.GetComponent<ObstacleController>().Explode();

                    if(playerLifes == 0)
                    {
                        // Take a screenshot.
                        ShareManager.Instance.CreateScreenshot();

                        // Hide
                        fakeShadow.gameObject.SetActive(false);
                        trail.gameObject.SetActive(false);
                        meshRender.enabled = false; 

                        // Player die.
                        PlayerDie();
                    }
                    else
                    {
                        // A non-fatal hit starts the flashing period, which also serves as
                        // invulnerability.
                        StartCoroutine(FlashingPlayer());
                    }
                }
            }
            else if(other.CompareTag("BonusScore"))
            {
                // Tells the ResetBonusScoreCount check for this hop that a bonus was taken, so the
                // plain point and the streak reset are skipped.
                isBonusScore = true;

                // Incremented before scoring, so consecutive bonuses give 2, 3, 4 and so on, and
                // one normal hop resets the streak.
                bonusScoreCount++;

                // Add score.
                ScoreManager.Instance.AddScore(bonusScoreCount);

                GameManager.Instance.CreateTextMesh(transform.position, bonusScoreCount);
            }
        }
    }

    /// <summary>
    /// https://gamedev.stackexchange.com/questions/162008/move-an-object-through-quadratic-bezier-curve
    /// </summary>
    private Vector3 CalculateQuadraticBezierPoint(float t, Vector3 from, Vector3 middle, Vector3 to)
    {
        // Quadratic Bezier B(t) = (1-t)²P0 + 2(1-t)t·P1 + t²·P2. P0 is taken from
        // transform.position, which equals startPoint while MovingForward builds its list.
        return Mathf.Pow(1 - t, 2) * transform.position + 2 * (1 - t) * t * middle + Mathf.Pow(t, 2) * to;
    }

    private IEnumerator MovingForward()
    {
        List<Vector3> listPositions = new List<Vector3>();

        while(playerState == PlayerState.Living)
        {
            StartCoroutine(ResetBonusScoreCount());

            // Clear Array.
            listPositions.Clear();

            // Creatre moving points.
            Vector3 startPoint = transform.position;
            // One hop goes one stair forward and one stair up, and the top of the arc is
            // bouncingHeight above the midpoint.
            Vector3 endPoint = startPoint + Vector3.forward * GameManager.Instance.StairSize.z + Vector3.up * GameManager.Instance.StairSize.y;
            Vector3 midPoint = Vector3.Lerp(startPoint, endPoint, 0.5f) + Vector3.up * bouncingHeight;

            listPositions.Add(transform.position);
            // Samples t from 1/movingPoints to 1. With 32 points the list holds 33 positions, the
            // first being the current one.
            for(int i = 1; i <= movingPoints; i++)
            {
                var t = (float)i / movingPoints;
                listPositions.Add(CalculateQuadraticBezierPoint(t, startPoint, midPoint, endPoint));
            }

            // Calculate t angle.
            var tAngle = 180f / listPositions.Count;
            var startTime = Time.time;

            // Animation
            for(int i = 0; i < listPositions.Count; i++)
            {
                // Only y and z follow the arc; x is left to the swipe steering.
                transform.position = new Vector3(transform.position.x, listPositions[i].y, listPositions[i].z);
                transform.RotateAround(transform.position, Vector3.right, tAngle);

                yield return null;

                // A ball that died mid-hop stops here, so its landing is never checked.
                if(playerState != PlayerState.Living)
                {
                    yield break;
                }
            }

            // Set curent stair pos.
            Ray ray = new Ray(transform.position, Vector3.down);
            RaycastHit hit;

            // A stair must be within 2 units below the landing point, or the ball falls.
            if(Physics.Raycast(ray, out hit, 2))
            {
                CurrentStairPos = hit.transform.position;

                // Create fading stair effect.
                var fadingStairPos = CurrentStairPos + Vector3.up * 0.01f;
                // Placed 0.01 above the stair position.
                GameManager.Instance.CreateFadingStair(fadingStairPos);
            }
            else
            {
                // Play sound.
                SoundManager.Instance.PlaySound(SoundManager.Instance.fall, true);

                // Take a screenshot.
                ShareManager.Instance.CreateScreenshot();

                UIManager.Instance.UpdateLifesUI(0);

                PlayerDie();

                StartCoroutine(FallingDown());

                yield break;
            }

            // Saved after each successful landing; a revive restarts from here.
            lastPosition = trail.position;
        }
    }

    /// <summary>
    /// Player falling down.
    /// </summary>
    private IEnumerator FallingDown()
    {
        float time = 3f;

        // Sinks 5 units per second for at most 3 s, and stops early if the state leaves Die.
        while(playerState == PlayerState.Die)
        {
            transform.position += Vector3.down * 5f * Time.deltaTime;

            yield return null;

            time -= Time.deltaTime;

            if(time <= 0)
                break;
        }
    }

    /// <summary>
    /// Reset bonus score count.
    /// </summary>
    private IEnumerator ResetBonusScoreCount()
    {
        // Started at the beginning of every hop and checked one frame later, so a bonus hit from
        // the previous landing is already recorded.
        yield return null;
        if(!isBonusScore)
        {
            // Play sound.
            SoundManager.Instance.PlaySound(SoundManager.Instance.scored, true);

            bonusScoreCount = 1;
            ScoreManager.Instance.AddScore(1);
        }

        isBonusScore = false;
    }

    /// <summary>
    /// Decrese moving points based on score.
    /// </summary>
    private IEnumerator DecreaseMovingPoints()
    {
        // Recomputed every frame from the score. The loop waits while crazy mode holds
        // movingPoints at the minimum.
        while(playerState == PlayerState.Living)
        {
            int divideTime = ScoreManager.Instance.Score / scoreToDecreaseMovingPoints;
            int originalMovingPoints = maxMovingPoints;

            for(int i = 0; i < divideTime; i++)
            {
                originalMovingPoints -= movingPointsDecreaseAmount;
            }

            // Set movingPoints to originalMovingPoints.
            movingPoints = originalMovingPoints;

            // Clamped so the hop never gets faster than minMovingPoints.
            if(movingPoints <= minMovingPoints)
                movingPoints = minMovingPoints;

            yield return null;

            while(isOnCrazyMode)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Flashing player when collider with obstacles.
    /// </summary>
    private IEnumerator FlashingPlayer()
    {
        isFlashing = true;

        Color originalColor = render.material.color;

        float time = 1f;

        // Each pass lasts 2 * flashingDelay seconds but subtracts flashingDelay once. With 0.05
        // that is about 20 passes, roughly 2 s of flashing.
        while(time > 0)
        {
            if(playerState == PlayerState.Die)
                break;

            time -= flashingDelay;

            render.material.color = flashingColor;
            yield return new WaitForSeconds(flashingDelay);
            render.material.color = greyOutColor;   
            yield return new WaitForSeconds(flashingDelay);
        }

        // The colour read at the start is restored even when death ends the loop early.
        render.material.color = originalColor;

        isFlashing = false;
    }

    /// <summary>
    /// Wait and disable crazy mode.
    /// </summary>
    private IEnumerator WaitAndDisableCrazyMode(int currentMovingPoints)
    {
        float t = 0f;

        while(t < crazyModeTime)
        {
            t += Time.deltaTime;

            yield return null;

            if(playerState == PlayerState.Die)
                break;
        }

        // Puts back the value saved when crazy mode began; DecreaseMovingPoints then recomputes it
        // on its next pass.
        movingPoints = currentMovingPoints;
        isOnCrazyMode = false;
    }

    /// <summary>
    /// Wait and disable magnet mode.
    /// </summary>
    private IEnumerator WaitAndDisableMagnetMode()
    {
        // Coins check this flag in their homing coroutine.
        IsOnMagnetMode = true;

        yield return new WaitForSeconds(magnetTime);

        IsOnMagnetMode = false;
    }

    /// <summary>
    /// Increase player lifes.
    /// </summary>
    /// <param name="amount">Amount.</param>
    public void IncreasePlayerLifes(int amount)
    {
        playerLifes += amount;

        // Lives are capped at 3, so 3 + 1 stays 3.
        if(playerLifes >= 3)
            playerLifes = 3;

        UIManager.Instance.UpdateLifesUI(playerLifes);
    }

    /// <summary>
    /// Set minimum moving point.
    /// </summary>
    public void MinimumMovingPoints()
    {
        // Ignored while already active, so the saved movingPoints is not overwritten by the
        // minimum.
        if(!isOnCrazyMode)
        {
            var currentMovingPoints = movingPoints;

            movingPoints = minMovingPoints;
            isOnCrazyMode = true;

            StartCoroutine(WaitAndDisableCrazyMode(currentMovingPoints));
        }
    }

    /// <summary>
    /// Enable magnet mode.
    /// </summary>
    public void EnableMagnetMode()
    {
        // A second magnet while one is active does not extend or restart the timer.
        if(!IsOnMagnetMode)
        {
            StartCoroutine(WaitAndDisableMagnetMode());

            // Update magnet time UI.
            UIManager.Instance.HandleMagnetTime(magnetTime);
        }
    }
}
