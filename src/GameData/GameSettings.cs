/*
 * Keeps the game's adjustable options as small bytes, flags and enum values, most of them indices
 * into per-instance lookup tables such as screenScales and limits. Most increment and decrement
 * methods move one option along an ordered list and report IncrementChange.Valid or Invalid. The
 * kill and round limits wrap around, while the other steps stop at their ends. Powerup and game
 * mode frequency each use either a preset or one of three custom slots, whose data sits in
 * flattened per-slot arrays reached through two index helpers. save writes a versioned fixed-order
 * byte layout that load reads back in the same order, resetting everything through initialise on
 * any failure.
 */
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4.AI;
using InsaneGame4.Menu;
using InsaneGame4.WorldObjects;
using InsaneGame4.ContentManagement;
using System;
using System.IO;

namespace InsaneGame4.GameData
{
    public class GameSettings
    {
        /// <summary>
        /// Written as the first byte of every save and compared exactly on load. Any change to the
        /// fields or array sizes that save writes must come with a new value here, or load would
        /// read the new layout as if it were the old one.
        /// </summary>
        private const byte version = 5;
        /// <summary>
        /// Custom slot count shared by powerups and game modes; it sizes the per-slot arrays and
        /// bounds slot numbers to 0 to 2.
        /// </summary>
        private const int numSlots = 3;
        /// <summary>
        /// Entries per custom powerup slot: PowerupType values 0 to 5 fill one row, giving 18
        /// booleans in customPowerupsEnabled.
        /// </summary>
        private const int numPowerups = 6;
        /// <summary>
        /// Entries per custom game mode slot: MutatorType values 0 to 9 fill one row, giving 30
        /// entries in customGameModeFrequencies.
        /// </summary>
        private const int numGameModes = 10;

        /// <summary>
        /// Volumes are whole steps from 0 to 10. The step methods clamp to that range, and load
        /// falls back to 10 when a saved value is 11 or more.
        /// </summary>
        private byte musicVolume;
        private byte soundVolume;
        /// <summary>
        /// These three are indices, not values: screenScaleIndex selects from screenScales, and
        /// both limit indices select from the shared limits table.
        /// </summary>
        private byte screenScaleIndex;
        private byte killLimitIndex;
        private byte roundLimitIndex;

        /// <summary>
        /// Scale factors in ascending order; the default index 6 is the last entry, 1.0, which is
        /// shown as 100%.
        /// </summary>
        private float[] screenScales = new float[] { 0.7f, 0.75f, 0.8f, 0.85f, 0.9f, 0.95f, 1.0f };
        /// <summary>
        /// Shared by kill and round limits, where -1 means no limit and is shown as Infinite. The
        /// default kill index 6 gives 10, and the default round index 0 gives Infinite.
        /// </summary>
        private int[] limits = new int[] { -1, 1, 2, 3, 4, 5, 10, 15, 20, 25, 50 };

        /// <summary>
        /// hasTerrain defaults to true and hasInsaneMode to false; save and load handle each as one
        /// boolean byte.
        /// </summary>
        private bool hasTerrain;
        private bool hasInsaneMode;
        public bool HasTerrain
        {
            get { return hasTerrain; }
            set { hasTerrain = value; }
        }
        public bool HasInsaneMode
        {
            get { return hasInsaneMode; }
            set { hasInsaneMode = value; }
        }

        /// <summary>
        /// Can be set to any value through the property, or moved one step at a time by the
        /// increment and decrement methods.
        /// </summary>
        private AIDifficulty aiDifficulty;
        public AIDifficulty AIDifficulty
        {
            get { return aiDifficulty; }
            set { aiDifficulty = value; }
        }

        /// <summary>
        /// Preset used while hasCustomPowerupFrequency is false. In custom mode the frequency comes
        /// from customPowerupFrequencies at the current slot instead, and this field keeps whatever
        /// value it had.
        /// </summary>
        private PowerupFrequency currentPowerupFrequency;
        private bool hasCustomPowerupFrequency;
        private byte currentCustomPowerupFrequencySlot;
        /// <summary>
        /// One frequency per custom slot, indexed directly by slot number.
        /// </summary>
        private PowerupFrequency[] customPowerupFrequencies;
        /// <summary>
        /// Flattened numSlots by numPowerups table of per-slot powerup switches. Address it through
        /// getCustomPowerupsEnabledIndex so that rows and columns stay consistent.
        /// </summary>
        private bool[] customPowerupsEnabled;

        /// <summary>
        /// Indexed by casting a PowerupFrequency to byte, so the order here must match the enum's
        /// numeric order.
        /// </summary>
        private string[] powerupFrequencyStrings = new string[] { "None", "Low", "Medium", "High" };
        /// <summary>
        /// Index 0 is off and 1 is on, matching the values getCustomPowerupEnabledIndex returns.
        /// </summary>
        private string[] powerupEnabledStrings = new string[] { "Off", "On" };

        /// <summary>
        /// Preset for game mode frequency. As with powerups, the custom flag and slot override it
        /// in getGameModeFrequency.
        /// </summary>
        private GameModeFrequency currentGameModeFrequency;
        private bool hasCustomGameModeFrequency;
        private byte currentCustomGameModeFrequencySlot;
        /// <summary>
        /// Flattened numSlots by numGameModes table holding one frequency per mutator per slot;
        /// address it through getCustomGameModeIndex.
        /// </summary>
        private GameModeFrequency[] customGameModeFrequencies;

