/*
 * Serializable settings that pair a game state, an ad type, a count and a delay, each with a
 * default value.
 */
using System;

[Serializable]
class ShowAdConfig
{
    public GameState GamestateForShowAd = GameState.GameOver;
    public AdType AdType = AdType.Admob;
    public int GameStateCountForShowAd = 2;
    public float ShowAdDelay = 1;
}
