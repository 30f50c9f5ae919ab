/*
 * Drives the game's Flash-based user interface as a finite state machine that moves between
 * loading, start page, in-game HUD, reward, timeout and final-reward screens. Each state has
 * enter, exec and exit callbacks that build their screen from library clips on the overlay stage,
 * poll input each frame, and tear the clips down again. Progress is held in PlayerPersistentData
 * and carried between states. The running score lives in the game manager: reward screens add to
 * it and write it back. In-game popups form a stack that pauses and resumes the master time
 * source, and most buttons route through a few click handlers that switch on the clip's name and
 * do nothing while input is locked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.events;
using pumpkin.swf;
using pumpkin.text;
using SBS.Core;
using SBS.Core.FSM;
using System;

public class FR2_Interface : FiniteStateMachine {

    /// <summary>
    /// Endpoints for the language analytics requests fired by LaunchLangEvent from the start page
    /// and the flag toggle; the responses are never read.
    /// </summary>
    private const string freerunning2_en_only = "http://ads.publisher.example/RealMedia/ads/adstream_sx.ads/publisher.example/freerunning2_en_version_only/000000@x01";
    private const string freerunning2_non_en = "http://ads.publisher.example/RealMedia/ads/adstream_sx.ads/publisher.example/freerunning2_non_en_language/000000@x01";
    private const string freerunning2_click_en_flag = "http://ads.publisher.example/RealMedia/ads/adstream_sx.ads/publisher.example/freerunning2_click_en_flag/000000@x01";
    private const string freerunning2_return_to_original_language = "http://ads.publisher.example/RealMedia/ads/adstream_sx.ads/publisher.example/freerunning2_return_to_original_language/000000@x01";

    private const string freerunning2_chinese_language = "http://ads.publisher.example/RealMedia/ads/adstream_sx.ads/publisher.example/freerunning2_cs_version_only/000000@x01";	
    private const string freerunning2_japanese_language = "http://ads.publisher.example/RealMedia/ads/adstream_sx.ads/publisher.example/freerunning2_jp_version_only/000000@x01";
    private const string freerunning2_hindi_language = "http://ads.publisher.example/RealMedia/ads/adstream_sx.ads/publisher.example/freerunning2_in_version_only/000000@x01";

    /// <summary>
    /// NextLevel compares the incremented level index against this count, so reaching it means
    /// every level has been cleared.
    /// </summary>
    public static int LevelsCount = 10;
    /// <summary>
    /// Scene names indexed by level number; StartLevelMessage.levelIndex and the saved current
    /// level both index into this array.
    /// </summary>
    public static string[] LevelNames = new string[]{
                "level_christmas",
                "level_2",
                "level_3",
                "level_4",
                "level_5",
                "level_6",
                "level_7",
                "level_9",
                "level_8",
                "level_10"
            };

    /// <summary>
    /// Looks up the loaded scene in LevelNames, so it yields -1 when the active scene is not one of
    /// the listed levels.
    /// </summary>
    public int CurrentLevel { get { return Array.IndexOf(LevelNames, Application.loadedLevelName); } }

    #region Constants
    //STATES
    public static int Void = -2;
    public static int Loading = -1;
    public static int StartPage = 0;
    public static int IngamePage = 1;
    public static int RewardPage = 2;
    public static int NegRewardPage = 3;
    public static int FinalRewardPage = 4;
    #endregion

    #region Members

    #region Vars

    protected Stage stage;
    protected PlayerPersistentData playerData;

    protected FR2_CameraManager cameraManager;
    protected FR2_GameManager gameManager;
    protected FR2_SoundsManager soundsManager;
    protected FR2_OffgameSoundsManager offgameSoundsManager;
    protected LocalizationUtils localizationUtils;

    protected GameObject player;
    protected Color timeColor;

    /// <summary>
    /// Set once StartInterface has registered every state and switched to the start page.
    /// </summary>
    protected bool initialized;
    /// <summary>
    /// Checked at the top of nearly every click, hover and key handler; LockInput and UnlockInput
    /// toggle it.
    /// </summary>
    protected bool inputEnabled = true;
    /// <summary>
    /// Master time source's total time at the last in-game button press, updated by OnBtnsClick.
    /// </summary>
    protected float lastClickPressTime = -1;

    #endregion

    #region Icons

    protected int playButtonWidth = 80;
    protected int continueButtonWidth = 130;
    protected int playAgainButtonWidth = 160;
    protected int buttonsWidth = 160;
    protected int tryAgainButtonWidth = 140;

    #endregion

    #region UI - Offgame
    protected MovieClip mcOffgame;
    protected MovieClip mcPopupOffgame;
    protected MovieClip mcPopup;
    protected TextField tfLevelLabel;
    protected TextField tfTotalScoreLabel;
    protected TextField tfTotalScore;
    protected TextField tfTimeSavedLabel;
    protected TextField tfTimeSavedScore;
    protected TextField tfTimeSavedTime;
    protected TextField tfCurrentScoreLabel;
    protected TextField tfCurrentScore;
    protected MovieClip btMenu;
    protected MovieClip btBack;
    protected MovieClip btTryAgain;
    protected MovieClip btPlayAgain;
    protected MovieClip mcNorronorLogo;
    #endregion

    /// <summary>
    /// Holds the label passed to the current offgame popup.
    /// </summary>
    protected string currentStateLabel;
    protected int totalGameScore;
    protected int timeSavedScore;
    #region StartLevelMsg
    /// <summary>
    /// Tells the loading state which level to stream and whether to land on the start page or go
    /// straight into play once loading ends.
    /// </summary>
    public class StartLevelMessage {
        public int levelIndex;
        public bool goToStartPage = true;
        public StartLevelMessage(int _levelIndex, bool _goToStartPage) {
            levelIndex = _levelIndex;
            goToStartPage = _goToStartPage;
        }
    }
    #endregion

    #region PlayerPersistentData
    /// <summary>
    /// Player progress saved through PlayerPrefs under the keys "cl", "ts" and "bs" for current
    /// level, total score and best score.
    /// </summary>
    public class PlayerPersistentData {
        private int currentLevel;
        private int totalScore;
        private int bestScore;
        /// <summary>
        /// Loads at once, so a new instance reflects whatever was last saved.
        /// </summary>
        public PlayerPersistentData() {
            Load();
        }
        public int GetTotalScore() {
            return totalScore;
        }
        /// <summary>
        /// Raises the best score whenever the new total beats it; the best score is never lowered
        /// here.
        /// </summary>
        public void SetTotalScore(int newTotalScore) {
            totalScore = newTotalScore;
            if (bestScore < totalScore) {
                bestScore = totalScore;
            }
        }
        public int GetCurrentLevel() {
            return currentLevel;
        }
        /// <summary>
        /// Advances one level and returns true only when the index lands exactly on LevelsCount,
        /// e.g. going from 9 to 10 reports the final level as done.
        /// </summary>
        public bool NextLevel() {
            currentLevel++;
            return currentLevel == LevelsCount;
        }
        /// <summary>
        /// Clears level and total but keeps the best score, so a new run does not lose the record.
        /// </summary>
        public void Reset() {
            currentLevel = 0;
            totalScore = 0;
        }
        /// <summary>
        /// Each read uses the field's current value as the fallback, which is zero for a fresh
        /// instance.
        /// </summary>
        public void Load() {
            currentLevel = PlayerPrefs.GetInt("cl", currentLevel);
            totalScore = PlayerPrefs.GetInt("ts", totalScore);
            Debug.Log("LOAD TOTAL SCORE" + totalScore);
            bestScore = PlayerPrefs.GetInt("bs", bestScore);
        }
        /// <summary>
        /// Writes all three keys and flushes PlayerPrefs to storage at once, not waiting for
        /// application quit.
        /// </summary>
        public void Save() {
            PlayerPrefs.SetInt("cl", currentLevel);
            PlayerPrefs.SetInt("ts", totalScore);
            Debug.Log("SAVE TOTAL SCORE" + totalScore);
            PlayerPrefs.SetInt("bs", bestScore);
            PlayerPrefs.Save();
        }
    }
    #endregion
    /// <summary>
    /// Set by StartLevel and cleared in OnLoadingExit, so it is only valid while the loading state
    /// is active.
    /// </summary>
    private StartLevelMessage startLevelMsg;

    private MovieClip mcLoadingBar;

    protected MovieClip mcStartpage;
    protected MovieClip btPlaySP;
    protected MovieClip btContinueSP;
    protected MovieClip btMoreGames;
    protected MovieClip btHighscore;
    protected MovieClip mcBlackFade;

    #region Language Selectors
    protected MovieClip mcLangFlags;
    protected MovieClip mcLanguageSelectorModule;
    protected MovieClip mcFlagMenuAnim;
    protected MovieClip mcFlagMenu;
    protected MovieClip mcFlagPopup;
    /// <summary>
    /// Thirteen flag clips, filled from children named mcLang1 to mcLang13 in menu and popup
    /// selector modes only.
    /// </summary>
    protected MovieClip[] mcLang = new MovieClip[13];
    public enum LangSelectorType { eng, mono, menu, popup }
    /// <summary>
    /// Chooses the language selector layout; its numeric value is also used as the selector
    /// module's frame.
    /// </summary>
    public LangSelectorType langSelType = LangSelectorType.mono;
    /// <summary>
    /// Cleared at the end of each start page entry, so first-visit analytics and the popup selector
    /// happen once per session.
    /// </summary>
    public bool firstTimeInStartPage = true;
    /// <summary>
    /// While true, hovering the main flag clip does not highlight it; set when the flag popup is
    /// open.
    /// </summary>
    public bool disableInputForLang;
    /// <summary>
    /// Gates the mono-mode analytics sequence: 1 after a non-English first visit, 2 after switching
    /// to English, 3 after switching back.
    /// </summary>
    public int languageEventsCounter;
    #endregion

    #region Packs
    /// <summary>
    /// Wraps one collectible pack icon; its frame label "on" marks it taken and "gh" shows it
    /// empty.
    /// </summary>
    public class InterfacePack {
        public MovieClip mcPack;
        public bool packTaken;
        public int idPack;
        public InterfacePack(MovieClip mc, int id) {
            mcPack = mc;
            idPack = id;
        }
        /// <summary>
        /// Plays the pickup animation from "start" and, on reaching "end", settles into the taken
        /// state and removes its own frame script so it fires only once.
        /// </summary>
        public void PlayTakenAnim() {
            mcPack.gotoAndStop("start");
            mcPack.play();
            mcPack.addFrameScript("end", (n) => {
                SetPackState(true);
                mcPack.addFrameScript("end", null);
            });
        }
        /// <summary>
        /// Keeps the visual frame and packTaken in step; the reward screen reads packTaken to count
        /// collected packs.
        /// </summary>
        public void SetPackState(bool taken) {
            mcPack.gotoAndStop(taken ? "on" : "gh");
            packTaken = taken;
        }
    }
    #endregion

    protected MovieClip btContinue;
    /// <summary>
    /// True when the last reward screen completed the final level, making Continue go to the final
    /// reward page.
    /// </summary>
    protected bool lastReward = false;

    protected TextField tfPacksLabel;
    protected TextField tfPacksScore;
    protected TextField tfPacksText;

    protected TextField tfTryAgainLabel;

    /// <summary>
    /// Created fresh in OnIngameEnter; the reward screen reuses these objects, swapping in its own
    /// clips but keeping packTaken.
    /// </summary>
    protected InterfacePack[] mcPacks = new InterfacePack[3];

    public bool InputEnabled {
        get { return inputEnabled; }
    }

    public PlayerPersistentData PlayerData {
        get { return playerData; }
    }

    /// <summary>
    /// Lets the negative and final reward exec handlers run their one-time setup on the first frame
    /// after entry.
    /// </summary>
    protected bool firstFrame;

    protected MovieClip mcIngame;

    protected MovieClip mcOffgameHelp;
    protected MovieClip mcPopupOffgameHelp;
    protected MovieClip btHelpBack;
    protected MovieClip btHelpSoundOn;
    protected MovieClip btHelpSoundOff;
    protected MovieClip btHelpMenu;
    protected MovieClip btHelpHelp;

    #region NavBar
    protected MovieClip btAudio;
    protected MovieClip btSoundOff;
    protected MovieClip btSoundOn;
    protected MovieClip btHelp;
    protected MovieClip btPlay;
    protected MovieClip btPause;
    protected MovieClip btQuit;
    #endregion

    #region Ingame Variables

    protected TextField tfScoreLabel;
    protected TextField tfScore;
    protected TextField tfScoreS;
    protected TextField tfTimeLabel;
    protected TextField tfTime;
    protected TextField tfTimeS;
    protected TextField tfLevel;
    protected TextField tfLevelS;

    protected MovieClip mcProgressBar;
    protected MovieClip mcSantaBar;
    protected MovieClip mcSantaProgressBar;
    protected MovieClip mcSantaHatGlow;
    protected bool santaHatGlowing;

    protected MovieClip mcPopupIngame;
    protected MovieClip mcPopupTutorial;


    protected MovieClip btYes;
    protected MovieClip btNo;
    protected MovieClip btPlayPopup;
    protected MovieClip btPlayTutorial;

    protected MovieClip mcSvolaz;
    protected MovieClip mcSvolazCombo;

    protected bool btHelpEnabled = true;
    protected bool btQuitEnabled = true;

    /// <summary>
    /// Flyer clips created during play; PauseFlyiers and UnpauseFlyiers stop and restart every
    /// entry.
    /// </summary>
    protected List<MovieClip> flyiersList = new List<MovieClip>();

    /// <summary>
    /// Popup stack: the last node is the visible popup, and removing it reveals the one below.
    /// </summary>
    protected LinkedList<string> popups = new LinkedList<string>();

    /// <summary>
    /// Holds whether a drop is active.
    /// </summary>
    protected bool dropActive;
    protected String comboString;

    /// <summary>
    /// Player z at level start and the finish line z; OnIngameExec maps the player's position
    /// between them onto the progress bar.
    /// </summary>
    protected float startPlayerPositionZ;
    protected float finalPlayerPositionZ;
    protected float progressZ;
    #endregion

    #endregion

    #region Methods

    public MovieClip Ingame {
        get { return mcIngame; }
    }
    
    public float LastClickPressTime {
        get {
            return lastClickPressTime;
        }
    }

    /// <summary>
    /// Describes one floating message: which library clip to spawn, its translation key and its
    /// position in the in-game clip.
    /// </summary>
    public class FlyiersOptions {
        public enum FlyierType {
            GoodEnd, 
            BadEnd, 
            Bonus, 
            Malus, 
            MoreTime, 
            HurryUp, 
            Text, 
            ChristmasScore200,
            ChristmasScore500,
            ChristmasText
        };
        public FlyierType type;
        public int x;
        public int y;
        public string flyierText;
        public FlyiersOptions(FlyierType _type, string _text, int _x, int _y) {
            type = _type;
            flyierText = _text;
            x = _x;
            y = _y;
        }
    };

    private void OnGUI() {
    }

    private void Awake() {
        Debug.Log("AWAKE INTERFACE");
    }

    /// <summary>
    /// Shows the special-mode timer bar at full width; OnIngameExec then shrinks it as the mode's
    /// timer runs down.
    /// </summary>
    private void OnStartSpecialMode() {
        mcSantaBar.visible = true;
        mcSantaProgressBar.scaleX = 1.0f;
    }
    private void OnEndSpecialMode() {
        mcSantaBar.visible = false;
    }
    /// <summary>
    /// Waits until the end of the frame and then pops the top popup only if it is still a tutorial
    /// one, so a popup opened meanwhile is left alone.
    /// </summary>
    IEnumerator DeferTutorialDone() {
        yield return new WaitForEndOfFrame();
        if (popups.Count > 0 && IsAPopupTutorial(popups.Last.Value)) {
            RemovePopup();
        }
    }
    private void TutorialDone() {
        StartCoroutine(DeferTutorialDone());
    }

    /// <summary>
    /// Index of the next pack icon to grey out in the opening animation; -1 means the animation is
    /// over or was cut short.
    /// </summary>
    protected int initialAnimationPacksIdx = 0;
    /// <summary>
    /// Seconds until the next pack greys out; reset to initialAnimationPacksDeltaTime after each
    /// step.
    /// </summary>
    protected float initialAnimationPacksTimer = -1;
    protected float initialAnimationPacksDeltaTime = 0.35f;

    /// <summary>
    /// A pickup during the opening animation ends it at once, greying all three icons first so the
    /// taken pack animates from an empty slot.
    /// </summary>
    private void OnPackTaken(int packId) {
        if (initialAnimationPacksIdx >= 0) {
            initialAnimationPacksIdx = -1;
            mcPacks[0].SetPackState(false);
            mcPacks[1].SetPackState(false);
            mcPacks[2].SetPackState(false);
        }
        // Matches on idPack, which OnIngameEnter sets to 1 to 3, not on array index.
        for (int i = 0; i < mcPacks.Length; i++) {
            if (mcPacks[i].idPack == packId) {
                mcPacks[i].PlayTakenAnim();
            }
        }
    }

    /// <summary>
    /// Wires up managers, localization listeners and the overlay stage, then registers every
    /// state's callbacks; it must run before any State assignment, since the switch to StartPage at
    /// its end enters the first screen.
    /// </summary>
    private void StartInterface() {

        playerData = new PlayerPersistentData();
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<FR2_GameManager>();
        offgameSoundsManager = GameObject.FindGameObjectWithTag("Interface").GetComponent<FR2_OffgameSoundsManager>();
        localizationUtils = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<LocalizationUtils>();
        Localizations.Instance.initialize();
        Localizations.Instance.listeners.Add(gameObject);
        Localizations.Instance.listeners.Add(localizationUtils.gameObject);

        Debug.Log("START INTERFACE" + playerData.GetCurrentLevel() + "soundsma" + gameManager);

        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        stage = MovieClipOverlayCameraBehaviour.instance.stage;

        // No-op callback reused for all three handlers of the Void state.
        Object<FSMObject, int>.Function voidFunc = delegate(FSMObject self, float time) {

        };
        fsmObject.AddState(Void, voidFunc, voidFunc, voidFunc);
        fsmObject.AddState(Loading, OnLoadingEnter, OnLoadingExec, OnLoadingExit);
        fsmObject.AddState(StartPage, OnStartEnter, OnStartExec, OnStartExit);
        fsmObject.AddState(IngamePage, OnIngameEnter, OnIngameExec, OnIngameExit);

        fsmObject.AddState(RewardPage, OnRewardEnter, OnRewardExec, OnRewardExit);
        fsmObject.AddState(NegRewardPage, OnNegRewardEnter, OnNegRewardExec, OnNegRewardExit);
        fsmObject.AddState(FinalRewardPage, OnFinalRewardEnter, OnFinalRewardExec, OnFinalRewardExit);

        initialized = true;

        State = StartPage;
    }

    /// <summary>
    /// The message is stored before switching to Loading because OnLoadingEnter reads its level
    /// index at once.
    /// </summary>
    private void StartLevel(StartLevelMessage msg) {
        startLevelMsg = msg;
        State = Loading;
    }

    /// <summary>
    /// A timeout leads to the negative reward screen, unless the interface is still on the start
    /// page, in which case the normal reward screen is used.
    /// </summary>
    private void GoToReward() {
        if (gameManager.GameOverType == FR2_GameManager.GameOverTypes.Timeout && State != StartPage) {
            State = NegRewardPage;
        } else {
            State = RewardPage;
        }
    }

    private void GoToRewardCheat() {
        State = RewardPage;
    }

    /// <summary>
    /// Swaps the pause button for the play button and freezes flyers; during play it shows the
    /// pause popup unless a non-tutorial popup is already on top.
    /// </summary>
    private void OnPause() {
        if (btPause != null) {
            btPause.visible = false;
            btPlay.visible = true;
        }
        PauseFlyiers();
        if (IngamePage == State) {
            if ((popups.Count == 0) || IsAPopupTutorial(popups.Last.Value)) {
                ShowPopup("paused");
            }
        }
    }
    private void OnResume() {
        if (btPause != null) {
            btPause.visible = true;
            btPlay.visible = false;
        }
        UnpauseFlyiers();
    }
    /// <summary>
    /// Skips the write when the score field does not exist yet, e.g. before the in-game screen has
    /// been built.
    /// </summary>
    private void UpdateScore(int score) {
        if (tfScore != null) {
            tfScore.text = score.ToString();
        }
    }
    /// <summary>
    /// Hides the special-mode bar and shows a level-complete flyer whose text depends on whether
    /// special mode is on.
    /// </summary>
    private void OnFinished() {
        mcSantaBar.visible = false;
        if (gameManager.IsSpecialMode) {
            CreateFlyier(new FlyiersOptions(FlyiersOptions.FlyierType.GoodEnd, "{santa_finish_move}", 350, 190));
        } else {
            CreateFlyier(new FlyiersOptions(FlyiersOptions.FlyierType.GoodEnd, "{reward_level_completed}", 350, 190));
        }
        
    }

    public void SetState(int state) {
        State = state;
    }

    #region Fades
    /// <summary>
    /// Spawns a full-screen black clip, plays it from "fadein" and removes it when it reaches
    /// "fadeout"; e.g. an 800-pixel-wide screen with a 400-wide clip gives scaleX 2.
    /// </summary>
    private void BlackFadeIn() {
        Debug.Log("FADE IN");
        MovieClip blackFade = new MovieClip("Flash/Utils.swf:mcBlackFadeClass");
        stage.addChild(blackFade);
        blackFade.scaleX = Screen.width / blackFade.width;
        blackFade.scaleY = Screen.height / blackFade.height;
        blackFade.gotoAndPlay("fadein");

        blackFade.addFrameScript("fadeout", delegate(CEvent n) {
            blackFade.stop();
            stage.removeChild(blackFade);
        });
    }

    /// <summary>
    /// Mirror of BlackFadeIn: plays from "fadeout" and removes the clip once it reaches "fadein".
    /// </summary>
    private void BlackFadeOut() {
        Debug.Log("FADE OUT");
        MovieClip blackFade = new MovieClip("Flash/Utils.swf:mcBlackFadeClass");
        stage.addChild(blackFade);
        blackFade.scaleX = Screen.width / blackFade.width;
        blackFade.scaleY = Screen.height / blackFade.height;
        blackFade.gotoAndPlay("fadeout");

        blackFade.addFrameScript("fadein", delegate(CEvent n) {
            blackFade.stop();
            stage.removeChild(blackFade);
        });
    }
    #endregion

    #region Interface Flash
    /// <summary>
    /// Creates a new offgame overlay on the stage with its popup parked on the given label, and
    /// binds the nav bar and menu button to it; callers remove the previous overlay in their exit
    /// handlers.
    /// </summary>
    public void InitOffgame(string offgameLabel) {

        mcOffgame = new MovieClip("Flash/free_running_2.swf:mcOffgameClass");
        stage.addChild(mcOffgame);

        mcPopupOffgame = mcOffgame.getChildByName<MovieClip>("mcPopupOffgame");
        mcPopupOffgame.gotoAndStop(offgameLabel);


        InitNavBarButtons(mcOffgame);

        btMenu = mcOffgame.getChildByName<MovieClip>("btMenu");
        SetupOffgameButton(btMenu);

        mcNorronorLogo = mcOffgame.getChildByName<MovieClip>("mcNorronorLogo");
        // The listener is only added if missing, so repeated setup of the same logo clip does not
        // stack handlers.
        if (!mcNorronorLogo.hasEventListener(MouseEvent.CLICK))
            mcNorronorLogo.addEventListener(MouseEvent.CLICK, OnOffgameBtnsClick);
    }

    /// <summary>
    /// Puts a button in its idle frame and attaches the offgame handlers only where missing, so
    /// calling it again on the same clip is harmless.
    /// </summary>
    public void SetupOffgameButton(MovieClip mc, string txt = "") {
        mc.gotoAndStop("up");

        if (!mc.hasEventListener(MouseEvent.MOUSE_DOWN))
            mc.addEventListener(MouseEvent.MOUSE_DOWN, OnOffgameBtnsClick);
        if (!mc.hasEventListener(MouseEvent.MOUSE_ENTER))
            mc.addEventListener(MouseEvent.MOUSE_ENTER, OnOffgameBtnsEnter);
        if (!mc.hasEventListener(MouseEvent.MOUSE_LEAVE))
            mc.addEventListener(MouseEvent.MOUSE_LEAVE, OnOffgameBtnsLeave);
    }

    public void OnTranslationBtnsEnter(LocalizedButton bt) {

    }

    public void OnTranslationBtnsLeave(LocalizedButton bt) {
    }

    public void OnTranslationBtnsPressed(LocalizedButton bt) { }

    /// <summary>
    /// Localized buttons report here on release; the switch on the clip name picks the action, and
    /// nothing happens while input is locked.
    /// </summary>
    public void OnTranslationBtnsRelease(LocalizedButton bt) {
        if (!inputEnabled) {
            return;
        }

        offgameSoundsManager.SendMessage("PlayClick");

        switch (bt.mc.name) {

            case "btContinue":
                // NextLevel has already advanced the saved level on the reward screen, so this
                // starts the following level without going through the start page.
                if (lastReward) {
                    State = FinalRewardPage;
                } else {
                    gameObject.SendMessage("StartLevel", new StartLevelMessage(playerData.GetCurrentLevel(), false));
                }
                break;

            case "btContinueSP":
                // A saved level equal to LevelsCount means every level was cleared, so continuing
                // leads to the final reward instead of loading.
                if (playerData.GetCurrentLevel() == LevelsCount) {
                    State = FinalRewardPage;
                } else {
                    gameObject.SendMessage("StartLevel", new StartLevelMessage(playerData.GetCurrentLevel(),false));
                }
                break;

            case "btPlayAgain":
                State = StartPage;
                break;

            case "btTryAgain":
                // Resets the level objects first, so re-entering the in-game state starts a clean
                // attempt.
                LevelRoot.Instance.BroadcastMessage("OnReset");
                State = IngamePage;
                break;

            case "btBack":
                // On the start page the help overlay is hidden and the nav bar is bound back to
                // the start page clip; on reward screens the separate help overlay is hidden
                // instead.
                if (State == StartPage) {
                    mcOffgame.visible = false;
                    InitNavBarButtons(mcStartpage);
                } else if (State == RewardPage || State == NegRewardPage || State == FinalRewardPage) {
                    HideOffgameHelp();
                }

                if(btHelp!=null) {
                    btHelp.visible = true;
                }
                break;

            case "btPlaySP":
                // Wipes saved progress before starting; if the first level's scene is already
                // loaded it jumps straight into play, otherwise it loads level 0 since Reset set
                // the current level to 0.
                playerData.Reset();
                playerData.Save();
                gameManager.Score = 0;
                Debug.Log("**** pressed play *****"+Application.loadedLevelName);
                if (Application.loadedLevelName == LevelNames[0]) {
                    State = IngamePage;
                    gameManager.SendMessage("NewSession");
                } else {
                    gameObject.SendMessage("StartLevel", new StartLevelMessage(playerData.GetCurrentLevel(), false));
                }
                break;
            case "btMoreGames":
                Application.ExternalEval("window.open('http://www.publisher.example','_blank')");
                break;
        }
    }

    public void OnOffgameBtnsClick(CEvent evt) {
        // A locked click on the highscore button still restores its idle frame so it does not stay
        // pressed.
        if (!inputEnabled && (evt.currentTarget as MovieClip).name == "btHighscore") {
            (evt.currentTarget as MovieClip).gotoAndStop("up");
        }
        if (!inputEnabled) {
            return;
        }

        MovieClip mc = evt.currentTarget as MovieClip;
        mc.gotoAndStop("dn");
        offgameSoundsManager.SendMessage("PlayClick");
        switch (mc.name) {
            case "btMenu":
                State = StartPage;
                if (btHelp != null) {
                    btHelp.visible = true;
                }
                break;
            case "mcNorronorLogo":
            case "mcNorronor":
                if (State != IngamePage) {
                    Application.ExternalEval("window.open('http://www.publisher.example','_blank')");
                }
                break;
            case "btHighscore":
                // Asks the managers to show the highscore list; the payload carries zero and an
                // empty string.
                GameObject.FindGameObjectWithTag("GameManagers").SendMessage("ShowHighscores", new NorronorAPIManager.HighscoreData(0, ""));
                break;
        }
    }

    public void OnOffgameBtnsEnter(CEvent evt) {
        if (!inputEnabled) {
            return;
        }
        MovieClip mc = evt.currentTarget as MovieClip;
        mc.gotoAndStop("ov");
    }
    public void OnOffgameBtnsLeave(CEvent evt) {
        if (!inputEnabled) {
            return;
        }
        MovieClip mc = evt.currentTarget as MovieClip;
        mc.gotoAndStop("up");
    }
    /// <summary>
    /// Applies one frame label to a small button and its three named child parts so they stay
    /// visually in step.
    /// </summary>
    public void SetSmallButtonChildrenState(MovieClip mc, string stateLabel) {
        mc.gotoAndStop(stateLabel);
        mc.getChildByName<MovieClip>("mcButtonSmallRightUp").gotoAndStop(stateLabel);
        mc.getChildByName<MovieClip>("mcButtonSmallLeftUp").gotoAndStop(stateLabel);
        mc.getChildByName<MovieClip>("mcButtonSmallFillUp").gotoAndStop(stateLabel);
    }

    #endregion

    #region Managing States

    #region OnLoading State

    /// <summary>
    /// Two phases drive the loading bar: streaming fills frames up to 80, e.g. progress 0.5 shows
    /// frame 40, then async loading fills 80 to 100, e.g. progress 0.9 shows frame 98.
    /// </summary>
    IEnumerator LoadLevel(String name) {
        while (!Application.CanStreamedLevelBeLoaded(name)) {
            float streamPerc = Application.GetStreamProgressForLevel(name);
            mcLoadingBar.gotoAndStop(Mathf.RoundToInt(streamPerc * 80));
            yield return new WaitForEndOfFrame();
        }
        // Tells the parent object a new level is about to load before the async load starts.
        transform.parent.SendMessage("OnLoadNewLevel");
        AsyncOperation asyncOp = Application.LoadLevelAsync(name);
        while (!asyncOp.isDone) {
            mcLoadingBar.gotoAndStop(80 + Mathf.RoundToInt(asyncOp.progress * 20));
            yield return new WaitForEndOfFrame();
        }
        // Waits one more frame after loading finishes before rebinding help texts and notifying
        // the managers.
        yield return new WaitForEndOfFrame();
        localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp1"), "{help1}");
        localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp2"), "{help2}");
        localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp3"), "{reward_take_all}");
        localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp4"), "{help3}");

        // The message is read before the State change, because leaving the loading state sets
        // startLevelMsg to null.
        GameObject.FindGameObjectWithTag("GameManagers").SendMessage("OnLevelStarted_Managers", startLevelMsg);
        if (startLevelMsg.goToStartPage) {
            State = StartPage;
        } else {
            State = IngamePage;
        }
    }

    /// <summary>
    /// Builds the loading overlay with nav buttons and menu hidden, resets the bar to frame 1, and
    /// starts streaming the requested level.
    /// </summary>
    private void OnLoadingEnter(FSMObject self, float time) {
        InitOffgame("loading");
        localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp1"), "{help1}");
        localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp2"), "{help2}");
        localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp3"), "{reward_take_all}");
        localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp4"), "{help3}");
        
        HideNavBarButtons(mcOffgame);

        btMenu.visible = false;
        mcLoadingBar = mcPopupOffgame.getChildByName<MovieClip>("mcLoading");
        mcLoadingBar.gotoAndStop(1);
        StartCoroutine(LoadLevel(LevelNames[startLevelMsg.levelIndex]));
    }
    private void OnLoadingExec(FSMObject self, float time) {
    }
    /// <summary>
    /// Drops the loading overlay and the start message; anything needing the message must read it
    /// before the state changes.
    /// </summary>
    private void OnLoadingExit(FSMObject self, float time) {
        stage.removeChild(mcOffgame);
        startLevelMsg = null;
    }

    #endregion

    #region Fade manage
    /// <summary>
    /// Rebuilds the overlay in its loading layout with a full bar, only when the overlay camera
    /// supplies a stage.
    /// </summary>
    private void InitFade() {
        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        stage = MovieClipOverlayCameraBehaviour.instance.stage;
        if (stage != null) {

            InitOffgame("loading");


            btBack = mcPopupOffgame.getChildByName<MovieClip>("btBack");

            HideNavBarButtons(mcOffgame);
            
            btMenu.visible = false;
            mcLoadingBar = mcPopupOffgame.getChildByName<MovieClip>("mcLoading");
            mcLoadingBar.gotoAndStop(100);
        }
    }
    /// <summary>
    /// Plays the shared fade clip from one label and removes it through StopFade once the other
    /// label is reached.
    /// </summary>
    private void PlayFade(string labelToPlay, string labelToStop) {

        mcBlackFade.gotoAndStop(labelToPlay);
        mcBlackFade.play();
        mcBlackFade.addFrameScript(labelToStop, StopFade);
    }
    /// <summary>
    /// Stops and detaches whichever clip raised the frame event.
    /// </summary>
    private void StopFade(CEvent evt) {
        var fade = evt.currentTarget as MovieClip;
        fade.stop();
        stage.removeChild(fade);
    }
    #endregion

    #region StartScreen
    /////////////////////////////////////////////// OFFGAME / MENU //////////////////////////////////////////

    private void OnStartEnter(FSMObject self, float time) {
        // Builds the start page: localized buttons, a help overlay created hidden, the score
        // restored from saved progress, and the language selector configured for langSelType.
        Debug.Log("STARTPAGE enter");
        
        offgameSoundsManager.SendMessage("PlayMusic");

        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        stage = MovieClipOverlayCameraBehaviour.instance.stage;

        mcStartpage = new MovieClip("Flash/free_running_2.swf:mcStartpageClass");
        mcStartpage.gotoAndStop("start");
        stage.addChild(mcStartpage);

        btHighscore = mcStartpage.getChildByName<MovieClip>("btHighscore");
        btPlaySP = mcStartpage.getChildByName<MovieClip>("btPlaySP");
        btContinueSP = mcStartpage.getChildByName<MovieClip>("btContinueSP");
        btMoreGames = mcStartpage.getChildByName<MovieClip>("btMoreGames");
        btMoreGames.mouseChildrenEnabled = true;
        localizationUtils.AddTranslationButton(btPlaySP, "{sp_play}", LocalizedButton.ButtonType.big, LocalizedButton.Alignment.center, true);
        localizationUtils.AddTranslationButton(btMoreGames, "{moregames}", LocalizedButton.ButtonType.small, LocalizedButton.Alignment.center, true);
        localizationUtils.AddTranslationButton(btContinueSP, "{sp_continue}", LocalizedButton.ButtonType.small, LocalizedButton.Alignment.center, true);

        // Continue only appears once the saved progress is past the first level.
        btContinueSP.visible = playerData.GetCurrentLevel()>=1;

        mcNorronorLogo = mcStartpage.getChildByName<MovieClip>("mcNorronor");
        if (!mcNorronorLogo.hasEventListener(MouseEvent.CLICK))
            mcNorronorLogo.addEventListener(MouseEvent.CLICK, OnOffgameBtnsClick);
        SetupOffgameButton(btHighscore);

        //localization and offgame nav
        InitOffgame("help");

        localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp1"), "{help1}");
        localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp2"), "{help2}");
        localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp3"), "{reward_take_all}");
        localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp4"), "{help3}");

        mcOffgame.visible = false;
        btBack = mcPopupOffgame.getChildByName<MovieClip>("btBack");
        localizationUtils.AddTranslationButton(btBack, "{back}", LocalizedButton.ButtonType.small, LocalizedButton.Alignment.left, false);

        btMenu.visible = false;

        InitNavBarButtons(mcStartpage);



        // Seeds the game manager with the saved total so continued runs accumulate from it.
        gameManager.Score = playerData.GetTotalScore();
        gameManager.SendMessage("NewSession");

        // --- Language Selectors ---
        mcLanguageSelectorModule = mcStartpage.getChildByName<MovieClip>("mcLanguageSelectorModule");
        mcLangFlags = mcLanguageSelectorModule.getChildByName<MovieClip>("mcLangFlags");
        mcLanguageSelectorModule.gotoAndStop((int)langSelType);
        mcLangFlags.gotoAndStop(Localizations.Instance.currentLanguage.ToUpper());
        mcLangFlags.getChildByName<MovieClip>("mcFlagOver").visible = false;

        mcLangFlags.addEventListener(MouseEvent.CLICK, OnFlagsClick);
        mcLangFlags.addEventListener(MouseEvent.MOUSE_ENTER, OnLangEnter);
        mcLangFlags.addEventListener(MouseEvent.MOUSE_LEAVE, OnLangLeave);

        Debug.Log("@@@@ - Localizations.Instance.mcLanguage: " + Localizations.Instance.mcLanguage);
        //--> INITIAL LANGUAGE
        bool isLanguageChanged = !Localizations.Instance.CheckValidLanguage(Localizations.Instance.mcLanguage).Equals("en");

        switch (langSelType) {
            case LangSelectorType.mono:
                mcLanguageSelectorModule.visible = Localizations.Instance.mcLanguage != "en";
                mcLanguageSelectorModule.visible = isLanguageChanged;
                // The flag shows the language a click would switch to: the original language while
                // English is active, otherwise English.
                if (Localizations.Instance.currentLanguage != Localizations.Instance.mcLanguage)
                    mcLangFlags.gotoAndStop(Localizations.Instance.mcLanguage.ToUpper());
                else {
                    mcLangFlags.gotoAndStop("EN");
                }
                mcLangFlags.getChildByName<MovieClip>("mcFlagOver").visible = false;
                // Only on the first visit, one analytics request is sent, chosen by language; the
                // non-English branch also moves languageEventsCounter to 1 so the toggle requests
                // can follow.
                if (firstTimeInStartPage) {
                    if (Localizations.Instance.mcLanguage != "en" && isLanguageChanged) {
                        StartCoroutine(LaunchLangEvent(freerunning2_non_en));
                        languageEventsCounter++;
                    } else if (Localizations.Instance.mcLanguage == "jp") {
						StartCoroutine(LaunchLangEvent(freerunning2_japanese_language));						
					} else if (Localizations.Instance.mcLanguage == "cs") {
						StartCoroutine(LaunchLangEvent(freerunning2_chinese_language));						
					} else if (Localizations.Instance.mcLanguage == "in") {
						StartCoroutine(LaunchLangEvent(freerunning2_hindi_language));						
					} else StartCoroutine(LaunchLangEvent(freerunning2_en_only));
                }
                break;
            case LangSelectorType.menu:
                mcFlagMenuAnim = mcLanguageSelectorModule.getChildByName<MovieClip>("mcFlagMenuAnim");
                mcFlagMenuAnim.gotoAndStop(1);
                mcFlagMenu = mcFlagMenuAnim.getChildByName<MovieClip>("mcFlagMenu");
                // Binds each of the 13 flag clips to its own frame and attaches click and hover
                // handlers, with every highlight off.
                for (var i = 0; i < mcLang.Length; i++) {
                    mcLang[i] = mcFlagMenu.getChildByName<MovieClip>("mcLang" + (i + 1).ToString());
                    mcLang[i].gotoAndStop(i + 1);
                    mcLang[i].addEventListener(MouseEvent.CLICK, OnLangClick);
                    mcLang[i].addEventListener(MouseEvent.MOUSE_ENTER, OnLangEnter);
                    mcLang[i].addEventListener(MouseEvent.MOUSE_LEAVE, OnLangLeave);
                    mcLang[i].getChildByName<MovieClip>("mcFlagOver").visible = false;
                }
                mcFlagMenuAnim.visible = false;
                break;
            case LangSelectorType.popup:
                mcFlagPopup = mcLanguageSelectorModule.getChildByName<MovieClip>("mcFlagPopup");
                for (var i = 0; i < mcLang.Length; i++) {
                    mcLang[i] = mcFlagPopup.getChildByName<MovieClip>("mcLang" + (i + 1).ToString());
                    mcLang[i].gotoAndStop(i + 1);
                    mcLang[i].addEventListener(MouseEvent.CLICK, OnLangClick);
                    mcLang[i].addEventListener(MouseEvent.MOUSE_ENTER, OnLangEnter);
                    mcLang[i].addEventListener(MouseEvent.MOUSE_LEAVE, OnLangLeave);
                    mcLang[i].getChildByName<MovieClip>("mcFlagOver").visible = false;
                }
                // The popup opens by itself only on the first visit, and blocks the main flag's
                // hover while it is open.
                mcFlagPopup.visible = firstTimeInStartPage;
                disableInputForLang = mcFlagPopup.visible;
                mcFlagPopup.getChildByName<MovieClip>("mcClosePopup").addEventListener(MouseEvent.CLICK, delegate(CEvent n) {
                    mcFlagPopup.visible = false;
                    disableInputForLang = false;
                });
                break;
            case LangSelectorType.eng:
                // English-only mode forces English, hides the flag and removes the listeners
                // attached a few lines earlier.
                mcLangFlags.gotoAndStop("en");
                mcLangFlags.visible = false;
                Localizations.Instance.currentLanguage = "en";
                mcLangFlags.getChildByName<MovieClip>("mcFlagOver").visible = false;
                mcLangFlags.removeAllEventListeners(MouseEvent.CLICK);
                mcLangFlags.removeAllEventListeners(MouseEvent.MOUSE_ENTER);
                mcLangFlags.removeAllEventListeners(MouseEvent.MOUSE_LEAVE);
                break;
        }
        firstTimeInStartPage = false;

    }

    /// <summary>
    /// In menu mode, a click that lands on no flag, with neither the main flag nor any menu flag
    /// highlighted, closes the open flag menu.
    /// </summary>
    private void OnStartExec(FSMObject self, float time) {
        if (Input.GetMouseButtonDown(0) && langSelType == LangSelectorType.menu && !IsLangFlagHovered() && !mcLangFlags.getChildByName<MovieClip>("mcFlagOver").visible) {
            mcFlagMenuAnim.gotoAndStop("end");
            mcFlagMenuAnim.visible = false;
        }
    }

    /// <summary>
    /// Strips listeners from the start page buttons and removes both start page and help overlay
    /// from the stage.
    /// </summary>
    private void OnStartExit(FSMObject self, float time) {
        RemoveAllEventFromButton(btPlaySP);
        RemoveAllEventFromButton(btContinueSP);
        RemoveAllEventFromButton(btBack);
        RemoveAllEventFromButton(btMoreGames);

        stage.removeChild(mcStartpage);
        stage.removeChild(mcOffgame);

        disableInputForLang = false;
    }

    /// <summary>
    /// Reports whether any flag in mcLang shows its hover highlight; only valid after menu or popup
    /// mode has filled the array.
    /// </summary>
    private bool IsLangFlagHovered() {
        bool check = false;
        for (var i = 0; i < mcLang.Length; i++) {
            if (mcLang[i].getChildByName<MovieClip>("mcFlagOver").visible)
                check = true;
        }
        return check;
    }

    /// <summary>
    /// The clicked clip's current frame label, lowercased, is used as the language code, e.g. a
    /// flag stopped on "FR" selects "fr"; the main flag is updated to match.
    /// </summary>
    private void OnLangClick(CEvent evt) {
        if (!inputEnabled) {
            return;
        }

        MovieClip mc = evt.currentTarget as MovieClip;
        int idx = Array.IndexOf(mcLang, mc);
        Localizations.Instance.currentLanguage = Localizations.Instance.CheckValidLanguage(mcLang[idx].currentLabel.ToLower());
        mcLangFlags.gotoAndStop(mcLang[idx].currentLabel.ToUpper());
        if (langSelType == LangSelectorType.menu) {
            mcFlagMenuAnim.gotoAndPlay("stop");
            mcFlagMenuAnim.addFrameScript("end", delegate(CEvent n) {
                mcFlagMenuAnim.gotoAndStop("end");
                mcFlagMenuAnim.visible = false;
            });
        }
        if (langSelType == LangSelectorType.popup) {
            mcFlagPopup.visible = false;
            disableInputForLang = false;
        }
        Localizations.Instance.changeLanguage(mcLang[idx].currentLabel.ToLower());
        mcLangFlags.getChildByName<MovieClip>("mcFlagOver").visible = false;
    }

    /// <summary>
    /// Highlights the hovered flag; the main flag is skipped while the flag popup blocks it.
    /// </summary>
    private void OnLangEnter(CEvent evt) {
        if (!inputEnabled) {
            return;
        }
        MovieClip mc = evt.currentTarget as MovieClip;
        if (mc.name.Equals("mcLangFlags") && disableInputForLang) {
            return;
        }
        mc.getChildByName<MovieClip>("mcFlagOver").visible = true;
    }

    private void OnLangLeave(CEvent evt) {
        if (!inputEnabled) {
            return;
        }
        MovieClip mc = evt.currentTarget as MovieClip;
        mc.getChildByName<MovieClip>("mcFlagOver").visible = false;
    }

    /// <summary>
    /// Passing a one-byte body makes WWW send a POST; the coroutine only waits for completion and
    /// ignores the response.
    /// </summary>
    IEnumerator LaunchLangEvent(string langEvt) {
        WWW wwwLangEvent = new WWW(langEvt, new byte[] { 0 });
        Debug.Log("LAUNCH EVENT: " + langEvt);
        yield return wwwLangEvent;
        Debug.Log("@@@ RESPONSE EVENT: " + langEvt);
    }

    /// <summary>
    /// Mono mode toggles between the original language and English; menu mode opens or closes the
    /// flag menu animation; popup mode reopens the flag popup.
    /// </summary>
    private void OnFlagsClick(CEvent evt) {
        if (!inputEnabled) {
            return;
        }
        switch (langSelType) {
            case LangSelectorType.mono:
                mcLangFlags.getChildByName<MovieClip>("mcFlagOver").visible = false;
                if (Localizations.Instance.currentLanguage != Localizations.Instance.mcLanguage) {
                    Localizations.Instance.changeLanguage(Localizations.Instance.mcLanguage);
                    mcLangFlags.gotoAndStop("EN");
                    // Each analytics step fires only at its expected counter value, so every
                    // request in the sequence is sent at most once.
                    if (languageEventsCounter == 2) {
                        StartCoroutine(LaunchLangEvent(freerunning2_return_to_original_language));
                        languageEventsCounter++;
                    }
                } else {
                    if (Localizations.Instance.currentLanguage != "en") {
                        Localizations.Instance.changeLanguage("en");
                        mcLangFlags.gotoAndStop(Localizations.Instance.mcLanguage.ToUpper());
                        if (languageEventsCounter == 1) {
                            StartCoroutine(LaunchLangEvent(freerunning2_click_en_flag));
                            languageEventsCounter++;
                        }
                    }
                }
                break;
            case LangSelectorType.menu:
                // A menu resting on "stop" is open, so it plays on to "end" to close; otherwise it
                // is shown and played from frame 1 until it rests on "stop".
                if (mcFlagMenuAnim.currentLabel == "stop") {
                    mcFlagMenuAnim.gotoAndPlay("stop");
                    mcFlagMenuAnim.addFrameScript("end", delegate(CEvent n) {
                        mcFlagMenuAnim.gotoAndStop("end");
                    });
                } else {
                    mcFlagMenuAnim.visible = true;
                    mcFlagMenuAnim.gotoAndPlay(1);
                    mcFlagMenuAnim.addFrameScript("stop", delegate(CEvent n) {
                        mcFlagMenuAnim.gotoAndStop("stop");
                    });
                }
                break;
            case LangSelectorType.popup:
                mcFlagPopup.visible = true;
                disableInputForLang = true;
                break;
        }
    }

    #endregion

    #region OnReward State
    /// <summary>
    /// Builds the level-complete screen, computes the level's total score, saves it and advances
    /// the saved level before the player presses Continue.
    /// </summary>
    private void OnRewardEnter(FSMObject self, float time) {

        Debug.Log("ON REWARD ENTER");
        
        offgameSoundsManager.SendMessage("PlayMusic");

        InitOffgame("reward");
        InitOffgameHelp();

        MovieClip mcRewardAnimation = mcPopupOffgame.getChildByName<MovieClip>("mcRewardAnimation");

        tfLevelLabel = mcRewardAnimation.getChildByName<MovieClip>("mcRewardAnim1").getChildByName<TextField>("tfLevelLabel");
        tfCurrentScore = mcRewardAnimation.getChildByName<MovieClip>("mcRewardAnim3").getChildByName<TextField>("tfCurrentScore");
        tfCurrentScoreLabel = mcRewardAnimation.getChildByName<MovieClip>("mcRewardAnim2").getChildByName<TextField>("tfCurrentScoreLabel");
        tfTimeSavedLabel = mcRewardAnimation.getChildByName<MovieClip>("mcRewardAnim4").getChildByName<TextField>("tfTimeSavedLabel");
        tfTimeSavedTime = mcRewardAnimation.getChildByName<MovieClip>("mcRewardAnim5").getChildByName<TextField>("tfTimeSavedTime");
        tfTimeSavedScore = mcRewardAnimation.getChildByName<MovieClip>("mcRewardAnim6").getChildByName<TextField>("tfTimeSavedScore");
        tfTotalScoreLabel = mcRewardAnimation.getChildByName<MovieClip>("mcRewardAnim9").getChildByName<TextField>("tfTotalScoreLabel");
        tfTotalScore = mcRewardAnimation.getChildByName<MovieClip>("mcRewardAnim11").getChildByName<TextField>("tfTotalScore");
        tfPacksLabel = mcRewardAnimation.getChildByName<MovieClip>("mcRewardAnim7").getChildByName<TextField>("tfGiftBoxPicked");
        tfPacksScore = mcRewardAnimation.getChildByName<MovieClip>("mcRewardAnim10").getChildByName<TextField>("tfGiftBoxScore");
        tfPacksText = mcRewardAnimation.getChildByName<MovieClip>("mcRewardAnim10").getChildByName<MovieClip>("mcGiftBoxScoreText").getChildByName<TextField>("tfGiftBoxScoreText");

        // The label key embeds the one-based level number, e.g. saved level 2 gives
        // "{reward_level3_completed}".
        localizationUtils.AddTranslationText(tfLevelLabel, "{reward_level" + (playerData.GetCurrentLevel() + 1).ToString() + "_completed}");
        localizationUtils.AddTranslationText(tfCurrentScoreLabel, "{reward_current_score}");
        localizationUtils.AddTranslationText(tfTimeSavedLabel, "{reward_time_saved}");
        localizationUtils.AddTranslationText(tfTotalScoreLabel, "{reward_total_score}");

        localizationUtils.AddTranslationText(tfPacksLabel, "{reward_packs_score}");
        localizationUtils.AddTranslationText(tfPacksText, "{reward_take_all}");

        btContinue = mcPopupOffgame.getChildByName<MovieClip>("btContinue");
        localizationUtils.AddTranslationButton(btContinue, "{sp_continue}", LocalizedButton.ButtonType.small, LocalizedButton.Alignment.left, true);
        btContinue.visible = false;
        // Continue stays hidden until the reward animation reaches its end frame.
        mcRewardAnimation.addFrameScript("end", delegate(CEvent n) {
            mcRewardAnimation.stop();
            btContinue.visible = true;
        });

        int numPackTaken = 0;
        // The pack objects from play are pointed at the reward screen's pack clips, keeping
        // packTaken so the same icons appear filled.
        for (int i = 0; i < mcPacks.Length; i++) {
            mcPacks[i].mcPack = mcRewardAnimation.getChildByName<MovieClip>("mcRewardAnim8").getChildByName<MovieClip>("mcPack" + (i + 1).ToString());
            mcPacks[i].SetPackState(mcPacks[i].packTaken);
            if (mcPacks[i].packTaken)
                numPackTaken++;
        }

        // Collecting all three packs adds 2000; fewer adds nothing and shows the hint text
        // instead.
        int bonusPack = numPackTaken == 3 ? 2000 : 0;

        int currentLevelScore = gameManager.Score;
        float gameplayTime = gameManager.GameplayTime;
        // Remaining time is worth 20 points per whole second; e.g. 1500 points, 37.8 s left and
        // all packs give 1500 + 740 + 2000 = 4240.
        int secondsScore = (int)(gameplayTime) * 20;

        int newTotalScore = currentLevelScore + secondsScore + bonusPack;

        tfPacksScore.visible = numPackTaken == 3;
        tfPacksText.visible = numPackTaken != 3;

        tfPacksScore.text = bonusPack.ToString();
        tfCurrentScore.text = currentLevelScore.ToString();
        tfTimeSavedTime.text = StringUtils.SecondsToTime(gameplayTime);
        tfTimeSavedScore.text = secondsScore.ToString();
        tfTotalScore.text = newTotalScore.ToString();

        playerData.SetTotalScore(newTotalScore);

        // NextLevel must follow SetTotalScore and precede Save so the stored level and total
        // agree; its result decides where Continue leads.
        lastReward = playerData.NextLevel();
        playerData.Save();
        // The next level starts counting from the new saved total.
        gameManager.Score = playerData.GetTotalScore();

    }

    private void OnRewardExec(FSMObject self, float time) {
        // Space acts like Continue, but only after the animation has shown the button.
        if (Input.GetKeyDown(KeyCode.Space) && btContinue.visible) {
            if (lastReward) {
                State = FinalRewardPage;
            } else {
                gameObject.SendMessage("StartLevel", new StartLevelMessage(playerData.GetCurrentLevel(), false));
            }
        }
    }

    /// <summary>
    /// Removes both overlays and greys out the reward pack clips.
    /// </summary>
    private void OnRewardExit(FSMObject self, float time) {
        mcOffgame.visible = false;
        stage.removeChild(mcOffgame);
        stage.removeChild(mcOffgameHelp);
        mcOffgameHelp = null;
        Debug.Log("ON REWARD EXIT");
        for (int i = 0; i < mcPacks.Length; i++) {
            mcPacks[i].SetPackState(false);
        }
    }
    #endregion

    #region OnNegativeReward State
    /// <summary>
    /// Builds the time's-up screen showing this attempt's score, then rolls the game manager's
    /// score back to the saved total so a retry does not keep the failed run's points.
    /// </summary>
    private void OnNegRewardEnter(FSMObject self, float time) {

        Debug.Log("ON NEGATIVE REWARD ENTER");
        
        offgameSoundsManager.SendMessage("PlayMusic");

        InitOffgame("negreward");
        InitOffgameHelp();

        tfLevelLabel = mcPopupOffgame.getChildByName<TextField>("tfLevelLabel");
        tfTryAgainLabel = mcPopupOffgame.getChildByName<TextField>("tfTryAgainLabel");
        tfTotalScoreLabel = mcPopupOffgame.getChildByName<TextField>("tfTotalScoreLabel");
        tfTotalScore = mcPopupOffgame.getChildByName<TextField>("tfTotalScore");

        btTryAgain = mcPopupOffgame.getChildByName<MovieClip>("btTryAgain");
        localizationUtils.AddTranslationButton(btTryAgain, "{try_again}", LocalizedButton.ButtonType.small, LocalizedButton.Alignment.left, true);

        localizationUtils.AddTranslationText(tfLevelLabel, "{time_s_up}");
        localizationUtils.AddTranslationText(tfTotalScoreLabel, "{reward_total_score}");

        tfTotalScore.text = gameManager.Score.ToString();
        firstFrame = true;
        gameManager.Score = playerData.GetTotalScore();
    }

    private void OnNegRewardExec(FSMObject self, float time) {

        // On the first frame the retry and menu buttons are hidden until ShowContinueButtons
        // reveals them, and the score is sent to SaveHighscore.
        if (firstFrame) {
            firstFrame = false;
            int currentLevelScore = gameManager.Score;
            btTryAgain.visible = false;
            btMenu.visible = false;
            GameObject.FindGameObjectWithTag("GameManagers").SendMessage("SaveHighscore", currentLevelScore);
        }

        // Space retries the level directly.
        if (Input.GetKeyDown(KeyCode.Space) && inputEnabled) {
            State = IngamePage;
        }
    }

    private void OnNegRewardExit(FSMObject self, float time) {
        mcOffgame.visible = false;
        stage.removeChild(mcOffgame);
        stage.removeChild(mcOffgameHelp);
        mcOffgameHelp = null;
        Debug.Log("ON REWARD EXIT");
    }
    #endregion

    #region OnFinalReward State

    /// <summary>
    /// Shows the all-levels-complete screen with the final score, then clears saved progress so the
    /// next session starts from level 0; the best score survives the reset.
    /// </summary>
    private void OnFinalRewardEnter(FSMObject self, float time) {

        Debug.Log("ON FINAL REWARD ENTER");
        
        offgameSoundsManager.SendMessage("StopMusic");
        offgameSoundsManager.SendMessage("PlayEndGame");

        InitOffgame("finalreward");
        InitOffgameHelp();

        tfLevelLabel = mcPopupOffgame.getChildByName<TextField>("tfLevelLabel");
        tfTotalScoreLabel = mcPopupOffgame.getChildByName<TextField>("tfTotalScoreLabel");
        tfTotalScore = mcPopupOffgame.getChildByName<TextField>("tfTotalScore");

        localizationUtils.AddTranslationText(tfLevelLabel, "{all_levels_completed}");
        localizationUtils.AddTranslationText(tfTotalScoreLabel, "{reward_total_score}");

        tfTotalScore.text = gameManager.Score.ToString();

        btPlayAgain = mcPopupOffgame.getChildByName<MovieClip>("btPlayAgain");
        localizationUtils.AddTranslationButton(btPlayAgain, "{play_again}", LocalizedButton.ButtonType.small, LocalizedButton.Alignment.left, true);

        playerData.Reset();
        playerData.Save();

        firstFrame = true;

    }

    /// <summary>
    /// Hides Play Again and Menu for ShowContinueButtons to reveal later, and submits the final
    /// score once; Space returns to the start page.
    /// </summary>
    private void OnFinalRewardExec(FSMObject self, float time) {

        if (firstFrame) {
            firstFrame = false;
            int currentLevelScore = gameManager.Score;
            btPlayAgain.visible = false;
            btMenu.visible = false;
            GameObject.FindGameObjectWithTag("GameManagers").SendMessage("SaveHighscore", currentLevelScore);
        }

        if (Input.GetKeyDown(KeyCode.Space) && inputEnabled) {
            State = StartPage;
        }

    }

    /// <summary>
    /// Also stops the end-game jingle started on entry.
    /// </summary>
    private void OnFinalRewardExit(FSMObject self, float time) {

        mcOffgame.visible = false;
        stage.removeChild(mcOffgame);
        stage.removeChild(mcOffgameHelp);
        mcOffgameHelp = null;
        offgameSoundsManager.SendMessage("StopJingleSource");
    }
    #endregion

    #endregion
    #region PopUps
    #region NavBar

    /// <summary>
    /// Binds sound and help buttons from the given screen clip into the shared fields, so later
    /// handlers act on whichever screen was bound last.
    /// </summary>
    public void InitNavBarButtons(MovieClip mc) {

        btSoundOff = mc.getChildByName<MovieClip>("btSoundOff");
        btSoundOn = mc.getChildByName<MovieClip>("btSoundOn");
        btHelp = mc.getChildByName<MovieClip>("btHelp");
        SetupButton(btHelp);
        btHelpEnabled = true;

        SetupButton(btSoundOff);
        SetupButton(btSoundOn);

        // The "on" button is visible while sound is active and the "off" button while muted;
        // clicking either flips both flags.
        btSoundOn.visible = SoundsManager.Instance.SoundsActive;
        btSoundOff.visible = !SoundsManager.Instance.SoundsActive;
    }

    public void HideNavBarButtons(MovieClip mc) {
        btSoundOff.visible = btSoundOn.visible = btHelp.visible = false;
    }
    #endregion
    #region Ingame

    /// <summary>
    /// Each popup button lives on its own frame, so the clip is stepped to frame 1 for Yes and No,
    /// then to frame 2 for Play, before being hidden.
    /// </summary>
    public void InitIngamePopup() {
        mcPopupIngame = mcIngame.getChildByName<MovieClip>("mcPopupIngame");
        btYes = mcPopupIngame.getChildByName<MovieClip>("btYes");
        btNo = mcPopupIngame.getChildByName<MovieClip>("btNo");
        mcPopupIngame.gotoAndStop(1);
        SetupButton(btYes);
        SetupButton(btNo);
        mcPopupIngame.gotoAndStop(2);
        btPlayPopup = mcPopupIngame.getChildByName<MovieClip>("btPlayPopup");
        SetupButton(btPlayPopup);
        mcPopupIngame.visible = false;
    }

    /// <summary>
    /// firstTime pushes the name and, for non-tutorial popups, pauses the master time source;
    /// tutorial popups let time run and disable the help button while shown.
    /// </summary>
    protected void ShowPopup(string name, bool firstTime) {

        //adding and updating popups
        if (firstTime) {
            popups.AddLast(name);
            if (!IsAPopupTutorial(name)) {
                TimeManager.Instance.MasterSource.Pause();
            }
        }
        //select target popup
        if (IsAPopupTutorial(name)) {
            // Plain "tutorial" uses the separate tutorial clip; other tutorial names hide both
            // popup clips.
            if ("tutorial" == name) {
                mcPopupIngame.gotoAndStop("help");
                mcPopupIngame.visible = false;
                mcPopupTutorial.visible = true;
            } else {
                mcPopupIngame.gotoAndStop("help");
                mcPopupIngame.visible = false;
                mcPopupTutorial.visible = false;
            }
        } else {
            mcPopupIngame.gotoAndStop(name);
            mcPopupIngame.visible = true;
            mcPopupTutorial.visible = false;
        }
        Debug.Log("ShowPopup " + name);
        switch (name) {
            case "paused":
                btPlayPopup.visible = true;
                localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfPopup"), "{ingame_paused}");
                break;
            case "quit":
                btPlayPopup.visible = false;
                localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfPopup"), "{ingame_quit}");
                break;
            case "help":
                localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfHelp1"), "{help1}");
                localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfHelp2"), "{help2}");
                localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfHelp3"), "{reward_take_all}");
                localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfHelp4"), "{help3}");
                break;
            case "first_tutorial":
                localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfHelp1"), "{help1}");
                localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfHelp2"), "{help2}");
                localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfHelp3"), "{reward_take_all}");
                localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfHelp4"), "{help3}");
                break;
            case "tutorial":
                localizationUtils.AddTranslationText(mcPopupTutorial.getChildByName<TextField>("tfHelp1"), "{help1}");
                localizationUtils.AddTranslationText(mcPopupTutorial.getChildByName<TextField>("tfHelp2"), "{help2}");
                localizationUtils.AddTranslationText(mcPopupTutorial.getChildByName<TextField>("tfHelp3"), "{reward_take_all}");
                break;
        }

        if (IsAPopupTutorial(name)) {
            EnableBtnHelp(false);
        }
    }


    /// <summary>
    /// Re-showing a popup already on the stack moves it to the top without pausing again; a new
    /// name is pushed and shown for the first time.
    /// </summary>
    public void ShowPopup(string name) {
        LinkedListNode<string> node = popups.Find(name);
        if (node != null) {
            popups.Remove(node);
            popups.AddLast(node);
            ShowPopup(name, false);
        } else {
            ShowPopup(name, true);
        }
    }

    /// <summary>
    /// Pops the top popup, resumes time for non-tutorial ones, re-enables help for tutorial ones,
    /// and redraws the new top; returns the removed name, or null on an empty stack.
    /// </summary>
    public string RemovePopup() {
        if (popups.Count == 0) {
            return null;
        }

        var popupName = popups.Last.Value;
        popups.RemoveLast();

        mcPopupIngame.visible = false;
        switch (popupName) {
            case "paused":
                btPlayPopup.visible = false;
                break;
            case "tutorial":
                mcPopupTutorial.visible = false;
                break;
            case "popup_tutorial":
                mcPopupTutorial.visible = false;
                break;
        }

        if (!IsAPopupTutorial(popupName)) {
            TimeManager.Instance.MasterSource.Resume();
        }
        if (IsAPopupTutorial(popupName)) {
            EnableBtnHelp(true);
        }
        if (popups.Count > 0) {
            ShowPopup(popups.Last.Value, false);
        }

        return popupName;
    }


    /// <summary>
    /// Substring match, so "tutorial", "first_tutorial" and "popup_tutorial" all count as tutorial
    /// popups.
    /// </summary>
    protected bool IsAPopupTutorial(string name) {
        return name.IndexOf("tutorial") > -1;
    }

    protected bool IsAQuitPopup(string name) {
        return name.IndexOf("quit") > -1;
    }

    /// <summary>
    /// Removes every handler for the three mouse events, whatever added them.
    /// </summary>
    public void RemoveAllEventFromButton(MovieClip m) {
        m.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
        m.removeAllEventListeners(MouseEvent.MOUSE_ENTER);
        m.removeAllEventListeners(MouseEvent.MOUSE_LEAVE);
    }
    /// <summary>
    /// Adds the in-game handlers with no duplicate check; EnableBtnHelp and EnableBtnQuit check
    /// their flags before calling this.
    /// </summary>
    public void SetupButton(MovieClip mc) {
        mc.gotoAndStop("up");
        mc.addEventListener(MouseEvent.MOUSE_DOWN, OnBtnsClick);
        mc.addEventListener(MouseEvent.MOUSE_ENTER, OnBtnsEnter);
        mc.addEventListener(MouseEvent.MOUSE_LEAVE, OnBtnsLeave);
    }

    /// <summary>
    /// Detaches the in-game handlers and shows the greyed "gh" frame.
    /// </summary>
    public void DisableButton(MovieClip mc) {
        mc.removeEventListener(MouseEvent.MOUSE_DOWN, OnBtnsClick);
        mc.removeEventListener(MouseEvent.MOUSE_ENTER, OnBtnsEnter);
        mc.removeEventListener(MouseEvent.MOUSE_LEAVE, OnBtnsLeave);
        mc.gotoAndStop("gh");
    }

    #region Icons
    /// <summary>
    /// Picks the library clip by flyer type, sets its text unless it is a Christmas type, inserts
    /// it at child index 0 of the in-game clip and plays it until its "end" frame removes it.
    /// </summary>
    public void CreateFlyier(FlyiersOptions flyierOptions) {
        MovieClip mcFlyier = new MovieClip();
        bool isText = true;
        switch (flyierOptions.type) {
            case FlyiersOptions.FlyierType.GoodEnd:
                mcFlyier = new MovieClip("Flash/free_running_2.swf:mcSvolazStartClass");
                break;
            case FlyiersOptions.FlyierType.BadEnd:
                mcFlyier = new MovieClip("Flash/free_running_2.swf:mcSvolazMissClass");
                break;
            case FlyiersOptions.FlyierType.Bonus:
                mcFlyier = new MovieClip("Flash/free_running_2.swf:mcSvolazLowerClass");
                break;
            case FlyiersOptions.FlyierType.MoreTime:
                mcFlyier = new MovieClip("Flash/free_running_2.swf:mcSvolazTimeClass");
                break;
            case FlyiersOptions.FlyierType.HurryUp:
                mcFlyier = new MovieClip("Flash/free_running_2.swf:mcSvolazHurryClass");
                break;
            case FlyiersOptions.FlyierType.Malus:
                mcFlyier = new MovieClip("Flash/free_running_2.swf:mcSvolazCenterClass");
                break;
            case FlyiersOptions.FlyierType.Text:
                mcFlyier = new MovieClip("Flash/free_running_2.swf:mcSvolazCenterClass");
                break;
            case FlyiersOptions.FlyierType.ChristmasScore200:
                isText = false;
                mcFlyier = new MovieClip("Flash/free_running_2.swf:mcSvolazChristmas");
                break;
            case FlyiersOptions.FlyierType.ChristmasScore500:
                isText = false;
                mcFlyier = new MovieClip("Flash/free_running_2.swf:mcSvolazChristmas");
                break;
            case FlyiersOptions.FlyierType.ChristmasText:
                isText = false;
                mcFlyier = new MovieClip("Flash/free_running_2.swf:mcLevelCompleteClass");
                break;
        }
        mcFlyier.x = flyierOptions.x;
        mcFlyier.y = flyierOptions.y;
        if (isText)
            localizationUtils.AddTranslationText(mcFlyier.getChildByName<MovieClip>("mcSvolazText").getChildByName<TextField>("tfText"), flyierOptions.flyierText);

        mcIngame.addChildAt(mcFlyier, 0);
        mcFlyier.gotoAndPlay(1);
        flyiersList.Add(mcFlyier);

        mcFlyier.addFrameScript("end", StopFlyier);
        // Christmas score flyers choose a frame in their text child: frame 2 for the 200 variant,
        // frame 1 for the 500 variant.
        switch (flyierOptions.type) {
            case FlyiersOptions.FlyierType.ChristmasScore200:
                mcFlyier.getChildByName<MovieClip>("mcSvolazText").gotoAndStop(2);
                break;
            case FlyiersOptions.FlyierType.ChristmasScore500:
                mcFlyier.getChildByName<MovieClip>("mcSvolazText").gotoAndStop(1);
                break;
            case FlyiersOptions.FlyierType.ChristmasText:
                mcFlyier.getChildByName<MovieClip>("mcSvolazLevelComplete").gotoAndStop(1);
                break;
        }
    }

    /// <summary>
    /// Stops the flyer on "end", hides it and detaches it from its parent; it stays in flyiersList
    /// until that list is cleared or replaced.
    /// </summary>
    public void StopFlyier(CEvent evt) {
        var fly = evt.currentTarget as MovieClip;
        fly.gotoAndStop("end");
        fly.visible = false;
        fly.parent.removeChild(fly);
    }
    #endregion

    public void SetIngameInterfaceVisibility(bool visible = true) {
        tfScoreLabel.visible = visible;
        tfScore.visible = visible;
        tfTimeLabel.visible = visible;
        tfTime.visible = visible;
        for (var i = 0; i < mcPacks.Length; i++) {
            mcPacks[i].mcPack.visible = visible;
        }
    }

    /// <summary>
    /// Stops every flyer in the list so pop-ups freeze with the game.
    /// </summary>
    private void PauseFlyiers() {
        if (flyiersList.Count > 0) {
            foreach (MovieClip mc in flyiersList) {
                mc.stop();
            }
        }

    }
    private void UnpauseFlyiers() {
        if (flyiersList.Count > 0) {
            foreach (MovieClip mc in flyiersList) {
                mc.play();
            }
        }

    }

    /// <summary>
    /// Only acts when the requested state differs, so repeated calls never stack listeners on the
    /// help button.
    /// </summary>
    private void EnableBtnHelp(bool _enable) {
        if (btHelpEnabled != _enable) {
            if (_enable) {
                SetupButton(btHelp);
            } else {
                DisableButton(btHelp);
            }

            btHelpEnabled = _enable;
        }
    }

    private void EnableBtnQuit(bool _enable) {
        if (btQuitEnabled != _enable) {
            if (_enable) {
                SetupButton(btQuit);
            } else {
                DisableButton(btQuit);
            }

            btQuitEnabled = _enable;
        }
    }

    /// <summary>
    /// Builds the HUD, starts in-game audio, opens the tutorial popup, measures the run from the
    /// player's z to the finish plane, and starts the pack icon countdown.
    /// </summary>
    private void OnIngameEnter(FSMObject self, float time) {

        Debug.Log("<<<<<<<<<< INGAME PAGE >>>>>>>>>>" + offgameSoundsManager);
        player = GameObject.FindGameObjectWithTag("Player");

        offgameSoundsManager.SendMessage("StopMusic");

        soundsManager = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<FR2_SoundsManager>();
        cameraManager = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<FR2_CameraManager>();

        mcIngame = new MovieClip("Flash/free_running_2.swf:mcIngameClass");
        InitNavBarButtons(mcIngame);

        soundsManager.SendMessage("PlayIngameMusic");
        soundsManager.SendMessage("PlayAmbientSounds");


        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        stage = MovieClipOverlayCameraBehaviour.instance.stage;

        // A new list for each session; flyers from earlier sessions are not kept.
        flyiersList = new List<MovieClip>();

        mcNorronorLogo = mcIngame.getChildByName<MovieClip>("mcNorronorLogo");

        if (!mcNorronorLogo.hasEventListener(MouseEvent.CLICK))
            mcNorronorLogo.addEventListener(MouseEvent.CLICK, OnOffgameBtnsClick);

        mcPopupTutorial = mcIngame.getChildByName<MovieClip>("mcPopupTutorial");
        mcPopupTutorial.visible = false;
        btPlayTutorial = mcPopupTutorial.getChildByName<MovieClip>("btPlayTutorial");
        SetupButton(btPlayTutorial);

        tfTimeLabel = mcIngame.getChildByName<MovieClip>("mcTime").getChildByName<MovieClip>("mcTimeLabel").getChildByName<TextField>("tfTimeLabel");
        localizationUtils.AddTranslationText(tfTimeLabel, "{hud_time}");

        tfTime = mcIngame.getChildByName<MovieClip>("mcTime").getChildByName<TextField>("tfTime");
        tfTime.text = StringUtils.SecondsToTime(gameManager.GameplayTime);
        // The original time colour is kept so OnIngameExec can restore it after the red warning.
        timeColor = tfTime.textFormat.color;

        tfScoreLabel = mcIngame.getChildByName<MovieClip>("mcScore").getChildByName<MovieClip>("mcScoreLabel").getChildByName<TextField>("tfScoreLabel");
        localizationUtils.AddTranslationText(tfScoreLabel, "{hud_score}");
        tfScore = mcIngame.getChildByName<MovieClip>("mcScore").getChildByName<TextField>("tfScore");
        tfScore.text = gameManager.Score.ToString();

        tfLevelLabel = mcIngame.getChildByName<MovieClip>("mcLevel").getChildByName<MovieClip>("mcLevelLabel").getChildByName<TextField>("tfLevelLabel");
        localizationUtils.AddTranslationText(tfLevelLabel, "{hud_level}");
        tfLevel = mcIngame.getChildByName<MovieClip>("mcLevel").getChildByName<TextField>("tfLevel");
        tfLevel.text = (playerData.GetCurrentLevel() + 1).ToString();

        stage.addChild(mcIngame);

        mcProgressBar = mcIngame.getChildByName<MovieClip>("mcProgressBar");
        mcProgressBar.gotoAndStop(1);

        mcSantaBar = mcIngame.getChildByName<MovieClip>("mcSantaBar");
        mcSantaHatGlow = mcSantaBar.getChildByName<MovieClip>("mcHatAnim");
        mcSantaProgressBar = mcSantaBar.getChildByName<MovieClip>("mcBar");
        mcSantaBar.visible = false;
        santaHatGlowing = false;
        mcSantaHatGlow.gotoAndStop(1);

        InitIngamePopup();


        btPlay = mcIngame.getChildByName<MovieClip>("btPlay");
        btPause = mcIngame.getChildByName<MovieClip>("btPause");
        btQuit = mcIngame.getChildByName<MovieClip>("btQuit");

        SetupButton(btPlay);
        SetupButton(btPause);
        SetupButton(btQuit);


        btQuitEnabled = true;
        btPlay.visible = false;

        gameManager.SendMessage("NewSession");

        // The tutorial popup does not pause time, since IsAPopupTutorial matches its name.
        ShowPopup("tutorial");

        startPlayerPositionZ = player.transform.position.z;
        GameObject finishPlane = GameObject.Find("finish_plane");
        if (finishPlane != null) {
            finalPlayerPositionZ = finishPlane.transform.position.z;
        } else {
            // With no finish plane in the scene, a far z keeps the progress fraction near zero.
            finalPlayerPositionZ = 100000;
        }

        GameObject.FindGameObjectWithTag("Interface").SendMessage("StartFade", new UIFader.FadeMessage(UIFader.FadeType.FadeIn, 0.5f));
        // All three packs start shown as taken, then the countdown greys one every 0.35 s from
        // index 2 down to 0.
        initialAnimationPacksIdx = 2;
        initialAnimationPacksTimer = initialAnimationPacksDeltaTime;
        // INTERFACE PACKS
        for (int i = 0; i < mcPacks.Length; i++) {
            mcPacks[i] = new InterfacePack(mcIngame.getChildByName<MovieClip>("mcPack" + (i + 1).ToString()), i + 1);
            mcPacks[i].SetPackState(true);
        }

        // The HUD groups and pack icons start hidden.
        HideShowIngame(false);
    }

    private void HideShowIngame(bool _visible) {
        mcIngame.getChildByName<MovieClip>("mcTime").visible = _visible;
        mcIngame.getChildByName<MovieClip>("mcScore").visible = _visible;
        mcIngame.getChildByName<MovieClip>("mcLevel").visible = _visible;
        mcIngame.getChildByName<MovieClip>("mcProgressBar").visible = _visible;

        //INTERFACE PACKS
        for (int i = 0; i < mcPacks.Length; i++) {
            mcPacks[i].mcPack.visible = _visible;
        }
    }

    /// <summary>
    /// Pops the whole stack, keeping a tutorial found on the way, and pushes the last such one back
    /// so it stays on screen.
    /// </summary>
    void RemoveAllPopupsExceptTutorial() {
        //tutorial could be on top of all the other popups so if we would removepopup() we would meet a tutorial without being able to remove it
        string tut = null;
        string current = RemovePopup();
        while (current != null) {
            if (IsAPopupTutorial(current)) {
                tut = current;
            }
            current = RemovePopup();
        }
        if (tut != null) {
            ShowPopup(tut);
        }
    }

    private void OnIngameExec(FSMObject self, float time) {

        // P toggles pause: when paused, every popup except a tutorial is cleared; otherwise the
        // pause popup is opened.
        if (Input.GetKeyDown(KeyCode.P)) {
            if (TimeManager.Instance.MasterSource.IsPaused) {
                RemoveAllPopupsExceptTutorial();
            } else {
                ShowPopup("paused");
            }
        }

        // Fraction of the run covered, e.g. start 0, finish 500 and player at 125 give 0.25, shown
        // as progress bar frame 50.
        progressZ = (player.transform.position.z - startPlayerPositionZ) / (finalPlayerPositionZ - startPlayerPositionZ);
        mcProgressBar.gotoAndStop((int)(progressZ * 200));

        // The colour is written only when crossing the 16-second line: red at 16 s or less, the
        // saved colour above it.
        if (gameManager.GameplayTime > 16f && tfTime.textFormat.color != timeColor) {
            tfTime.textFormat.color = timeColor;
        }

        if (gameManager.GameplayTime <= 16f && tfTime.textFormat.color == timeColor) {
            tfTime.textFormat.color = Color.red;
        }

        tfTime.text = StringUtils.SecondsToTime(gameManager.GameplayTime);

        //INTERFACE PACKS
        if ((!TimeManager.Instance.MasterSource.IsPaused)
            && (cameraManager.CamState != FR2_CameraManager.CamStates.slideshow)
            && (initialAnimationPacksIdx >= 0 && initialAnimationPacksTimer >= 0)) {
            // Uses the master source's delta so the countdown stops while paused or during the
            // camera slideshow; after three steps the index reaches -1 and the countdown ends.
            float dt = TimeManager.Instance.MasterSource.DeltaTime;
            initialAnimationPacksTimer -= dt;
            if (initialAnimationPacksTimer < 0) {
                mcPacks[initialAnimationPacksIdx].SetPackState(false);
                initialAnimationPacksIdx--;
                initialAnimationPacksTimer = initialAnimationPacksDeltaTime;
            }
        }
        // While special mode runs, the bar width is the remaining fraction of its time, and the
        // hat glows below five seconds left; pausing freezes the glow on its current frame.
        if (!TimeManager.Instance.MasterSource.IsPaused) {
            if (mcSantaBar.visible) {
                mcSantaProgressBar.scaleX = gameManager.SpecialModeTimer / gameManager.SpecialModeMaxTime;
                if (gameManager.SpecialModeTimer < 5f && !santaHatGlowing) {
                    santaHatGlowing = true;
                    mcSantaHatGlow.gotoAndPlay(1);
                } else if (gameManager.SpecialModeTimer > 5f && santaHatGlowing) {
                    santaHatGlowing = false;
                    mcSantaHatGlow.gotoAndStop(1);
                }
            }
        } else {
            santaHatGlowing = false;
            mcSantaHatGlow.gotoAndStop(mcSantaHatGlow.currentFrame);
        }
    }

    /// <summary>
    /// Removes remaining flyers and the HUD, resets level objects and stops every in-game sound
    /// source.
    /// </summary>
    private void OnIngameExit(FSMObject self, float time) {
        if (flyiersList.Count > 0) {
            foreach (MovieClip fly in flyiersList) {
                fly.visible = false;
                stage.removeChild(fly);
            }
        }
        flyiersList.Clear();

        stage.removeChild(mcIngame);

        LevelRoot.Instance.BroadcastMessage("OnReset");
        soundsManager.SendMessage("StopAllSources");
    }
    /// <summary>
    /// Handles in-game and nav buttons by clip name, stamping lastClickPressTime first.
    /// </summary>
    private void OnBtnsClick(CEvent evt) {
        if (!inputEnabled) {
            return;
        }

        MovieClip mc = evt.currentTarget as MovieClip;
        mc.gotoAndStop("dn");
        
        lastClickPressTime = TimeManager.Instance.MasterSource.TotalTime;

        switch (mc.name) {
            case "btSoundOff":
                btSoundOff.visible = false;
                btSoundOn.visible = true;
                SoundsManager.Instance.SoundsActive = true;
                SoundsManager.Instance.MusicActive = true;
                break;

            case "btSoundOn":
                btSoundOff.visible = true;
                btSoundOn.visible = false;
                SoundsManager.Instance.SoundsActive = false;
                SoundsManager.Instance.MusicActive = false;
                break;

            case "btHelp":
                offgameSoundsManager.SendMessage("PlayClick");
                // Help opens the start page's help overlay, the in-game help popup, or the reward
                // screens' separate help overlay, depending on state.
                if (State == StartPage) {
                    mcOffgame.visible = true;
                    InitNavBarButtons(mcOffgame);
                    EnableBtnHelp(false);
                    if (btHelp != null) {
                        btHelp.visible = false;
                    }
                } else if (State == IngamePage) {
                    mcPopupIngame.gotoAndStop("help");
                    ShowPopup("help");
                } else {
                    ShowOffgameHelp();
                }
                break;

            case "btYes":
                // Yes confirms quitting: the whole popup stack is emptied, resuming time for each,
                // before returning to the start page.
                while (RemovePopup() != null) {
                }
                State = StartPage;

                break;

            case "btNo":
                RemovePopup();
                break;

            case "btPlayPopup":
            case "btPlayTutorial":
                // Closing a tutorial popup is what notifies the level that play may begin.
                string popupName = RemovePopup();
                if (IsAPopupTutorial(popupName)) {
                    LevelRoot.Instance.BroadcastMessage("OnInterfacePlayPressed");
                }
                break;

            case "btPlay":
                RemoveAllPopupsExceptTutorial();
                break;
            case "btPause":
                ShowPopup("paused");
                break;
            case "btQuit":
                ShowPopup("quit");
                break;
            case "btMenu":
                State = StartPage;
                break;
        }
    }

    private void OnBtnsEnter(CEvent evt) {
        if (!inputEnabled) {
            return;
        }

        MovieClip mc = evt.currentTarget as MovieClip;
        mc.gotoAndStop("ov");
    }

    private void OnBtnsLeave(CEvent evt) {
        if (!inputEnabled) {
            return;
        }

        MovieClip mc = evt.currentTarget as MovieClip;
        mc.gotoAndStop("up");
    }
    #endregion
    #endregion
    #region Help

    /// <summary>
    /// Builds a separate help overlay for reward screens with its own sound buttons and a hidden
    /// menu button, added to the stage hidden until help is requested.
    /// </summary>
    private void InitOffgameHelp() {
        mcOffgameHelp = new MovieClip("Flash/free_running_2.swf:mcOffgameClass");

        mcPopupOffgameHelp = mcOffgameHelp.getChildByName<MovieClip>("mcPopupOffgame");
        mcPopupOffgameHelp.gotoAndStop("help");

        btHelpSoundOff = mcOffgameHelp.getChildByName<MovieClip>("btSoundOff");
        btHelpSoundOn = mcOffgameHelp.getChildByName<MovieClip>("btSoundOn");
        btHelpMenu = mcOffgameHelp.getChildByName<MovieClip>("btMenu");
        btHelpHelp = mcOffgameHelp.getChildByName<MovieClip>("btHelp");

        btHelpMenu.visible = false;
        SetupButton(btHelpMenu);
        SetupButton(btHelpSoundOff);
        SetupButton(btHelpSoundOn);

        btHelpSoundOn.visible = SoundsManager.Instance.SoundsActive;
        btHelpSoundOff.visible = !SoundsManager.Instance.SoundsActive;

        localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelp1"), "{help1}");
        localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelp2"), "{help2}");
        localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelp3"), "{reward_take_all}");
        localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelp4"), "{help3}");

        btHelpBack = mcPopupOffgameHelp.getChildByName<MovieClip>("btBack");
        localizationUtils.AddTranslationButton(btHelpBack, "{back}", LocalizedButton.ButtonType.small, LocalizedButton.Alignment.center, false);


        btHelpHelp.visible = false;

        stage.addChild(mcOffgameHelp);
        mcOffgameHelp.visible = false;
    }

    private void ShowOffgameHelp() {
        mcOffgameHelp.visible = true;
    }

    private void HideOffgameHelp() {
        mcOffgameHelp.visible = false;
    }

    #endregion

    /// <summary>
    /// Reveals the buttons hidden on the first frame of a reward screen: Menu, plus Play Again or
    /// Try Again for the final or timeout screens.
    /// </summary>
    public void ShowContinueButtons() {
        if (State == StartPage) {
            return;
        }
        btMenu.visible = true;

        if (State == FinalRewardPage) {
            btPlayAgain.visible = true;
        } else if (State == NegRewardPage) {
            btTryAgain.visible = true;
        }
    }

    #region Input

    /// <summary>
    /// Locks every handler that checks inputEnabled until UnlockInput runs.
    /// </summary>
    public void LockInput() {
        Debug.Log("####### - LOCKING INPUT");
        inputEnabled = false;
    }
    public void UnlockInput() {
        Debug.Log("####### - ENABLING INPUT");
        inputEnabled = true;
    }
    #endregion

    #endregion
}