        /// <summary>
        /// Indexed by casting a GameModeFrequency to byte, so this order must match the enum.
        /// Always appears only for custom entries, because preset stepping stops at High.
        /// </summary>
        private string[] gameModeFrequencyStrings = new string[] { "Never", "Low", "High", "Always" };

        /// <summary>
        /// Runs initialise so the custom arrays exist before any getter, save or createCopy touches
        /// them.
        /// </summary>
        public GameSettings()
        {
            initialise();
        }

        /// <summary>
        /// Resets every option to its default and allocates fresh custom arrays. load also calls it
        /// on every failure, so a bad or partial read leaves defaults rather than a mix of old and
        /// new values.
        /// </summary>
        public void initialise()
        {
            musicVolume = 10;
            soundVolume = 10;
            screenScaleIndex = 6;
            killLimitIndex = 6;
            roundLimitIndex = 0;

            hasTerrain = true;
            hasInsaneMode = false;
            aiDifficulty = AIDifficulty.Normal;

            currentPowerupFrequency = PowerupFrequency.Medium;
            hasCustomPowerupFrequency = false;
            currentCustomPowerupFrequencySlot = 0;

            customPowerupFrequencies = new PowerupFrequency[numSlots];
            customPowerupsEnabled = new bool[numSlots * numPowerups];

            currentGameModeFrequency = GameModeFrequency.Low;
            hasCustomGameModeFrequency = false;
            currentCustomGameModeFrequencySlot = 0;

            customGameModeFrequencies = new GameModeFrequency[numSlots * numGameModes];

            // Every slot starts at Medium, with all six powerups on and every mutator at Low,
            // matching the preset defaults set above.
            for (int a = 0; a < numSlots; ++a)
            {
                customPowerupFrequencies[a] = PowerupFrequency.Medium;
                for (int b = 0; b < numPowerups; ++b)
                {
                    // The loop counter is cast to PowerupType. For slot a and powerup b the index
                    // is b + a*6; for example, slot 1 and powerup 2 give 8.
                    customPowerupsEnabled[getCustomPowerupsEnabledIndex(a, (PowerupType)b)] = true;
                }

                for (int c = 0; c < numGameModes; ++c)
                {
                    customGameModeFrequencies[getCustomGameModeIndex(a, (MutatorType)c)] = GameModeFrequency.Low;
                }
            }
        }

        /// <summary>
        /// Turns the 0 to 10 step into a 0.0 to 1.0 factor; for example, step 7 gives 0.7.
        /// </summary>
        public float getMusicVolume()
        {
            return musicVolume/10.0f;
        }

        /// <summary>
        /// Returns the undivided step, the same byte that save writes.
        /// </summary>
        public byte getRawMusicVolume()
        {
            return musicVolume;
        }

        /// <summary>
        /// Stops at 10 without wrapping; a call at the top changes nothing and returns no status.
        /// </summary>
        public void incrementMusicVolume()
        {
            if (musicVolume < 10)
            {
                ++musicVolume;
            }
        }

        public void decrementMusicVolume()
        {
            if (musicVolume > 0)
            {
                --musicVolume;
            }
        }

        /// <summary>
        /// Same 0 to 10 step scaling as the music volume.
        /// </summary>
        public float getSoundVolume()
        {
            return soundVolume / 10.0f;
        }

        public int getRawSoundVolume()
        {
            return soundVolume;
        }

        public void incrementSoundVolume()
        {
            if (soundVolume < 10)
            {
                ++soundVolume;
            }
        }

        public void decrementSoundVolume()
        {
            if (soundVolume > 0)
            {
                --soundVolume;
            }
        }

        /// <summary>
        /// Falls back to 1.0 if the index is outside the table; because screenScaleIndex is a byte,
        /// only the upper bound can fail.
        /// </summary>
        public float getScreenScale()
        {
            if (screenScaleIndex >= 0 && screenScaleIndex < screenScales.Length)
            {
                return screenScales[screenScaleIndex];
            }
            else
            {
                return 1.0f;
            }
        }

        /// <summary>
        /// Multiplies the factor by 100 before formatting; for example, index 2 gives 0.8 and the
        /// text 80%.
        /// </summary>
        public String getScreenScaleString()
        {
            return String.Format("{0}%", getScreenScale()*100);
        }

        /// <summary>
        /// Moves one entry up the scale table without wrapping. Invalid means the index was already
        /// at the last entry and nothing changed.
        /// </summary>
        public IncrementChange incrementScreenScale()
        {
            if (screenScaleIndex < screenScales.Length - 1)
            {
                ++screenScaleIndex;
                return IncrementChange.Valid;
            }
            else
            {
                return IncrementChange.Invalid;
            }
        }

        /// <summary>
        /// Moves one entry down, returning Invalid at index 0 without wrapping.
        /// </summary>
        public IncrementChange decrementScreenScale()
        {
            if (screenScaleIndex > 0)
            {
                --screenScaleIndex;
                return IncrementChange.Valid;
            }
            else
            {
                return IncrementChange.Invalid;
            }
        }

