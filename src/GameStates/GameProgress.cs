/*
 * Four game phases, from introducing players through to the game having ended.
 */
namespace InsaneGame4.GameStates
{
    public enum GameProgress { IntroducePlayers, Countdown, GameInProgress, GameEnded }
}
