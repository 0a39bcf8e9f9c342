namespace InsaneGame4.GameData
{
    /// <summary>
    /// Shared flags that coordinate transitions between game states. They all start false and are
    /// set and cleared by the states that use them.
    /// </summary>
    public class BooleanStates
    {
        //Use to determine if the game is in the process of starting.
        private bool gameStartingFromMenu;
        //Use to determine if the game is in the process of ending when the game is paused.
        private bool gameEndingFromPause;
        //Use to determine if the game is in the process of ending when the game is finished.
        private bool gameEndingFromEndGame;

        //Use to determine if the game is in the process of ending to display the end-summary.
        private bool gameEndingToEndSummary;
        //Use to determine if a new round is being started.
        private bool gameStartingNewRound;
        //Use to determine whether the game is paused.
        private bool gamePaused;
        //Use to determine whether or not the settings have been loaded from file.
        private bool loadedSettingsFromFile;
        //Use to determine whether the background rendertarget is to be cleared
        private bool clearSimulationRendertargetsNextFrame;
        //Use to determine whether the trial tutorial is happening
        private bool playedTrialTutorial;
        //Use to avoid saving the settings file.
        private bool doNotSave;

        public bool GameStartingFromMenu
        {
            get
            {
                return gameStartingFromMenu;
            }
            set
            {
                gameStartingFromMenu = value;
            }
        }

        public bool GameEndingFromPause
        {
            get
            {
                return gameEndingFromPause;
            }
            set
            {
                gameEndingFromPause = value;
            }
        }

        public bool GameEndingFromEndGame
        {
            get
            {
                return gameEndingFromEndGame;
            }
            set
            {
                gameEndingFromEndGame = value;
            }
        }

        public bool GameEndingToEndSummary
        {
            get
            {
                return gameEndingToEndSummary;
            }
            set
            {
                gameEndingToEndSummary = value;
            }
        }

        public bool GameStartingNewRound
        {
            get
            {
                return gameStartingNewRound;
            }
            set
            {
                gameStartingNewRound = value;
            }
        }

        public bool GamePaused
        {
            get
            {
                return gamePaused;
            }
            set
            {
                gamePaused = value;
            }
        }

        public bool LoadedSettingsFromFile
        {
            get
            {
                return loadedSettingsFromFile;
            }
            set
            {
                loadedSettingsFromFile = value;
            }
        }

        public bool ClearSimulationRendertargetsNextFrame
        {
            get
            {
                return clearSimulationRendertargetsNextFrame;
            }
            set
            {
                clearSimulationRendertargetsNextFrame = value;
            }
        }

        /// <summary>
        /// TutorialState sets this whenever it shows a tip. Nothing shown here clears it again.
        /// </summary>
        public bool PlayedTrialTutorial
        {
            get
            {
                return playedTrialTutorial;
            }
            set
            {
                playedTrialTutorial = value;
            }
        }

        public bool DoNotSave
        {
            get
            {
                return doNotSave;
            }
            set
            {
                doNotSave = value;
            }
        }

        /// <summary>
        /// Every flag starts false, which matches the C# defaults. The explicit assignments keep
        /// the starting state in view.
        /// </summary>
        public BooleanStates()
        {
            gameStartingFromMenu = false;
            gameEndingFromPause = false;
            gameEndingFromEndGame = false;
            gameEndingToEndSummary = false;
            gameStartingNewRound = false;
            gamePaused = false;
            loadedSettingsFromFile = false;
            clearSimulationRendertargetsNextFrame = false;
            playedTrialTutorial = false;
            doNotSave = false;
        }
    }
}
