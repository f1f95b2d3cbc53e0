/// <summary>
/// The kinds of item a stair can carry.
/// </summary>
public enum ItemType
{
    Coin,
    Bonus_Score,
    Heart,
    Magnet,
    Mystery_Box
}

/// <summary>
/// The five slots of a stair, from the centre out.
/// </summary>
public enum StairPosition
{
    CENTER,
    MIDDLE_LEFT,
    MIDDLE_RIGHT,
    CORNER_LEFT,
    CORNER_RIGHT
}

public enum AdType
{
    Admob
}

/// <summary>
/// The easing of a moving stair's slide.
/// </summary>
public enum LerpType
{
    Linear,
    EaseIn,
    EaseOut,
    EaseInOut
}
