/*
 * Delegate type for menu actions: it takes a player index as an int and returns the GameState to
 * use next.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using InsaneGame4.GameStates;

namespace InsaneGame4.Menu
{
    public delegate GameState MenuCallback(int playerIndex);
}
