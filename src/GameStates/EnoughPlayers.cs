/*
 * Internal set of player-count and readiness outcomes, with Enough as the final value.
 */
namespace InsaneGame4.GameStates
{
    enum EnoughPlayers { TooFewHumans, TooFewPlayers, OneAINeeded, TwoAINeeded, PlayersNotReady, Enough }
}
