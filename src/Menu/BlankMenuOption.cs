/*
 * Menu option with an empty label whose action does nothing and returns no new state, usable as
 * filler.
 */
using InsaneGame4.GameStates;

namespace InsaneGame4.Menu
{
    class BlankMenuOption : MenuOption
    {
        public BlankMenuOption()
            : base("", doNothing)
        {
        }

        public static GameState doNothing(int playerIndex)
        {
            return null;
        }
    }
}