        /// <summary>
        /// Maps each difficulty to its display text. Insane has its own label rather than its enum
        /// name, and any value outside the four listed shows as Unknown.
        /// </summary>
        public String getAIDifficultyString()
        {
            switch (aiDifficulty)
            {
                case AIDifficulty.Easy:
                    return "Easy";
                case AIDifficulty.Normal:
                    return "Normal";
                case AIDifficulty.Hard:
                    return "Hard";
                case AIDifficulty.Insane:
                    return "Max Fenwick";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Steps Easy, Normal, Hard, Insane with no wrap. At Insane, or for any unlisted value, it
        /// returns Invalid and leaves the difficulty as it is.
        /// </summary>
        public IncrementChange incrementAIDifficulty()
        {
            switch (aiDifficulty)
            {
                case AIDifficulty.Easy:
                    aiDifficulty = AIDifficulty.Normal;
                    return IncrementChange.Valid;
                case AIDifficulty.Normal:
                    aiDifficulty = AIDifficulty.Hard;
                    return IncrementChange.Valid;
                case AIDifficulty.Hard:
                    aiDifficulty = AIDifficulty.Insane;
                    return IncrementChange.Valid;
                default:
                    return IncrementChange.Invalid;
            }
        }

        /// <summary>
        /// Steps down the same list; it returns Invalid at Easy or for any unlisted value.
        /// </summary>
        public IncrementChange decrementAIDifficulty()
        {
            switch (aiDifficulty)
            {
                case AIDifficulty.Normal:
                    aiDifficulty = AIDifficulty.Easy;
                    return IncrementChange.Valid;
                case AIDifficulty.Hard:
                    aiDifficulty = AIDifficulty.Normal;
                    return IncrementChange.Valid;
                case AIDifficulty.Insane:
                    aiDifficulty = AIDifficulty.Hard;
                    return IncrementChange.Valid;
                default:
                    return IncrementChange.Invalid;
            }
        }

        //Get kill limit
        public int getKillLimit()
        {
            // Returns -1, the Infinite marker and the table's first entry, when the index is out
            // of range.
            if (killLimitIndex >= 0 && killLimitIndex < limits.Length)
            {
                return limits[killLimitIndex];
            }
            else
            {
                return -1;
            }
        }

        //Get the kill limit as a string
        public string getKillLimitString()
        {
            // A -1 from either the table or the fallback becomes Infinite, and any other limit is
            // printed as its number; for example, index 7 gives 15.
            if (getKillLimit() == -1)
            {
                return "Infinite";
            }
            else
            {
                return String.Format("{0}", getKillLimit());
            }
        }
        
        //Increment kill limit index, looping if on high end
        public IncrementChange incrementKillLimit()
        {
            // Unlike the scale and difficulty steps, limits wrap and always report Valid: after
            // index 10 (50) comes index 0 (Infinite).
            if (killLimitIndex < limits.Length - 1)
            {
                ++killLimitIndex;
                return IncrementChange.Valid;
            }
            else
            {
                killLimitIndex = 0;
                return IncrementChange.Valid;
            }
        }

        //Decrement kill limit index, looping if on low end
        public IncrementChange decrementKillLimit()
        {
            if (killLimitIndex > 0)
            {
                --killLimitIndex;
                return IncrementChange.Valid;
            }
            else
            {
                // From index 0 (Infinite) the step wraps to the last entry, 50; the byte cast
                // keeps the value while the table has at most 256 entries.
                killLimitIndex = (byte) (limits.Length - 1);
                return IncrementChange.Valid;
            }
        }

        public void setKillLimit(byte newLimitIndex)
        {
            // Indices past the end of limits are ignored, leaving the current kill limit
            // unchanged.
            if (newLimitIndex >= 0 && newLimitIndex < limits.Length)
            {
                killLimitIndex = newLimitIndex;
            }
        }

        //Get round limit
        public int getRoundLimit()
        {
            // Same lookup as getKillLimit on the shared table; the default round index 0 gives -1,
            // so rounds start unlimited.
            if (roundLimitIndex >= 0 && roundLimitIndex < limits.Length)
            {
                return limits[roundLimitIndex];
            }
            else
            {
                return -1;
            }
        }

        //Get the round limit as a string
        public string getRoundLimitString()
        {
            // Same formatting as the kill limit, with -1 shown as Infinite.
            if (getRoundLimit() == -1)
            {
                return "Infinite";
            }
            else
            {
                return String.Format("{0}", getRoundLimit());
            }
        }

        //Increment round limit index, looping if on high end
        public IncrementChange incrementRoundLimit()
        {
            // Wraps like the kill limit: index 10 goes to 0, and every call returns Valid.
            if (roundLimitIndex < limits.Length - 1)
            {
                ++roundLimitIndex;
                return IncrementChange.Valid;
            }
            else
            {
                roundLimitIndex = 0;
                return IncrementChange.Valid;
            }
        }

        //Decrement round limit index, looping if on low end
        public IncrementChange decrementRoundLimit()
        {
            // From index 0 it wraps to the last entry, again always returning Valid.
            if (roundLimitIndex > 0)
            {
                --roundLimitIndex;
                return IncrementChange.Valid;
            }
            else
            {
                roundLimitIndex = (byte) (limits.Length - 1);
                return IncrementChange.Valid;
            }
        }

        public void setRoundLimit(byte newLimitIndex)
        {
            // Out-of-range indices leave the round limit unchanged.
            if (newLimitIndex >= 0 && newLimitIndex < limits.Length)
            {
                roundLimitIndex = newLimitIndex;
            }
        }

        /// <summary>
        /// In custom mode the current slot's stored frequency takes the place of the preset. A slot
        /// number of 3 or more, which setCustomPowerupSlot or load can store, yields None.
        /// </summary>
        public PowerupFrequency getPowerupFrequency()
        {
            if (isCustomPowerupFrequency())
            {
                if (currentCustomPowerupFrequencySlot >= 0 && currentCustomPowerupFrequencySlot < customPowerupFrequencies.Length)
                {
                    return customPowerupFrequencies[currentCustomPowerupFrequencySlot];
                }
                else
                {
                    return PowerupFrequency.None;
                }
            }
            else
            {
                return currentPowerupFrequency;
            }
        }

        /// <summary>
        /// Custom mode shows the 1-based slot, so slot 0 gives Custom 1; otherwise the preset name
        /// is looked up by its numeric value.
        /// </summary>
        public string getPowerupFrequencyString()
        {
            if (isCustomPowerupFrequency())
            {
                return String.Format("Custom {0}", currentCustomPowerupFrequencySlot + 1);
            }
            else
            {
                return powerupFrequencyStrings[(byte) getPowerupFrequency()];
            }
        }

        /// <summary>
        /// Walks one ordered list: None, Low, Medium, High, Custom 1, Custom 2, Custom 3. Within
        /// the custom range it only advances the slot, and past Custom 3 it returns Invalid without
        /// wrapping.
        /// </summary>
        public IncrementChange incrementPowerupFrequency()
        {
            if (isCustomPowerupFrequency())
            {
                if (currentCustomPowerupFrequencySlot < numSlots - 1)
                {
                    ++currentCustomPowerupFrequencySlot;
                    return IncrementChange.Valid;
                }
                else
                {
                    return IncrementChange.Invalid;
                }
            }
            else
            {
                switch(currentPowerupFrequency)
                {
                    //Go to next preset
                    case PowerupFrequency.None:
                        currentPowerupFrequency = PowerupFrequency.Low;
                        return IncrementChange.Valid;
                    case PowerupFrequency.Low:
                        currentPowerupFrequency = PowerupFrequency.Medium;
                        return IncrementChange.Valid;
                    case PowerupFrequency.Medium:
                        currentPowerupFrequency = PowerupFrequency.High;
                        return IncrementChange.Valid;

                    //To to first custom
                    case PowerupFrequency.High:
                        // Entering custom mode leaves currentPowerupFrequency at High and resets
                        // the slot to 0, so the next label is Custom 1.
                        hasCustomPowerupFrequency = true;
                        currentCustomPowerupFrequencySlot = 0;
                        return IncrementChange.Valid;

                    default:
                        return IncrementChange.Invalid;
                }
            }
        }

        public IncrementChange decrementPowerupFrequency()
        {
            // Every step down in custom mode succeeds. From slot 1 or 2 it moves back one slot;
            // from slot 0 it leaves custom mode and sets the High preset, the entry just before
            // Custom 1.
            if (isCustomPowerupFrequency())
            {
                if (currentCustomPowerupFrequencySlot > 0)
                {
                    --currentCustomPowerupFrequencySlot;
                }
                else
                {
                    hasCustomPowerupFrequency = false;
                    currentPowerupFrequency = PowerupFrequency.High;
                }
                return IncrementChange.Valid;
            }
            else
            {
                switch (currentPowerupFrequency)
                {
                    //Go to previous preset
                    case PowerupFrequency.Low:
                        currentPowerupFrequency = PowerupFrequency.None;
                        return IncrementChange.Valid;
                    case PowerupFrequency.Medium:
                        currentPowerupFrequency = PowerupFrequency.Low;
                        return IncrementChange.Valid;
                    case PowerupFrequency.High:
                        currentPowerupFrequency = PowerupFrequency.Medium;
                        return IncrementChange.Valid;

                    // Below None there is nothing to step to, so Invalid is returned and the
                    // preset stays as it is.
                    default:
                        return IncrementChange.Invalid;
                }
            }
        }

        public bool isCustomPowerupFrequency()
        {
            return hasCustomPowerupFrequency;
        }
        public int getCustomPowerupFrequencySlot()
        {
            return currentCustomPowerupFrequencySlot;
        }

        /// <summary>
        /// Returns the array field itself rather than a new array, so a caller that writes into it
        /// changes this instance's labels.
        /// </summary>
        public String[] getCustomPowerupFrequencyStrings()
        {
            return powerupFrequencyStrings;
        }

        /// <summary>
        /// Gives the slot's frequency as a number for indexing the frequency labels; slots outside
        /// 0 to 2 give 0.
        /// </summary>
        public int getCustomPowerupFrequencyIndex(int customSlot)
        {
            if (customSlot >= 0 && customSlot < numSlots)
            {
                return (byte)customPowerupFrequencies[customSlot];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Steps one slot's frequency up to High without wrapping, returning Invalid at High.
        /// customSlot must be 0 to 2 because it indexes customPowerupFrequencies directly.
        /// </summary>
        public IncrementChange incrementCustomPowerupFrequency(int customSlot)
        {
            switch (customPowerupFrequencies[customSlot])
            {
                    //Go to next preset
                case PowerupFrequency.None:
                    customPowerupFrequencies[customSlot] = PowerupFrequency.Low;
                    return IncrementChange.Valid;
                case PowerupFrequency.Low:
                    customPowerupFrequencies[customSlot] = PowerupFrequency.Medium;
                    return IncrementChange.Valid;
                case PowerupFrequency.Medium:
                    customPowerupFrequencies[customSlot] = PowerupFrequency.High;
                    return IncrementChange.Valid;
                default:
                    return IncrementChange.Invalid;
            }
        }
        /// <summary>
        /// Steps one slot's frequency down to None, returning Invalid at None; the same 0 to 2 slot
        /// rule applies.
        /// </summary>
        public IncrementChange decrementCustomPowerupFrequency(int customSlot)
        {
            switch (customPowerupFrequencies[customSlot])
            {
                    //Go to previous preset
                case PowerupFrequency.Low:
                    customPowerupFrequencies[customSlot] = PowerupFrequency.None;
                    return IncrementChange.Valid;
                case PowerupFrequency.Medium:
                    customPowerupFrequencies[customSlot] = PowerupFrequency.Low;
                    return IncrementChange.Valid;
                case PowerupFrequency.High:
                    customPowerupFrequencies[customSlot] = PowerupFrequency.Medium;
                    return IncrementChange.Valid;
                default:
                    return IncrementChange.Invalid;
            }
        }

        //Takes a custom slot between 0 - 2
        private int getCustomPowerupsEnabledIndex(int customSlot, PowerupType powerup) 
        {
            // The sbyte cast checks the powerup's numeric value against 0 to 5. For slot 2 and
            // powerup 3 the index is 3 + 2*6 = 15. Any slot or powerup outside range maps to index
            // 0, slot 0's first switch.
            if (customSlot >= 0 && customSlot < numSlots && (sbyte)powerup >= 0 && (sbyte)powerup < numPowerups)
            {
                return ((sbyte)powerup) + (customSlot*numPowerups);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Powerup None is never enabled. With a preset frequency every other type counts as
        /// enabled, and only custom mode consults the current slot's switch.
        /// </summary>
        public bool isPowerupEnabled(PowerupType powerup)
        {
            if (powerup == PowerupType.None)
            {
                return false;
            }
            else if (!isCustomPowerupFrequency())
            {
                return true;
            }
            else
            {
                return customPowerupsEnabled[getCustomPowerupsEnabledIndex(currentCustomPowerupFrequencySlot, powerup)];
            }
        }

        public string[] getCustomPowerupEnabledStrings()
        {
            return powerupEnabledStrings;
        }

        /// <summary>
        /// Turns a slot's switch into 0 or 1, so the result can index the Off/On labels.
        /// </summary>
        public int getCustomPowerupEnabledIndex(int customSlot, PowerupType powerup)
        {
            if (customPowerupsEnabled[getCustomPowerupsEnabledIndex(customSlot, powerup)])
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Incrementing means switching on: the flag is set only when it was off, and Invalid is
        /// returned when it was already on, so the control does not cycle.
        /// </summary>
        public IncrementChange incrementCustomPowerupEnabled(int customSlot, PowerupType powerup)
        {
            if (!customPowerupsEnabled[getCustomPowerupsEnabledIndex(customSlot, powerup)])
            {
                customPowerupsEnabled[getCustomPowerupsEnabledIndex(customSlot, powerup)] = true;
                return IncrementChange.Valid;
            }
            else
            {
                return IncrementChange.Invalid;
            }
        }

        /// <summary>
        /// Switches off, returning Invalid if the powerup was already off.
        /// </summary>
        public IncrementChange decrementCustomPowerupEnabled(int customSlot, PowerupType powerup)
        {
            if (customPowerupsEnabled[getCustomPowerupsEnabledIndex(customSlot, powerup)])
            {
                customPowerupsEnabled[getCustomPowerupsEnabledIndex(customSlot, powerup)] = false;
                return IncrementChange.Valid;
            }
            else
            {
                return IncrementChange.Invalid;
            }
        }

        /// <summary>
        /// Enters custom mode at the given slot, storing it as given; values 0 to 2 select a slot.
        /// </summary>
        public void setCustomPowerupSlot(byte customSlot)
        {
            hasCustomPowerupFrequency = true;
            currentCustomPowerupFrequencySlot = customSlot;
        }

        /// <summary>
        /// customSlot indexes the array directly, so it must be 0 to 2; the frequency is stored as
        /// passed.
        /// </summary>
        public void setCustomPowerupSlotFrequency(byte customSlot, PowerupFrequency frequency)
        {
            customPowerupFrequencies[customSlot] = frequency;
        }

        /// <summary>
        /// Writes one switch directly, without the status checks of the increment and decrement
        /// methods.
        /// </summary>
        public void setCustomPowerupEnabled(byte customSlot, PowerupType powerup, bool enabled)
        {
            customPowerupsEnabled[getCustomPowerupsEnabledIndex(customSlot, powerup)] = enabled;
        }

        /// <summary>
        /// In custom mode each mutator has its own frequency in the current slot's row; with a
        /// preset, every mutator shares currentGameModeFrequency.
        /// </summary>
        public GameModeFrequency getGameModeFrequency(MutatorType gameMode)
        {
            if (isCustomGameModeFrequency())
            {
                return customGameModeFrequencies[getCustomGameModeIndex(currentCustomGameModeFrequencySlot, gameMode)];
            }
            else
            {
                return currentGameModeFrequency;
            }
        }

        /// <summary>
        /// Custom mode shows the 1-based slot. Otherwise the label is indexed by the stored preset
        /// directly rather than through getGameModeFrequency.
        /// </summary>
        public string getGameModeFrequencyString()
        {
            if (isCustomGameModeFrequency())
            {
                return String.Format("Custom {0}", currentCustomGameModeFrequencySlot + 1);
            }
            else
            {
                return gameModeFrequencyStrings[(byte) currentGameModeFrequency];
            }
        }

        /// <summary>
        /// Walks the ordered list Never, Low, High, Custom 1, Custom 2, Custom 3, which has no
        /// Always step. Past Custom 3 it returns Invalid without wrapping.
        /// </summary>
        public IncrementChange incrementGameModeFrequency()
        {
            if (isCustomGameModeFrequency())
            {
                if (currentCustomGameModeFrequencySlot < numSlots - 1)
                {
                    ++currentCustomGameModeFrequencySlot;
                    return IncrementChange.Valid;
                }
                else
                {
                    return IncrementChange.Invalid;
                }
            }
            else
            {
                switch (currentGameModeFrequency)
                {
                        //Go to next preset
                    case GameModeFrequency.Never:
                        currentGameModeFrequency = GameModeFrequency.Low;
                        return IncrementChange.Valid;
                    case GameModeFrequency.Low:
                        currentGameModeFrequency = GameModeFrequency.High;
                        return IncrementChange.Valid;

                        //To to first custom
                    case GameModeFrequency.High:
                        // Entering custom mode leaves currentGameModeFrequency at High and starts
                        // at slot 0.
                        hasCustomGameModeFrequency = true;
                        currentCustomGameModeFrequencySlot = 0;
                        return IncrementChange.Valid;

                    default:
                        return IncrementChange.Invalid;
                }
            }
        }

        public IncrementChange decrementGameModeFrequency()
        {
            // From slot 0 it leaves custom mode and sets the High preset, so a step down from
            // Custom 1 lands on High.
            if (isCustomGameModeFrequency())
            {
                if (currentCustomGameModeFrequencySlot > 0)
                {
                    --currentCustomGameModeFrequencySlot;
                }
                else
                {
                    hasCustomGameModeFrequency = false;
                    currentGameModeFrequency = GameModeFrequency.High;
                }
                return IncrementChange.Valid;
            }
            else
            {
                switch (currentGameModeFrequency)
                {
                        //Go to previous preset
                    case GameModeFrequency.Low:
                        currentGameModeFrequency = GameModeFrequency.Never;
                        return IncrementChange.Valid;
                    case GameModeFrequency.High:
                        currentGameModeFrequency = GameModeFrequency.Low;
                        return IncrementChange.Valid;

                    // At Never, or for any value not listed, nothing changes and Invalid is
                    // returned.
                    default:
                        return IncrementChange.Invalid;
                }
            }
        }

        //Takes a custom slot between 0 - 2
        private int getCustomGameModeIndex(int customSlot, MutatorType gameMode)
        {
            // The mutator is compared as an enum against 0 and against numGameModes cast to
            // MutatorType. For slot 1 and mutator 4 the index is 4 + 1*10 = 14; input out of range
            // maps to 0.
            if (customSlot >= 0 && customSlot < numSlots && gameMode >= 0 && gameMode < (MutatorType)numGameModes)
            {
                return ((byte)gameMode) + (customSlot * numGameModes);
            }
            else
            {
                return 0;
            }
        }

        public bool isCustomGameModeFrequency()
        {
            return hasCustomGameModeFrequency;
        }

        public int getCustomGameModeFrequencySlot()
        {
            return currentCustomGameModeFrequencySlot;
        }

        public String[] getCustomGameModeFrequencyStrings()
        {
            return gameModeFrequencyStrings;
        }

        /// <summary>
        /// Gives the mutator's frequency in the given slot as a number for indexing
        /// gameModeFrequencyStrings.
        /// </summary>
        public int getCustomGameModeFrequencyIndex(int customSlot, MutatorType gameMode)
        {
            return (byte)customGameModeFrequencies[getCustomGameModeIndex(customSlot, gameMode)];
        }

        /// <summary>
        /// Custom per-mutator steps go one past the preset list: Never, Low, High, Always, with
        /// Invalid at Always.
        /// </summary>
        public IncrementChange incrementCustomGameModeFrequency(int customSlot, MutatorType gameMode)
        {
            switch (customGameModeFrequencies[getCustomGameModeIndex(customSlot, gameMode)])
            {
                    //Go to next preset
                case GameModeFrequency.Never:
                    customGameModeFrequencies[getCustomGameModeIndex(customSlot, gameMode)] = GameModeFrequency.Low;
                    return IncrementChange.Valid;
                case GameModeFrequency.Low:
                    customGameModeFrequencies[getCustomGameModeIndex(customSlot, gameMode)] = GameModeFrequency.High;
                    return IncrementChange.Valid;
                case GameModeFrequency.High:
                    customGameModeFrequencies[getCustomGameModeIndex(customSlot, gameMode)] = GameModeFrequency.Always;
                    return IncrementChange.Valid;
                default:
                    return IncrementChange.Invalid;
            }
        }
        /// <summary>
        /// Steps down to Never, returning Invalid there. The index is recomputed for each access
        /// but resolves to the same entry every time.
        /// </summary>
        public IncrementChange decrementCustomGameModeFrequency(int customSlot, MutatorType gameMode)
        {
            switch (customGameModeFrequencies[getCustomGameModeIndex(customSlot, gameMode)])
            {
                    //Go to previous preset
                case GameModeFrequency.Low:
                    customGameModeFrequencies[getCustomGameModeIndex(customSlot, gameMode)] = GameModeFrequency.Never;
                    return IncrementChange.Valid;
                case GameModeFrequency.High:
                    customGameModeFrequencies[getCustomGameModeIndex(customSlot, gameMode)] = GameModeFrequency.Low;
                    return IncrementChange.Valid;
                case GameModeFrequency.Always:
                    customGameModeFrequencies[getCustomGameModeIndex(customSlot, gameMode)] = GameModeFrequency.High;
                    return IncrementChange.Valid;
                default:
                    return IncrementChange.Invalid;
            }
        }

        /// <summary>
        /// Switches game modes to custom and stores the slot as given.
        /// </summary>
        public void setCustomGameModeSlot(byte customSlot)
        {
            hasCustomGameModeFrequency = true;
            currentCustomGameModeFrequencySlot = customSlot;
        }

        /// <summary>
        /// Reduces the choice to the two extremes: true stores Always and false stores Never, so a
        /// Low or High setting is replaced.
        /// </summary>
        public void setCustomGameModeEnabled(byte customSlot, MutatorType gameMode, bool enabled)
        {
            if (enabled)
            {
                customGameModeFrequencies[getCustomGameModeIndex(customSlot, gameMode)] = GameModeFrequency.Always;
            }
            else
            {
                customGameModeFrequencies[getCustomGameModeIndex(customSlot, gameMode)] = GameModeFrequency.Never;
            }
        }

        /// <summary>
        /// Writes a fixed layout: the version byte, five setting bytes, two flags, the difficulty,
        /// the two preset, custom-flag and slot triples, then 3 slot frequencies, 18 powerup
        /// switches and 30 mutator frequencies. That is 66 bytes, since BinaryWriter writes each
        /// bool as one byte. load reads in the same order, so the two methods must change together.
        /// </summary>
        public bool save(BinaryWriter writer)
        {
            try
            {
                writer.Write(version);

                writer.Write(musicVolume);
                writer.Write(soundVolume);
                writer.Write(screenScaleIndex);
                writer.Write(killLimitIndex);
                writer.Write(roundLimitIndex);

                writer.Write(hasTerrain);
                writer.Write(hasInsaneMode);

                // Enums are written as single bytes through a cast, so only their low byte is
                // stored.
                writer.Write((byte) aiDifficulty);

                writer.Write((byte) currentPowerupFrequency);
                writer.Write(hasCustomPowerupFrequency);
                writer.Write(currentCustomPowerupFrequencySlot);

                writer.Write((byte) currentGameModeFrequency);
                writer.Write(hasCustomGameModeFrequency);
                writer.Write(currentCustomGameModeFrequencySlot);

                // Arrays are written at their current lengths, which initialise fixes at 3, 18 and
                // 30; load reads the same counts back.
                for (int a = 0; a < customPowerupFrequencies.Length; ++a)
                {
                    writer.Write((byte) customPowerupFrequencies[a]);
                }

                for (int b = 0; b < customPowerupsEnabled.Length; ++b)
                {
                    writer.Write(customPowerupsEnabled[b]);
                }

                for (int c = 0; c < customGameModeFrequencies.Length; ++c)
                {
                    writer.Write((byte) customGameModeFrequencies[c]);
                }

                // Reached only when every write finished without an exception.
                Console.Out.WriteLine("Saved");
            }
            catch (IOException)
            {
                // Only I/O and disposed-stream errors become a false return; any other exception
                // passes to the caller.
                Console.Out.WriteLine("Failed to save - IOException");
                return false;
            }
            catch (ObjectDisposedException)
            {
                Console.Out.WriteLine("Failed to save - ObjectDisposedException");
                return false;
            }

            return true;
        }

        public bool load(BinaryReader reader)
        {
            try
            {
                // A version mismatch rejects the file outright: settings are reset to defaults and
                // false is returned, with nothing else read.
                byte fileVersion = reader.ReadByte();

                if (fileVersion != version)
                {
                    Console.WriteLine("Failed to load - Incorrect version");
                    initialise();
                    return false;
                }

                musicVolume = reader.ReadByte();
                // The upper bound is exclusive, so 0 to 10 pass and anything larger becomes 10.
                if (!validate(musicVolume,0,11))
                {
                    musicVolume = 10;
                }
                // Called as soon as the music volume has been read and checked, before the
                // remaining fields are read.
                MusicManager.updateVolume();

                soundVolume = reader.ReadByte();
                if (!validate(soundVolume,0,11))
                {
                    soundVolume = 10;
                }
                screenScaleIndex = reader.ReadByte();
                // Each index is checked against the length of its own table and replaced by its
                // default when out of range; for example, a saved scale index of 9 becomes 6.
                if (!validate(screenScaleIndex, 0, (byte) screenScales.Length))
                {
                    screenScaleIndex = 6;
                }
                killLimitIndex = reader.ReadByte();
                if (!validate(killLimitIndex, 0, (byte) limits.Length))
                {
                    killLimitIndex = 6;
                }
                roundLimitIndex = reader.ReadByte();
                if (!validate(roundLimitIndex, 0, (byte) limits.Length))
                {
                    roundLimitIndex = 0;
                }

                hasTerrain = reader.ReadBoolean();
                hasInsaneMode = reader.ReadBoolean();

                // From here on, values are used as read, without range checks; the getters'
                // fallbacks, such as Unknown, None and index 0, cover values outside range.
                aiDifficulty = (AIDifficulty) reader.ReadByte();

                currentPowerupFrequency = (PowerupFrequency) reader.ReadByte();
                hasCustomPowerupFrequency = reader.ReadBoolean();
                currentCustomPowerupFrequencySlot = reader.ReadByte();

                currentGameModeFrequency = (GameModeFrequency) reader.ReadByte();
                hasCustomGameModeFrequency = reader.ReadBoolean();
                currentCustomGameModeFrequencySlot = reader.ReadByte();

                // Reads the arrays in the order save wrote them, using the lengths initialise
                // allocated.
                for (int a = 0; a < customPowerupFrequencies.Length; ++a)
                {
                    customPowerupFrequencies[a] = (PowerupFrequency) reader.ReadByte();
                }

                for (int b = 0; b < customPowerupsEnabled.Length; ++b)
                {
                    customPowerupsEnabled[b] = reader.ReadBoolean();
                }

                for (int c = 0; c < customGameModeFrequencies.Length; ++c)
                {
                    customGameModeFrequencies[c] = (GameModeFrequency) reader.ReadByte();
                }

                Console.Out.WriteLine("Loaded");
                return true;
            }
            catch (EndOfStreamException)
            {
                // A short stream throws EndOfStreamException, which is caught here before its base
                // type IOException. Every failure path resets to defaults with initialise and
                // returns false.
                Console.Out.WriteLine("Failed to load - EndOfStreamException");
                initialise();
                return false;
            }
            catch (IOException)
            {
                Console.Out.WriteLine("Failed to load - IOException");
                initialise();
                return false;
            }
            catch (ObjectDisposedException)
            {
                Console.Out.WriteLine("Failed to load - ObjectDisposedException");
                initialise();
                return false;
            }
            catch
            {
                // The final catch takes any other exception, including one thrown by
                // MusicManager.updateVolume, and treats it like the others.
                Console.Out.WriteLine("Failed to load - Unknown exception");
                initialise();
                return false;
            }
        }

        /// <summary>
        /// Tests minInclusive &lt;= value &lt; maxExclusive, so a bound of 11 admits 10 but not 11.
        /// </summary>
        public bool validate(byte value, byte minInclusive, byte maxExclusive)
        {
            return value >= minInclusive && value < maxExclusive;
        }

        /// <summary>
        /// Starts from a fresh instance, whose constructor allocates new arrays, then copies every
        /// field and array element. Later changes to either object therefore leave the other alone,
        /// and any new field must also be copied here.
        /// </summary>
        public GameSettings createCopy()
        {
            GameSettings copy = new GameSettings();
            copy.musicVolume = musicVolume;
            copy.soundVolume = soundVolume;
            copy.screenScaleIndex = screenScaleIndex;

            copy.killLimitIndex = killLimitIndex;
            copy.roundLimitIndex = roundLimitIndex;

            copy.hasTerrain = hasTerrain;
            copy.hasInsaneMode = hasInsaneMode;
            copy.aiDifficulty = aiDifficulty;

            copy.currentPowerupFrequency = currentPowerupFrequency;
            copy.hasCustomPowerupFrequency = hasCustomPowerupFrequency;
            copy.currentCustomPowerupFrequencySlot = currentCustomPowerupFrequencySlot;

            copy.currentGameModeFrequency = currentGameModeFrequency;
            copy.hasCustomGameModeFrequency = hasCustomGameModeFrequency;
            copy.currentCustomGameModeFrequencySlot = currentCustomGameModeFrequencySlot;

            for (int a = 0; a < customPowerupFrequencies.Length; ++a)
            {
                copy.customPowerupFrequencies[a] = customPowerupFrequencies[a];
            }

            for (int b = 0; b < customPowerupsEnabled.Length; ++b)
            {
                copy.customPowerupsEnabled[b] = customPowerupsEnabled[b];
            }

            for (int c = 0; c < customGameModeFrequencies.Length; ++c)
            {
                copy.customGameModeFrequencies[c] = customGameModeFrequencies[c];
            }

            return copy;
        }
    }
}
