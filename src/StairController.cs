/*
 * Places obstacles, an optional bonus score and one item on five anchor slots of a stair segment,
 * and spawns each through GameManager as a child of this transform. listTransform holds the slots
 * still free: CreatingObjects refills it with all five and removes each slot it uses, and
 * FillCoins and FillObstacles later draw from what remains. isCreatingObjects is set while that
 * spawning runs over several frames. FillCoins and FillObstacles skip while it is set, and Moving
 * waits until it clears. A "Respawn"-tagged trigger detaches and hides the rendered children, asks
 * GameManager for the next stair, and then deactivates this stair. Move may start an endless
 * sideways slide between two x limits.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class StairController : MonoBehaviour
{
    /// <summary>
    /// Anchor children whose local positions serve as the five spawn slots.
    /// </summary>
    [SerializeField] Transform center;
    [SerializeField] Transform middleLeft;
    [SerializeField] Transform middleRight;
    [SerializeField] Transform connerLeft;
    [SerializeField] Transform connerRight;

    /// <summary>
    /// Copied from the anchors once in Start, so they keep the positions the anchors had on that
    /// first frame.
    /// </summary>
    public Vector3 Center { get; private set; }
    public Vector3 MiddleLeft { get; private set; }
    public Vector3 MiddleRight { get; private set; }
    public Vector3 ConnerLeft { get; private set; }
    public Vector3 ConnerRight { get; private set; }

    /// <summary>
    /// True from the first line of CreatingObjects until one frame after its last spawn.
    /// </summary>
    private bool isCreatingObjects;

    /// <summary>
    /// Slots not yet used. It is empty until CreateObjects first runs, and each placement removes
    /// one slot, so a slot is never given two objects.
    /// </summary>
    private List<Transform> listTransform = new List<Transform>();

    // Use this for initialization
    void Start()
    {
        Center = center.localPosition;
        MiddleLeft = middleLeft.localPosition;
        MiddleRight = middleRight.localPosition;
        ConnerLeft = connerLeft.localPosition;
        ConnerRight = connerRight.localPosition;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Respawn"))
        {
            StartCoroutine(DisableObject());
        }
    }

    private IEnumerator DisableObject()
    {
        // GetComponentsInChildren also returns disabled children only if asked, so only active
        // renderers are collected here.
        var listChild = GetComponentsInChildren<MeshRenderer>().ToList();
        for (int i = 0; i < listChild.Count; i++)
        {
            // Unparenting before hiding means these objects no longer follow this transform once
            // the stair is moved or disabled.
            listChild[i].transform.SetParent(null);
            listChild[i].gameObject.SetActive(false);
        }

        // The next stair is requested in the same frame. This stair deactivates one frame later,
        // and that also stops any Moving coroutine still running on it.
        GameManager.Instance.CreateNextStair();

        yield return null;
        this.gameObject.SetActive(false);
    }

    public void CreateObjects(int obstacleNumber, bool createDoubleScoreObject, ItemType itemToCreate)
    {
        StartCoroutine(CreatingObjects(obstacleNumber, createDoubleScoreObject, itemToCreate));
    }

    private IEnumerator CreatingObjects(int obstacleNumber, bool createDoubleScoreObject, ItemType itemToCreate)
    {
        isCreatingObjects = true;
        // The list is rebuilt on every call, so slots removed by an earlier fill do not carry
        // over.
        listTransform.Clear();
        listTransform.Add(center);
        listTransform.Add(middleLeft);
        listTransform.Add(middleRight);
        listTransform.Add(connerLeft);
        listTransform.Add(connerRight);

        // Each pass removes one slot, so at most five obstacles fit. Fewer fit when a bonus score
        // or an item must also find a slot, because indexing an empty list throws.
        for (int i = 0; i < obstacleNumber; i++)
        {
            var index = Random.Range(0, listTransform.Count);
            GameManager.Instance.CreateObstacle(listTransform[index].localPosition, transform);
            listTransform.Remove(listTransform[index]);

            // Yielding after each spawn spreads the obstacles over successive frames, one per
            // frame.
            yield return null;
        }

        if (createDoubleScoreObject)
        {
            // The bonus-score slot is taken out of listTransform like any other, so no later item
            // or fill lands on it.
            var index = Random.Range(0, listTransform.Count);
            GameManager.Instance.CreateBonusScore(listTransform[index].localPosition, transform);
            listTransform.Remove(listTransform[index]);

            yield return null;
        }

        // The index is drawn before the type checks. For an ItemType other than the four handled
        // here, nothing is spawned and the slot stays free for later fills.
        int itemIndex = Random.Range(0, listTransform.Count);
        if (itemToCreate == ItemType.Coin)
        {
            GameManager.Instance.CreateCoin(listTransform[itemIndex].localPosition, transform);

            listTransform.Remove(listTransform[itemIndex]);
        }  
        else if (itemToCreate == ItemType.Heart)
        {
            // Hearts, magnets and mystery boxes sit 0.2 units above the slot; for a slot at local
            // (1, 0, 0) the item goes to (1, 0.2, 0). Coins use the slot height unchanged.
            Vector3 pos = listTransform[itemIndex].localPosition + (Vector3.up * 0.2f);
            GameManager.Instance.CreateHeart(pos, transform);

            listTransform.Remove(listTransform[itemIndex]);
        }
        else if (itemToCreate == ItemType.Magnet)
        {
            Vector3 pos = listTransform[itemIndex].localPosition + (Vector3.up * 0.2f);
            GameManager.Instance.CreateMagnet(pos, transform);

            listTransform.Remove(listTransform[itemIndex]);
        }
        else if (itemToCreate == ItemType.Mystery_Box)
        {
            Vector3 pos = listTransform[itemIndex].localPosition + (Vector3.up * 0.2f);
            GameManager.Instance.CreateMysteryBox(pos, transform);

            listTransform.Remove(listTransform[itemIndex]);
        }

        yield return null;
        // Cleared only after the final yield, so a fill requested in the same frame as the last
        // spawn is still skipped.
        isCreatingObjects = false;
    }

    /// <summary>
    /// Uses Vector3.Equals, which compares each component exactly, so only an obstacle sitting
    /// exactly on localPos matches. Only the first match explodes.
    /// </summary>
    public void RemoveObstacleAtPos(Vector3 localPos)
    {
        var obstacleControls = GetComponentsInChildren<ObstacleController>();
        foreach (var obstacleControl in obstacleControls)
        {
            if (obstacleControl.transform.localPosition.Equals(localPos))
            {
                obstacleControl.Explode();
                break;
            }
        }
    }

    /// <summary>
    /// Does nothing while spawning is in progress, while any coin child is still present, or when
    /// no free slot is left.
    /// </summary>
    public void FillCoins()
    {
        if (isCreatingObjects == false)
        {
            var itemsControl = GetComponentsInChildren<ItemController>();
            foreach (var itemControl in itemsControl)
            {
                if (itemControl.ItemType == ItemType.Coin)
                {
                    return;
                }
            }

            if (listTransform.Count > 0)
            {
                StartCoroutine(FillingCoins());
            }
        }
    }
    
    private IEnumerator FillingCoins()
    {
        // The explode effect is placed at the slot's world position, and the coin appears one
        // frame later at the same slot in local space.
        var index = Random.Range(0, listTransform.Count);
        
        var worldPos = listTransform[index].position;
        GameManager.Instance.CreateCoinExplodeEffect(worldPos);

        yield return null;
        GameManager.Instance.CreateCoin(listTransform[index].localPosition, transform);

        listTransform.Remove(listTransform[index]);
        yield return null;
    }

    /// <summary>
    /// Unlike FillCoins, this does not check first that free slots remain; FillingObstacles places
    /// nothing when fewer than two are left.
    /// </summary>
    public void FillObstacles()
    {
        if (isCreatingObjects == false)
        {
            StartCoroutine(FillingObstacles());
        }
    }

    private IEnumerator FillingObstacles()
    {
        // Get position of bonus score
        Vector3 bonusScorePos = Vector3.zero;
        var itemControls = GetComponentsInChildren<ItemController>();
        foreach (var itemControl in itemControls)
        {
            // Only the first bonus-score child found is used.
            if (itemControl.ItemType == ItemType.Bonus_Score)
            {
                bonusScorePos = itemControl.transform.localPosition;
                break;
            }
        }

        // Remove bonus score transform from listTransform
        for (int i = 0; i < listTransform.Count; i++)
        {
            // If no bonus-score child exists, bonusScorePos stays at zero, and the first free slot
            // at local (0, 0, 0), if there is one, is dropped instead.
            if (listTransform[i].localPosition.Equals(bonusScorePos))
            {
                listTransform.Remove(listTransform[i]);
                yield return null;
                break;
            }
        }

        // Starts at Count - 1 and is decremented before each spawn, so Count - 1 obstacles are
        // placed; e.g. with 4 free slots, 3 obstacles are added and 1 slot stays open.
        int count = listTransform.Count - 1;
        // With one free slot or none, count starts at zero or below and no obstacle is placed.
        while (count > 0)
        {
            count--;

            var index = Random.Range(0, listTransform.Count);
            // The world position feeds the effect and the local position feeds the obstacle,
            // because the obstacle is parented to this stair.
            var origin = listTransform[index].position;

            GameManager.Instance.CreateCubeExplodeEffect(origin);
            yield return null;

            GameManager.Instance.CreateObstacle(listTransform[index].localPosition, transform);
            listTransform.Remove(listTransform[index]);

            yield return null;
        }
    }

    public void Move(float frequency, float limitLeft, float limitRight,
    float speed, LerpType lerpType)
    {
        StartCoroutine(Moving(frequency, limitLeft, limitRight, speed, lerpType));
    }

    private IEnumerator Moving(float frequency, float limitLeft, 
        float limitRight, float speed, LerpType lerpType)
    {
        // frequency acts as a probability. At 0.3 roughly three calls in ten start moving, and at
        // 1 every call does. Otherwise the coroutine ends at once.
        if (Random.value <= frequency)
        {
            // Movement waits for spawning to finish, so no objects are still being placed while
            // the stair moves.
            while (this.isCreatingObjects)
            {
                yield return null;
            }

            float startX = this.transform.position.x;
            float endX = 0;

            // Move to left first
            if (Random.value <= 0.5f)
            {
                endX = limitLeft;
                // Duration is distance over speed. From x 0 to limitLeft -2 at speed 4 the move
                // takes 0.5 s. If startX is already left of the limit, the time is zero or
                // negative and this leg is skipped.
                var movingTime = (startX - endX) / speed;
                float t = 0;
                while (t < movingTime)
                {
                    t += Time.deltaTime;
                    var factor = EasyType.MatchedLerpType(lerpType, t / movingTime);
                    var pos = this.transform.position;
                    // Mathf.Lerp clamps its factor to 0..1, so the extra time added by t on the
                    // last frame does not push x past endX.
                    pos.x = Mathf.Lerp(startX, endX, factor);
                    this.transform.position = pos;

                    yield return null;
                }

                // Then move to right, forever
                while (true)
                {
                    var startPosition = this.transform.position;
                    startX = startPosition.x;
                    endX = limitRight;
                    movingTime = (endX - startX) / speed;
                    t = 0;
                    while (t < movingTime)
                    {
                        t += Time.deltaTime;
                        var factor = EasyType.MatchedLerpType(lerpType, t / movingTime);
                        var pos = this.transform.position;
                        pos.x = Mathf.Lerp(startX, endX, factor);
                        this.transform.position = pos;

                        yield return null;
                    }
                    // The return leg reuses the same movingTime with start and end swapped, so
                    // both directions take equal time.
                    t = 0;
                    while (t < movingTime)
                    {
                        t += Time.deltaTime;
                        var factor = EasyType.MatchedLerpType(lerpType, t / movingTime);
                        var pos = this.transform.position;
                        pos.x = Mathf.Lerp(endX, startX, factor);
                        this.transform.position = pos;

                        yield return null;
                    }
                }
            }
            else
            {
                // Mirror of the left-first branch: it goes to limitRight first, then swings
                // between the current x and limitLeft.
                endX = limitRight;
                var movingTime = (endX - startX) / speed;
                float t = 0;
                while (t < movingTime)
                {
                    t += Time.deltaTime;
                    var factor = EasyType.MatchedLerpType(lerpType, t / movingTime);
                    var pos = this.transform.position;
                    pos.x = Mathf.Lerp(startX, endX, factor);
                    this.transform.position = pos;

                    yield return null;
                }

                // Then move to left
                while (true)
                {
                    var startPosition = this.transform.position;
                    startX = startPosition.x;
                    endX = limitLeft;
                    movingTime = (startX - endX) / speed;
                    t = 0;
                    while (t < movingTime)
                    {
                        t += Time.deltaTime;
                        var factor = EasyType.MatchedLerpType(lerpType, t / movingTime);
                        var pos = this.transform.position;
                        pos.x = Mathf.Lerp(startX, endX, factor);
                        this.transform.position = pos;

                        yield return null;
                    }
                    t = 0;
                    while (t < movingTime)
                    {
                        t += Time.deltaTime;
                        var factor = EasyType.MatchedLerpType(lerpType, t / movingTime);
                        var pos = this.transform.position;
                        pos.x = Mathf.Lerp(endX, startX, factor);
                        this.transform.position = pos;

                        yield return null;
                    }
                }
            }
        }
    }
}
