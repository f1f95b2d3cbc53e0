/*
 * Runs one pickup on a stair: it spins, and a coin can home in on the player during magnet mode.
 * On contact with the "Player" tag, it calls SoundManager, GameManager, CoinManager and
 * PlayerController for its effect, then detaches and deactivates. MoveToPosition slides it to one
 * of the parent StairController's slot positions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BeltezaGames;
using System;

public class ItemController : MonoBehaviour
{
    private StairController stairControl;
    private float rotatingSpeed;
    /// <summary>
    /// Filled from the renderer bounds in Start; the half-height is added to effect positions so
    /// effects appear at the item's vertical middle.
    /// </summary>
    private Vector3 size = Vector3.zero;

    [Header("Item Config")]
    [SerializeField] private float minRotatingSpeed = 150f;
    [SerializeField] private float maxRotatingSpeed = 300f;

    [Header("Item References")]
    [SerializeField] private ItemType itemType = ItemType.Coin;

    /// <summary>
    /// Get item type.
    /// </summary>
    public ItemType ItemType { get; private set; }

    private void OnEnable()
    {
        // Picked fresh on every enable, for example 150 to 300 degrees per second with the
        // defaults.
        rotatingSpeed = UnityEngine.Random.Range(minRotatingSpeed, maxRotatingSpeed);
        // Only coins start the homing coroutine; deactivating the object stops it again.
        if(itemType == ItemType.Coin)
             StartCoroutine(MovingToPlayer());
    }

    private void Start()
    {
        size = GetComponent<Renderer>().bounds.size;
       
        ItemType = this.itemType;
    }

    private void Update()
    {
        // Bonus_Score items are the only type left unrotated; the rest spin about world up at
        // rotatingSpeed degrees per second.
        if(itemType != ItemType.Bonus_Score)
        transform.eulerAngles += Vector3.up * rotatingSpeed * Time.deltaTime;
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Player"))
        {
            // Computed once for every branch, but only the Coin path (through ExplodeCoin),
            // Bonus_Score and Mystery_Box use the offset; Heart and Magnet spawn their effects at
            // the raw position.
            Vector3 yOffset = Vector3.up * (size.y / 2);

            if(itemType == ItemType.Coin)
            {
                // Play sound.
                SoundManager.Instance.PlaySound(SoundManager.Instance.coin, true);

                ExplodeCoin();
            }
            else if(itemType == ItemType.Bonus_Score)
            {
                // Play sound.
                SoundManager.Instance.PlaySound(SoundManager.Instance.bonusScore, true);

                GameManager.Instance.CreateBonusScoreExplodeEffect(transform.position + yOffset);

                transform.SetParent(null);
                gameObject.SetActive(false);
            }
            else if(itemType == ItemType.Mystery_Box)
            {
                // Play sound.
                SoundManager.Instance.PlaySound(SoundManager.Instance.item, true);

                // Create mystery box explode effect.
                GameManager.Instance.CreateMysteryBoxExplodeEffect(transform.position + yOffset);

                // Handle mystery box.
                GameManager.Instance.HandleMysteryBoxEvents();

                transform.SetParent(null);
                gameObject.SetActive(false);
            }
            else if(itemType == ItemType.Heart)
            {
                // Play sound.
                SoundManager.Instance.PlaySound(SoundManager.Instance.item, true);

                GameManager.Instance.CreateHeartExplodeEffect(transform.position);

                // Increase player lifes
                PlayerController.Instance.IncreasePlayerLifes(1);

                transform.SetParent(null);
                gameObject.SetActive(false);
            }
            else if(itemType == ItemType.Magnet)
            {
                // Play sound.
                SoundManager.Instance.PlaySound(SoundManager.Instance.item, true);

                // Create magnet explode effect.
                GameManager.Instance.CreateMagnetExplodeEffect(transform.position);

                PlayerController.Instance.EnableMagnetMode();

                transform.SetParent(null);
                gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Explode coin and add extra coin for player.
    /// </summary>
    public void ExplodeCoin()
    {
        // Add coins.
        CoinManager.Instance.AddCoins(1);

        // Create coin explode effect.
        GameManager.Instance.CreateCoinExplodeEffect(transform.position + Vector3.up * (size.y / 2));

        // Detaching before deactivating means the item no longer moves with its stair, and the
        // coroutine checks at 171 see a null parent.
        transform.SetParent(null);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Move item to postion name.
    /// </summary>
    /// <param name="speed">Speed.</param>
    /// <param name="posName">Pos name.</param>
    public void MoveToPosition(float speed, StairPosition posName)
    {
        StartCoroutine(MovingToFixedLocalPosition(speed, posName));
    }

    /// <summary>
    /// Needs a StairController on the parent; an item with no parent does nothing.
    /// </summary>
    private IEnumerator MovingToFixedLocalPosition(float speed, StairPosition posName)
    {
        if(transform.parent == null)
            yield break;

        stairControl = transform.parent.GetComponent<StairController>();

        Vector3 startPos = transform.localPosition;
        Vector3 endPos = Vector3.zero;

        if(posName.Equals(StairPosition.CENTER))
            endPos = stairControl.Center;
        else if(posName.Equals(StairPosition.MIDDLE_LEFT))
            endPos = stairControl.MiddleLeft;
        else if(posName.Equals(StairPosition.MIDDLE_RIGHT))
            endPos = stairControl.MiddleRight;
        else if(posName.Equals(StairPosition.CORNER_LEFT))
            endPos = stairControl.ConnerLeft;
        else
            endPos = stairControl.ConnerRight;

        // The target slot is passed to RemoveObstacleAtPos before the slide starts.
        stairControl.RemoveObstacleAtPos(endPos);

        // Duration follows from distance over speed: 3 units at speed 6 gives 0.5 s. A zero
        // distance gives 0, so the loop is skipped.
        float movingTime = Vector3.Distance(startPos, endPos) / speed;
        float t = 0f;

        while(t < movingTime)
        {
            t += Time.deltaTime;
            // On the last frame the factor can pass 1; Vector3.Lerp clamps it, so the item ends
            // exactly on endPos.
            var factor = t / movingTime;
            transform.localPosition = Vector3.Lerp(startPos, endPos, factor);

            yield return null;

            // Stops the slide once the item has been detached, for example by collection or by
            // MovingToPlayer.
            if(transform.parent == null)
                yield break;
        }
    }

    /// <summary>
    /// Moving to player.
    /// </summary>
    private IEnumerator MovingToPlayer()
    {
        // Waits one frame before polling the player.
        yield return null;
        while(true)
        {
            if(PlayerController.Instance.IsOnMagnetMode)
            {
                // Only an item ahead of the player (larger z) and within 7 units is attracted.
                // With the item at z 20, the player at z 15 and the same x and y, the distance is
                // 5, so it breaks out.
                if(transform.position.z > PlayerController.Instance.transform.position.z)
                {
                    // If this item is close to player.
                    var distance = Vector3.Distance(transform.position, PlayerController.Instance.transform.position);
                    if(distance <= 7)
                        break;
                }
            }

            yield return null;
        }
     
        // Detached so it stops following the stair and moves freely in world space.
        transform.SetParent(null);

        // Never ends by itself; it moves 10 units per second toward the player until collection
        // deactivates the object, which stops the coroutine.
        while(true)
        {
            var direction = (PlayerController.Instance.transform.position - transform.position).normalized;
            transform.position += direction * 10 * Time.deltaTime;

            yield return null;
        }
    }
}
