/*
 * Runs a networked avatar snowball fight, from a two-stage content load through menus,
 * matchmaking, rounds and saving. Content loads in two steps: LoadContent loads what the loading
 * screen and menu background need, and SecondaryLoad builds the environment, screens and menu
 * buttons. JoinGame creates a NetworkConnectInfo and then either finds sessions, joins an invite
 * or hosts, and OnEndFind, TryNextSession, OnJoinGameEnd and OnEndHostGame pass control between
 * each other until a session is live or the attempt unwinds. In a session, StartRound and EndRound
 * switch between PlayingState and ReviewState, and OnMessage applies each message to the
 * PlayerEntity that _netPlayers maps to its sender. Other classes share this state through public
 * fields and the static Instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DRARAVAN;
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Drawing.UI;
using DRARAVAN.Input;
using DRARAVAN.Avatars;
using DRARAVAN.Drawing.UI.Controls;
using DRARAVAN.Games.AvatarSnowballFight.Screens;
using DRARAVAN.IO;
using DRARAVAN.Audio;
using DRARAVAN.Net;
using DRARAVAN.Games.AvatarSnowballFight.Network.Messages;
using DRARAVAN.Avatars.Actions;
using DRARAVAN.Games.AvatarSnowballFight.Actions;
using DRARAVAN.Games.AvatarSnowballFight.GameModes;
using DRARAVAN.Collections;
using DRARAVAN.Games.AvatarSnowballFight.Network;
using System.IO;
using Microsoft.Xna.Framework.Audio;
using DRARAVAN.Drawing.Collision;

namespace DRARAVAN.Games.AvatarSnowballFight
{
    // The main game instance
    public class AvatarSnowballFightGame : TASGame
    {
        /// <summary>
        /// Explicit values set how these layers sort against each other, from Sky at -5 up to
        /// Shadows at 5. The values 0 and 2 are not used, so a new layer can go between Environment
        /// and Effects or between Effects and Shield without renumbering.
        /// </summary>
        public enum DrawPriorities
        {
            Sky = -5,
            Player = -4,
            Environment = -3,
            EnvironmentAlpha = -2,
            Effects = 1,
            Shield = 3,
            Snow = 4,
            Shadows = 5,
        }

        #region Network Stuff

        // version number for network compatibility
        public const int NetworkVersion = 2;

        // maximum number of game players
        const int MaxPlayers = 16;

        // Network session property slots
        private enum NetProperties
        {
            /// <summary>
            /// Slot 0 of the session properties. JoinGame writes NetworkVersion here, and the same
            /// property set is the search filter passed to BeginFind and to hosting.
            /// </summary>
            Version,
            /// <summary>
            /// Slot 1. JoinGame always writes 0 here, so every search and hosted session carries
            /// the same game type.
            /// </summary>
            GameType
        }

        // Current network state
        private enum NetworkConnectionState
        {
            /// <summary>
            /// The resting state. EndCurrentGame, a finished cancel and a caught join failure all
            /// return here.
            /// </summary>
            Idle,
            /// <summary>
            /// Set only by the join screen's B or Back handler. OnEndFind and OnJoinGameEnd test
            /// for it and unwind instead of going on with their result.
            /// </summary>
            Canceling,
            /// <summary>
            /// An asynchronous NetworkSession.BeginFind is running, and OnEndFind handles its
            /// result.
            /// </summary>
            Finding,
            /// <summary>
            /// TryNextSession has started a join to one session from the shuffled queue.
            /// </summary>
            Joining,
            /// <summary>
            /// BeginHostGame has started hosting, and OnEndHostGame handles its result.
            /// </summary>
            Hosting,
            /// <summary>
            /// JoinGame started an invited join through BeginJoinInvitedGame.
            /// </summary>
            JoiningInvited,
            /// <summary>
            /// Set by OnJoinGameEnd after a successful join or host, once the game screens are
            /// built.
            /// </summary>
            Playing
        }

        /// <summary>
        /// Holds the data for one connection attempt. JoinGame fills it, and the find, join and
        /// host steps read it. It owns the session collection that OnEndFind stores, and the
        /// success paths dispose it and clear the field that points to it.
        /// </summary>
        private class NetworkConnectInfo : IDisposable
        {
            public NetworkConnectInfo()
            {
            }

            /// <summary>
            /// The finalizer releases the session collection if nothing called Dispose first.
            /// </summary>
            ~NetworkConnectInfo()
            {
                if( !disposed )
                    Dispose();
            }

            
            /// <summary>
            /// Disposes only when a collection has been stored. While SessionCollection is null,
            /// the disposed flag stays false, so a collection stored later is still released by a
            /// later call.
            /// </summary>
            public void Dispose()
            {
                if( !disposed && SessionCollection != null )
                {
                    SessionCollection.Dispose();
                    disposed = true;
                }
            }

            /// <summary>
            /// Filled by OnEndFind from NetworkSession.EndFind. It stays null for practice, invited
            /// and host-only attempts.
            /// </summary>
            public AvailableNetworkSessionCollection SessionCollection = null;
            /// <summary>
            /// TryNextSession raises this before each join. A failed join switches to hosting once
            /// it is above 3, so at most four sessions are tried.
            /// </summary>
            public int Retries = 0;
            /// <summary>
            /// JoinGame starts this at PlayerMatch and lowers it to SystemLink when online play is
            /// not allowed. BeginHostGame can lower it again.
            /// </summary>
            public NetworkSessionType SessionType;
            /// <summary>
            /// Whether the caller asked for online play, before any privilege check in JoinGame.
            /// </summary>
            public bool AllowOnline;
            /// <summary>
            /// Set by JoinGame to record whether this attempt came from an accepted invite.
            /// </summary>
            public bool JoinInvited;
            /// <summary>
            /// Set to the moment JoinGame runs. If a join fails more than 10 seconds after this,
            /// OnJoinGameEnd hosts instead of trying another session.
            /// </summary>
            public DateTime StartTime;
            /// <summary>
            /// The sessions still to try. OnEndFind replaces this queue with the found sessions in
            /// random order, and TryNextSession takes them from the front.
            /// </summary>
            public Queue<AvailableNetworkSession> NetworkSessions = new Queue<AvailableNetworkSession>( );
            /// <summary>
            /// JoinGame replaces this with a fresh set holding the version and game type slots.
            /// </summary>
            public NetworkSessionProperties Properties = new NetworkSessionProperties( );

            bool disposed;
        }

        #endregion

        #region fields
        /// <summary>
        /// The number of power-ups the host creates at the start of each round. When one is
        /// consumed, the host makes a replacement.
        /// </summary>
        public const int TotalPowerUps = 30;
        /// <summary>
        /// The number of snowman dummies SpawnDummies creates when only one gamer is in the
        /// session.
        /// </summary>
        public const int TotalDummies = 15;
        /// <summary>
        /// Size of the first _spawnPoints array. GenerateSpawnPoints replaces that array with one
        /// sized to the PS_ bones it finds.
        /// </summary>
        public const int SpawnPointTotal = 50;
        /// <summary>
        /// Size of the first _powerUpSpawnPoints array. GenerateSpawnPoints replaces it with one
        /// sized to the IS_ bones it finds.
        /// </summary>
        public const int PowerUpSpawnPointTotal = 200;

        /// <summary>
        /// JoinGame creates this. A successful join, or the end of a host attempt, disposes it and
        /// sets it back to null. BeginHostGame and TryNextSession expect it to be set.
        /// </summary>
        AvatarSnowballFightGame.NetworkConnectInfo _currentConnectInfo = null;
        /// <summary>
        /// Drives the connection state machine. The asynchronous callbacks read it to tell a cancel
        /// apart from a normal result.
        /// </summary>
        NetworkConnectionState CurrentNetworkState = NetworkConnectionState.Idle;

        /// <summary>
        /// Null until the first join succeeds. After that it holds a ReviewState or a PlayingState,
        /// and _gameScreen_Updating calls its Update each frame.
        /// </summary>
        public GameState CurrentGameState=null;

        /// <summary>
        /// The fixed length of the loading bar in seconds. The bar does not follow the real loading
        /// work.
        /// </summary>
        const int loadTime = 15;

        /// <summary>
        /// LoadingUpdate counts this down, and LoadingDraw holds it at zero once it goes negative.
        /// </summary>
        TimeSpan timeToLoad = TimeSpan.FromSeconds(loadTime);

        /// <summary>
        /// While true, Draw skips the avatar visibility check.
        /// </summary>
        public bool IsBaned = false;

        /// <summary>
        /// Set to true by the drawing method that a check has been done to make sure the avatar is visible
        /// </summary>
        public bool IsAvatarChecked = false;

        /// <summary>
        /// Set to false to hide the avatar during network updates
        /// </summary>
        public bool IsAvatarVisible = true;

        /// <summary>
        /// Set when playing offline practice
        /// </summary>
        public bool PracticeMode;

        #region Resources

        #region screens

        /// <summary>
        /// Set in the constructor. Other code reaches this one game object and its public fields
        /// through it.
        /// </summary>
        public static AvatarSnowballFightGame Instance = null;


        /// <summary>
        /// LoadAvatarAnimations builds this during SecondaryLoad. Each PlayerEntity created
        /// afterwards is given it.
        /// </summary>
        public DRARAVAN.Avatars.AvatarAnimationManager _avatarAnimations;

        /// <summary>
        /// The local player in the Network Game
        /// </summary>
        public PlayerEntity _player = null;

        /// <summary>
        /// One shared random source for spawn points, rotations, end-of-round and death animations,
        /// and item creation and placement.
        /// </summary>
        public Random _rand=new Random( );

        /// <summary>
        /// Environment for the game
        /// </summary>
        public Environment _environment;

        /// <summary>
        /// Starting Screen
        /// </summary>
        public SinglePlayerStartScreen _startScreen = new SinglePlayerStartScreen(false);

        /// <summary>
        /// 3d Scnee
        /// </summary>
        public SceneScreen _gameScreen = new SceneScreen(true,false);

        /// <summary>
        /// Main Main Menu
        /// </summary>
        public MenuScreen _mainMenu = new MenuScreen(false);

        /// <summary>
        /// Menu that can Be shown in the game
        /// </summary>
        public MenuScreen _inGameMenu = new MenuScreen(false);

        /// <summary>
        /// Combines the screens for the game
        /// </summary>
        public ScreenGroup _gameUIGRoup = new ScreenGroup(true);

        #endregion

        /// <summary>
        /// Models that can be loaded for powerups
        /// </summary>
        public List<Microsoft.Xna.Framework.Graphics.Model> _powerUpModels = new List<Microsoft.Xna.Framework.Graphics.Model>();

        /// <summary>
        /// Model for the snowball
        /// </summary>
        public Model _snowBallModel;

        /// <summary>
        /// A SkyBox
        /// </summary>
        public Model _skyBoxModel;

        /// <summary>
        /// Loaded in LoadPlayContent during SecondaryLoad.
        /// </summary>
        public Model _shadowModel;

        /// <summary>
        /// Loaded in LoadPlayContent during SecondaryLoad.
        /// </summary>
        public Model _praxisModel;

        /// <summary>
        /// Shield around the player model
        /// </summary>
        public Model _shieldBubbleModel;

        /// <summary>
        /// Portictioned key -> value Collection of Network Gamers and their Representitive Entities
        /// </summary>
        public Dictionary<NetworkGamer, PlayerEntity> _netPlayers = new Dictionary<NetworkGamer, PlayerEntity>( );

        /// <summary>
        /// Start screen for join events
        /// </summary>
        public JoinScreen _joinScreen;

        /// <summary>
        /// SpriteBatch for UI
        /// </summary>
        public SpriteBatch _spriteBatch;

        /// <summary>
        /// SpriteFont for UI
        /// </summary>
        public SpriteFont _gameFont;

        /// <summary>
        /// SpriteFont for Sin game fonts
        /// </summary>
        public SpriteFont _consoleFont;

        /// <summary>
        /// SpriteFont for the in game UI and loading screen
        /// </summary>
        public SpriteFont _UIFont;

        /// <summary>
        /// The in game UI
        /// </summary>
        public InGameUI _gameUI;

        /// <summary>
        /// Information on the current game
        /// </summary>
        public GameMode _gameMode = null;

        /// <summary>
        /// Looping sound query
        /// </summary>
        public Cue _ambient;

        /// <summary>
        /// Cue that playes when the player dies
        /// </summary>
        public Cue _heartBeat = null;

        /// <summary>
        /// Audio listener
        /// </summary>
        public AudioListener Listener = new AudioListener();

        /// <summary>
        /// Holds a Multicultural background for main Menu
        /// </summary>
        public MenuBackgroundScreen _menuBack;

        /// <summary>
        /// The stack of menu screens. SetupInitalScreens puts the ad, upsell and start screens at
        /// its base, and the main menu, join screen, high scores and controls screens are pushed on
        /// top of them.
        /// </summary>
        public ScreenGroup _menuGroup;

        /// <summary>
        /// Holds the UI and the 3dWorld
        /// </summary>
        public ScreenGroup _gameGroup;

        /// <summary>
        /// UpSell us if they started the game in trial
        /// </summary>
        public Screen _upSellScreen;

        /// <summary>
        /// This is the ad shown in trial
        /// </summary>
        public Screen _adScreen;

        /// <summary>
        /// Contorls for using from main Menu
        /// </summary>
        public Screen _controlsScreen;

        /// <summary>
        /// Puasee Screen or Main Menu, shows Controls
        /// </summary>
        public Screen _controlsScreenInGame;

        /// <summary>
        /// Midi music to be played
        /// </summary>
        public Cue _musicCue;

        /// <summary>
        /// Draws the candy cane bar for progress on the loading screen
        /// </summary>
        public Texture2D _candyCane;

        /// <summary>
        /// Icon to show at start screen
        /// </summary>
        public Texture2D _startImage;

        /// <summary>
        /// Flag set to true when starting game in trial
        /// </summary>
        public bool _startInTrial;

        /// <summary>
        /// LookAtCamera for overhead, used in Transitions
        /// </summary>
        public LookAtCamera _overheadCamera = new LookAtCamera();

        /// <summary>
        /// Holds HighScores
        /// </summary>
        public ASFHighScoreManager HighScores = new ASFHighScoreManager();

        /// <summary>
        /// Logo to draw during main menu
        /// </summary>
        public Texture2D _menuLogo;

        /// <summary>
        /// Image shown while loading
        /// </summary>
        Texture2D LoadScreen;
        #endregion
        #region Model Components

        /// <summary>
        /// Player spawn positions. In LoadContent, GenerateSpawnPoints replaces this array with the
        /// positions of the arena model's PS_ bones.
        /// </summary>
        public Vector3[] _spawnPoints = new Vector3[SpawnPointTotal];
        /// <summary>
        /// Item spawn positions from the arena model's IS_ bones. Power-ups and dummies are both
        /// placed at these points.
        /// </summary>
        public Vector3[] _powerUpSpawnPoints = new Vector3[PowerUpSpawnPointTotal];
        /// <summary>
        /// Loaded once in LoadContent and shared by the menu background and the game Environment.
        /// </summary>
        Model _arenaVisual;
        /// <summary>
        /// Loaded in LoadContent and passed to both the menu background and the Environment.
        /// </summary>
        Model _arenaAlpha;
        /// <summary>
        /// Passed only to MenuBackgroundScreen.
        /// </summary>
        Model _cameraPath1;
        #endregion
        #region Menu Controls
        /// <summary>
        /// Kept as a field so _mainMenu_Updating can set its colour every frame.
        /// </summary>
        ButtonControl playOnlineControl;
        /// <summary>
        /// Kept as a field so _mainMenu_Updating can set its colour and text.
        /// </summary>
        ButtonControl highSchoresControl;
        /// <summary>
        /// Removed from the main menu and set to null the first time _mainMenu_Updating sees the
        /// game out of trial mode.
        /// </summary>
        ButtonControl purchaseControl;

        /// <summary>
        /// Removed from the in-game menu and set to null by _inGameMenu_Updating once the game is
        /// out of trial mode.
        /// </summary>
        ButtonControl inGamePurchaseControl;
        /// <summary>
        /// Greyed out by _inGameMenu_Updating when the gamer cannot communicate.
        /// </summary>
        ButtonControl inGameInviteControl;
        /// <summary>
        /// Its text shows the current inversion setting. InvetControlsUpdate rewrites it.
        /// </summary>
        ButtonControl invertControlsMenu;

        /// <summary>
        /// Set by NetworkSession_InviteAccepted and cleared by JoinGame. If the invite flow could
        /// not reach JoinGame straight away, for example while storage is being selected, the next
        /// main menu update finds this still set and starts the invited join.
        /// </summary>
        SignedInGamer inviteGamer;

        #endregion
        #region Colors Available for each gamer
        /// <summary>
        /// Sixteen colours, one for each of the MaxPlayers slots. GetPaintColor gives a new player
        /// the first colour that no entry in _netPlayers is using.
        /// </summary>
        public Color[] _paintColors = new Color[]{
        Color.Lime,
        Color.Magenta,
        Color.Yellow,
        Color.Cyan,
        Color.Blue,
        Color.Red,
        Color.Purple,
        Color.HotPink,
        Color.YellowGreen,
        Color.Olive,
        Color.OrangeRed,
        Color.White,
        Color.Gray,
        Color.SeaGreen,
        Color.Gold,
        Color.Black
        };
        #endregion
        #endregion
        #region Game Main Methods

        /// <summary>
        /// Constructs the game
        /// </summary>
        public AvatarSnowballFightGame( ):base(ScreenModes.X360,"Avatar Snowball Fight")
        {
            // Update runs at a fixed rate, so the TimeSpan timers and stat counters here advance
            // by regular steps.
            IsFixedTimeStep = true;

            PauseDuringGuide = false;
            // Instance is set before any screen or network handler can run, so those handlers can
            // rely on it.
            Instance = this;

            // We need this in here so the game can load its
            // localization strings for the sign-in controller.
            this.Components.Add(new GamerServicesComponent(this));

            // load StartScreen
           _startScreen.OnStartPressed += new EventHandler(_startScreen_OnStartPressed);
           // The start screen's BeforeDraw event draws the title image and version text through
           // _startScreen_Drawing.
           _startScreen.BeforeDraw += new EventHandler<DRARAVAN.Drawing.DrawEventArgs>(_startScreen_Drawing);

           // setup Gamescreen
           _gameScreen.ProcessingPlayerInput += new EventHandler<ControllerInputEventArgs>(_gameScreen_ProcessingPlayerInput);
           _gameScreen.BackgroundColor = null;
           // This handler drives the game state and the delayed network sends while the game
           // screen updates.
           _gameScreen.Updating += new EventHandler<UpdateEventArgs>(_gameScreen_Updating);

           // setup main menu
           _mainMenu.MenuItemSelected += new EventHandler<SelectedControlArgs>(_mainMenu_MenuItemSelected);
           // This handler updates the main menu each frame: the invite check, button colours and
           // menu time.
           _mainMenu.Updating += new EventHandler<UpdateEventArgs>(_mainMenu_Updating);
           // When the main menu is deactivated, the SaveManager is cleared.
           _mainMenu.DeActivated += new EventHandler(_mainMenu_DeActivated);

        }

        /// <summary>
        /// Canceling is only a flag. The next find, join or host callback sees it, leaves the
        /// session and pops the join screen, so nothing is torn down here.
        /// </summary>
        void _joinScreen_ProcessingPlayerInput(object sender, ControllerInputEventArgs e)
        {
            if (e.Controller.PressedButtons.B == ButtonState.Pressed || e.Controller.PressedButtons.Back == ButtonState.Pressed)
            {
                CurrentNetworkState = NetworkConnectionState.Canceling;
            }
        }

        /// <summary>
        /// Only a sign-out by the gamer who pressed Start matters. It ends any session, leaves the
        /// game screen and pops the menus back to the start screen.
        /// </summary>
        protected override void OnPlayerSignedOut(SignedInGamer gamer)
        {
            if (_startScreen.SelectedPlayer == gamer.PlayerIndex)
            {
                if (CurrentNetworkSession != null)
                {
                    EndCurrentGame();
                }
                if (ScreenManager.CurrentScreen == _gameScreen)
                {
                    ScreenManager.PopScreen();
                }
                // This loop needs _startScreen to be somewhere in _menuGroup's stack, which
                // SetupInitalScreens makes sure of.
                while (_menuGroup.CurrentScreen != _startScreen)
                {
                    _menuGroup.PopScreen();
                }
            }
        }

        /// <summary>
        /// Runs each frame while the main menu is showing. It finishes any invite that is still
        /// waiting, then refreshes the buttons from the trial and privilege state.
        /// </summary>
        private void _mainMenu_Updating(object sender, UpdateEventArgs e)
        {
            // An invite that is still set here was accepted while StartPressed was still waiting
            // for storage selection. It gets the same trial and Live checks as Play Online and
            // then joins the invited session.
            if (inviteGamer != null)
            {
                inviteGamer = null;
                if (Guide.IsTrialMode)
                {
                    ShowTrialWarning(_startScreen.SelectedPlayer);
                }
                else
                {
                    if (SignedInGamer.Privileges.AllowOnlineSessions == false || SignedInGamer.IsGuest)
                    {
                        ShowLiveWarning(_startScreen.SelectedPlayer);
                    }
                    else
                    {
                        JoinGame(true, true);
                    }
                }
                
            }
            // Out of trial, Purchase is removed once, and Play Online turns white only for a
            // signed-in, non-guest gamer who may use online sessions. In trial, both Play Online
            // and Top Players stay grey.
            if (!Guide.IsTrialMode)
            {
                if (purchaseControl != null)
                {
                    _mainMenu.Controls.Remove(purchaseControl);
                    purchaseControl = null;
                }
                highSchoresControl.Color = Color.White;
                highSchoresControl.Text = "Top Players";
                if (SignedInGamer != null && SignedInGamer.Privileges.AllowOnlineSessions && !SignedInGamer.IsGuest)
                {
                    playOnlineControl.Color = Color.White;
                }
                else
                {
                    playOnlineControl.Color = Color.Gray;
                }
            }
            else
            {
                playOnlineControl.Color = Color.Gray;
                highSchoresControl.Color = Color.Gray;
            }

            // _player is never null here, because StartPressed creates it before it pushes the
            // main menu.
            _player.Stats.TimeInMenu += e.GameTime.ElapsedGameTime;
        }

        void _mainMenu_DeActivated(object sender, EventArgs e)
        {
            this.SaveManager.Clear();
        }
        /// <summary>
        /// Runs each game-screen frame. It counts trial and full play time, updates the current
        /// state, and counts down the two delayed send timers.
        /// </summary>
        void _gameScreen_Updating(object sender, UpdateEventArgs e)
        {
            // Shows the thank-you once, in the first playing frame after a purchase. Clearing
            // _startInTrial stops it repeating and also stops Update from stamping the purchase
            // time again.
            if (Guide.IsTrialMode == false && _startInTrial && CurrentGameState is PlayingState)
            {
                _gameUI.ShowScreenMessage("Thank you for purchasing");
                _startInTrial = false;
            }
            if (Guide.IsTrialMode)
            {
                _player.Stats.TimeInTrial += e.GameTime.ElapsedGameTime;
            }
            else
            {
                _player.Stats.TimeInFull += e.GameTime.ElapsedGameTime;
            }
            // Nothing below runs before the first join has set a game state.
            if (CurrentGameState != null)
            {
                CurrentGameState.Update(e.GameTime);

                if (CurrentNetworkSession != null)
                {
                    // A timer above zero means a send is waiting. In ReviewState the wait is cut
                    // to zero, so the send goes out in this same frame. Otherwise the timer loses
                    // the frame's elapsed time and fires once it reaches zero.
                    if (_sendAvatarDescTimer > TimeSpan.Zero)
                    {
                        if (CurrentGameState is ReviewState)
                        {
                            _sendAvatarDescTimer = TimeSpan.Zero;
                        }
                        else
                        {
                            _sendAvatarDescTimer -= e.GameTime.ElapsedGameTime;
                        }

                        if (_sendAvatarDescTimer <= TimeSpan.Zero)
                        {
                            _sendAvatarDescTimer = TimeSpan.Zero;
                            SendAvatarDescription();
                        }
                    }

                    // Works the same way as the avatar timer. SendDelayedHighScores arms it, and a
                    // review phase makes it fire at once.
                    if (_sendHighScoresTimer > TimeSpan.Zero)
                    {
                        if (CurrentGameState is ReviewState)
                        {
                            _sendHighScoresTimer = TimeSpan.Zero;
                        }
                        else
                        {
                            _sendHighScoresTimer -= e.GameTime.ElapsedGameTime;
                        }

                        if (_sendHighScoresTimer <= TimeSpan.Zero)
                        {
                            _sendHighScoresTimer = TimeSpan.Zero;
                            SendHighScores();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Hosts with the session type chosen in JoinGame, but falls back to SystemLink if the
        /// player's gamer lacks online privilege or the start-screen gamer is a guest. It needs
        /// _currentConnectInfo to be set.
        /// </summary>
        void BeginHostGame( )
        {
            if ( _player._signedInGamer.Privileges.AllowOnlineSessions == false || SignedInGamer.IsGuest)
            {
                _currentConnectInfo.SessionType = NetworkSessionType.SystemLink;
            }

            CurrentNetworkState = NetworkConnectionState.Hosting;
            // The host's own signed-in gamer is the only local player, and the session allows up
            // to MaxPlayers (16).
            base.BeginHostGame(_currentConnectInfo.SessionType, _currentConnectInfo.Properties, new SignedInGamer[] { _player.SignedInGamer }, AvatarSnowballFightGame.MaxPlayers);
        }

        /// <summary>
        /// When hosting succeeds, the join-success path builds the game screens and then the
        /// session is started. When it fails, only the join screen is popped.
        /// </summary>
        protected override void OnEndHostGame(bool success)
        {
            base.OnEndHostGame(success);
            if (success)
            {
                OnJoinGameEnd(success);
                // A cancel while hosting has already left the session in OnJoinGameEnd.
                if (CurrentNetworkSession != null)
                {
                    CurrentNetworkSession.StartGame();
                }
            }
            else if (_menuGroup.CurrentScreen == _joinScreen)
            {
                _menuGroup.PopScreen();
            }

            // The success path in OnJoinGameEnd has already disposed this and set it to null. This
            // check covers a failed host and a host that ended while canceling.
            if (_currentConnectInfo != null)
            {
                _currentConnectInfo.Dispose();
                _currentConnectInfo = null;
            }
        }

        /// <summary>
        /// Pops the next shuffled session and joins it. With nothing left to try, it hosts instead.
        /// </summary>
        void TryNextSession()
        {
            if ( _currentConnectInfo.NetworkSessions.Count == 0 )
            {
                BeginHostGame( );
                return;
            }

            // Counted before each join. With all sessions failing, the fourth failure leaves
            // Retries at 4, which is above 3, so OnJoinGameEnd hosts instead of trying a fifth.
            _currentConnectInfo.Retries++;
            AvailableNetworkSession session = _currentConnectInfo.NetworkSessions.Dequeue();
            CurrentNetworkState = NetworkConnectionState.Joining;
            BeginJoinGame(session);
        }

        public bool InGameMenuActive
        {
            get
            {
                // True while the in-game menu is the top screen of the UI group.
                return _gameUIGRoup.CurrentScreen == _inGameMenu;
            }
        }

        private bool InGame
        {
            get
            {
                // True while the game group, made of the 3D scene and the UI, is the top screen.
                return ScreenManager.CurrentScreen == _gameGroup;
            }
        }

        /// <summary>
        /// Opens the pause menu with the first item selected. That item is Purchase during trial
        /// and Return To Game once Purchase has been removed.
        /// </summary>
        public void ShowInGameMenu()
        {
            _inGameMenu.SelectedIndex = 0;

            _gameUIGRoup.PushScreen(_inGameMenu);
        }

        /// <summary>
        /// Used as button IDs in SecondaryLoad and cast back in _mainMenu_MenuItemSelected. The
        /// numbers, not where a button appears on screen, decide which case runs.
        /// </summary>
        public enum MainMenuItems
        {
            PracticeOffline,
            PlayOnline,
            Controls,
            Purchase,
            Highscores,
            Invite
        }
        /// <summary>
        /// Used as button IDs for the in-game menu and decoded in _inGameMenu_MenuItemSelected.
        /// </summary>
        public enum InGameMenuItems
        {
            Purchase,
            ReturnToGame,
            Controls,
            ExitGame,
            Invite,
            InvertControls
        }

        /// <summary>
        /// Finishes a join, and also a successful host through OnEndHostGame. A cancel that is
        /// still pending takes priority over the result. Success builds a fresh game: the scene,
        /// ReviewState, game mode, a new game group with the UI over the 3D scene, and presence.
        /// Failure either tries the next session or hosts, depending on retries and elapsed time.
        /// </summary>
        protected override void OnJoinGameEnd(bool success)
        {
            if (CurrentNetworkState == NetworkConnectionState.Canceling)
            {
                // On cancel the session is left even if the join succeeded, and
                // _currentConnectInfo is left for OnEndHostGame or the next JoinGame to replace.
                EndCurrentGame();
                if (_menuGroup.CurrentScreen == _joinScreen)
                {
                    _menuGroup.PopScreen();
                }
                this.CurrentNetworkState = NetworkConnectionState.Idle;
                return;
            }
            try
            {


                if (success)
                {
                    CurrentNetworkState = NetworkConnectionState.Playing;
                    // start playing online

                    if (_musicCue != null && _musicCue.IsPlaying)
                    {
                        _musicCue.Stop(AudioStopOptions.Immediate);
                    }

                    // Clearing the scene removes players and items left from an earlier session.
                    // Only the environment is added back, and joining players are added later.
                    _gameScreen.Scene.Children.Clear();
                    _gameScreen.Scene.Children.Add(_environment);

                    // A new session starts in ReviewState with the overhead camera. StartRound
                    // later moves the camera to the local player.
                    _gameScreen.Scene.ActiveCamera = _overheadCamera;
                    CurrentGameState = new ReviewState(this);
                    // show in game UI

                    _player.SignedInGamer.Presence.PresenceMode = GamerPresenceMode.OnlineVersus;

                    // A fresh DeathMatchGameMode for the new session. StartRound replaces it again
                    // for each round.
                    _gameMode = new DeathMatchGameMode();
                    // The game group is rebuilt for every session, with the 3D scene pushed first
                    // and the UI group on top of it.
                    _gameGroup = new ScreenGroup(false);
                    _gameGroup.PushScreen(_gameScreen);
                    _gameGroup.PushScreen(_gameUIGRoup);

                    // Clearing the UI group drops any pause or controls screen left from the last
                    // session before the new in-game UI is pushed.
                    _gameUIGRoup.Clear();
                    _gameUI = new InGameUI(this, _UIFont, _consoleFont);
                    _gameUI.SelectedPlayer = _startScreen.SelectedPlayer;
                    _gameUIGRoup.PushScreen(_gameUI);

                    if (_menuGroup.CurrentScreen == _joinScreen)
                    {
                        _menuGroup.PopScreen();
                    }
                    ScreenManager.PushScreen(_gameGroup);

                    _currentConnectInfo.Dispose();
                    _currentConnectInfo = null;
                }
                else
                {
                    // Example: on the second failed join, 12 seconds after JoinGame, diff is above
                    // 10 seconds, so the game hosts even though Retries is only 2.
                    TimeSpan diff = DateTime.Now - _currentConnectInfo.StartTime;
                    if (_currentConnectInfo.Retries > 3 || diff > TimeSpan.FromSeconds(10))
                    {
                        BeginHostGame();
                    }
                    else
                    {
                        TryNextSession();
                    }
                }
            }
            catch (Exception)
            {
                // Any exception while building the game or retrying gives up on the attempt. The
                // session is left, the join screen is closed and the state returns to Idle.
                EndCurrentGame();
                if (_menuGroup.CurrentScreen == _joinScreen)
                {
                    _menuGroup.PopScreen();
                }
                
                CurrentNetworkState = NetworkConnectionState.Idle;
                
            }
        }

        /// <summary>
        /// Callback for the asynchronous find. It calls EndFind before anything else to complete
        /// the operation, then either unwinds a cancel or queues the results.
        /// </summary>
        void OnEndFind(IAsyncResult result)
        {
            _currentConnectInfo.SessionCollection = NetworkSession.EndFind(result);

            if (CurrentNetworkState == NetworkConnectionState.Canceling)
            {
                CurrentNetworkState = NetworkConnectionState.Idle;

                if (_menuGroup.CurrentScreen == _joinScreen)
                {
                    _menuGroup.PopScreen();
                    return;
                }
                return;
            }

            // The shuffle makes the join order random instead of following the order the find
            // returned. An empty result leaves an empty queue, and TryNextSession then hosts.
            List<AvailableNetworkSession> sessions = new List<AvailableNetworkSession>(_currentConnectInfo.SessionCollection);
            ArrayTools.Randomize(sessions);
            _currentConnectInfo.NetworkSessions = new Queue<AvailableNetworkSession>(sessions);
            TryNextSession();
        }

        /// <summary>
        /// The single entry point for practice, online matchmaking and accepting an invite. It
        /// fills a new NetworkConnectInfo, lowers the attempt to SystemLink when online play is not
        /// possible, shows the join screen, then starts an invited join, a find, or a host.
        /// </summary>
        private void JoinGame(bool allowOnline, bool joinInvited)
        {
            inviteGamer = null;

            _currentConnectInfo = new NetworkConnectInfo();

            _currentConnectInfo.AllowOnline = allowOnline;
            // PracticeMode is taken from the requested mode before any lowering. A player who
            // picks Play Online without the privilege gets PracticeMode false but still hosts a
            // SystemLink session.
            PracticeMode = !allowOnline;
            _currentConnectInfo.JoinInvited = joinInvited;
            _currentConnectInfo.StartTime = DateTime.Now;
            _currentConnectInfo.SessionType = NetworkSessionType.PlayerMatch; // start with playermatch

            SignedInGamer player = _player.SignedInGamer;


            // if we don't have permission to create a online request go SystemLink
            if (_currentConnectInfo.AllowOnline == false || player.Privileges.AllowOnlineSessions == false || SignedInGamer.IsGuest)
            {
                // Only the local copy is lowered. From here on, the branches below can only reach
                // the host path.
                allowOnline = false;
                _currentConnectInfo.SessionType = NetworkSessionType.SystemLink;
            }

            _currentConnectInfo.Properties = new NetworkSessionProperties();
            _currentConnectInfo.Properties[(int)NetProperties.Version] = AvatarSnowballFightGame.NetworkVersion;
            _currentConnectInfo.Properties[(int)NetProperties.GameType] = 0; // Game types not used but could be used to set up game modes to be joined with
            _player.Points = 0;
            SignedInGamer[] players = { _player.SignedInGamer };
            
            
            // The join screen is pushed before any asynchronous call starts, so its B or Back
            // cancel handler is active for the whole attempt.
            _menuGroup.PushScreen( _joinScreen);

            if (allowOnline == true && joinInvited == true)
            {
                CurrentNetworkState = NetworkConnectionState.JoiningInvited;
                base.BeginJoinInvitedGame(players);
            }
            else if (allowOnline == true)
            {
                // A session still open from an earlier attempt is disposed before a new find
                // starts.
                if (CurrentNetworkState != NetworkConnectionState.Idle && CurrentNetworkSession != null && !CurrentNetworkSession.IsDisposed)
                {
                    CurrentNetworkSession.Dispose();
                }
                CurrentNetworkState = NetworkConnectionState.Finding;
                // The connect info is passed as the async state, and OnEndFind reads the same
                // object through the field.
                NetworkSession.BeginFind(_currentConnectInfo.SessionType, players, _currentConnectInfo.Properties, new AsyncCallback(OnEndFind), _currentConnectInfo);
            }
            else
            {
                BeginHostGame();
            }
        }
        void _mainMenu_MenuItemSelected(object sender, SelectedControlArgs e)
        {
            // Button IDs are cast back to the enum, so each case is picked by the ID set in
            // SecondaryLoad.
            switch ((MainMenuItems)e.Control.ID)
            {
                case MainMenuItems.PracticeOffline:
                    // Practice always hosts a SystemLink session through JoinGame, with no trial
                    // or privilege checks.
                    PracticeMode = true;
                    JoinGame(false, false);
                    break;
                case MainMenuItems.PlayOnline:
                    {
                        PracticeMode = false;
                        // Trial players get the trial warning and guests or players without the
                        // privilege get the Live warning. Only a full, privileged gamer reaches
                        // JoinGame online.
                        if (Guide.IsTrialMode)
                        {
                            ShowTrialWarning(_startScreen.SelectedPlayer);
                        }
                        else 
                        {
                            if (SignedInGamer.Privileges.AllowOnlineSessions == false || SignedInGamer.IsGuest)
                            {
                                ShowLiveWarning(_startScreen.SelectedPlayer);
                            }
                            else
                            {
                                JoinGame(true, false);
                            }
                        }
                        break;
                    }
                case MainMenuItems.Highscores:
                    {
                        if (Guide.IsTrialMode)
                        {
                            ShowTrialWarning(_startScreen.SelectedPlayer);
                        }
                        else 
                        {
                            // A new high scores screen is made on each selection and bound to the
                            // active controller.
                            HighScoresScreen highSchores = new HighScoresScreen(this);
                            highSchores.SelectedPlayer = _startScreen.SelectedPlayer;
                            _menuGroup.PushScreen(highSchores);                            
                        }
                        break;
                    }
                case MainMenuItems.Invite:
                    {
                        Guide.ShowGameInvite(_startScreen.SelectedPlayer, null);
                        break;
                    }
                case MainMenuItems.Controls:
                    {
                        _menuGroup.PushScreen(_controlsScreen);
                        break;
                    }
                case MainMenuItems.Purchase:
                    base.ShowMarketPlace(_startScreen.SelectedPlayer);
                    break;
            }
        }

        /// <summary>
        /// Called at the end of a round. It switches to ReviewState, collects stats from each
        /// session gamer that has an entity, merges them into the high scores and broadcasts them,
        /// plays a win or lose animation, shows the top scorer, removes items and saves.
        /// </summary>
        public void EndRound( )
        {
            // change state to Review
            CurrentGameState = new ReviewState(this);
            // Starts at 0 and uses a strict greater-than, so a round where nobody scores above 0
            // has no winner. Ties go to the first gamer in AllGamers order.
            int maxPoints = 0;
            PlayerEntity highScorePlayer = null;
            _player.IsActive = false;

            List<SnowballPlayerStats> scores = new List<SnowballPlayerStats>();
            PlayerEntity p;
            foreach (NetworkGamer g in this.CurrentNetworkSession.AllGamers)
            {
                if (_netPlayers.TryGetValue(g, out p))
                {
                    p.ClearPowerUps();
                    scores.Add(p.Stats);
                    if (p.Points > maxPoints)
                    {
                        maxPoints = p.Points;
                        highScorePlayer = p;
                    }
                }
            }

            // Each player's stats, the local player's included, are merged into the table, with
            // the local stats passed separately.
            HighScores.UpdateScores(scores, this._player.Stats);

            SendHighScores();
            AnimationID anim = AnimationID.LowFive;
            // select winning animation
            if (highScorePlayer == _player)
            {
                // winner
                int result = _rand.Next(4);
                switch (result)
                {
                    case 0:
                        anim = AnimationID.CCLaugh;
                        break;
                    case 1:
                        anim = AnimationID.ActionAFramework;
                        break;
                    case 2:
                        anim = AnimationID.OK;
                        break;
                    case 3:
                        anim = AnimationID.LowFive;
                        break;
                }
            }
            else
            {
                // loser
                int loseAnim = _rand.Next(4);
                switch (loseAnim)
                {
                    case 0:
                        anim = AnimationID.Stunned;
                        break;
                    case 1:
                        anim = AnimationID.KO;
                        break;
                    case 2:
                        anim = AnimationID.Facepalm;
                        break;
                    case 3:
                        anim = AnimationID.Dead;
                        break;
                }
            }

            // play anim
            PlayAnimationAction act = new PlayAnimationAction(anim, true, true);
            // Queued actions are cleared and motion is stopped first, so the end-of-round
            // animation plays at once instead of waiting behind earlier actions.
            _player.ResetActions();
            _player.AnimationSpeed = 1.0f;
            _player.PlayerPhysics.LocalVelocity = Vector3.Zero;

            _player.ActionQueue.Enqueue(act);

            // Without a winner, nobody gets applause and the overhead view is shown. Otherwise the
            // winner shows stars and the camera uses the winner's front camera.
            if (highScorePlayer == null)
            {
                _gameScreen.Scene.ActiveCamera = _overheadCamera;
            }
            else
            {
                SoundManager.Instance.PlayInstance("Applause");
                highScorePlayer.ShowStars(true);
                _gameScreen.Scene.ActiveCamera = highScorePlayer.CameraFront;
            }
            RemoveGameItems();
            SavePlayerData();
        }

        /// <summary>
        /// Detaches every item from the scene, then empties the dictionary. The clearing waits
        /// until the loop has finished, so the dictionary is not changed while it is being walked.
        /// </summary>
        private void RemoveGameItems( )
        {
            foreach (KeyValuePair<int, GameItemEntity> kp in _environment._gameItems)
            {
                kp.Value.RemoveFromParent();
            }
            _environment._gameItems.Clear();
        }
        /// <summary>
        /// Puts the session back into play. It resets scores and power-ups, adds each player entity
        /// to the scene, respawns the local player and moves the camera to it. The host then
        /// creates power-ups, and dummies when it is alone.
        /// </summary>
        public void StartRound( )
        {
            if (Guide.IsTrialMode)
            {
                // Remembers that this round started in trial, so a purchase during play triggers
                // the thank-you message and the purchase timestamp.
                _startInTrial = true;
            }
            // change state to play
            CurrentGameState = new PlayingState(this);

            _gameMode = new DeathMatchGameMode();

            if (_heartBeat != null && _heartBeat.IsPlaying)
            {
                _heartBeat.Stop(AudioStopOptions.Immediate);
            }

            // setup player state
            _player.Points = 0;

            _player.Stats.Kills = 0;
            _player.Stats.GamesPlayed++;
            _player.Stats.LastGameTime = DateTime.UtcNow;
            _player.Gun.Ammo = _player.Gun.MaxAmmo;
            // Broadcasts the zeroed score before the players are re-added, so peers reset this
            // player's points too.
            SendScore();
            _player.IsActive = true;
            _player.ResetActions();

            PlayerEntity netPlayer=null;
            foreach (NetworkGamer g in this.CurrentNetworkSession.AllGamers)
            {
                if (_netPlayers.TryGetValue(g, out netPlayer))
                {
                    netPlayer.ShowStars(false);
                    netPlayer.Points = 0;
                    netPlayer.Stats.Kills = 0;
                    netPlayer.ClearPowerUps();
                    // The entity is added only if it is missing, so a player kept in the scene
                    // from the review phase is not added twice.
                    if (!this._gameScreen.Scene.Children.Contains(netPlayer))
                    {
                        this._gameScreen.Scene.Children.Add(netPlayer);
                    }
                    if (g.IsLocal)
                    {
                        // _player points to the same object AddNetworkGamer stored for the local
                        // gamer.
                        _player = netPlayer;
                        _player.LocalPosition = GetRandomSpawnPoint();
                        _player.LocalRotation = GetRandomRotation();
                        // The spawn is chosen locally first. With stayinplace true, the teleport
                        // message carries that same position and rotation to every peer.
                        TeleportToRandomSpawn(netPlayer, false, true);
                        this._gameScreen.Scene.ActiveCamera = netPlayer.ActiveCamera;
                    }
                }
            }
            // Create power up entities here

            // only host
            if (_player.Gamer.IsHost)
            {
                // Only the host creates items. ItemCreatedMessage gives each peer a copy.
                for (int i = 0; i != AvatarSnowballFightGame.TotalPowerUps; i++)
                {
                    CreatePowerUp();
                }
            }

            // create dummys if their is only one person in the game
            if (this.CurrentNetworkSession.IsHost && this.CurrentNetworkSession.AllGamers.Count == 1)
            {
                SpawnDummies();
            }
        }

        /// <summary>
        /// Draws the start image and Version Text
        /// </summary>
        void _startScreen_Drawing(object sender, DRARAVAN.Drawing.DrawEventArgs e)
        {
            // The image is scaled to the viewport height against 1080 lines and centred
            // horizontally. Example: a 1280x720 viewport gives scale 0.667, so a 1920-wide image
            // becomes 1280 wide and is drawn from left (1280-1280)/2 = 0.
            Viewport port = e.Device.Viewport;
            Rectangle r = port.TitleSafeArea;
            float scale = port.Height / 1080.0f;
            int wid = (int)(scale * _startImage.Width);
            int left = (port.Width - wid) / 2;
            _spriteBatch.Begin();
            _spriteBatch.Draw(_startImage, new Rectangle(left, 0, wid, (int)(_startImage.Height * scale)), Color.White);
            // The version text is anchored at the top-left corner of the title-safe area, with a
            // 1-pixel black outline.
            DrawingTools.DrawOutlinedText(_spriteBatch, _consoleFont, "Version 1.1", new Vector2(r.Left, r.Top), Color.White, Color.Black, 1);
            _spriteBatch.End();

        }
        /// <summary>
        /// Runs after the base update. While a round started in trial and the game has since been
        /// bought, the purchase time is stamped each frame until _gameScreen_Updating clears
        /// _startInTrial.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (_startInTrial && !Guide.IsTrialMode && _player != null)
            {
                _player.Stats.TimeOfPurchase = DateTime.UtcNow;
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            // The visibility check runs once per StartPressed, after the avatar renderer is ready.
            // Its result decides whether SendAvatarDescription sends anything.
            if (!IsBaned && !IsAvatarChecked && _player != null && _player.AvatarState == AvatarRendererState.Ready)
            {
                IsAvatarVisible = _player.IsVisibleAvatar(GraphicsDevice);
                IsAvatarChecked = true;
            }
            base.Draw(gameTime);
        }

        /// <summary>
        /// A two-button warning. Choice 0 opens the sign-in UI, while choice 1 or a dismissed box
        /// with no index does nothing.
        /// </summary>
        private void ShowLiveWarning(PlayerIndex player)
        {
            this.DialogManager.ShowMessageBox(player, "Xbox LIVE Gold Account Required", "Avatar Snowball Fight is primarily an online game. This requires an Xbox LIVE Gold Account. Without an Xbox LIVE Gold Account you will not be able to experience the online features.\n\nWould you like to sign in with an Xbox Live Gold Account Now?",
                new string[]
                {
                    "Log In Now",
                    "Continue Without Online Features"
                }, 0, MessageBoxIcon.Warning, delegate(int? index)
                {
                    if (index.HasValue)
                    {
                        switch (index.Value)
                        {
                            case 0:
                                base.ShowSignIn();
                                break;

                            case 1:
                                break;
                        }
                    }
                }, player);
        }

        /// <summary>
        /// Binds every screen to the controller that pressed Start. It then needs a non-guest
        /// signed-in gamer and a storage device. It returns false while sign-in or storage
        /// selection is still open. The storage callback calls this method again with the chosen
        /// player, which repeats the whole setup.
        /// </summary>
        bool StartPressed(PlayerIndex player)
        {
            _startScreen.SelectedPlayer = player;
            this._controlsScreenInGame.SelectedPlayer = player;
            _joinScreen.SelectedPlayer = player;
            _controlsScreen.SelectedPlayer = player;
            _gameScreen.SelectedPlayer = player;
            _mainMenu.SelectedPlayer = player;
            _inGameMenu.SelectedPlayer = player;

            // With nobody signed in, or only a guest, on that controller, the sign-in UI opens and
            // setup stops. The player has to press Start again.
            if (Gamer.SignedInGamers[player] == null || Gamer.SignedInGamers[player].IsGuest)
            {
                ShowSignIn();
                return false;
            }

            // Resetting this makes Draw check the visibility of the new player's avatar.
            IsAvatarChecked = false;
            // A new entity is made on every call, including the call made again after storage
            // selection, so the last call's entity is the one used.
            _player = new PlayerEntity(_avatarAnimations,player);

            if (SaveManager.StorageReady == false)
            {
                SaveManager.SelectStorageDevice(player, delegate(PlayerIndex playersel)
                {
                    StartPressed(playersel);
                });
                return false;
            }
            // The main menu is pushed before the data loads, so the menu is on screen even if the
            // save is missing or unreadable.
            _menuGroup.PushScreen(_mainMenu);
            _player.Stats.GamerTag = Gamer.SignedInGamers[player].Gamertag;
            LoadPlayerData();

            if (Gamer.SignedInGamers[player] != null)
            {
                // The Y-axis inversion starts from the gamer's system defaults. The in-game menu
                // can change it afterwards.
                GameDefaults gd = Gamer.SignedInGamers[player].GameDefaults;
                _player.InvertYControls = gd.InvertYAxis;
            }

            InvetControlsUpdate();
            return true;
        }

        void _startScreen_OnStartPressed(object sender, EventArgs e)
        {
            // Trial state is captured when Start is pressed, so a later purchase can be detected
            // against it.
            _startInTrial = Guide.IsTrialMode;
            StartPressed(_startScreen.SelectedPlayer);
        }

        /// <summary>
        /// Game-screen input. In trial, X or B opens the marketplace. Start opens the pause menu.
        /// Any other input moves the player only during PlayingState.
        /// </summary>
        void _gameScreen_ProcessingPlayerInput(object sender, ControllerInputEventArgs e)
        {
            if (Guide.IsTrialMode)
            {
                if (e.Controller.PressedButtons.X == ButtonState.Pressed || e.Controller.PressedButtons.B == ButtonState.Pressed)
                {
                    ShowMarketPlace(e.Controller.PlayerIndex);
                }
            }
            if (e.Controller.PressedButtons.Start == ButtonState.Pressed)
            {
                ShowInGameMenu();
            }
            else
            {
                if (CurrentGameState is PlayingState)
                {
                    _player.ProcessInput(e.Controller, e.GameTime);
                }
            }
        }

        /// <summary>
        /// Tears down the session. Power-ups and items are cleared while _netPlayers still holds
        /// the entities. It then leaves the session, pops the game group if it is on top, and only
        /// then empties the player map.
        /// </summary>
        public void EndCurrentGame( )
        {
            foreach (KeyValuePair<NetworkGamer, PlayerEntity> kp in _netPlayers)
            {
                kp.Value.ClearPowerUps();
            }
            RemoveGameItems();
            CurrentNetworkState = NetworkConnectionState.Idle;
            LeaveGame( );
            if (ScreenManager.CurrentScreen == _gameGroup)
            {
                ScreenManager.PopScreen();
            }
            _netPlayers.Clear( );
        }

        /// <summary>
        /// Gets spawn points from bone locations
        /// </summary>
        /// <param name="model"></param>
        void GenerateSpawnPoints(Model model)
        {
            List<Vector3> _allPoints = new List<Vector3>();
            foreach (ModelBone bone in model.Bones)
            {
                // look for bones starting with PS
                if (!String.IsNullOrEmpty(bone.Name) && bone.Name.StartsWith("PS_"))
                {
                    _allPoints.Add(Vector3.Transform(Vector3.Zero, bone.Transform));
                }
            }

            _spawnPoints = _allPoints.ToArray();
            List<Vector3> _allItemPoints = new List<Vector3>();
            foreach (ModelBone bone in model.Bones)
            {
                // look for bones starting with IS
                if (!String.IsNullOrEmpty(bone.Name) && bone.Name.StartsWith("IS_"))
                {
                    _allItemPoints.Add(Vector3.Transform(Vector3.Zero, bone.Transform));
                }
            }

            _powerUpSpawnPoints = _allItemPoints.ToArray();
        }

        /// <summary>
        /// Loads the models needed in play and the avatar animation set. The six power-up models
        /// are added in a fixed order, then the snowball's own preload runs.
        /// </summary>
        private void LoadPlayContent( )
        {
            _snowBallModel = Content.Load<Model>("SnowBall");
            _powerUpModels.Add(Content.Load<Model>("SpeedPowerUp"));
            _powerUpModels.Add(Content.Load<Model>("AccuracyPowerup"));
            _powerUpModels.Add(Content.Load<Model>("TeleportPowerup"));
            _powerUpModels.Add(Content.Load<Model>("ShieldPowerup"));
            _powerUpModels.Add(Content.Load<Model>("StealthPowerup"));
            _powerUpModels.Add(Content.Load<Model>("BouncePowerup"));

            _avatarAnimations = LoadAvatarAnimations(Content);
            _praxisModel = Content.Load<Model>("Praxis");
            _shieldBubbleModel = Content.Load<Model>("SheildBubble");
            _shadowModel = Content.Load<Model>("Shadow");

            SnowBall.PreLoad( );
        }

        /// <summary>
        /// Builds the animation manager from a fixed list of fifteen entries. Slots 2, 3 and 9 to
        /// 14 hold a one-second, single-keyframe identity pose, so the loaded clips stay at
        /// positions 0, 1 and 4 to 8.
        /// </summary>
        public static AvatarAnimationManager LoadAvatarAnimations(ContentManager content)
        {
            AvatarKeyFrame staticFrame = new AvatarKeyFrame(0, TimeSpan.Zero, Matrix.Identity);
            CustomAvatarAnimationData defaultAnim = new CustomAvatarAnimationData("default", TimeSpan.FromSeconds(1.0), new List<AvatarKeyFrame>() { staticFrame });
            List<CustomAvatarAnimationData> anims = new List<CustomAvatarAnimationData>();
            anims.Add(content.Load<CustomAvatarAnimationData>("Avatars\\Animation\\Walk"));
            anims.Add(content.Load<CustomAvatarAnimationData>("Avatars\\Animation\\Run"));
            anims.Add(defaultAnim);
            anims.Add(defaultAnim);
            anims.Add(content.Load<CustomAvatarAnimationData>("Avatars\\Animation\\Strafe Left"));
            anims.Add(content.Load<CustomAvatarAnimationData>("Avatars\\Animation\\Strafe Right"));
            anims.Add(content.Load<CustomAvatarAnimationData>("Avatars\\Animation\\Throw"));
            anims.Add(content.Load<CustomAvatarAnimationData>("Avatars\\Animation\\ThrowWindUp"));
            anims.Add(content.Load<CustomAvatarAnimationData>("Avatars\\Animation\\ThrowRelease"));

            anims.Add(defaultAnim);
            anims.Add(defaultAnim);
            anims.Add(defaultAnim);
            anims.Add(defaultAnim);
            anims.Add(defaultAnim);
            anims.Add(defaultAnim);

            return new AvatarAnimationManager(anims);
        }


        /// <summary>
        /// First loading stage. It loads the sound bank, the loading-screen texture and bar, the
        /// arena and sky models for the menu background, and the fonts, and it starts the ambient
        /// and theme cues.
        /// </summary>
        protected override void LoadContent()
        {
            SoundManager.Instance.Load("Sounds");

            _candyCane = Content.Load<Texture2D>("CandyCane");

            _ambient = DRARAVAN.Audio.SoundManager.Instance.PlayInstance("Birds");

            LoadScreen = Content.Load<Texture2D>("LoadScreen");

            _arenaVisual = Content.Load<Model>("BaseVisual");
            // Spawn points come from the visual arena model's bones, not from the collision data.
            GenerateSpawnPoints(_arenaVisual);
            _arenaAlpha = Content.Load<Model>("BaseAlpha");
            _skyBoxModel = Content.Load<Model>("SkyBox");
            _cameraPath1 = Content.Load<Model>("CameraPath1");

            _menuBack = new MenuBackgroundScreen(_arenaVisual, _arenaAlpha, _skyBoxModel, _cameraPath1);

            _musicCue = DRARAVAN.Audio.SoundManager.Instance.PlayInstance("Theme");
            // Only a back buffer exactly 1080 lines tall gets the 1080 fonts. Any other height
            // uses the 720 set.
            if (this.GraphicsDevice.PresentationParameters.BackBufferHeight == 1080)
            {
                _gameFont = _UIFont =Content.Load<SpriteFont>("Fonts\\1080\\MenuFont");
                _consoleFont = Content.Load<SpriteFont>("Fonts\\1080\\ConsoleFont");
            }
            else
            {
                _gameFont = _UIFont = Content.Load<SpriteFont>("Fonts\\720\\MenuFont");
                _consoleFont = Content.Load<SpriteFont>("Fonts\\720\\ConsoleFont");
            }
            
            base.LoadContent();

        }

        /// <summary>
        /// LoadContent for Network Reasons
        /// </summary>
        protected override void SecondaryLoad()
        {
            BSPTree colTree= Content.Load<BSPTree>("BaseCol");
            _environment = new Environment(_arenaVisual, _arenaAlpha, _skyBoxModel, colTree);

            // The overhead camera sits at a fixed point and looks at the environment entity.
            // Review phases and rounds without a winner use it.
            _overheadCamera.LocalPosition = new Vector3(20, 10, 20);
            _overheadCamera.LookAtEntity = _environment;

            _joinScreen = new JoinScreen();
            _joinScreen.ProcessingPlayerInput += new EventHandler<ControllerInputEventArgs>(_joinScreen_ProcessingPlayerInput);
            _menuGroup = new ScreenGroup(true);
            _upSellScreen = new UpSellScreen();
            _adScreen = new AdScreen();
            _controlsScreen = new ControlsScreen(this);
            _controlsScreenInGame = new ControlsScreen(this);
            _startImage = Content.Load<Texture2D>("StartScreen");
            _menuLogo = Content.Load<Texture2D>("MenuBack");
            // setup Menu

            ButtonControl pracMode = new ButtonControl("Practice Mode", _gameFont);

            pracMode.ID = (int)MainMenuItems.PracticeOffline;
            pracMode.Color = Color.White;
            pracMode.SelectedColor = Color.Red;
            _mainMenu.Controls.Add(pracMode);
            
            playOnlineControl = new ButtonControl("Play Online", _gameFont);

            playOnlineControl.ID =(int)MainMenuItems.PlayOnline;
            playOnlineControl.Color = Color.White;
            playOnlineControl.SelectedColor = Color.Red;
            _mainMenu.Controls.Add(playOnlineControl);
            
            ButtonControl control = new ButtonControl("Controls", _gameFont);
            control.ID = (int)MainMenuItems.Controls;
            control.Color = Color.White;
            control.SelectedColor = Color.Red;
            _mainMenu.Controls.Add(control);
            

            purchaseControl = new ButtonControl("Purchase Now", _gameFont);

            purchaseControl.ID = (int)MainMenuItems.Purchase;
            purchaseControl.Color = Color.White;
            purchaseControl.SelectedColor = Color.Red;
            _mainMenu.Controls.Add(purchaseControl);
            
            highSchoresControl = new ButtonControl("Top Players", _gameFont);


            highSchoresControl.ID = (int)MainMenuItems.Highscores;
            highSchoresControl.Color = Color.White;
            highSchoresControl.SelectedColor = Color.Red;
            _mainMenu.Controls.Add(highSchoresControl);
            

            Viewport port = this.GraphicsDevice.Viewport;
            // The menu starts 400 lines down on a 1080 screen, scaled to the viewport. On 720
            // lines that is 266.67.
            _mainMenu.MenuStart = 400 * port.Height / 1080.0f;

            inGamePurchaseControl = new ButtonControl("Purchase Now", _gameFont);
         
           // The list order shown on screen differs from the ID order.
           inGamePurchaseControl.ID = (int)InGameMenuItems.Purchase;
           inGamePurchaseControl.Color = Color.White;
           inGamePurchaseControl.SelectedColor = Color.Red;
           _inGameMenu.Controls.Add(inGamePurchaseControl);
           

           ButtonControl backcontrol = new ButtonControl("Return To Game", _gameFont);
           backcontrol.ID = (int)InGameMenuItems.ReturnToGame;
           backcontrol.Color = Color.White;
           backcontrol.SelectedColor = Color.Red;
           _inGameMenu.Controls.Add(backcontrol);
           

           ButtonControl controls = new ButtonControl("Controls", _gameFont);
           controls.ID = (int)InGameMenuItems.Controls;
           controls.Color = Color.White;
           controls.SelectedColor = Color.Red;
           _inGameMenu.Controls.Add(controls);
           

            // Invite is added to the in-game menu only. _inGameMenu_Updating greys it out for
            // gamers who cannot communicate.
            inGameInviteControl = new ButtonControl("Invite Friends", _gameFont);

           inGameInviteControl.ID = (int)InGameMenuItems.Invite;
           inGameInviteControl.Color = Color.White;
           inGameInviteControl.SelectedColor = Color.Red;

           _inGameMenu.Controls.Add(inGameInviteControl);
            

           invertControlsMenu = new ButtonControl("Invert Y Axis", _gameFont);



           invertControlsMenu.ID = (int)InGameMenuItems.InvertControls;
           invertControlsMenu.Color = Color.White;
           invertControlsMenu.SelectedColor = Color.Red;
           _inGameMenu.Controls.Add(invertControlsMenu);


           ButtonControl exitControl = new ButtonControl("Exit To Menu", _gameFont);


           exitControl.ID = (int)InGameMenuItems.ExitGame;
           exitControl.Color = Color.White;
           exitControl.SelectedColor = Color.Red;
           _inGameMenu.Controls.Add(exitControl);

           _inGameMenu.MenuItemSelected += new EventHandler<SelectedControlArgs>(_inGameMenu_MenuItemSelected);
           _inGameMenu.Updating += new EventHandler<UpdateEventArgs>(_inGameMenu_Updating);

            _inGameMenu.ClickSound ="MenuAccept";
            _inGameMenu.SelectSound ="Click";

            _mainMenu.BackgroundColor = null;
            _mainMenu.BackgroundImage = _menuLogo;

            LoadPlayContent();

            _mainMenu.ClickSound ="MenuAccept" ;
            _mainMenu.SelectSound = "Click" ;
            _startScreen.ClickSound = "MenuAccept";
            base.SecondaryLoad();
        }

        /// <summary>
        /// Rewrites the button text from _player.InvertYControls, so _player must already exist.
        /// </summary>
        private void InvetControlsUpdate()
        {
           invertControlsMenu.Text= "Invert Y Axis" + (_player.InvertYControls ? "(Inverted)" : "(Regular)");
        }

        /// <summary>
        /// Draws the progress bar. It draws a white frame 2 pixels wider on each side, then a black
        /// background, then part of the candy-cane texture. The height follows the texture's aspect
        /// ratio at the location's width. The source rectangle takes the texture's right end first.
        /// Example: a 400x40 texture at width 200 and progress 0.5 gives scale 0.5, a 204x24 frame,
        /// and a 100x20 bar drawn from source x 200 to 400.
        /// </summary>
        public void DrawCandyCaneProgress(SpriteBatch spriteBatch, Rectangle location, float progress)
        {
            int xOffset = location.Left;
            int yOffset = location.Top;
            float scaleMark = (float)location.Width / _candyCane.Width;
            spriteBatch.Draw(DummyTexture, new Rectangle(xOffset - 2, yOffset - 2, (int)(_candyCane.Width * scaleMark) + 4, (int)(_candyCane.Height * scaleMark) + 4), Color.White);
            spriteBatch.Draw(DummyTexture, new Rectangle(xOffset, yOffset, (int)(_candyCane.Width * scaleMark), (int)(_candyCane.Height * scaleMark)), Color.Black);

            int width = (int)(_candyCane.Width * progress);
            spriteBatch.Draw(_candyCane, new Rectangle(xOffset, yOffset, (int)(_candyCane.Width * scaleMark * progress), (int)(_candyCane.Height * scaleMark)),
                new Rectangle(_candyCane.Width - width, 0, width, _candyCane.Height), Color.White);
        }

        /// <summary>
        /// Draws the loading screen: the backdrop, a red "Loading Please Wait" label scaled from
        /// 1080-line positions, and the timed bar.
        /// </summary>
        protected override void LoadingDraw(GameTime gameTime)
        {
            if (timeToLoad < TimeSpan.Zero)
            {
                timeToLoad = TimeSpan.Zero;
            }

            GraphicsDevice.Clear(Color.Black);
            Viewport port = GraphicsDevice.Viewport;

            float scale = port.Height / 1080.0f;

            SpriteBatch.Begin();

            // This value is a height: the viewport height times the scale. At 720 lines it is 480,
            // centred from y = (720-480)/2 = 120. At 1080 it fills the screen.
            int newWidth = (int)(port.Height * scale);
            SpriteBatch.Draw(LoadScreen, new Rectangle(0, (port.Height - newWidth) / 2, port.Width, newWidth), Color.White);

            string text = "Loading Please Wait";
            Vector2 textSize = _UIFont.MeasureString(text);

            float height;
            float left;
            height = 650 * scale;
            left = 650 * scale;
            DrawingTools.DrawOutlinedText(SpriteBatch, _UIFont, text, new Vector2(left, height), Color.Red, Color.Black, 3);

            // Progress runs from 0 to 1 over the fixed 15 seconds, not with the real load.
            float progress = 1.0f-(float)(timeToLoad.TotalSeconds) / loadTime;

            // The bar sits one line below the label and is as wide as the measured label text.
            DrawCandyCaneProgress(SpriteBatch, new Rectangle((int)left, (int)height + _UIFont.LineSpacing, (int)textSize.X, (int)textSize.Y), progress);

            SpriteBatch.End();
        }

        protected override void LoadingUpdate(GameTime gameTime)
        {
            // Counts down the fixed loading time. LoadingDraw holds the result at zero once it
            // goes negative.
            timeToLoad -= gameTime.ElapsedGameTime;

            base.LoadingUpdate(gameTime);
        }

        /// <summary>
        /// Runs each frame the pause menu is shown. It greys Invite for a missing, guest or
        /// communication-blocked gamer, and removes Purchase once out of trial.
        /// </summary>
        void _inGameMenu_Updating(object sender, UpdateEventArgs e)
        {
            if (SignedInGamer == null  || SignedInGamer.Privileges.AllowCommunication == GamerPrivilegeSetting.Blocked || SignedInGamer.IsGuest)
            {
                inGameInviteControl.Color = Color.Gray;
            }
            else
            {
                inGameInviteControl.Color = Color.White;
            }

            if (!Guide.IsTrialMode && inGamePurchaseControl != null)
            {
                _inGameMenu.Controls.Remove(inGamePurchaseControl);
                inGamePurchaseControl = null;
            }
        }

        /// <summary>
        /// Handles the pause menu. Exit pops the menu, merges the player's own stats into the high
        /// scores, saves, and ends the session, in that order. Any exception from the invite UI is
        /// dropped.
        /// </summary>
        private void _inGameMenu_MenuItemSelected(object sender, SelectedControlArgs e)
        {
            InGameMenuItems args = (InGameMenuItems)e.Control.ID;
            switch (args)
            {
                case InGameMenuItems.Controls:
                    _gameUIGRoup.PushScreen(_controlsScreenInGame);
                    break;

                case InGameMenuItems.InvertControls:
                    _player.InvertYControls = !_player.InvertYControls;
                    InvetControlsUpdate();
                    break;

                case InGameMenuItems.Invite:
                    if (SignedInGamer != null && SignedInGamer.Privileges.AllowCommunication != GamerPrivilegeSetting.Blocked && !SignedInGamer.IsGuest)
                    {
                        try
                        {
                            Guide.ShowGameInvite(_startScreen.SelectedPlayer, null);
                        }
                        catch
                        {
                        }
                    }
                    break;

                case InGameMenuItems.ExitGame:
                    _gameUIGRoup.PopScreen();
                    HighScores.UpdateScores(new List<SnowballPlayerStats>(), _player.Stats);
                    SavePlayerData();
                    EndCurrentGame();
                    break;
                    
                case InGameMenuItems.Purchase:
                    ShowMarketPlace(_startScreen.SelectedPlayer);
                    break;

                case InGameMenuItems.ReturnToGame:
                    _gameUIGRoup.PopScreen();
                    break;
            }
        }

        /// <summary>
        /// Handles an accepted invite. A game in progress is saved and left, the menus are rebuilt
        /// from the start screen, and StartPressed runs for the invited gamer. If setup finishes,
        /// the same trial and Live checks as Play Online decide whether the invited join starts.
        /// </summary>
        private void NetworkSession_InviteAccepted(object sender, InviteAcceptedEventArgs e)
        {
            if (InGame)
            {
                HighScores.UpdateScores(new List<SnowballPlayerStats>(), _player.Stats);
                SavePlayerData();
                EndCurrentGame();
            }
            inviteGamer = e.Gamer;

            ScreenManager.Clear();
            // The screen stack is rebuilt so the start screen is in _menuGroup again before
            // StartPressed pushes the main menu onto it.
            SetupInitalScreens();
            if (StartPressed(e.Gamer.PlayerIndex))
            {
                if (Guide.IsTrialMode)
                {
                    ShowTrialWarning(_startScreen.SelectedPlayer);
                }
                else
                {
                    if (SignedInGamer.Privileges.AllowOnlineSessions == false || SignedInGamer.IsGuest)
                    {
                        ShowLiveWarning(_startScreen.SelectedPlayer);
                    }
                    else
                    {
                        JoinGame(true, true);
                    }
                }
            }
        }

        #region Network Helper Methods
        /// <summary>
        /// gets a random spawnpoint. effected by pickups
        /// </summary>
        /// <returns></returns>
        public Vector3 GetRandomSpawnPoint()
        {
            // Picks uniformly from the spawn bones found by GenerateSpawnPoints.
            return _spawnPoints[this._rand.Next(_spawnPoints.Length)];
        }

        /// <summary>
        /// Returns a random quaternion for the rotation of the Transform
        /// </summary>
        /// <returns></returns>
        public Quaternion GetRandomRotation()
        {
            // A uniform random heading from 0 to 2π around the vertical axis.
            return Quaternion.CreateFromAxisAngle(Vector3.Down, (float)(_rand.NextDouble() * Math.PI * 2));
        }

        /// <summary>
        /// Sends a message to the host to teleport the local player to a random spawn point
        /// </summary>
        public void TeleportToRandomSpawn(PlayerEntity player, bool playLeaveEffect, bool stayinplace)
        {
            if (player.Gamer is LocalNetworkGamer)
            {
                if (stayinplace)
                {
                    TeleportMessage.Send((LocalNetworkGamer)player.Gamer, player.LocalPosition, player.LocalRotation, playLeaveEffect);
                }
                else
                {
                    TeleportMessage.Send((LocalNetworkGamer)player.Gamer, this.GetRandomSpawnPoint(), this.GetRandomRotation(), playLeaveEffect);
                }
            }
        }
        #endregion
        #region Methods



        protected override void Initialize()
        {
            // The sprite batch is made before base.Initialize, because XNA's Initialize calls
            // LoadContent.
            _spriteBatch = new SpriteBatch(GraphicsDevice);

            base.Initialize();
        }

        /// <summary>
        /// Rebuilds the screens from nothing: the 3D menu background underneath, then the menu
        /// group with the ad, the upsell, and the start screen on top.
        /// </summary>
        private void SetupInitalScreens()
        {
            ScreenManager.Clear();
            ScreenManager.PushScreen(_menuBack);
            ScreenManager.PushScreen(_menuGroup);
            _menuGroup.PushScreen(_adScreen);
            _menuGroup.PushScreen(_upSellScreen);
            _menuGroup.PushScreen(_startScreen);
        }

        /// <summary>
        /// Sets up the first screens and subscribes to invite acceptance once, on the first frame.
        /// </summary>
        protected override void OnFirstFrame()
        {
            SetupInitalScreens();


            NetworkSession.InviteAccepted += new EventHandler<InviteAcceptedEventArgs>(NetworkSession_InviteAccepted);
            base.OnFirstFrame();
        }

        #endregion
        #region Update
        /// <summary>
        /// These timers count down in _gameScreen_Updating. Zero means no send is waiting.
        /// </summary>
        TimeSpan _sendAvatarDescTimer = TimeSpan.Zero;
        TimeSpan _sendHighScoresTimer = TimeSpan.Zero;

        /// <summary>
        /// Arms a delayed avatar send unless one is already waiting. The delay is 0.1 + 0.5 × the
        /// local gamer's index in seconds, so sends are spread across peers. Index 0 waits 0.1 s
        /// and index 3 waits 1.6 s.
        /// </summary>
        private void SendDelayedAvatarDescription()
        {
            if (_sendAvatarDescTimer <= TimeSpan.Zero)
            {
                int index = GetGamerNetworkIndex();
                _sendAvatarDescTimer = TimeSpan.FromSeconds(0.1f + (0.5f*index));
            }
        }

        /// <summary>
        /// Arms a delayed high score send with the same staggered delay, and only if none is
        /// already waiting.
        /// </summary>
        private void SendDelayedHighScores()
        {
            if (_sendHighScoresTimer <= TimeSpan.Zero)
            {
                int index = GetGamerNetworkIndex();
                _sendHighScoresTimer = TimeSpan.FromSeconds(0.1f + (0.5f * index));
            }
        }

        private void SendAvatarDescription()
        {
            // No description is sent while Draw has judged the avatar not visible.
            if (this.IsAvatarVisible)
            {
                AvatarDescriptionMessage.Send(CurrentNetworkSession.LocalGamers[0]);
            }
        }

        /// <summary>
        /// Sends the Last State of the Game via the GameStateMessage
        /// </summary>
        public void SendGameState( )
        {
            // The game state is sent from the first local gamer. OnMessage applies it only on
            // peers that are not the host.
            GameStateMessage.Send(CurrentNetworkSession.LocalGamers[0], this);
        }

        /// <summary>
        /// Send Local Score via ScoreMessage
        /// </summary>
        private void SendScore( )
        {
            // Broadcasts the local player's score. Receivers ignore it for their own entity.
            ScoreMessage.Send(CurrentNetworkSession.LocalGamers[0], _player);
        }

        private void SendHighScores( )
        {
            HighScoreMessage.Send(CurrentNetworkSession.LocalGamers[0], HighScores);
        }
        /// <summary>
        /// Called for each gamer that joins, the local one included. It registers an entity for the
        /// gamer, has each peer resend its avatar, score and high scores to remote joiners, and has
        /// the host send the game state and every current item. It puts the joiner into a round in
        /// progress and removes the dummies once someone else is present.
        /// </summary>
        protected override void OnGamerJoined(NetworkGamer gamer)
        {
            PlayerEntity player = AddNetworkGamer(gamer);
            // Null means a second local gamer that is not the active player, and that gamer is
            // ignored.
            if (player == null)
            {
                return;
            }
            GameConsole.WriteLine(gamer.Gamertag + " Has Joined");

            if (gamer.IsLocal == false)
            {
                SendDelayedAvatarDescription();
                SendScore( );
                SendHighScores();
            }

            if (CurrentNetworkSession.LocalGamers[0].IsHost)
            {
                SendGameState();
                // send current items here
                foreach (KeyValuePair<int, GameItemEntity> kp in _environment._gameItems)
                {
                    ItemCreatedMessage.Send(_player.Gamer as LocalNetworkGamer, kp.Value);
                }

            }
            
            // Someone joining mid-round is added to the scene at once. Otherwise StartRound adds
            // them.
            if (CurrentGameState is PlayingState)
            {
                if (player.Parent != null)
                {
                    player.RemoveFromParent();
                }
                _gameScreen.Scene.Children.Add(player);
            }
            if (this.CurrentNetworkSession.IsHost && this.CurrentNetworkSession.AllGamers.Count > 1)
            {
                KillDummies();
            }

        }

        /// <summary>
        /// Sends a not-consumed ItemConsumedMessage for each dummy instead of removing it here. The
        /// removal happens when OnMessage handles the message, so the dictionary is not changed
        /// during this loop.
        /// </summary>
        public void KillDummies( )
        {
            foreach (KeyValuePair<int, GameItemEntity> pair in _environment._gameItems)
            {
                if (pair.Value is DummyAvatar)
                {
                    ItemConsumedMessage.Send(_player.Gamer as LocalNetworkGamer, pair.Value, false);
                }
            }
        }

        /// <summary>
        /// Shows a hint that depends on whether this is a practice, trial or offline game, then
        /// creates TotalDummies dummies.
        /// </summary>
        public void SpawnDummies( )
        {
            LocalNetworkGamer gamer = (LocalNetworkGamer)Instance._player.Gamer;
            if (this.PracticeMode || Guide.IsTrialMode || gamer == null || gamer.SignedInGamer.Privileges.AllowOnlineSessions == false || SignedInGamer.IsGuest)
            {
                _gameUI.ShowScreenMessage2("Hit the Snowmen!");
            }
            else
            {
                _gameUI.ShowScreenMessage("Waiting for Players");
                _gameUI.ShowScreenMessage2("Hit Snowmen for extra points");
            }

            for (int i = 0; i < TotalDummies; i++)
            {
                CreateDummy();
            }
        }

        /// <summary>
        /// On session end, the player's own stats are merged and saved before the session data is
        /// torn down.
        /// </summary>
        public override void OnSessionEnded(NetworkSessionEndReason reason)
        {
            HighScores.UpdateScores(new List<SnowballPlayerStats>(), _player.Stats);
            SavePlayerData();
            EndCurrentGame();
            base.OnSessionEnded(reason);
        }
        /// <summary>
        /// Removes the leaver's entity. When a single gamer is left, that gamer spawns dummies to
        /// play against.
        /// </summary>
        protected override void OnGamerLeft(NetworkGamer gamer)
        {
            if (gamer != null)
            {
                GameConsole.WriteLine(gamer.Gamertag + " Has Left");
                RemoveNetworkGamer(gamer);
            }

            if (this.CurrentNetworkSession.AllGamers.Count == 1)
            {
                SpawnDummies();
            }
        }

        /// <summary>
        /// Removes the gamer's entity from the scene and the player map. An unknown gamer is
        /// ignored.
        /// </summary>
        private void RemoveNetworkGamer(NetworkGamer gamer)
        {
            PlayerEntity p;
            if (_netPlayers.TryGetValue(gamer, out p))
            {
                _gameScreen.Scene.Children.Remove(p);
                _netPlayers.Remove(gamer);
            }
        }

        private int GetPlayerIndex(NetworkGamer gamer)
        {
            // Returns -1 when the gamer is not in the session.
            return CurrentNetworkSession.AllGamers.IndexOf(gamer);
        }

        /// <summary>
        /// Creates or reuses the entity for a gamer and connects it with the first free paint
        /// colour. Remote players start far off at (1000, 1000, 1000) until a teleport or update
        /// places them, and the local player gets a random spawn. The entity is detached from the
        /// scene so the caller decides when it goes back in.
        /// </summary>
        private PlayerEntity AddNetworkGamer(NetworkGamer gamer)
        {
            // The colour is picked before this gamer is entered in _netPlayers, so only colours
            // held by other entries count as taken.
            Color paintColor = GetPaintColor();
            PlayerEntity player;
            if (gamer.IsLocal)
            {
                LocalNetworkGamer locGamer = (LocalNetworkGamer)gamer;
                if (locGamer.SignedInGamer != _player.SignedInGamer)
                {
                    return null;//We'll use that gamer later.  Just return if we've colored.
                }

                player = _player;
            }
            else
            {
                player = new PlayerEntity(_avatarAnimations);
            }

            player.Connect(gamer, paintColor);
            if (_player != player)
            {
                player.LocalPosition = new Vector3(1000, 1000, 1000);
            }
            else
            {
                player.LocalPosition = GetRandomSpawnPoint();
                player.LocalRotation = GetRandomRotation();
            }
            // The indexer overwrites any earlier entry for the same gamer.
            _netPlayers[gamer] = player;

            if (player.Parent != null)
            {
                player.RemoveFromParent();
            }

            return player;
        }

        /// <summary>
        /// Looks up an entity by network ID. It returns null when the ID is not in the session or
        /// the gamer has no entity.
        /// </summary>
        private PlayerEntity GetPlayerFromID(byte id)
        {
            NetworkGamer gamer = CurrentNetworkSession.FindGamerById(id);
            if (gamer == null)
            {
                return null;
            }

            PlayerEntity player;
            if (_netPlayers.TryGetValue(gamer, out player))
            {
                return player;
            }

            return null;
        }

        /// <summary>
        /// Scans every player entity for a matching colour.
        /// </summary>
        private bool IsColorTaken(Color color)
        {
            foreach (KeyValuePair<NetworkGamer, PlayerEntity> kp in _netPlayers)
            {
                if (kp.Value.PaintColor == color)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first colour in list order that nobody holds. When all sixteen are taken it
        /// returns White, which is also in the list.
        /// </summary>
        private Color GetPaintColor()
        {
            for (int i = 0; i < _paintColors.Length; i++)
            {
                if (!IsColorTaken(_paintColors[i]))
                {
                    return _paintColors[i];
                }
            }
            return Color.White;
        }

        /// <summary>
        /// The host creates one dummy at an item spawn point and announces it. Placement starts at
        /// a random IS_ point and steps forward, wrapping around, past any point within 5 units of
        /// an existing item (25 is the squared distance). If a full lap finds no free point, the
        /// starting point is used anyway.
        /// </summary>
        private void CreateDummy( )
        {
            DummyAvatar av = DummyAvatar.Create(_rand);

            bool tooClose = false;
            int start = _rand.Next(_powerUpSpawnPoints.Length);
            int end = start;
            Vector3 pos = Vector3.Zero;
            do
            {
                tooClose = false;
                pos = _powerUpSpawnPoints[start];
                Vector3 dest;
                foreach (KeyValuePair<int, GameItemEntity> kp in _environment._gameItems)
                {
                    dest = kp.Value.LocalPosition;
                    if (Vector3.DistanceSquared(dest, pos) < 25)
                    {
                        tooClose = true;
                        break;
                    }
                }

                if (tooClose)
                {
                    // Example: with 200 points and a start of 199, the next try is 0. Arriving
                    // back at the start ends the search.
                    start = (start + 1) % _powerUpSpawnPoints.Length;
                    if (end == start)
                    {
                        pos = _powerUpSpawnPoints[start];
                        break;
                    }
                }
            } while (tooClose == true);

            av.LocalPosition = pos;


            // The item is stored under its ID before the broadcast. When this host receives its
            // own ItemCreatedMessage, the duplicate ID check in OnMessage ignores it.
            _environment._gameItems[av.ID] = av;

            _gameScreen.Scene.Children.Add(av);
            ItemCreatedMessage.Send(_player.Gamer as LocalNetworkGamer, av);

        }

        /// <summary>
        /// The host creates a random power-up, using the same placement search as CreateDummy, then
        /// registers it, adds it to the scene and broadcasts it.
        /// </summary>
        private void CreatePowerUp( )
        {

            Powerup up = Powerup.CreateRandom(_rand);

            bool tooClose = false;
            int start = _rand.Next(_powerUpSpawnPoints.Length);
            int end = start;
            Vector3 pos = Vector3.Zero;
            do
            {
                tooClose = false;
                pos = _powerUpSpawnPoints[start];
                Vector3 dest;
                foreach (KeyValuePair<int, GameItemEntity> kp in _environment._gameItems)
                {
                    dest = kp.Value.LocalPosition;
                    if (Vector3.DistanceSquared(dest, pos) < 25)
                    {
                        tooClose = true;
                        break;
                    }
                }

                if (tooClose)
                {
                    start = (start + 1) % _powerUpSpawnPoints.Length;
                    if (end == start)
                    {
                        pos = _powerUpSpawnPoints[start];
                        break;
                    }
                }
            } while (tooClose == true);

            up.LocalPosition = pos;


            _environment._gameItems[up.ID] = up;

            _gameScreen.Scene.Children.Add(up);
            ItemCreatedMessage.Send(_player.Gamer as LocalNetworkGamer, up);
        }

        /// <summary>
        /// Called after a player's level has changed. It re-selects the gun, writes PlayerLevel + 1
        /// to the console, and for the local player shows the new skill and plays applause.
        /// </summary>
        private void DoLevelUp(PlayerEntity shootingPlayer)
        {

            shootingPlayer.SetGun();
            int playerLevel = shootingPlayer.PlayerLevel + 1;
            GameConsole.WriteLine(shootingPlayer.PlayerName + " is now Level " + playerLevel);

            if (shootingPlayer.IsLocal)
            {
                _gameUI.ShowScreenMessage("Level Up!!");
                _gameUI.ShowScreenMessage2("New Skill: " + shootingPlayer.Gun.Name);
                DRARAVAN.Audio.SoundManager.Instance.PlayInstance("Applause");
            }
        }

        /// <summary>
        /// Applies each network message to the entity of its sender. Messages from senders with no
        /// entry in _netPlayers are dropped. Each branch decides for itself whether messages from
        /// the local player or to the host count.
        /// </summary>
        protected override void OnMessage(Message message)
        {
            PlayerEntity entity = null;
            if (_netPlayers.TryGetValue(message.Sender, out entity) == false)
            {
                return;
            }

            if (message is PlayAnimationMessage)
            {
                // The local player plays its own animations. A remote entity with a queued
                // TeleportAction is dead or respawning, so its incoming animation is ignored.
                if (entity.IsLocal)
                    return;
                foreach (State act in entity.ActionQueue)
                {
                    if (act is TeleportAction)
                    {
                        return;
                    }
                }

                PlayAnimationMessage ani = (PlayAnimationMessage)message;

                // The entity is stopped and its queue cleared so the received animation starts at
                // once.
                entity.AnimationSpeed = 1.0f;
                entity.PlayerPhysics.LocalVelocity = Vector3.Zero;
                entity.ResetActions();

                entity.ActionQueue.Enqueue(new PlayAnimationAction(ani.AnimID, true, true));
            }
            else if (message is HighScoreMessage)
            {
                // The local player's own high score broadcast is not merged a second time.
                if (entity == _player)
                    return;
                HighScoreMessage highScore = (HighScoreMessage)message;

                HighScores.UpdateScores(highScore.HighScores.Scores, _player.Stats);
            }
            else if (message is ItemConsumedMessage)
            {
                ItemConsumedMessage consumer = (ItemConsumedMessage)message;
                GameItemEntity item = null;
                int lvl = entity.PlayerLevel;

                // A consumed item credits the sender. A not-consumed one, such as a dummy removed
                // by KillDummies, is taken away with no player credited.
                if (consumer.Consumed)
                {
                    item = _environment.ConsumeItem(consumer.ItemID, entity);
                }
                else
                {
                    item = _environment.ConsumeItem(consumer.ItemID, null);
                }

                // Only the host refills: a power-up every time, and a dummy only while one gamer
                // is alone.
                if (_player.Gamer.IsHost)
                {
                    if (item is Powerup)
                    {
                        CreatePowerUp();
                    }

                    if (item is DummyAvatar && this.CurrentNetworkSession.AllGamers.Count == 1)
                    {
                        CreateDummy();
                    }
                }
                // The level is compared before and after the consume, so picking up an item can
                // trigger a level-up.
                if (entity.PlayerLevel == lvl)
                {
                    return;
                }

                DoLevelUp(entity);
            }
            else if (message is ItemCreatedMessage)
            {
                ItemCreatedMessage creator = (ItemCreatedMessage)message;
                GameItemEntity item = creator.CreateItem();
                // An ID already present is a duplicate, such as the host's own broadcast or a
                // resend, and is ignored.
                if (_environment._gameItems.ContainsKey(item.ID))
                    return;

                _environment._gameItems[item.ID] = item;
               
                _gameScreen.Scene.Children.Add(item);
            }
            else if (message is ScoreMessage)
            {
                ScoreMessage score = (ScoreMessage)message;
                if (entity == _player)
                    return;

                score.ApplyScore(entity);
            }
            else if (message is GameStateMessage)
            {
                GameStateMessage state = (GameStateMessage)message;
                // Only peers that are not the host apply the host's game state. A player not yet
                // connected to a gamer ignores it too.
                if (_player.Gamer == null || _player.Gamer.IsHost)
                    return;

                state.ApplyStateChanges(this);
            }
            else if (message is ShootMessage)
            {
                ShootMessage shoot = (ShootMessage)message;
                // The shot is replayed on the sender's gun from the seed, shot count and target
                // sent with it.
                entity.Gun.ProcessShootMessage(shoot.Seed, shoot.Shots, shoot.ShootingAt);
            }
            else if (message is TeleportMessage)
            {
                TeleportMessage teleport = (TeleportMessage)message;
                // The teleport is applied to every entity, the local one included. Only a remote
                // sender's entity is made active again here.
                teleport.Apply(entity);
                if (message.Sender.IsLocal)
                {
                    return;
                }
                // we recieve a teleport message from the server.
                entity.IsActive = true;
            }
            else if (message is PlayerUpdateMessage)
            {
                // Updates from the local player are ignored because its entity is driven locally.
                if (message.Sender.IsLocal)
                    return;
                PlayerUpdateMessage update = (PlayerUpdateMessage)message;

                update.Apply(entity);
            }
            else if (message is PlayerHitMessage)
            {
                // The sender is the shooter and the hit player is looked up by ID. Hits on unknown
                // IDs are dropped. The hit player loses power-ups, the game mode scores the hit,
                // and a level change on the shooter triggers DoLevelUp.
                PlayerHitMessage hitMessage = (PlayerHitMessage)message;
                PlayerEntity hit = GetPlayerFromID(hitMessage.HitGamerID);

                if (hit == null)
                {
                    return;
                }
                PlayerEntity shootingPlayer = entity;
                hit.ClearPowerUps();
                int lvl = shootingPlayer.PlayerLevel;


                _gameMode.ScoreHit(shootingPlayer, hit);

                if (shootingPlayer.PlayerLevel != lvl)
                {
                    DoLevelUp(shootingPlayer);
                }

                // kill player
                bool isAlive = hit.IsActive;
                hit.IsActive = false;
                if (hit == _player)
                {
                    if (isAlive)
                    {
                        AnimationID animToPlay = AnimationID.Dead;
                        // select death animation
                        switch (Instance._rand.Next(4))
                        {
                            case 0:
                                animToPlay = AnimationID.Stunned;
                                break;
                            case 1:
                                animToPlay = AnimationID.KO;
                                break;
                            case 2:
                                animToPlay = AnimationID.Facepalm;
                                break;
                            case 3:
                                animToPlay = AnimationID.Dead;
                                break;
                        }

                        _player.AnimationSpeed = 1.0f;
                        _player.PlayerPhysics.LocalVelocity = Vector3.Zero;
                        // Current animations and actions are cleared so the random death animation
                        // plays at once. The TeleportAction after it performs the respawn and
                        // blocks remote animations meanwhile.
                        _player.CurrentAnimations.Clear();
                        _player.ResetActions();
                        _player.ActionQueue.Enqueue(new PlayAnimationAction(animToPlay, true, true));


                        // kill player

                        _player.ActionQueue.Enqueue(new TeleportAction());
                    }
                }
            }
            else if (message is AvatarDescriptionMessage)
            {
                // Descriptions from the local player are skipped, because its own avatar is
                // already set.
                if (!(message.Sender.IsLocal))
                {
                    AvatarDescriptionMessage av = (AvatarDescriptionMessage)message;
                    entity.SetDescription(av.AvatarDescriptionData);
                }
            }
        }
        #endregion
        #region Draw
        /// <summary>
        /// Returns the Index of the local gamer in the AllGamers Collection
        /// </summary>
        /// <returns></returns>
        private int GetGamerNetworkIndex( )
        {
            // Returns the index of the first local gamer in AllGamers, or 0 when none is found.
            // This index sets the send stagger.
            NetworkSession session = this.CurrentNetworkSession;
            for (int i = 0; i < session.AllGamers.Count; i++)
            {
                if (session.AllGamers[i].IsLocal)
                    return i;
            }

            return 0;
        }

        /// <summary>
        /// Used to iterate which player get to send updates
        /// </summary>
        int _currentFrameNumber = 0;
        /// <summary>
        /// Spreads position updates across peers in turn. The frame counter cycles from 0 to
        /// AllGamers.Count, and the local player sends only on frames where the counter equals its
        /// index. Example: with 3 gamers and local index 1, the counter runs 1, 2, 3, 0, and the
        /// update goes out once every 4 calls. With no local gamer in AllGamers, every call sends.
        /// </summary>
        protected override void SendNetworkUpdates(NetworkSession session)
        {
            _currentFrameNumber++;
            if (_currentFrameNumber > session.AllGamers.Count)
            {
                _currentFrameNumber = 0;
            }

            for (int i = 0; i < session.AllGamers.Count; i++)
            {
                if (session.AllGamers[i].IsLocal && i != _currentFrameNumber)
                    return;
            }
            if (_player != null && session.LocalGamers.Count > 0 && _player.IsActive)
            {
                // An update is sent only while the local player is active, together with the input
                // from the selected controller.
                PlayerUpdateMessage.Send(session.LocalGamers[0], _player, InputManager.Controllers[(int)_gameScreen.SelectedPlayer]);
            }
        }
        #endregion
        #region SaveData
        /// <summary>
        /// The gamer signed in on the controller that pressed Start. It is null when that
        /// controller has no gamer.
        /// </summary>
        public SignedInGamer SignedInGamer
        {
            get
            {
                return Gamer.SignedInGamers[_startScreen.SelectedPlayer];
            }
        }
        /// <summary>
        /// Save Players SnowballPlayerState and the HighSchores
        /// </summary>
        public void SavePlayerData()
        {
            if (SignedInGamer != null && SignedInGamer.IsGuest==false && SignedInGamer.Privileges.AllowOnlineSessions)
            {
                MemoryStream stream = new MemoryStream(8126);
                BinaryWriter writ = new BinaryWriter(stream);
                _player.Stats.Save(writ);
                HighScores.Save(writ);
                writ.Flush();
                byte[] data = stream.ToArray();

                SaveManager.SaveData(SignedInGamer, "savegame.sav", data);
            }
        }

        /// <summary>
        /// Loads player data from disk
        /// </summary>
        public void LoadPlayerData()
        {
            try
            {
                byte[] data = SaveManager.LoadData("savegame.sav");

                MemoryStream stream = new MemoryStream(data);
                BinaryReader reader = new BinaryReader(stream);
                SnowballPlayerStats stats = new SnowballPlayerStats();
                stats.Load(reader);

                ASFHighScoreManager hScore = new ASFHighScoreManager();
                hScore.Load(reader);
                HighScores = hScore;
                _player.Stats = stats;
                // The gun is set up again from the loaded stats.
                _player.Gun.SetupGun();
            }
            catch
            {
            }
            // An empty table, from a failed load or a new save, is seeded with the local player's
            // own stats.
            if (HighScores.Scores.Count == 0)
            {
                HighScores.Scores.Add(Instance._player.Stats);
            }
        }
        #endregion
        #endregion
    }
}
