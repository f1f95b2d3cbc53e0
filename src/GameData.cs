using System;

namespace DranoVel
{
    public enum MysteryBoxEventType
    {
        Destroy_All_Obstacles,
        Collect_All_Coins,
        Fill_Coin,
        Fill_Obstacle,
        Maximum_Player_Speed,
        Arrange_Item_In_Single_Line
    }

    /// <summary>
    /// An item type's chance on a new stair, from the score at which it unlocks.
    /// </summary>
    [Serializable]
    public class ItemData
    {
        public ItemType itemType;
        public float frequency;
        public int scoreToCreate;
    }

    /// <summary>
    /// A mystery box event's chance.
    /// </summary>
    [Serializable]
    public class EventData
    {
        public MysteryBoxEventType eventType;
        public float frequency;
    }

    /// <summary>
    /// Within a score band, a new stair slides between its limits with a speed and easing drawn from these.
    /// </summary>
    [Serializable]
    public class MovingStairData
    {
        public int minScoreToCreate;
        public int maxScoreToCreate;
        public float minMovingSpeed;
        public float maxMovingSpeed;
        public LerpType[] lerpType;
        public float frequency;
        public float limitLeft;
        public float limitRight;
    }
}
