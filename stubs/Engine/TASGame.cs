// Stand-in for the in-house engine's game base (DRARAVAN): loading phase, screens, dialogs, input, saving and the network session.
using System;
using System.Collections.Generic;
using System.IO;
using DRARAVAN.Input;
using DRARAVAN.IO;
using DRARAVAN.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace DRARAVAN
{
    /// <summary>
    /// LoadContent, then a loading phase (LoadingUpdate and LoadingDraw) until SecondaryLoad has run,
    /// then OnFirstFrame, then each update: session work begun in an earlier update, input (dialogs
    /// first, then the screens), the screens' update, the network session and its messages; drawing
    /// the screens, then dialogs.
    /// </summary>
    public abstract class TASGame : Game
    {
        readonly GraphicsDeviceManager _graphics;
        readonly PacketReader _packetReader = new PacketReader();
        Action _pendingSessionWork;
        int _pendingUpdate;
        int _updates;
        PlayerIndex _lastPlayer;
        int _loadingFrames;
        bool _loaded;
        bool _firstFrameDone;
        SpriteFont _dialogFont;

        protected TASGame(ScreenModes mode, string title)
        {
            Instance = this;
            _graphics = new GraphicsDeviceManager(this);
            _graphics.PreferredBackBufferWidth = 1280;
            _graphics.PreferredBackBufferHeight = 720;
            Window.Title = title;
            Content = new ContentLoader(Services, Path.Combine(AppContext.BaseDirectory, "Content"));
            ScreenManager = new ScreenManager();
            InputManager = new InputManager();
            SaveManager = new SaveManager();
            DialogManager = new DialogManager();
            SignedInGamer.SignedOut += delegate(object sender, SignedOutEventArgs e) { OnPlayerSignedOut(e.Gamer); };
        }

        public static TASGame Instance { get; private set; }

        /// <summary>Makes the game and runs it; the URL is not used.</summary>
        public static void Run<T>(string url) where T : TASGame, new()
        {
            using (T game = new T())
            {
                game.Run();
            }
        }

        public bool PauseDuringGuide { get; set; }
        public ScreenManager ScreenManager { get; private set; }
        public SaveManager SaveManager { get; private set; }
        public DialogManager DialogManager { get; private set; }
        public InputManager InputManager { get; private set; }
        public SpriteBatch SpriteBatch { get; private set; }
        public Texture2D DummyTexture { get; private set; }
        public NetworkSession CurrentNetworkSession { get; private set; }

        protected override void Initialize()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            DummyTexture = new Texture2D(GraphicsDevice, 1, 1);
            DummyTexture.SetData(new[] { Color.White });
            _dialogFont = Content.Load<SpriteFont>("Engine\\DialogFont");
            base.Initialize();
        }

        protected virtual void SecondaryLoad()
        {
        }

        protected virtual void LoadingDraw(GameTime gameTime)
        {
        }

        /// <summary>Runs SecondaryLoad once the loading screen has been drawn.</summary>
        protected virtual void LoadingUpdate(GameTime gameTime)
        {
            if (_loadingFrames > 0 && !_loaded)
            {
                SecondaryLoad();
                _loaded = true;
            }
        }

        protected virtual void OnFirstFrame()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            _updates++;
            base.Update(gameTime);
            InputManager.Update();
            foreach (GameController controller in InputManager.Controllers)
            {
                if (controller.PressedMask != 0)
                {
                    _lastPlayer = controller.PlayerIndex;
                }
            }
            if (!_loaded)
            {
                LoadingUpdate(gameTime);
                return;
            }
            if (!_firstFrameDone)
            {
                _firstFrameDone = true;
                OnFirstFrame();
            }
            if (_pendingSessionWork != null && _pendingUpdate < _updates)
            {
                Action work = _pendingSessionWork;
                _pendingSessionWork = null;
                work();
            }
            if (!DialogManager.HandleInput(InputManager))
            {
                ScreenManager.HandleInput(InputManager, gameTime);
            }
            ScreenManager.Update(this, gameTime);
            UpdateSession();
        }

        protected override void Draw(GameTime gameTime)
        {
            if (!_loaded)
            {
                LoadingDraw(gameTime);
                _loadingFrames++;
            }
            else
            {
                GraphicsDevice.Clear(Color.Black);
                ScreenManager.Draw(GraphicsDevice, SpriteBatch, gameTime);
                DialogManager.Draw(GraphicsDevice, SpriteBatch, _dialogFont, DummyTexture);
            }
            base.Draw(gameTime);
        }

        void UpdateSession()
        {
            NetworkSession session = CurrentNetworkSession;
            if (session == null)
            {
                return;
            }
            session.Update();
            for (int i = 0; i < session.LocalGamers.Count && CurrentNetworkSession == session; i++)
            {
                LocalNetworkGamer gamer = session.LocalGamers[i];
                while (CurrentNetworkSession == session && gamer.IsDataAvailable)
                {
                    NetworkGamer sender;
                    gamer.ReceiveData(_packetReader, out sender);
                    OnMessage(Message.Read(_packetReader, sender));
                }
            }
            if (CurrentNetworkSession == session)
            {
                SendNetworkUpdates(session);
            }
        }

        void SetSession(NetworkSession session)
        {
            CurrentNetworkSession = session;
            session.GamerJoined += delegate(object sender, GamerJoinedEventArgs e) { OnGamerJoined(e.Gamer); };
            session.GamerLeft += delegate(object sender, GamerLeftEventArgs e) { OnGamerLeft(e.Gamer); };
            session.SessionEnded += delegate(object sender, NetworkSessionEndedEventArgs e) { OnSessionEnded(e.EndReason); };
        }

        /// <summary>Creates a session with these gamers, the first one hosting; OnEndHostGame follows on the next frame.</summary>
        protected void BeginHostGame(NetworkSessionType type, NetworkSessionProperties properties, IEnumerable<SignedInGamer> gamers, int maxGamers)
        {
            _pendingUpdate = _updates;
            _pendingSessionWork = delegate
            {
                NetworkSession session = null;
                try
                {
                    session = NetworkSession.Create(type, gamers, maxGamers, 0, properties);
                }
                catch (Exception e)
                {
                    GameConsole.WriteLine("Hosting failed: " + e.Message);
                }
                if (session != null)
                {
                    SetSession(session);
                }
                OnEndHostGame(session != null);
            };
        }

        protected virtual void OnEndHostGame(bool success)
        {
        }

        /// <summary>Joins that session; OnJoinGameEnd follows on the next frame.</summary>
        protected void BeginJoinGame(AvailableNetworkSession available)
        {
            BeginJoin(delegate { return NetworkSession.Join(available); });
        }

        /// <summary>Joins the session the gamers were invited to; OnJoinGameEnd follows on the next frame.</summary>
        protected void BeginJoinInvitedGame(IEnumerable<SignedInGamer> gamers)
        {
            BeginJoin(delegate { return NetworkSession.JoinInvited(gamers); });
        }

        void BeginJoin(Func<NetworkSession> join)
        {
            _pendingUpdate = _updates;
            _pendingSessionWork = delegate
            {
                NetworkSession session = null;
                try
                {
                    session = join();
                }
                catch (Exception e)
                {
                    GameConsole.WriteLine("Joining failed: " + e.Message);
                }
                if (session != null)
                {
                    SetSession(session);
                }
                OnJoinGameEnd(session != null);
            };
        }

        protected virtual void OnJoinGameEnd(bool success)
        {
        }

        /// <summary>Leaves and disposes the current session.</summary>
        protected void LeaveGame()
        {
            if (CurrentNetworkSession != null)
            {
                NetworkSession session = CurrentNetworkSession;
                CurrentNetworkSession = null;
                session.Dispose();
            }
        }

        protected virtual void OnGamerJoined(NetworkGamer gamer)
        {
        }

        protected virtual void OnGamerLeft(NetworkGamer gamer)
        {
        }

        public virtual void OnSessionEnded(NetworkSessionEndReason reason)
        {
            LeaveGame();
        }

        /// <summary>Every message received, the ones this machine's gamers sent included.</summary>
        protected virtual void OnMessage(Message message)
        {
        }

        protected virtual void SendNetworkUpdates(NetworkSession session)
        {
        }

        protected virtual void OnPlayerSignedOut(SignedInGamer gamer)
        {
        }

        /// <summary>Opens the marketplace for that player.</summary>
        public void ShowMarketPlace(PlayerIndex player)
        {
            Guide.ShowMarketplace(player);
        }

        /// <summary>Tells the player that this needs the full game and offers to buy it.</summary>
        public void ShowTrialWarning(PlayerIndex player)
        {
            DialogManager.ShowMessageBox(player, "Full Version Required", "This feature is only available in the full version of the game.\n\nWould you like to unlock the full version now?",
                new[] { "Unlock Full Version", "Not Now" }, 0, MessageBoxIcon.Warning, delegate(int? index)
                {
                    if (index == 0)
                    {
                        ShowMarketPlace(player);
                    }
                }, player);
        }

        /// <summary>Offers to sign a profile in on the pad last used; the profile is signed in if the player accepts.</summary>
        public void ShowSignIn()
        {
            PlayerIndex player = _lastPlayer;
            DialogManager.ShowMessageBox(player, "Sign In", "Choose a profile to sign in on controller " + ((int)player + 1) + ".",
                new[] { System.Environment.UserName, "Cancel" }, 0, MessageBoxIcon.None, delegate(int? index)
                {
                    if (index == 0)
                    {
                        SignedInGamer.SignIn(player, false);
                    }
                }, player);
        }
    }
}
