/*
 * Builds and runs an endless climb of stairs for a Unity scene, and drives the game's state from
 * preparation through play, revive and game over. PrepareGame measures the first stair, lays a run
 * of empty stairs and then stocks stairs. Each later stair is placed one stair depth forward and
 * one stair height up, and gets obstacles, an item and possibly sideways motion based on the
 * current score. Stairs, items, text and particle effects come from per-kind pools, where an
 * object counts as free when it is inactive in the hierarchy. Mystery-box events run as coroutines
 * that sort their targets nearest-first, and a shared flag keeps a new event from starting while
 * one is still running.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DranoVel;

/// <summary>
/// Single scene-wide manager reached through Instance; other objects call its Create methods to
/// spawn pooled objects under their own transforms.
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Starts with an empty handler, so raising it from the GameState setter needs no null check
    /// even when nothing has subscribed.
    /// </summary>
    public static event Action<GameState> GameStateChanged = delegate { };

    /// <summary>
    /// Static, so it survives a scene reload. Once GameOver has set it, the next PrepareGame goes
    /// straight on into PlayingGame.
    /// </summary>
    public static bool isRestart = false;

    /// <summary>
    /// Palette for the water material. ChangingWaterColor needs at least one entry, because it
    /// indexes this array with Random.Range(0, Length).
    /// </summary>
    [SerializeField]
    private Color[] waterColors;
    /// <summary>
    /// Candidate item kinds for new stairs. The order matters, because CreateNextStair tries each
    /// unlocked entry in turn and keeps the first one whose roll succeeds.
    /// </summary>
    [SerializeField]
    private ItemData[] itemData;
    /// <summary>
    /// Rolled in array order by HandleMysteryBoxEvents, where the first entry whose frequency roll
    /// succeeds wins.
    /// </summary>
    [SerializeField]
    private EventData[] mysteryBoxEventData;
    /// <summary>
    /// Score bands for moving stairs. The first band whose [minScoreToCreate, maxScoreToCreate)
    /// holds the score is used, and each band needs a non-empty lerpType array.
    /// </summary>
    [SerializeField]
    private MovingStairData[] movingStairData;

    [Header("Gameplay References")]
    [SerializeField]
    private Material stairMaterial;
    [SerializeField]
    private Material waterMaterial;
    [SerializeField]
    private ParticleSystem coinExplodePrefab;
    [SerializeField]
    private ParticleSystem mysteryBoxExplodePrefab;
    [SerializeField]
    private ParticleSystem bonusScoreExplodePrefab;
    [SerializeField]
    private ParticleSystem heartExplodePrefab;
    [SerializeField]
    private ParticleSystem magnetExplodePrefab;
    [SerializeField]
    private ParticleSystem cubeExplodePrefab;
    /// <summary>
    /// Scene stair that the generated path starts from. Its renderer bounds set StairSize for every
    /// placement.
    /// </summary>
    [SerializeField]
    private Transform firstStair;
    [SerializeField]
    private GameObject stairPrefab;
    [SerializeField]
    private GameObject fadingStairPrefab;
    [SerializeField]
    private GameObject coinPrefab;
    [SerializeField]
    private GameObject mysteryBoxPrefab;
    [SerializeField]
    private GameObject bonusScorePrefab;
    [SerializeField]
    private GameObject heartPrefab;
    [SerializeField]
    private GameObject magnetPrefab;
    [SerializeField]
    private GameObject textMeshPrefab;
    /// <summary>
    /// GetObstacleControl picks one of these at random only when it instantiates, so a reused
    /// obstacle keeps the prefab it was created from.
    /// </summary>
    [SerializeField]
    private GameObject[] obstaclePrefabs;
    /// <summary>
    /// Upper bound on obstacles per new stair. PrepareGame resets it to minObstacleNumber, and
    /// IncreaseObstacleNumber raises it with the score.
    /// </summary>
    private int obstacleNumber = 0;

    /// <summary>
    /// True while a mystery-box coroutine is working. HandleMysteryBoxEvents ignores new boxes
    /// until it is cleared again.
    /// </summary>
    private bool isHandleMysteryBoxEvent = false;

    /// <summary>
    /// Starts as GameOver, so the first PrepareGame is a real change and raises GameStateChanged.
    /// </summary>
    private GameState gameState = GameState.GameOver;

    [Header("Gameplay Config")]
    [SerializeField]
    private float reviveWaitTime = 4.0f;
    [SerializeField]
    private int lifesAfterRevived = 1;
    /// <summary>
    /// Stairs laid with no obstacles right after the first stair, before any stocked stairs.
    /// </summary>
    [SerializeField]
    private int firstEmptyStairs = 5;
    [SerializeField]
    private int firstNormalStairs = 10;
    [SerializeField]
    private int minObstacleNumber = 1;
    [SerializeField]
    private int maxObstacleNumber = 3;
    /// <summary>
    /// Score step per extra obstacle. It must not be zero, because IncreaseObstacleNumber divides
    /// by it with integer division.
    /// </summary>
    [SerializeField]
    private int scoreToIncreaseObstacle = 150;
    [SerializeField]
    private float stairFadingTime = 1.0f;
    [SerializeField]
    private float stairScaleUpFactor = 3.0f;
    [SerializeField]
    private float textMeshMovingUpSpeed = 7.0f;
    [SerializeField]
    private float itemMovingSpeed = 7.0f;
    /// <summary>
    /// Seconds taken to fade from one water colour to the next.
    /// </summary>
    [SerializeField]
    private float waterColorLerpTime = 20.0f;

    /// <summary>
    /// Particle pools, one list per effect kind. An entry is free for reuse once PlayParticle has
    /// deactivated it.
    /// </summary>
    private List<ParticleSystem> listCoinExplode = new List<ParticleSystem>();
    private List<ParticleSystem> listMysteryBoxExplode = new List<ParticleSystem>();
    private List<ParticleSystem> listBonusScoreExplode = new List<ParticleSystem>();
    private List<ParticleSystem> listHeartExplode = new List<ParticleSystem>();
    private List<ParticleSystem> listMagnetExplode = new List<ParticleSystem>();
    private List<ParticleSystem> listCubeExplode = new List<ParticleSystem>();

    /// <summary>
    /// Pools for stairs, items, obstacles and floating text. Each list only grows; objects are
    /// deactivated rather than destroyed.
    /// </summary>
    private List<FadingStairController> listFadingStairControl = new List<FadingStairController>();
    private List<StairController> listStairControl = new List<StairController>();
    private List<ItemController> listCoinControl = new List<ItemController>();
    private List<ItemController> listBonusScoreControl = new List<ItemController>();
    private List<ItemController> listMysteryBoxControl = new List<ItemController>();
    private List<ItemController> listHeartControl = new List<ItemController>();
    private List<ItemController> listMagnetControl = new List<ItemController>();

    private List<ObstacleController> listObstacleControl = new List<ObstacleController>();
    private List<TextMeshController> listTextMeshControl = new List<TextMeshController>();

    /// <summary>
    /// World position for the next stair. Only PrepareGame resets it; every placement advances it
    /// by one stair depth along z and one stair height along y.
    /// </summary>
    private Vector3 nextStairPos = Vector3.zero;

    #region Properties

    /// <summary>
    /// Set in Awake. A second manager replaces the first one instead of being discarded.
    /// </summary>
    public static GameManager Instance { get; private set; }

    /// <summary>
    /// Subscribers are told only about real transitions, because assigning the current state again
    /// raises no event.
    /// </summary>
    public GameState GameState
    {
        get
        {
            return gameState;
        }
        private set
        {
            if (value != gameState)
            {
                gameState = value;
                GameStateChanged(gameState);
            }
        }
    }

    /// <summary>
    /// World-space bounds size of the first stair. It stays zero until PrepareGame has run, so
    /// stairs must not be placed before that.
    /// </summary>
    public Vector3 StairSize { get; private set; }

    /// <summary>
    /// This property and the next two are copied from the serialized fields in PrepareGame, so they
    /// read zero or false before that call.
    /// </summary>
    public float ReviveWaitTime { get; private set; }

    public float StairFadingTime { get; private set; }

    public int LifesAfterRevived { get; private set; }

    /// <summary>
    /// Cleared by PrepareGame and set by SetContinueGame.
    /// </summary>
    public bool IsRevived { get; private set; }

    #endregion

    /// <summary>
    /// The older manager's whole GameObject is destroyed at once. Its OnDestroy can then clear
    /// Instance, so Instance is assigned again after the destroy.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            DestroyImmediate(Instance.gameObject);
            Instance = this;
        }
    }

    /// <summary>
    /// Clears the static reference only if it still points here, so destroying a replaced manager
    /// does not erase its successor.
    /// </summary>
    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Caps the frame rate and lays out the opening stairs as soon as the scene starts.
    /// </summary>
    private void Start()
    {
        Application.targetFrameRate = 60;
        PrepareGame();

    }

    #region Gameplay

    /// <summary>
    /// Resets score and settings, measures the first stair and builds the opening path. Example: a
    /// first stair at (0,0,0) with size (2,0.5,1) puts the next stair at (0,0.5,1), then (0,1,2),
    /// and so on.
    /// </summary>
    public void PrepareGame()
    {
        GameState = GameState.Prepare;
        ScoreManager.Instance.Reset();
        StairSize = firstStair.GetComponent<Renderer>().bounds.size;
        nextStairPos = firstStair.position + Vector3.forward * StairSize.z + Vector3.up * StairSize.y;


        ReviveWaitTime = reviveWaitTime;
        StairFadingTime = stairFadingTime;

        obstacleNumber = minObstacleNumber;
        LifesAfterRevived = lifesAfterRevived;
        IsRevived = false;

        // Reads the selected character's stair mesh and material to give the stairs its look.
        var character = CharacterManager.Instance.characters[CharacterManager.Instance.SelectedIndex].GetComponent<CharacterInfo>();

        // Changes the prefab itself before the loops run, so stairs instantiated from now on get
        // the character's mesh and material.
        stairPrefab.GetComponent<MeshFilter>().mesh = character.stairMesh;
        stairPrefab.GetComponent<MeshRenderer>().material = character.material;

        firstStair.GetComponent<MeshFilter>().mesh = character.stairMesh;
        firstStair.GetComponent<MeshRenderer>().material = character.material;

        // The opening stairs get zero obstacles, so the player starts on a clear run. The
        // Bonus_Score argument is passed as the item type even here.
        for (int i = 0; i < firstEmptyStairs; i++)
        {
            var stair = GetStairControl();
            stair.gameObject.SetActive(true);
            stair.transform.position = nextStairPos;

            nextStairPos = stair.transform.position + Vector3.forward * StairSize.z + Vector3.up * StairSize.y;

            stair.CreateObjects(0, false, ItemType.Bonus_Score);
        }

        // CreateNextStair stocks these stairs using the score just reset, so only items unlocked
        // at that score can appear.
        for (int i = 0; i < firstNormalStairs; i++)
        {
            CreateNextStair();
        }
        
        // After a game over, the reloaded scene skips waiting in Prepare and starts play right
        // away.
        if (isRestart)
        {
            PlayingGame();
        }
            

    }

    /// <summary>
    /// Both coroutines loop only while the state is Playing. Each call after a revive therefore
    /// starts fresh copies instead of stacking onto running ones.
    /// </summary>
    public void PlayingGame()
    {
        GameState = GameState.Playing;
        StartBackgroundMusic(0.5f);
        StartCoroutine(IncreaseObstacleNumber());
        StartCoroutine(ChangingWaterColor());
    }

    public void Revive()
    {
        GameState = GameState.Revive;
        StopBackgroundMusic(0.5f);
    }

    /// <summary>
    /// Sets the static flag so the next PrepareGame, for example after a scene reload, starts play
    /// on its own.
    /// </summary>
    public void GameOver()
    {
        GameState = GameState.GameOver;
        StopBackgroundMusic(0.5f);

        isRestart = true;

    }

    /// <summary>
    /// Loads the scene after the delay through a coroutine on this manager.
    /// </summary>
    public void LoadScene(string sceneName, float delay)
    {
        StartCoroutine(LoadingScene(sceneName, delay));
    }

    private IEnumerator LoadingScene(string sceneName, float delay)
    {
        yield return new WaitForSeconds(delay);
        SceneManager.LoadScene(sceneName);
    }

    private void StartBackgroundMusic(float delay)
    {
        StartCoroutine(PlayBackgroundMusic(delay));
    }

    /// <summary>
    /// Music starts only after the delay, and only if the sound manager has a background clip.
    /// </summary>
    private IEnumerator PlayBackgroundMusic(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (SoundManager.Instance.background != null)
        {
            SoundManager.Instance.PlayMusic(SoundManager.Instance.background, true);
        }
    }

    private void StopBackgroundMusic(float delay)
    {
        StartCoroutine(PauseBackgroundMusic(delay));
    }

    private IEnumerator PauseBackgroundMusic(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (SoundManager.Instance.background != null)
        {
            SoundManager.Instance.StopMusic();
        }
    }

    #endregion

    #region Get Control

    /// <summary>
    /// Pool lookup used by every Get method below: return the first inactive entry, or else
    /// instantiate a new one, deactivate it and add it to the list. The caller must activate the
    /// result before the next request, or the same object is handed out twice. Because
    /// activeInHierarchy is checked, an object whose parent stair is inactive also counts as free.
    /// </summary>
    private StairController GetStairControl()
    {
        foreach (var i in listStairControl)
        {
            if (!i.gameObject.activeInHierarchy)
            {
                return i;
            }
        }

        var newStairControl = Instantiate(stairPrefab, Vector3.zero, Quaternion.identity).GetComponent<StairController>();
        newStairControl.gameObject.SetActive(false);

        listStairControl.Add(newStairControl);

        return newStairControl;
    }

    /// <summary>
    /// Same pooling as GetStairControl, except that a new obstacle comes from a randomly chosen
    /// prefab.
    /// </summary>
    private ObstacleController GetObstacleControl()
    {
        foreach (var i in listObstacleControl)
        {
            if (!i.gameObject.activeInHierarchy)
            {
                return i;
            }
        }

        var randomVal = UnityEngine.Random.Range(0, obstaclePrefabs.Length);
        var newObstacleControl = Instantiate(obstaclePrefabs[randomVal], Vector3.zero, Quaternion.identity).GetComponent<ObstacleController>();
        newObstacleControl.gameObject.SetActive(false);

        listObstacleControl.Add(newObstacleControl);

        return newObstacleControl;
    }

    private ItemController GetCoinControl()
    {

        foreach (var i in listCoinControl)
        {
            if (!i.gameObject.activeInHierarchy)
            {
                return i;
            }
        }

        var newCoinControl = Instantiate(coinPrefab, Vector3.zero, Quaternion.identity).GetComponent<ItemController>();
        newCoinControl.gameObject.SetActive(false);

        listCoinControl.Add(newCoinControl);

        return newCoinControl;
    }

    private ItemController GetBonusScoreControl()
    {

        foreach (var i in listBonusScoreControl)
        {
            if (!i.gameObject.activeInHierarchy)
            {
                return i;
            }
        }

        var newBonusScoreControl = Instantiate(bonusScorePrefab, Vector3.zero, Quaternion.identity).GetComponent<ItemController>();
        newBonusScoreControl.gameObject.SetActive(false);

        listBonusScoreControl.Add(newBonusScoreControl);

        return newBonusScoreControl;
    }

    private ItemController GetHeartControl()
    {

        foreach (var i in listHeartControl)
        {
            if (!i.gameObject.activeInHierarchy)
            {
                return i;
            }
        }

        var newHeartControl = Instantiate(heartPrefab, Vector3.zero, Quaternion.identity).GetComponent<ItemController>();
        newHeartControl.gameObject.SetActive(false);

        listHeartControl.Add(newHeartControl);

        return newHeartControl;
    }

    private ItemController GetMagnetControl()
    {

        foreach (var i in listMagnetControl)
        {
            if (!i.gameObject.activeInHierarchy)
            {
                return i;
            }
        }

        var newMagnetControl = Instantiate(magnetPrefab, Vector3.zero, Quaternion.identity).GetComponent<ItemController>();
        newMagnetControl.gameObject.SetActive(false);

        listMagnetControl.Add(newMagnetControl);

        return newMagnetControl;
    }

    private ItemController GetMysteryBoxControl()
    {

        foreach (var i in listMysteryBoxControl)
        {
            if (!i.gameObject.activeInHierarchy)
            {
                return i;
            }
        }

        var newMysteryBoxControl = Instantiate(mysteryBoxPrefab, Vector3.zero, Quaternion.identity).GetComponent<ItemController>();
        newMysteryBoxControl.gameObject.SetActive(false);

        listMysteryBoxControl.Add(newMysteryBoxControl);

        return newMysteryBoxControl;
    }

    private TextMeshController GetTextMeshControl()
    {

        foreach (var i in listTextMeshControl)
        {
            if (!i.gameObject.activeInHierarchy)
            {
                return i;
            }
        }

        var newTextMeshControl = Instantiate(textMeshPrefab, Vector3.zero, Quaternion.identity).GetComponent<TextMeshController>();
        newTextMeshControl.gameObject.SetActive(false);

        listTextMeshControl.Add(newTextMeshControl);

        return newTextMeshControl;
    }

    private FadingStairController GetFadingStairControl()
    {
        foreach (var i in listFadingStairControl)
        {
            if (!i.gameObject.activeInHierarchy)
            {
                return i;
            }
        }

        var newFadingStairControl = Instantiate(fadingStairPrefab, Vector3.zero, Quaternion.identity).GetComponent<FadingStairController>();
        newFadingStairControl.gameObject.SetActive(false);

        listFadingStairControl.Add(newFadingStairControl);

        return newFadingStairControl;
    }

    /// <summary>
    /// Particle pools follow the same pattern. PlayParticle deactivates each effect when it
    /// finishes, which returns it to its pool.
    /// </summary>
    private ParticleSystem GetCoinExplode()
    {
        foreach (var i in listCoinExplode)
        {
            if (!i.gameObject.activeInHierarchy)
            {
                return i;
            }
        }

        var newParticle = Instantiate(coinExplodePrefab, Vector3.zero, Quaternion.identity).GetComponent<ParticleSystem>();
        newParticle.gameObject.SetActive(false);

        listCoinExplode.Add(newParticle);

        return newParticle;
    }

    private ParticleSystem GetMysteryExplode()
    {
        foreach (var i in listMysteryBoxExplode)
        {
            if (!i.gameObject.activeInHierarchy)
            {
                return i;
            }
        }

        var newParticle = Instantiate(mysteryBoxExplodePrefab, Vector3.zero, Quaternion.identity).GetComponent<ParticleSystem>();
        newParticle.gameObject.SetActive(false);

        listMysteryBoxExplode.Add(newParticle);

        return newParticle;
    }

    private ParticleSystem GetBonusScoreExplode()
    {
        foreach (var i in listBonusScoreExplode)
        {
            if (!i.gameObject.activeInHierarchy)
            {
                return i;
            }
        }

        var newParticle = Instantiate(bonusScoreExplodePrefab, Vector3.zero, Quaternion.identity).GetComponent<ParticleSystem>();
        newParticle.gameObject.SetActive(false);

        listBonusScoreExplode.Add(newParticle);

        return newParticle;
    }

    private ParticleSystem GetHeartExplode()
    {
        foreach (var i in listHeartExplode)
        {
            if (!i.gameObject.activeInHierarchy)
            {
                return i;
            }
        }

        var newParticle = Instantiate(heartExplodePrefab, Vector3.zero, Quaternion.identity).GetComponent<ParticleSystem>();
        newParticle.gameObject.SetActive(false);

        listHeartExplode.Add(newParticle);

        return newParticle;
    }

    private ParticleSystem GetMagnetExplode()
    {
        foreach (var i in listMagnetExplode)
        {
            if (!i.gameObject.activeInHierarchy)
            {
                return i;
            }
        }

        var newParticle = Instantiate(magnetExplodePrefab, Vector3.zero, Quaternion.identity).GetComponent<ParticleSystem>();
        newParticle.gameObject.SetActive(false);

        listMagnetExplode.Add(newParticle);

        return newParticle;
    }

    private ParticleSystem GetCubeExplode()
    {
        foreach (var i in listCubeExplode)
        {
            if (!i.gameObject.activeInHierarchy)
            {
                return i;
            }
        }

        var newParticle = Instantiate(cubeExplodePrefab, Vector3.zero, Quaternion.identity).GetComponent<ParticleSystem>();
        newParticle.gameObject.SetActive(false);

        listCubeExplode.Add(newParticle);

        return newParticle;
    }

    #endregion

    #region Effects

    /// <summary>
    /// Recomputes the obstacle cap every frame as minObstacleNumber plus the number of whole
    /// scoreToIncreaseObstacle steps in the score, capped at maxObstacleNumber. Example: min 1,
    /// step 150, max 3 and score 320 give 1 + 2 = 3. A score of 500 gives 4, which is capped to 3.
    /// </summary>
    private IEnumerator IncreaseObstacleNumber()
    {
        while (gameState == GameState.Playing)
        {
            int divideTime = ScoreManager.Instance.Score / scoreToIncreaseObstacle;
            int originalObstacleNumber = minObstacleNumber;
            for (int i = 0; i < divideTime; i++)
            {
                originalObstacleNumber++;
            }

            obstacleNumber = originalObstacleNumber;
            if (obstacleNumber >= maxObstacleNumber)
            {
                obstacleNumber = maxObstacleNumber;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Fades the water material toward a random palette colour over waterColorLerpTime seconds,
    /// then picks another one. When there is more than one colour, the pick is never the same index
    /// as the previous pick. Since previousIndex starts at 0, the first fade also avoids index 0.
    /// </summary>
    private IEnumerator ChangingWaterColor()
    {
        int previousIndex = 0;
        while (gameState == GameState.Playing)
        {
            int newIndex = UnityEngine.Random.Range(0, waterColors.Length);
            while (newIndex == previousIndex && waterColors.Length > 1)
            {
                newIndex = UnityEngine.Random.Range(0, waterColors.Length);
            }

            previousIndex = newIndex;
            // Fades from the material's current colour rather than from the palette entry, so a
            // stopped fade resumes smoothly from wherever it was left.
            Color startColor = waterMaterial.color;
            Color endColor = waterColors[newIndex];
            float t = 0.0f;
            // The state is checked every frame, so a fade ends as soon as play stops; after a revive
            // only the loop that PlayingGame starts again writes the colour.
            while (t < waterColorLerpTime && gameState == GameState.Playing)
            {
                t += Time.deltaTime;
                // The factor can pass 1 on the last frame; Color.Lerp clamps it, so the colour
                // ends exactly on the target.
                float factor = t / waterColorLerpTime;
                waterMaterial.color = Color.Lerp(startColor, endColor, factor);
                yield return null;
            }
        }
    }

    /// <summary>
    /// Plays the effect, then deactivates it after its start lifetime in seconds, which makes it
    /// available to its pool again.
    /// </summary>
    private IEnumerator PlayParticle(ParticleSystem par)
    {
        par.Play();

        yield return new WaitForSeconds(par.main.startLifetimeMultiplier);
        par.gameObject.SetActive(false);
    }

    /// <summary>
    /// Explodes every visible active obstacle one by one, nearest first. A selection sort on z
    /// moves the smallest remaining z into listResult on each pass, and each pass yields a frame.
    /// Obstacles that have dropped 10% below the bottom of the viewport are discarded along the
    /// way. The explosions are spaced 0.05 seconds apart.
    /// </summary>
    private IEnumerator DestroyingAllObstacles()
    {
        // Set before the first yield, and StartCoroutine runs the coroutine up to that yield at
        // once, so HandleMysteryBoxEvents sees the flag as soon as it returns.
        isHandleMysteryBoxEvent = true;
        var listResult = new List<ObstacleController>();
        var activeObstacles = new List<ObstacleController>();

        foreach (var i in listObstacleControl)
        {
            if (i.gameObject.activeInHierarchy)
            {
                activeObstacles.Add(i);
            }
        }

        // What is out of reach is dropped before the search, which never checks its first entry.
        activeObstacles.RemoveAll(obstacle => Camera.main.WorldToViewportPoint(obstacle.transform.position).y <= -0.1f);

        while (activeObstacles.Count > 0)
        {
            int index = 0;
            float minDistance = activeObstacles[index].transform.position.z;

            for (int i = 1; i < activeObstacles.Count; i++)
            {
                // Converting to Vector2 drops the depth and keeps the viewport x and y, where y
                // below 0 means below the bottom edge of the screen.
                Vector2 viewportPos = Camera.main.WorldToViewportPoint(activeObstacles[i].transform.position);

                if (viewportPos.y <= -0.1f)
                {
                    activeObstacles.Remove(activeObstacles[i]);
                    // Stepping back keeps the loop from skipping the entry that moved into the
                    // removed slot.
                    i--;
                    yield return null;
                }
                else if (activeObstacles[i].transform.position.z < minDistance)
                {
                    minDistance = activeObstacles[i].transform.position.z;
                    index = i;
                }
            }

            listResult.Add(activeObstacles[index]);
            activeObstacles.Remove(activeObstacles[index]);
            yield return null;
        }

        for (int i = 0; i < listResult.Count; i++)
        {
            listResult[i].Explode();
            yield return new WaitForSeconds(0.05f);
        }
        isHandleMysteryBoxEvent = false;
    }

    /// <summary>
    /// Same nearest-first sorting and visibility filter as DestroyingAllObstacles, applied to
    /// active coins. Each coin is then collected through ExplodeCoin, 0.05 seconds apart.
    /// </summary>
    private IEnumerator CollectingAllCoins()
    {
        isHandleMysteryBoxEvent = true;
        var listResult = new List<ItemController>();
        var activeCoins = new List<ItemController>();

        foreach (var i in listCoinControl)
        {
            if (i.gameObject.activeInHierarchy)
            {
                activeCoins.Add(i);
            }
        }

        activeCoins.RemoveAll(coin => Camera.main.WorldToViewportPoint(coin.transform.position).y <= -0.1f);

        while (activeCoins.Count > 0)
        {
            int index = 0;
            float minDistance = activeCoins[index].transform.position.z;

            for (int i = 1; i < activeCoins.Count; i++)
            {
                Vector2 viewportPos = Camera.main.WorldToViewportPoint(activeCoins[i].transform.position);

                if (viewportPos.y <= -0.1f)
                {
                    activeCoins.Remove(activeCoins[i]);
                    i--;
                    yield return null;
                }
                else if (activeCoins[i].transform.position.z < minDistance)
                {
                    minDistance = activeCoins[i].transform.position.z;
                    index = i;
                }
            }

            listResult.Add(activeCoins[index]);
            activeCoins.Remove(activeCoins[index]);
            yield return null;
        }

        for (int i = 0; i < listResult.Count; i++)
        {
            listResult[i].ExplodeCoin();
            yield return new WaitForSeconds(0.05f);
        }
        isHandleMysteryBoxEvent = false;
    }

    /// <summary>
    /// Moves active items of one kind that are more than one stair depth ahead of the player into a
    /// single lane, nearest first. Coin and Bonus_Score choose their own pools; any other type uses
    /// the mystery boxes.
    /// </summary>
    private IEnumerator FixingPositionForItem(ItemType itemType)
    {
        isHandleMysteryBoxEvent = true;
        var listResult = new List<ItemController>();
        var activeItems = new List<ItemController>();

        if (itemType == ItemType.Bonus_Score)
        {
            foreach (var i in listBonusScoreControl)
            {
                if (i.gameObject.activeInHierarchy)
                {
                    activeItems.Add(i);
                }
            }
        }
        else if (itemType == ItemType.Coin)
        {
            foreach (var i in listCoinControl)
            {
                if (i.gameObject.activeInHierarchy)
                {
                    activeItems.Add(i);
                }
            }
        }
        else
        {
            foreach (var i in listMysteryBoxControl)
            {
                if (i.gameObject.activeInHierarchy)
                {
                    activeItems.Add(i);
                }
            }
        }

        // Example: with the player at z = 10 and a stair depth of 1, items at z of 11 or less are
        // left alone.
        activeItems.RemoveAll(item => item.transform.position.z <= PlayerController.Instance.transform.position.z + StairSize.z);

        while (activeItems.Count > 0)
        {
            int index = 0;
            float minDistance = activeItems[index].transform.position.z;

            for (int i = 1; i < activeItems.Count; i++)
            {
                float itemPos = activeItems[i].transform.position.z;
                if (itemPos <= PlayerController.Instance.transform.position.z + StairSize.z)
                {
                    activeItems.Remove(activeItems[i]);
                    i--;
                    yield return null;
                }
                else if (activeItems[i].transform.position.z < minDistance)
                {
                    minDistance = activeItems[i].transform.position.z;
                    index = i;
                }
            }

            listResult.Add(activeItems[index]);
            activeItems.Remove(activeItems[index]);
            yield return null;
        }

        List<StairPosition> listPosName = new List<StairPosition>();
        listPosName.Add(StairPosition.CENTER);
        listPosName.Add(StairPosition.MIDDLE_RIGHT);
        listPosName.Add(StairPosition.MIDDLE_LEFT);
        listPosName.Add(StairPosition.CORNER_LEFT);
        listPosName.Add(StairPosition.CORNER_RIGHT);

        // One lane is drawn for the whole batch, so every moved item lines up on the same
        // StairPosition.
        int posNameIndex = UnityEngine.Random.Range(0, listPosName.Count);

        for (int i = 0; i < listResult.Count; i++)
        {
            // Items collected or recycled while the list was being sorted are skipped rather than
            // moved.
            if (listResult[i].gameObject.activeInHierarchy)
            {
                listResult[i].MoveToPosition(itemMovingSpeed, listPosName[posNameIndex]);
                yield return new WaitForSeconds(0.03f);
            }
        }

        isHandleMysteryBoxEvent = false;
    }

    /// <summary>
    /// Fills stairs more than one stair depth ahead of the player with coins, nearest first, 0.03
    /// seconds apart. It uses the same selection sort and player-relative cutoff as
    /// FixingPositionForItem.
    /// </summary>
    private IEnumerator FillingCoins()
    {
        isHandleMysteryBoxEvent = true;
        var listResult = new List<StairController>();
        var activeStairs = new List<StairController>();

        foreach (var i in listStairControl)
        {
            if (i.gameObject.activeInHierarchy)
            {
                activeStairs.Add(i);
            }
        }

        activeStairs.RemoveAll(stair => stair.transform.position.z <= PlayerController.Instance.transform.position.z + StairSize.z);

        while (activeStairs.Count > 0)
        {
            int index = 0;
            float minDistance = activeStairs[index].transform.position.z;

            for (int i = 1; i < activeStairs.Count; i++)
            {
                float stairPos = activeStairs[i].transform.position.z;
                if (stairPos <= PlayerController.Instance.transform.position.z + StairSize.z)
                {
                    activeStairs.Remove(activeStairs[i]);
                    i--;
                    yield return null;
                }
                else if (activeStairs[i].transform.position.z < minDistance)
                {
                    minDistance = activeStairs[i].transform.position.z;
                    index = i;
                }
            }

            listResult.Add(activeStairs[index]);
            activeStairs.Remove(activeStairs[index]);
            yield return null;
        }

        for (int i = 0; i < listResult.Count; i++)
        {
            listResult[i].FillCoins();
            yield return new WaitForSeconds(0.03f);
        }
        isHandleMysteryBoxEvent = false;
    }

    /// <summary>
    /// Like FillingCoins, but the cutoff is two stair depths, so the two nearest stairs ahead of
    /// the player keep their current contents.
    /// </summary>
    private IEnumerator FillingObstacles()
    {
        isHandleMysteryBoxEvent = true;
        var listResult = new List<StairController>();
        var activeStairs = new List<StairController>();

        foreach (var i in listStairControl)
        {
            if (i.gameObject.activeInHierarchy)
            {
                activeStairs.Add(i);
            }
        }

        activeStairs.RemoveAll(stair => stair.transform.position.z <= PlayerController.Instance.transform.position.z + StairSize.z * 2);

        while (activeStairs.Count > 0)
        {
            int index = 0;
            float minDistance = activeStairs[index].transform.position.z;

            for (int i = 1; i < activeStairs.Count; i++)
            {
                float stairPos = activeStairs[i].transform.position.z;
                if (stairPos <= PlayerController.Instance.transform.position.z + StairSize.z * 2)
                {
                    activeStairs.Remove(activeStairs[i]);
                    i--;
                    yield return null;
                }
                else if (activeStairs[i].transform.position.z < minDistance)
                {
                    minDistance = activeStairs[i].transform.position.z;
                    index = i;
                }
            }

            listResult.Add(activeStairs[index]);
            activeStairs.Remove(activeStairs[index]);
            yield return null;
        }

        for (int i = 0; i < listResult.Count; i++)
        {
            listResult[i].FillObstacles();
            yield return new WaitForSeconds(0.03f);
        }
        isHandleMysteryBoxEvent = false;
    }

    #endregion

    #region Share Screenshot

    /// <summary>
    /// Reads the screenshot file saved at ShareManager's path. File.ReadAllBytes throws if the file
    /// is missing.
    /// </summary>
    public Texture LoadedScrenshot()
    {
        byte[] bytes = File.ReadAllBytes(ShareManager.Instance.ScreenshotPath);

        Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false); //texture bien thu da load len
        // LoadImage replaces the texture's contents and size with the decoded image, so the screen
        // size passed above is only a starting size.
        texture.LoadImage(bytes); //doc hinh tu bytes 

        return texture;
    }

    #endregion

    #region Creator

    /// <summary>
    /// Marks the run as revived and resumes play, which starts new difficulty and water-colour
    /// coroutines.
    /// </summary>
    public void SetContinueGame()
    {
        IsRevived = true;
        PlayingGame();
    }

    /// <summary>
    /// Places the next pooled stair at nextStairPos, advances that position by one step, and
    /// chooses its contents from the current score.
    /// </summary>
    public void CreateNextStair()
    {
        var stairControl = GetStairControl();
        stairControl.gameObject.SetActive(true);
        stairControl.transform.position = nextStairPos;

        nextStairPos = stairControl.transform.position + Vector3.forward * StairSize.z + Vector3.up * StairSize.y;

        // Only item kinds whose scoreToCreate the score has reached can appear.
        var listAllowedType = new List<ItemData>();
        foreach (var i in itemData)
        {
            if (ScoreManager.Instance.Score >= i.scoreToCreate)
            {
                listAllowedType.Add(i);
            }
        }

        // Each allowed kind gets its own roll, in array order, and the first success wins. If no
        // roll succeeds, the stair gets Bonus_Score. Example: with frequencies 0.3 and 0.5, the
        // first kind comes up 30% of the time, the second 0.7 × 0.5 = 35%, and Bonus_Score 35%.
        ItemType randomItemType = ItemType.Bonus_Score;
        for (int i = 0; i < listAllowedType.Count; i++)
        {
            float randFre = UnityEngine.Random.value;
            if (randFre <= listAllowedType[i].frequency)
            {
                randomItemType = listAllowedType[i].itemType;
                break;
            }
        }

        // The integer Random.Range excludes its upper bound, so the obstacle count falls between 0
        // and obstacleNumber inclusive.
        stairControl.CreateObjects(UnityEngine.Random.Range(0, obstacleNumber + 1), true, randomItemType);

        int currentScore = ScoreManager.Instance.Score;

        // Only the first band that contains the score makes the stair move, with a random speed
        // and a random lerp type from that band. If no band matches, the stair stays still.
        foreach (var i in movingStairData)
        {
            if (currentScore >= i.minScoreToCreate && currentScore < i.maxScoreToCreate)
            {
                float speed = UnityEngine.Random.Range(i.minMovingSpeed, i.maxMovingSpeed);
                LerpType lerpType = i.lerpType[UnityEngine.Random.Range(0, i.lerpType.Length)];
                stairControl.Move(i.frequency, i.limitLeft, i.limitRight, speed, lerpType);
                break;
            }
        }
    }

    /// <summary>
    /// The parent is set before the local position, so the position is measured from the stair. The
    /// 45° yaw is set in world space.
    /// </summary>
    public void CreateObstacle(Vector3 localPos, Transform parent)
    {
        var obstacleControl = GetObstacleControl();
        obstacleControl.transform.SetParent(parent);
        obstacleControl.gameObject.SetActive(true);
        obstacleControl.transform.localPosition = localPos;
        obstacleControl.transform.eulerAngles = Vector3.up * 45.0f;

    }

    /// <summary>
    /// Item creators share one pattern: take from the pool, parent to the stair, activate, then
    /// place relative to that parent.
    /// </summary>
    public void CreateCoin(Vector3 localPos, Transform parent)
    {
        var coinControl = GetCoinControl();
        coinControl.transform.SetParent(parent);
        coinControl.gameObject.SetActive(true);
        coinControl.transform.localPosition = localPos;
    }

    public void CreateBonusScore(Vector3 localPos, Transform parent)
    {
        var bonusScoreControl = GetBonusScoreControl();
        bonusScoreControl.transform.SetParent(parent);
        bonusScoreControl.gameObject.SetActive(true);
        bonusScoreControl.transform.localPosition = localPos;
    }

    public void CreateMysteryBox(Vector3 localPos, Transform parent)
    {
        var mysteryBoxControl = GetMysteryBoxControl();
        mysteryBoxControl.transform.SetParent(parent);
        mysteryBoxControl.gameObject.SetActive(true);
        mysteryBoxControl.transform.localPosition = localPos;
    }

    public void CreateHeart(Vector3 localPos, Transform parent)
    {
        var heartControl = GetHeartControl();
        heartControl.transform.SetParent(parent);
        heartControl.gameObject.SetActive(true);
        heartControl.transform.localPosition = localPos;
    }

    public void CreateMagnet(Vector3 localPos, Transform parent)
    {
        var magnetControl = GetMagnetControl();
        magnetControl.transform.SetParent(parent);
        magnetControl.gameObject.SetActive(true);
        magnetControl.transform.localPosition = localPos;
    }

    /// <summary>
    /// Floating score text is placed in world space and left unparented, then told to rise at
    /// textMeshMovingUpSpeed.
    /// </summary>
    public void CreateTextMesh(Vector3 worldPos, int bonusScore)
    {
        var textMeshControl = GetTextMeshControl();
        textMeshControl.gameObject.SetActive(true);
        textMeshControl.transform.position = worldPos;
        textMeshControl.SetScoreAndMoveUp(bonusScore, textMeshMovingUpSpeed);
    }

    /// <summary>
    /// Drops a fading copy at a stair's world position and hands it the scale-up factor.
    /// </summary>
    public void CreateFadingStair(Vector3 worldPos)
    {
        var fadingStairControl = GetFadingStairControl();
        fadingStairControl.gameObject.SetActive(true);
        fadingStairControl.transform.position = worldPos;
        fadingStairControl.FadingGround(stairScaleUpFactor);
    }

    /// <summary>
    /// Effect creators activate a pooled particle system at the given world position and let
    /// PlayParticle return it to the pool.
    /// </summary>
    public void CreateCoinExplodeEffect(Vector3 worldPos)
    {
        var coinExplode = GetCoinExplode();
        coinExplode.gameObject.SetActive(true);
        coinExplode.transform.position = worldPos;
        StartCoroutine(PlayParticle(coinExplode));
    }

    public void CreateMysteryBoxExplodeEffect(Vector3 worldPos)
    {
        var mysteryBoxExplode = GetMysteryExplode();
        mysteryBoxExplode.gameObject.SetActive(true);
        mysteryBoxExplode.transform.position = worldPos;
        StartCoroutine(PlayParticle(mysteryBoxExplode));
    }

    public void CreateBonusScoreExplodeEffect(Vector3 worldPos)
    {
        var bonusScoreExplode = GetBonusScoreExplode();
        bonusScoreExplode.gameObject.SetActive(true);
        bonusScoreExplode.transform.position = worldPos;
        // Only the bonus-score burst is turned, with 270° about x; the other effects keep the
        // rotation they already have.
        bonusScoreExplode.transform.eulerAngles = new Vector3(270, 0, 0);
        StartCoroutine(PlayParticle(bonusScoreExplode));
    }

    public void CreateHeartExplodeEffect(Vector3 worldPos)
    {
        var heartExplode = GetHeartExplode();
        heartExplode.gameObject.SetActive(true);
        heartExplode.transform.position = worldPos;
        StartCoroutine(PlayParticle(heartExplode));
    }

    public void CreateMagnetExplodeEffect(Vector3 worldPos)
    {
        var magnetExplode = GetMagnetExplode();
        magnetExplode.gameObject.SetActive(true);
        magnetExplode.transform.position = worldPos;
        StartCoroutine(PlayParticle(magnetExplode));
    }

    public void CreateCubeExplodeEffect(Vector3 worldPos)
    {
        var cubeExplode = GetCubeExplode();
        cubeExplode.gameObject.SetActive(true);
        cubeExplode.transform.position = worldPos;
        StartCoroutine(PlayParticle(cubeExplode));
    }
    #endregion

    /// <summary>
    /// Ignored while a mystery-box coroutine is running. Otherwise it rolls each configured event
    /// in order and runs the first one that succeeds, then returns. A type with no branch below
    /// still ends the roll without doing anything. If no roll succeeds, coins or bonus-score items
    /// are lined up, with equal odds.
    /// </summary>
    public void HandleMysteryBoxEvents()
    {
        if (!isHandleMysteryBoxEvent)
        {
            for (int i = 0; i < mysteryBoxEventData.Length; i++)
            {
                float randomVal = UnityEngine.Random.value;
                if (randomVal <= mysteryBoxEventData[i].frequency)
                {
                    MysteryBoxEventType meType = mysteryBoxEventData[i].eventType;

                    if (meType == MysteryBoxEventType.Destroy_All_Obstacles)
                    {
                        StartCoroutine(DestroyingAllObstacles());
                    }
                    else if (meType == MysteryBoxEventType.Collect_All_Coins)
                    {
                        StartCoroutine(CollectingAllCoins());
                    }
                    else if (meType == MysteryBoxEventType.Fill_Coin)
                    {
                        StartCoroutine(FillingCoins());
                    }
                    else if (meType == MysteryBoxEventType.Fill_Obstacle)
                    {
                        StartCoroutine(FillingObstacles());
                    }
                    else if (meType == MysteryBoxEventType.Maximum_Player_Speed)
                    {
                        // Acts at once on the player and does not set the busy flag, so another
                        // box can start an event right away.
                        PlayerController.Instance.MinimumMovingPoints();
                    }
                    else if (meType == MysteryBoxEventType.Arrange_Item_In_Single_Line)
                    {
                        if (UnityEngine.Random.value <= 0.5f)
                        {
                            StartCoroutine(FixingPositionForItem(ItemType.Coin));
                        }
                        else
                        {
                            StartCoroutine(FixingPositionForItem(ItemType.Bonus_Score));
                        }
                    }

                    return;
                }
            }

            if (UnityEngine.Random.value <= 0.5f)
            {
                StartCoroutine(FixingPositionForItem(ItemType.Coin));
            }
            else
            {
                StartCoroutine(FixingPositionForItem(ItemType.Bonus_Score));
            }
        }
    }
}

/// <summary>
/// Game phases in the order they are reached: PrepareGame sets Prepare, PlayingGame sets Playing,
/// Revive pauses play, and GameOver ends the run.
/// </summary>
public enum GameState
{
    Playing,
    GameOver,
    Prepare,
    Revive
}
