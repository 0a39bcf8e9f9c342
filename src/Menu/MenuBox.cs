/*
 * A vertical menu of options inside a border, with one selected index driven by an Xbox
 * controller. layout must run after the options are added and before update, draw or destroy,
 * since it places the rows and creates the border. control reads one frame of input. A activates
 * the selected option and returns its resulting state, up and down move the selection with
 * wrap-around while skipping BlankMenuOption entries, and left and right change the selected
 * option's value. update ticks the transition timer, the border, the options and a sound cooldown,
 * and draw renders them while the timer allows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using InsaneGame4.ContentManagement;
using InsaneGame4.Transition;

namespace InsaneGame4.Menu
{
    public class MenuBox
    {
        private MenuBorder border;
        private List<MenuOption> menuOptions;
        /// <summary>
        /// The index starts at 0, but currentMenuOption stays null until setCurrentOption or a
        /// move, so A, left and right do nothing until then.
        /// </summary>
        private int currentMenuOptionIndex;
        private MenuOption currentMenuOption;
        private TransitionTimer transitionTimer;
        /// <summary>
        /// Seconds left before the invalid-change hit sound may play again; 0 means it can play
        /// now.
        /// </summary>
        private double invalidIncrementSoundTimer;
        private bool particlesDisabled;

        public bool ParticlesDisabled
        {
            get { return particlesDisabled; }
            set { particlesDisabled = value; }
        }
        
        public MenuBox()
        {
            menuOptions = new List<MenuOption>();
            transitionTimer = new TransitionTimer(0.4);
            currentMenuOptionIndex = 0;
            currentMenuOption = null;
            invalidIncrementSoundTimer = 0;
        }

        public void addOption(MenuOption option)
        {
            menuOptions.Add(option);
        }

        /// <summary>
        /// Returns null for an out-of-range index instead of throwing.
        /// </summary>
        public MenuOption getOption(int index)
        {
            if (index >= 0 && index < menuOptions.Count)
            {
                return menuOptions[index];
            }
            return null;
        }
        
        /// <summary>
        /// Example: take three options whose widest title is 200 and widest value is 100. They sit
        /// at topLeft plus (15, 30), (15, 80) and (15, 130), their values start 230 to the right of
        /// each option, and the border is 360 by 160.
        /// </summary>
        public void layout(Vector2 topLeft)
        {
            float leftPadding = 15;
            float verticalYGap = 30;
            float rowHeight = 50;

            float titleMaxWidth = 0;
            float valueMaxWidth = 0;
            bool hasValues = false;

            //Calc widths of titles and values
            for (int i = 0; i < menuOptions.Count; i++)
            {
                if (menuOptions[i].getTitleWidth() > titleMaxWidth)
                {
                    titleMaxWidth = menuOptions[i].getTitleWidth();
                }

                if (menuOptions[i].HasValue)
                {
                    hasValues = true;

                    if (menuOptions[i].getValueWidth() > valueMaxWidth)
                    {
                        valueMaxWidth = menuOptions[i].getValueWidth();
                    }
                }
            }

            // Without any value column, valueWidth and valueSpace stay 0, so the example above
            // would give a border 230 wide.
            float titleWidth = titleMaxWidth;
            float valueWidth = 0;
            float valueSpace = 0;

            if (hasValues)
            {
                valueWidth = valueMaxWidth;
                valueSpace = 30;
            }

            //Layout option boxes and options
            for (int i = 0; i < menuOptions.Count; i++)
            {
                menuOptions[i].Position = topLeft + new Vector2(leftPadding, verticalYGap + (i * rowHeight));
                menuOptions[i].setValueXOffset(titleWidth + valueSpace);
            }

            Vector2 borderSize = new Vector2(leftPadding + titleWidth + valueSpace + valueWidth + leftPadding, verticalYGap + ((menuOptions.Count - 1) * rowHeight) + verticalYGap);

            // MenuBorder receives its centre, so half the size is added to topLeft; a 360 by 160
            // border centres at topLeft plus (180, 80).
            border = new MenuBorder(topLeft + borderSize * 0.5f, borderSize, 0);
        }

        public void destroy()
        {
            destroy(0);
        }

        public void destroy(double delay)
        {
            // The border follows 0.2 s after the options' timer.
            transitionTimer.destroy(delay);
            border.destroy(delay + 0.2);
        }

        /// <summary>
        /// Out-of-range indexes are ignored, leaving the selection unchanged.
        /// </summary>
        public void setCurrentOption(int optionIndex)
        {
            if (optionIndex >= 0 && optionIndex < menuOptions.Count)
            {
                currentMenuOptionIndex = optionIndex;
                currentMenuOption = menuOptions[currentMenuOptionIndex];
            }
        }

        public int getCurrentOption()
        {
            return currentMenuOptionIndex;
        }

        public GameStates.GameState control(Input.XboxController controller)
        {
            // Activation returns at once, so no move or value change is handled in the same frame.
            if (controller.A.JustPressed && currentMenuOption != null)
            {
                invalidIncrementSoundTimer = 0;
                return currentMenuOption.activate(controller.Index);
            }

            bool change = false;
            if (controller.DPadDown.JustPressed || (controller.LeftStick.Y < -0.5f && controller.moveMenu()))
            {
                // Stepping wraps past the end and repeats over blank rows, calling onSelected on
                // each row it passes, blank ones included. It needs at least one non-blank option.
                // For [A, Blank, C] with index 0, down visits 1 and stops on 2.
                do
                {
                    currentMenuOptionIndex++;
                    change = true;
                    if (currentMenuOptionIndex > menuOptions.Count - 1)
                    {
                        currentMenuOptionIndex = 0;
                    }

                    menuOptions[currentMenuOptionIndex].onSelected();
                }
                while (menuOptions[currentMenuOptionIndex] is BlankMenuOption);
            }

            if (controller.DPadUp.JustPressed || (controller.LeftStick.Y > 0.5f && controller.moveMenu()))
            {
                // Up wraps -1 to the last index; from index 0 in the example above it lands on C
                // at 2 directly.
                do
                {
                    currentMenuOptionIndex--;
                    change = true;
                    if (currentMenuOptionIndex == -1)
                    {
                        currentMenuOptionIndex = menuOptions.Count - 1;
                    }

                    menuOptions[currentMenuOptionIndex].onSelected();
                }
                while (menuOptions[currentMenuOptionIndex] is BlankMenuOption);
            }

            // Uses currentMenuOption, which is only updated after the moves, in the change block
            // below. So a move and a value change in the same frame change the option that was
            // selected before the move.
            if (controller.DPadRight.JustPressed || (controller.LeftStick.X > 0.5f && controller.moveMenu()))
            {
                if (currentMenuOption != null)
                {
                    // No sound plays for a result other than Valid or Invalid.
                    IncrementChange incrementChange = currentMenuOption.increment();
                    if (incrementChange == IncrementChange.Valid)
                    {
                        SoundManager.playSound("sound_menu_change");
                        invalidIncrementSoundTimer = 0;
                    }
                    else if (incrementChange == IncrementChange.Invalid && invalidIncrementSoundTimer == 0)
                    {
                        // An invalid change plays the hit sound only when the cooldown is 0, then
                        // blocks it for 1.5 s. Holding right against a limit hits once per 1.5 s.
                        SoundManager.playSound("hit");
                        invalidIncrementSoundTimer = 1.5;
                    }
                }
            }
            
            if (controller.DPadLeft.JustPressed || (controller.LeftStick.X < -0.5f && controller.moveMenu()))
            {
                if (currentMenuOption != null)
                {
                    IncrementChange incrementChange = currentMenuOption.decrement();
                    if (incrementChange == IncrementChange.Valid)
                    {
                        SoundManager.playSound("sound_menu_change");
                        invalidIncrementSoundTimer = 0;
                    }
                    else if (incrementChange == IncrementChange.Invalid && invalidIncrementSoundTimer == 0)
                    {
                        SoundManager.playSound("hit");
                        invalidIncrementSoundTimer = 1.5;
                    }
                }
            }

            if (change)
            {
                // Syncs the option object with the index after any move; particles and sound fire
                // once even if up and down both moved.
                currentMenuOption = menuOptions[currentMenuOptionIndex];

                if (!particlesDisabled)
                {
                    Globals.get().WorldInfo.CurrentWorld.createParticles(20, menuOptions[currentMenuOptionIndex].Position, new Vector2(-500, 0), 300, Color.White, 1);
                }
                SoundManager.playSound("sound_menu_change");
                invalidIncrementSoundTimer = 0;
            }

            return null;
        }

        public void update(double seconds)

        {
            transitionTimer.update(seconds);
            border.update(seconds);

            for (int i = 0; i < menuOptions.Count; i++)
            {
                // Each option learns whether it is selected by comparing its index with
                // currentMenuOptionIndex.
                menuOptions[i].update(seconds, (i == currentMenuOptionIndex));
            }

            // Counts the cooldown down and clamps it at 0, so the equality check in control can
            // match.
            if (invalidIncrementSoundTimer > 0)
            {
                invalidIncrementSoundTimer -= seconds;
                if (invalidIncrementSoundTimer < 0)
                {
                    invalidIncrementSoundTimer = 0;
                }
            }
        }

        public void draw(SpriteBatch spriteBatch)
        {
            // A disabled timer hides the whole box, border included.
            if (transitionTimer.IsDisabled)
            {
                return;
            }

            border.draw(spriteBatch);

            // The border is still drawn while the timer is Inactive but the options are not; each
            // option receives the normalised timer.
            if (transitionTimer.State != TransitionState.Inactive)
            {
                for (int i = 0; i < menuOptions.Count; i++)
                {
                    menuOptions[i].draw(spriteBatch, (i == currentMenuOptionIndex), transitionTimer.NormalisedTransitionTimer);
                }
            }
        }
    }

}
