/*
 * Draws the score table shown after a round and in the pause menu, and applies the round result
 * when built. The constructor ranks players by score before and after adding the round winner's
 * point, so the table can slide rows from their old to their new places. Each construction while
 * RoundWinner is a player index adds a point and updates LatestRoundWon, so constructing the
 * widget changes game data. It also chooses the kill-limit and round-limit captions above the
 * table. update advances a four-second transition timer, a free-running clock and the child boxes.
 * draw derives every row's position, fade, score pop and winner wobble from those two clocks.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InsaneGame4.Input;
using InsaneGame4.Menu;
using InsaneGame4.Transition;
using InsaneGame4.GameData;
using InsaneGame4.ContentManagement;

namespace InsaneGame4.GameStates
{
    public class PlayerScoreWidget
    {        
        /// <summary>
        /// Background panel centred on the screen. Its fill colour is faded in from draw during the
        /// first five seconds.
        /// </summary>
        MenuBorder border;

        MenuTextBox roundIndicator;
        MenuTextBox scoreIndicator;

        /// <summary>
        /// Player indices in ascending rank order, using scores before this round's point. The
        /// leader is at the last index, not the first.
        /// </summary>
        int[] playerIndexByRank;
        /// <summary>
        /// Same ordering after the round winner's point has been added.
        /// </summary>
        int[] newPlayerIndexByRank;

        /// <summary>
        /// Inverse of playerIndexByRank: the rank slot of each player index, where 0 is the lowest
        /// row.
        /// </summary>
        int[] rankByPlayerIndex;
        int[] newRankByPlayerIndex;

        SpriteFont bigFont;

        TransitionTimer transitionTimer;

        /// <summary>
        /// Seconds since construction. It drives the border fade and the winner's pulsing score and
        /// ship.
        /// </summary>
        double timer;

        /// <summary>
        /// Set when shown in the pause menu. Ship colours are then drawn in their inverted form.
        /// </summary>
        bool invertColours;

        public PlayerScoreWidget(bool inPauseMenu)
        {
            // Four-second fade-in. draw times its stages as fractions of this, for example rows
            // sliding during the last tenth.
            transitionTimer = new TransitionTimer(4);
            
            border = new MenuBorder(new Vector2(640, 360), new Vector2(576, 540), 0);

            bigFont = MediaStore.getFont("bigfont");

            int highestScore = 0;
            for (int index = 0; index < Globals.get().CurrentRoundInfo.PlayerData.Count; index++)
            {
                int score = Globals.get().CurrentGameInfo.getPlayerData(index).Score;
                if (score > highestScore)
                {
                    highestScore = score;
                }
            }

            bool reachedScoreLimit = false;

            // The player count comes from the round's list, and the same indices are used to read
            // the game's player data.
            int playerCount = Globals.get().CurrentRoundInfo.PlayerData.Count;
            playerIndexByRank = new int[playerCount];
            newPlayerIndexByRank = new int[playerCount];

            rankByPlayerIndex = new int[playerCount];
            newRankByPlayerIndex = new int[playerCount];

            // Both orders start as the identity: player 0, 1, 2 and so on.
            for(int index = 0; index < playerIndexByRank.Length; index++)
            {
                playerIndexByRank[index] = index;
                newPlayerIndexByRank[index] = index;
            }

            //old
            for (int outer = 0; outer < playerIndexByRank.Length; outer++)
            {
                // Bubble sort with one pass per player. A pair swaps when the left player has more
                // points, or equal points and a later latest win, so stronger players drift to the
                // end. For example, scores 2, 3 and 1 for players 0, 1 and 2 sort to [2, 0, 1],
                // leaving player 1 on top. Equal scores with equal round numbers keep their index
                // order.
                for (int inner = 0; inner < playerIndexByRank.Length - 1; inner++)
                {
                    int a_score = Globals.get().CurrentGameInfo.getPlayerData(playerIndexByRank[inner]).Score;
                    int b_score = Globals.get().CurrentGameInfo.getPlayerData(playerIndexByRank[inner + 1]).Score;

                    int a_round = Globals.get().CurrentGameInfo.getPlayerData(playerIndexByRank[inner]).LatestRoundWon;
                    int b_round = Globals.get().CurrentGameInfo.getPlayerData(playerIndexByRank[inner + 1]).LatestRoundWon;

                    if (a_score > b_score || (a_score == b_score && a_round > b_round))
                    {
                        int swapIndex = playerIndexByRank[inner];
                        playerIndexByRank[inner] = playerIndexByRank[inner + 1];
                        playerIndexByRank[inner + 1] = swapIndex;
                    }
                }
            }

            //new
            if (Globals.get().CurrentRoundInfo.RoundWinner > -1)
            {
                // The point is added only after the pre-round order has been captured. The
                // winner's latest win becomes the current NumRoundsPlayed value, which then wins
                // score ties in the sort below.
                Globals.get().CurrentGameInfo.getPlayerData(Globals.get().CurrentRoundInfo.RoundWinner).Score += 1;
                Globals.get().CurrentGameInfo.getPlayerData(Globals.get().CurrentRoundInfo.RoundWinner).LatestRoundWon = Globals.get().CurrentGameInfo.NumRoundsPlayed;
            }

            // Identical sort, now using the updated scores, to give the post-round order.
            for (int outer = 0; outer < newPlayerIndexByRank.Length; outer++)
            {
                for (int inner = 0; inner < newPlayerIndexByRank.Length - 1; inner++)
                {
                    int a_score = Globals.get().CurrentGameInfo.getPlayerData(newPlayerIndexByRank[inner]).Score;
                    int b_score = Globals.get().CurrentGameInfo.getPlayerData(newPlayerIndexByRank[inner + 1]).Score;

                    int a_round = Globals.get().CurrentGameInfo.getPlayerData(newPlayerIndexByRank[inner]).LatestRoundWon;
                    int b_round = Globals.get().CurrentGameInfo.getPlayerData(newPlayerIndexByRank[inner + 1]).LatestRoundWon;

                    if (a_score > b_score || (a_score == b_score && a_round > b_round))
                    {
                        int swapIndex = newPlayerIndexByRank[inner];
                        newPlayerIndexByRank[inner] = newPlayerIndexByRank[inner+1];
                        newPlayerIndexByRank[inner+1] = swapIndex;
                    }
                }
            }

            // Fills the inverse tables. For example, newPlayerIndexByRank [2, 0, 1] gives
            // newRankByPlayerIndex [1, 2, 0].
            for (int index = 0; index < playerIndexByRank.Length; index++)
            {
                rankByPlayerIndex[playerIndexByRank[index]] = index;
                newRankByPlayerIndex[newPlayerIndexByRank[index]] = index;
            }

            // With both limits set, the score caption sits left at 512 and the round caption right
            // at 768. Each moves to the centre (640) when the other is absent.
            float scoreIndicatorX = 512;
            float roundIndicatorX = 768;

            int killLimit = Globals.get().CurrentGameInfo.CurrentGameSettings.getKillLimit();
            int roundLimit = Globals.get().CurrentGameInfo.CurrentGameSettings.getRoundLimit();

            if (killLimit == -1)
            {
                roundIndicatorX = 640;
            }
            if (roundLimit == -1)
            {
                scoreIndicatorX = 640;
            }

            // Built even when there is no kill limit. In that case no text box is created from it.
            string scoreLimitText = String.Format("First to {0} points", killLimit);
            string roundLimitText = "";

            // In the pause menu the round in progress is shown as played + 1. After a round, the
            // count already played is shown.
            if (inPauseMenu == true)
            {
                roundLimitText = String.Format("Playing round {0} of {1}", Globals.get().CurrentGameInfo.NumRoundsPlayed + 1, roundLimit);
            }
            else
            {
                roundLimitText = String.Format("Played round {0} of {1}", Globals.get().CurrentGameInfo.NumRoundsPlayed, roundLimit);
            }

            Color roundTextColour = Color.Gray;
            Color scoreTextColour = Color.Gray;

            //If there is a score limit
            if (killLimit > -1)
            {
                //If there is no round limit, or score limit is relevent
                if (roundLimit == -1 || killLimit < roundLimit)
                {
                    //check if a player has gone over the limit
                    if (Globals.get().CurrentGameInfo.getPlayerData(newPlayerIndexByRank[newPlayerIndexByRank.Length - 1]).Score >= killLimit)
                    {
                        // The last entry of the new order is the top player. Reaching the limit
                        // changes the caption to "Reached N points" in that player's ship colour
                        // and centres it. It also stops the round caption from being built below.
                        reachedScoreLimit = true;
                        scoreIndicatorX = 640;
                        scoreLimitText = String.Format("Reached {0} points", killLimit);
                        scoreTextColour = Globals.get().ShipInfo.getShipColour(Globals.get().CurrentGameInfo.getPlayerData(newPlayerIndexByRank[newPlayerIndexByRank.Length - 1]).ShipIndex);
                    }

                    scoreIndicator = new MenuTextBox(new Vector2(scoreIndicatorX, 216), scoreLimitText, Vector2.Zero, scoreTextColour, "font", 0.2);
                }
                else
                {
                    // The kill limit is not below the round limit, so the score caption is
                    // dropped. For example, a kill limit of 5 with a round limit of 3 shows only
                    // the centred round caption.
                    scoreIndicator = null;
                    roundIndicatorX = 640;
                }
            }
            else
            {
                scoreIndicator = null;
                roundIndicatorX = 640;
            }

            ////If there is a round limit
            if (roundLimit > -1)
            {
                if (reachedScoreLimit == false)
                {
                    // Only when the kill limit was not hit. Once the round limit is reached, the
                    // round caption becomes a centred "Finished round N!".
                    if (Globals.get().CurrentGameInfo.NumRoundsPlayed >= roundLimit)
                    {
                        roundIndicatorX = 640;

                        roundLimitText = String.Format("Finished round {0}!", Globals.get().CurrentGameInfo.NumRoundsPlayed);

                        // Discards any score caption built above, so only the finished-round text
                        // is shown.
                        scoreIndicator = null;
                    }

                    roundIndicator = new MenuTextBox(new Vector2(roundIndicatorX, 216), roundLimitText, Vector2.Zero, roundTextColour, "font", 0.2);
                }
                else
                {
                    // The kill limit was reached, so only the score caption is shown.
                    roundIndicator = null;
                }
            }
            else
            {
                roundIndicator = null;
            }
            invertColours = inPauseMenu;
        }

        public void destroy()
        {
            // Clamps the fully faded-in timer from 4 to 0.4 seconds, so the fade-out takes 0.4
            // seconds.
            transitionTimer.setMaximum(0.4);
            transitionTimer.destroy();

            border.destroy(0.2);

            if (roundIndicator != null)
            {
                roundIndicator.destroy();
            }

            if (scoreIndicator != null)
            {
                scoreIndicator.destroy();
            }
        }

        public void update(double seconds)
        {
            timer += seconds;

            // The transition timer must advance here, because draw reads its state and normalised
            // time on every frame.
            transitionTimer.update(seconds);

            border.update(seconds);

            if (roundIndicator != null)
            {
                roundIndicator.update(seconds);
            }

            if (scoreIndicator != null)
            {
                scoreIndicator.update(seconds);
            }
        }

        public void draw(SpriteBatch spriteBatch)
        {
            // Starts Inactive only once the fade-out has finished. After that nothing is drawn,
            // including the border.
            if (transitionTimer.State == TransitionState.Inactive)
            {
                return;
            }

            border.draw(spriteBatch);

            // For the first five seconds the border fill is recomputed from the clock and scaled
            // by 0.88 of black. After that the last value set is kept.
            if (timer < 5)
            {
                border.FillColour = Color.Black * (float)Util.makeTimerBetween0and1(timer, 1, 5) * 0.88f;
            }

            // Column x positions: ships at 640, scores at 512 and killers at 768. The header row
            // sits at y 288, and rows start at 360 in 58-pixel steps.
            float[] columnOffset = { 640, 512, 768 };

            float titleOffset = 288;
            float rankOffsetStart = 360;
            float rankOffsetStep = 58f;

            float indicatorAlpha = 1f;

            // The header fades in over 0.2 to 0.4 of the fade-in. During fade-out the normalised
            // time counts down from 1, passing through the 0.5 to 1.0 window first.
            if (transitionTimer.State == TransitionState.TransitionOn)
            {
                indicatorAlpha = (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.2, 0.4);
            }
            else if (transitionTimer.State == TransitionState.TransitionOff)
            {
                indicatorAlpha = (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.5, 1.0);
            }

            spriteBatch.DrawString(bigFont, "Player", new Vector2(columnOffset[0], titleOffset), Color.White * indicatorAlpha, 0, bigFont.MeasureString("Player") * 0.5f, 0.75f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(bigFont, "Score", new Vector2(columnOffset[1], titleOffset), Color.White * indicatorAlpha, 0, bigFont.MeasureString("Score") * 0.5f, 0.75f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(bigFont, "Killed by..", new Vector2(columnOffset[2], titleOffset), Color.White * indicatorAlpha, 0, bigFont.MeasureString("Killed by..") * 0.5f, 0.75f, SpriteEffects.None, 0f);
            
            for(int index = 0; index < rankByPlayerIndex.Length; index++)
            {
                // Outside the fade-in a row sits at its new rank. In the last tenth of the fade-in
                // (3.6 to 4 seconds) it moves from its old rank toward its new one, for example
                // from 1 toward 2.
                float lerpRank = newRankByPlayerIndex[index];
                if(transitionTimer.State == TransitionState.TransitionOn)
                {
                    lerpRank = rankByPlayerIndex[index] + (newRankByPlayerIndex[index] - rankByPlayerIndex[index]) * (float)Util.smoothTransition(Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.9, 1.0));
                }

                indicatorAlpha = 1f;

                if (transitionTimer.State == TransitionState.TransitionOn)
                {
                    // Rows appear one by one over a window of 0.05 at 0.3 + 0.05 × rank. With four
                    // players the bottom row starts at 0.3 (1.2 seconds) and the top row at 0.45
                    // (1.8 seconds).
                    indicatorAlpha = (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.3 + (lerpRank * 0.05), 0.35 + (lerpRank * 0.05));
                }
                else if (transitionTimer.State == TransitionState.TransitionOff)
                {
                    indicatorAlpha = (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.5, 1.0);
                }

                // Higher ranks are drawn higher up. With four players, rank 3 is at 360 + 58 × 0 =
                // 360 and rank 0 is at 360 + 58 × 3 = 534.
                float offsetDraw = rankOffsetStart + (rankOffsetStep * (rankByPlayerIndex.Length - (lerpRank + 1)));

                // Scores are read fresh from game data on every draw, so they already include this
                // round's point.
                int displayScore = Globals.get().CurrentGameInfo.getPlayerData(index).Score;
                string killStatDisplay = displayScore.ToString();

                float scaleDifference = 1f;

                // For the round winner during the fade-in, the old score (Score - 1) shows until
                // 0.6 of the timer. From 0.6 to 0.8 the new score appears, with a ghost copy
                // growing to three times its size while fading out.
                if (Globals.get().CurrentRoundInfo.RoundWinner == index)
                {
                    if (transitionTimer.State == TransitionState.TransitionOn)
                    {
                        double scorePopTimer = Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.6, 0.8);

                        if (scorePopTimer > 0)
                        {
                            spriteBatch.DrawString(bigFont, killStatDisplay, new Vector2(columnOffset[1], offsetDraw), Color.White * indicatorAlpha * (1f - (float)scorePopTimer), 0, bigFont.MeasureString(killStatDisplay) * 0.5f, scaleDifference + (float)scorePopTimer * 2, SpriteEffects.None, 0f);
                        }
                        else
                        {
                            killStatDisplay = (Globals.get().CurrentGameInfo.getPlayerData(index).Score - 1).ToString();
                        }
                    }
                    else
                    {
                        // Once faded in, the winner's score pulses between 0.5 and 1.5 times its
                        // size, once per second.
                        scaleDifference = 1f + (float)(Math.Sin(timer * (Math.PI * 2))) * 0.5f;
                    }
                }

                spriteBatch.DrawString(bigFont, killStatDisplay, new Vector2(columnOffset[1], offsetDraw), Color.White * indicatorAlpha, 0, bigFont.MeasureString(killStatDisplay) * 0.5f, scaleDifference, SpriteEffects.None, 0f);

                // Player column: each player's own ship in its colour, inverted in the pause menu.
                Color shipColour = Globals.get().ShipInfo.getShipColour(Globals.get().CurrentGameInfo.PlayerData[index].ShipIndex);
                if (invertColours)
                {
                    shipColour = Globals.get().ShipInfo.getShipColourInverted(Globals.get().CurrentGameInfo.PlayerData[index].ShipIndex);
                }
                
                Texture2D showShipTexture = Globals.get().ShipInfo.getShipTexture(Globals.get().CurrentGameInfo.PlayerData[index].ShipIndex);

                float offset = 0;
                float scaleX = 1;

                float scaleY = 1;

                // The winner's ship squashes and bobs only while Active. An envelope of 0.5 -
                // 0.5cos(2πt) scales a twice-per-second cosine. At t = 0.25 this gives scaleX
                // 1.25, scaleY 0.875 and a downward offset of 2.5 pixels.
                if (Globals.get().CurrentRoundInfo.RoundWinner == index && transitionTimer.State == TransitionState.Active)
                {
                    scaleX = 1f + (1f - (float)Math.Cos(timer * Math.PI * 2 * 2)) * (0.5f - 0.5f * (float)Math.Cos(timer * Math.PI * 2 * 1)) * 0.25f;
                    scaleY = 1f + (0f + (float)Math.Cos(timer * Math.PI * 2 * 2)) * (0.5f - 0.5f * (float)Math.Cos(timer * Math.PI * 2 * 1)) * 0.25f;
                    offset = (0f - (float)Math.Cos(timer * Math.PI * 2 * 2)) * (0.5f - 0.5f * (float)Math.Cos(timer * Math.PI * 2 * 1)) * 5f * 1f;
                }

                Vector2 shipScaling = new Vector2(scaleX, scaleY) * 1f;

                spriteBatch.Draw(showShipTexture, new Vector2(columnOffset[0], offsetDraw + offset), null, shipColour * indicatorAlpha, 0, Util.textureCentre(showShipTexture), shipScaling, SpriteEffects.None, 0f);

                Texture2D killedByTexture = MediaStore.getTexture2D("bullet");

                // KilledBy is passed straight to ShipInfo as a ship index, unlike the player
                // column, which maps the player to their ShipIndex first. Players still alive get
                // an empty cell.
                if (Globals.get().CurrentRoundInfo.getPlayerData(index).KilledMethod != KillMethod.StillAlive)
                {
                    showShipTexture = Globals.get().ShipInfo.getShipTexture(Globals.get().CurrentRoundInfo.getPlayerData(index).KilledBy);
                    shipColour = Globals.get().ShipInfo.getShipColour(Globals.get().CurrentRoundInfo.getPlayerData(index).KilledBy);
                    if (invertColours)
                    {
                        shipColour = Globals.get().ShipInfo.getShipColourInverted(Globals.get().CurrentRoundInfo.getPlayerData(index).KilledBy);
                    }

                    switch (Globals.get().CurrentRoundInfo.getPlayerData(index).KilledMethod)
                    {
                        case KillMethod.Shot:
                            spriteBatch.Draw(showShipTexture, new Vector2(columnOffset[2], offsetDraw), null, shipColour * indicatorAlpha, 0, Util.textureCentre(showShipTexture), 0.5f, SpriteEffects.None, 0f);
                            // Shot: the killer's ship at half size, with two bullet icons 16 and
                            // 24 pixels to its left.
                            for (int biter = 0; biter < 2; biter++)
                            {
                                spriteBatch.Draw(killedByTexture, new Vector2(columnOffset[2] - 16 - 8 * biter, offsetDraw), null, Color.White * indicatorAlpha, 0, Util.textureCentre(killedByTexture), 0.8f, SpriteEffects.None, 0f);
                            }
                            break;

                        case KillMethod.Rammed:
                            spriteBatch.Draw(showShipTexture, new Vector2(columnOffset[2], offsetDraw), null, shipColour * indicatorAlpha, 0, Util.textureCentre(showShipTexture), 0.5f, SpriteEffects.None, 0f);

                            // Rammed: the killer's ship with a hill piece on top, spinning once
                            // per second.
                            Texture2D hillBlock = MediaStore.getTexture2D("hill2");
                            spriteBatch.Draw(hillBlock, new Vector2(columnOffset[2], offsetDraw), null, Color.White * indicatorAlpha, (float)timer * (float)Math.PI * 2, Util.textureCentre(hillBlock), 0.25f, SpriteEffects.None, 0f);
                            break;

                        case KillMethod.Hill:
                            Texture2D hillShadow = MediaStore.getTexture2D("hill1");
                            Texture2D hillSilhouette = MediaStore.getTexture2D("hill2");

                            // Hill: no ship is drawn. A hill shadow is drawn with the hill
                            // silhouette on top in the killer's colour.
                            spriteBatch.Draw(hillShadow, new Vector2(columnOffset[2], offsetDraw), null, Color.White * indicatorAlpha, 0, Util.textureCentre(hillShadow), 0.25f, SpriteEffects.None, 1f);
                            spriteBatch.Draw(hillSilhouette, new Vector2(columnOffset[2], offsetDraw), null, shipColour * indicatorAlpha, 0, Util.textureCentre(hillSilhouette), 0.25f, SpriteEffects.None, 1f);
                            break;

                    }
                }
            }

            // The captions are drawn last, on top of the table. They are null whenever the limits
            // above did not call for them.
            if (roundIndicator != null)
            {
                roundIndicator.draw(spriteBatch);
            }
            if (scoreIndicator != null)
            {
                scoreIndicator.draw(spriteBatch);
            }
        }
    }
}
