/*
 * Internal set of steps before starting, such as adding one or two AI players.
 */
namespace InsaneGame4.GameStates
{
    enum ExtraWorkBeforeStarting { AddOneAI, AddTwoAI, MakePlayersReady, NoExtraWork }
}
