/*
 * Runs one player's avatar in the snowball fight, whether local or networked. ProcessInput turns a
 * GameController's sticks, buttons and triggers into turning, torso pitch, jumping, firing and a
 * speed multiplier, then calls UpdateAnimation to pick a gait and set velocity. OnUpdate ticks the
 * power-up timers and sprint charge, aims the accuracy indicator at the nearest opponent, and
 * casts rays for ground contact and the look point. InContact and GroundNormal are written there
 * and read by movement and Jump. ResolveCollsion turns BSP contacts into pooled Contact objects
 * that strip velocity going into walls and floor. Connect must run before anything that reads the
 * network gamer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using DRARAVAN.Drawing.Particles;
using DRARAVAN.Drawing;
using DRARAVAN.Avatars;
using DRARAVAN.Audio;
using DRARAVAN.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DRARAVAN.Avatars.Actions;
using DRARAVAN.Games.AvatarSnowballFight.Effects;
using DRARAVAN.Games.AvatarSnowballFight.Network.Messages;
using DRARAVAN.Drawing.Collision;

namespace DRARAVAN.Games.AvatarSnowballFight
{
    /// <summary>
    /// All three constructors call Setup, so every instance gets the same child entities, emitters,
    /// cameras and physics whichever base constructor ran.
    /// </summary>
    public class PlayerEntity:Avatar
    {
        //Constants
        private const float FloorLevel = -15.0f;
        /// <summary>
        /// Horizontal radius of the collision ellipsoid built in ResolveCollsion.
        /// </summary>
        public const float CollsionRadius = 0.5f;
        /// <summary>
        /// Square of CollsionRadius (0.5 × 0.5). It is a separate literal, so it must be changed
        /// together with the radius.
        /// </summary>
        public const float CollsionRadiusSq = 0.25f;
        /// <summary>
        /// Used twice: forward run speed is walk magnitude × RunMultiplier × 2 (4 at full stick),
        /// and sprinting adds RunAmount × (RunMultiplier − 1) to SpeedMult.
        /// </summary>
        private const float RunMultiplier = 2.0f;
        /// <summary>
        /// Must equal the length of LevelRequirement, because PlayerLevel indexes it from
        /// MaxPlayerLevels − 1 downward.
        /// </summary>
        public const int MaxPlayerLevels = 5;
        private const float SpeedPowerUpMultiplier = 2.0f;
        private const float AccuracyPowerUpMultiplier = 2.0f;
        /// <summary>
        /// Upward velocity added by Jump on flat ground. Jump scales it down on slopes by the
        /// ground normal's Y.
        /// </summary>
        private const float JumpImpulse = 10.0f;
        /// <summary>
        /// Height above AvatarHeight for the camera gimbal. It also makes the collision ellipsoid
        /// taller.
        /// </summary>
        public const float GimbalHeight = .18f;

        //Particle Effects
        private static StreakEffect _streakEffect=new StreakEffect();
        private static DustEffect _dustEffect = new DustEffect();
        private static BlueSmokePuffEffect _puffEffect = new BlueSmokePuffEffect();
        private static SmokePuffEffect _whitePuffEffect = new SmokePuffEffect();
        private static DustWaveEffect _dustWaveEffect = new DustWaveEffect();
        /// <summary>
        /// Loaded during type initialisation, so AvatarSnowballFightGame.Instance and its Content
        /// must exist before this class is first touched. The static effects are shared by all
        /// players, and each player creates its own emitters from them.
        /// </summary>
        private static ParticleEffect _starEffect = AvatarSnowballFightGame.Instance.Content.Load<ParticleEffect>("SnowFlakeFlow");
        /// <summary>
        /// Starts at zero, so the first footstep sound plays on the first moving frame.
        /// </summary>
        private TimeSpan _footStepTimer= TimeSpan.FromSeconds(0);

        /// <summary>
        /// Attached to the left wrist, right wrist and head in Setup. OnUpdate lets them emit only
        /// while moving with the speed power-up.
        /// </summary>
        private ParticleEmitter[] _streakEmitters = new ParticleEmitter[3];
        /// <summary>
        /// 3D sound source for this player. UpdateAudio moves it to the avatar every frame, and all
        /// of this player's sounds play through it.
        /// </summary>
        public AudioEmitter Emitter = new AudioEmitter();
        public GamerProfile Profile;
        /// <summary>
        /// Setup assigns a BasicPhysics, so this cast only holds while Physics keeps that type.
        /// Reading it before Setup finishes gives null.
        /// </summary>
        public BasicPhysics PlayerPhysics
        {
            get
            {
                return (BasicPhysics)Physics;
            }
        }
        /// <summary>
        /// Scans thresholds from the highest down and returns the first one reached. For example,
        /// 7000 points fails 50000 and 10000, passes 5000 and returns 2. Because
        /// LevelRequirement[0] is 0, only a negative total falls through to the final return.
        /// </summary>
        public int PlayerLevel
        {
            get
            {
                for (int i = MaxPlayerLevels - 1; i >= 0; i--)
                {
                    if (Stats.TotalPoints >= LevelRequirement[i])
                        return i;
                }
                return MaxPlayerLevels - 1;
            }
        }
        /// <summary>
        /// Shown while ShieldPowerUpTimer is running. OnUpdate sets its visibility every frame.
        /// </summary>
        ShieldBubble _shieldBubble = new ShieldBubble();
        /// <summary>
        /// The looping power-up cues are kept so a repeat pickup can stop the old one, expiry can
        /// stop it, and UpdateAudio can keep re-positioning it.
        /// </summary>
        Cue _speedCue;
        Cue _shieldCue;
        Cue _accuracyCue;
        private ParticleEmitter _dustEmitter;
        /// <summary>
        /// Floats 1.8 above the avatar at half scale. It is visible only while the accuracy
        /// power-up runs, and OnUpdate turns it toward the nearest opponent.
        /// </summary>
        ModelEntity _accuracyIndicator = new ModelEntity(AvatarSnowballFightGame.Instance._powerUpModels[1]);
        /// <summary>
        /// Held in the right special bone. UpdateAnimation hides it while GrenadeThrow is in the
        /// animation list.
        /// </summary>
        ModelEntity _snowBall = new ModelEntity(AvatarSnowballFightGame.Instance._snowBallModel);
        /// <summary>
        /// Written only by UpdateAnimation. It is true once either stick axis passes the 0.1 dead
        /// zone.
        /// </summary>
        bool _isMoveing;
        /// <summary>
        /// Kept in 0..1 by ProcessInput and mapped linearly to −80°..80° of gimbal pitch, so 0.5 is
        /// level.
        /// </summary>
        public float torsoPitch = .5f;
        /// <summary>
        /// Sprint charge in 0..1. It drains over TotalRunTime while sprinting and refills over
        /// RunChargeTime otherwise; ClearPowerUps resets it to full.
        /// </summary>
        float RunAmount = 1.0f;
        /// <summary>
        /// Recomputed on every active ProcessInput. It scales both the ground velocity and the
        /// animation speed.
        /// </summary>
        public float SpeedMult = 1.0f;
        public bool IsMoving
        {
            get
            {
                return _isMoveing;
            }
        }
        /// <summary>
        /// True only on frames where the left stick is held down.
        /// </summary>
        bool IsSprinting = false;
        public bool InvertYControls = false;
        public Texture2D GamerPicture;
        private ParticleEmitter _starEmitter1;
        private ParticleEmitter _starEmitter2;
        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
        }
        /// <summary>
        /// Ascending point thresholds; the index of the highest one reached is the player level.
        /// </summary>
        public static int[] LevelRequirement = { 0, 1000, 5000, 10000, 50000 };

        public PlayerEntity(AvatarAnimationManager animManager, PlayerIndex index)
            : base(animManager, index)
        {
            Setup();
        }
        public PlayerEntity(AvatarAnimationManager animManager, AvatarDescription description)
            : base(animManager, description)
        {
            Setup();
        }
        public PlayerEntity(AvatarAnimationManager animManager)
            : base(animManager, false)
        {
            Setup();
        }
        /// <summary>
        /// Order matters. SetupCameras reads the environment's BSP tree, so the environment must be
        /// loaded. Physics is created last, so PlayerPhysics is null until the final two lines.
        /// </summary>
        private void Setup()
        {
            DrawPriority = (int)AvatarSnowballFightGame.DrawPriorities.Player;
            // The stats time fields start from the current UTC time and zero durations;
            // TimeOfPurchase starts at DateTime.MaxValue.
            Stats.DateRecorded = DateTime.UtcNow;
            Stats.TimeOfPurchase = DateTime.MaxValue;
            Stats.LastGameTime = DateTime.UtcNow;
            Stats.FirstPlayTime = DateTime.UtcNow;
            Stats.TimeInTrial = TimeSpan.Zero;
            Stats.TimeInFull = TimeSpan.Zero;
            Stats.TimeInMenu = TimeSpan.Zero;

            AvatarRenderer.LightDirection = new Vector3(1, -1, 0);
            AvatarRenderer.AmbientLightColor = new Vector3(.5f, .5f, .5f);
            AvatarRenderer.LightColor = new Vector3(1, 1, .9f);

            Children.Add(_accuracyIndicator);
            _accuracyIndicator.LocalScale = new Vector3(.5f, .5f, .5f);
            _accuracyIndicator.LocalPosition = new Vector3(0, 1.8f, 0);
            Children.Add(_shieldBubble);
            // Puts a new Gun in the right special bone, next to where the snowball is attached
            // below.
            SetGun();

            // Emitters parented to bones follow the animated limbs and head without per-frame
            // positioning.
            _streakEmitters[0] = _streakEffect.CreateEmitter(AvatarSnowballFightGame.Instance);
            GetAvatarPart(AvatarBone.WristLeft).Children.Add(_streakEmitters[0]);
            _streakEmitters[1] = _streakEffect.CreateEmitter(AvatarSnowballFightGame.Instance);
            GetAvatarPart(AvatarBone.WristRight).Children.Add(_streakEmitters[1]);
            _streakEmitters[2] = _streakEffect.CreateEmitter(AvatarSnowballFightGame.Instance);
            GetAvatarPart(AvatarBone.Head).Children.Add(_streakEmitters[2]);

            _dustEmitter = _dustEffect.CreateEmitter(AvatarSnowballFightGame.Instance);
            Children.Add(_dustEmitter);
            // The same −90° rotation about X is applied to every ground-level emitter in this
            // class. This one sits 0.05 above the feet, and OnUpdate re-applies that position each
            // frame.
            _dustEmitter.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -MathHelper.PiOver2);
            _dustEmitter.LocalPosition = new Vector3(0, .05f, 0);
            _dustEmitter.Emitting = true;

            // The player both tests against other entities and can be hit by them; ResolveCollsion
            // handles the Environment case.
            Collider = true;
            Collidee = true;
            SetupCameras();
            GetAvatarPart(AvatarBone.SpecialRight).Children.Add(_snowBall);
            Physics = new BasicPhysics(this);
            PlayerPhysics.WorldAcceleration = BasicPhysics.Gravity;
        }
        /// <summary>
        /// The puff is parented to the environment at the current world position, not to the
        /// player, so it stays where the player was. OnUpdate calls this once when stealth runs
        /// out.
        /// </summary>
        public void PlayStealthEffect(Environment environment)
        {
            Vector3 pos = WorldPosition;
            SoundManager.Instance.PlayInstance("Poof", AvatarSnowballFightGame.Instance.Listener, Emitter);

            ParticleEmitter emitter = _whitePuffEffect.CreateEmitter(AvatarSnowballFightGame.Instance);
            environment.Children.Add(emitter);
            // Equivalent to −MathHelper.PiOver2 as used elsewhere, just written with Math.PI.
            emitter.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -(float)Math.PI / 2);
            emitter.LocalPosition = new Vector3(pos.X, pos.Y + .05f, pos.Z);
            emitter.Emitting = true;
        }
        /// <summary>
        /// Like PlayStealthEffect, everything goes into the environment at the player's current
        /// position: a PraxisWave one unit up, plus dust-wave and blue-puff emitters just above the
        /// feet.
        /// </summary>
        public void PlayTeleportEffect(Environment environment)
        {
            Vector3 pos = WorldPosition;

            SoundManager.Instance.PlayInstance("Teleport", AvatarSnowballFightGame.Instance.Listener, Emitter);
            ParticleEmitter emitter = _dustWaveEffect.CreateEmitter(AvatarSnowballFightGame.Instance);
            ParticleEmitter emitter2 = _puffEffect.CreateEmitter(AvatarSnowballFightGame.Instance);
            PraxisWave wave = new PraxisWave();
            wave.LocalPosition = new Vector3(pos.X, pos.Y + 1, pos.Z);
            environment.Children.Add(wave);
            environment.Children.Add(emitter);
            emitter.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -MathHelper.PiOver2);
            emitter.LocalPosition = new Vector3(pos.X, pos.Y + .05f, pos.Z);
            emitter.Emitting = true;

            environment.Children.Add(emitter2);
            emitter2.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -MathHelper.PiOver2);
            emitter2.LocalPosition = new Vector3(pos.X, pos.Y + .05f, pos.Z);
            emitter2.Emitting = true;

        }
        /// <summary>
        /// Repeated calls are harmless: stars are created only when none exist and removed only
        /// when they do. The two emitters are always created and cleared together, so checking the
        /// first is enough.
        /// </summary>
        public void ShowStars(bool value)
        {
            if (value)
            {
                if (_starEmitter1 == null)
                {
                    _starEmitter1 = _starEffect.CreateEmitter(AvatarSnowballFightGame.Instance);
                    _starEmitter1.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -(float)Math.PI / 2);
                    // The two emitters sit one unit to either side and one unit along +Z of the
                    // avatar.
                    _starEmitter1.LocalPosition = new Vector3(1, 0, 1);
                    _starEmitter1.Emitting = true;
                    Children.Add(_starEmitter1);

                    _starEmitter2 = _starEffect.CreateEmitter(AvatarSnowballFightGame.Instance);
                    _starEmitter2.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -(float)Math.PI / 2);
                    _starEmitter2.LocalPosition = new Vector3(-1, 0, 1);
                    _starEmitter2.Emitting = true;
                    Children.Add(_starEmitter2);
                }
            }
            else
            {
                if (_starEmitter1 != null)
                {
                    Children.Remove(_starEmitter1);
                    Children.Remove(_starEmitter2);
                    _starEmitter1 = null;
                    _starEmitter2 = null;
                }
            }
        }
        /// <summary>
        /// Set by UpdateAnimation when the forward stick magnitude is 0.8 or more. UpdateAudio uses
        /// it to shorten the footstep interval.
        /// </summary>
        bool _isRunning;
        /// <summary>
        /// Each power-up timer is public and counts down in OnUpdate. A power-up is active exactly
        /// while its timer is above zero.
        /// </summary>
        public TimeSpan SpeedPowerUpTimer = TimeSpan.Zero;
        static readonly TimeSpan SpeedPowerUpTime = TimeSpan.FromSeconds(8);
        public bool HasSpeedPowerUp
        {
            get
            {
                return SpeedPowerUpTimer > TimeSpan.Zero;
            }
        }
        /// <summary>
        /// Resets the timer to the full 8 seconds rather than adding to it. Any HyperSpeed cue
        /// still playing is cut off, so one player never has two running.
        /// </summary>
        public void GiveSpeedPowerUp()
        {
            SpeedPowerUpTimer = SpeedPowerUpTime;
            if (_speedCue != null)
            {
                if (_speedCue.IsPlaying)
                    _speedCue.Stop(AudioStopOptions.Immediate);
            }
            _speedCue = SoundManager.Instance.PlayInstance("HyperSpeed", AvatarSnowballFightGame.Instance.Listener, Emitter);
        }
        /// <summary>
        /// Stops the three looping cues, refills sprint charge and zeroes the accuracy, shield,
        /// stealth and speed timers. Visibility and AccuracyMult follow on the next OnUpdate.
        /// </summary>
        public void ClearPowerUps()
        {
            StopAllSounds();
            RunAmount=1;
            AccuracyPowerUpTimer=TimeSpan.Zero;
            ShieldPowerUpTimer = TimeSpan.Zero;
            StealthPowerUpTimer = TimeSpan.Zero;
            SpeedPowerUpTimer = TimeSpan.Zero;
        }
        public TimeSpan AccuracyPowerUpTimer = TimeSpan.Zero;
        static readonly TimeSpan AccuracyPowerUpTime = TimeSpan.FromSeconds(8);
        public float AccuracyMult = 1.0f;
        public bool HasAccuracyPowerUp
        {
            get
            {
                return AccuracyPowerUpTimer > TimeSpan.Zero;
            }
        }
        /// <summary>
        /// Scrape is a one-shot and is not kept. The Sonar cue is stored so it can be stopped when
        /// the power-up ends or is picked up again.
        /// </summary>
        public void GiveAccuracyPowerUp()
        {
            AccuracyPowerUpTimer = AccuracyPowerUpTime;
            if (_accuracyCue != null)
            {
                if (_accuracyCue.IsPlaying)
                    _accuracyCue.Stop(AudioStopOptions.Immediate);
            }
            
            SoundManager.Instance.PlayInstance("Scrape", AvatarSnowballFightGame.Instance.Listener, Emitter);
            _accuracyCue = SoundManager.Instance.PlayInstance("Sonar", AvatarSnowballFightGame.Instance.Listener, Emitter);
        }
        public TimeSpan BouncePowerUpTimer = TimeSpan.Zero;
        static readonly TimeSpan BouncePowerUpTime = TimeSpan.FromSeconds(8);
        public bool HasBouncePowerUp
        {
            get
            {
                return BouncePowerUpTimer > TimeSpan.Zero;
            }
        }
        /// <summary>
        /// Plays only a one-shot Ricochet cue, so there is no stored cue to stop or to move in 3D.
        /// </summary>
        public void GiveBouncePowerUp()
        {
            BouncePowerUpTimer= BouncePowerUpTime;
            SoundManager.Instance.PlayInstance("Ricochet", AvatarSnowballFightGame.Instance.Listener, Emitter);
        }
        
        public TimeSpan ShieldPowerUpTimer = TimeSpan.Zero;
        static readonly TimeSpan ShieldPowerUpTime = TimeSpan.FromSeconds(8);
        public bool HasShieldPowerUp
        {
            get
            {
                return ShieldPowerUpTimer > TimeSpan.Zero;
            }
        }
        /// <summary>
        /// Same pattern as GiveSpeedPowerUp: full 8-second reset, and any previous Shield cue is
        /// stopped before a new one starts.
        /// </summary>
        public void GiveShieldPowerUp()
        {
            ShieldPowerUpTimer=ShieldPowerUpTime;
            if(_shieldCue!=null)
            {
                if(_shieldCue.IsPlaying)
                    _shieldCue.Stop(AudioStopOptions.Immediate);
            }
            _shieldCue=SoundManager.Instance.PlayInstance("Shield", AvatarSnowballFightGame.Instance.Listener, Emitter);
        }
        public TimeSpan StealthPowerUpTimer = TimeSpan.Zero;
        static readonly TimeSpan StealthPowerUpTime = TimeSpan.FromSeconds(8);
        public bool HasStealthPowerUp
        {
            get
            {
                return StealthPowerUpTimer > TimeSpan.Zero;
            }
        }
        /// <summary>
        /// No sound plays on pickup. OnUpdate hides the avatar while the timer runs and plays the
        /// stealth effect on expiry.
        /// </summary>
        public void GiveStealthPowerUp()
        {
            StealthPowerUpTimer = StealthPowerUpTime;
        }

        /// <summary>
        /// When false, ProcessInput ignores the controller, zeroes horizontal velocity and releases
        /// the trigger. Footsteps stop, and other players skip this one when choosing an accuracy
        /// target.
        /// </summary>
        private bool _isActive = true;

        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                _isActive = value;
            }
        }
        
        public SnowballPlayerStats Stats = new SnowballPlayerStats();

        public Color PaintColor = Color.Magenta;
        /// <summary>
        /// Points and Stats.TotalPoints change by the same amount in AddPoints. Only TotalPoints
        /// feeds PlayerLevel, and a negative argument lowers both.
        /// </summary>
        public int Points;

        public void AddPoints(int points)
        {
            Points += points;
            Stats.TotalPoints += points;
        }

        /// <summary>
        /// SetupCameras always sets this to the third-person camera. Holding the right stick only
        /// swaps the scene's camera to the front camera for that frame.
        /// </summary>
        private Camera _activeCamera;
        public Camera ActiveCamera
        {
            get
            {
                return _activeCamera;
            }
        }
        private BoundedLookAtCamera _3rdPersonCamera;
        private BoundedLookAtCamera _frontCamera;

        public BoundedLookAtCamera Camera3rdPerson
        {
            get
            {
                return _3rdPersonCamera;
            }
        }
        public LookAtCamera CameraFront
        {
            get
            {
                return _frontCamera;
            }
        }

        /// <summary>
        /// Contact buffers for ResolveCollsion: bspContacts receives the tree's results, contacts
        /// holds this pass's Contact objects, and oldContacts pools spent ones so they are reused
        /// instead of reallocated each frame.
        /// </summary>
        List<BSPTree.ContactPoint> bspContacts = new List<BSPTree.ContactPoint>();
        List<Contact> contacts = new List<Contact>();
        Stack<Contact> oldContacts = new Stack<Contact>();

        public NetworkGamer Gamer
        {
            get
            {
                return _gamer;
            }
        }
        /// <summary>
        /// IsLocal and PlayerName dereference _gamer, so they throw until Connect has run.
        /// </summary>
        public bool IsLocal
        {
            get
            {
                return _gamer.IsLocal;
            }
        }
        public string PlayerName
        {
            get
            {
                return _gamer.Gamertag;
            }
        }
        NetworkGamer _gamer;
        public Gun Gun;
        /// <summary>
        /// Each call builds a new Gun and parents it to the right special bone with a small offset
        /// and a 0.1 roll.
        /// </summary>
        public void SetGun()
        {
            Gun = new Gun(this);
            Gun.SetupGun();
            Gun.LocalPosition = new Vector3(0, .05f, .05f);
            Gun.LocalRotation = Quaternion.CreateFromYawPitchRoll(0, 0, .1f);
            GetAvatarPart(AvatarBone.SpecialRight).Children.Add(Gun);
        }
        /// <summary>
        /// Clears any wait pose and any existing throw entry before adding GrenadeThrow, so the
        /// list ends with exactly one throw entry.
        /// </summary>
        public void ThrowAnim()
        {
            if (CurrentAnimations.Contains(AnimationID.GrenadeWait))
                CurrentAnimations.Remove(AnimationID.GrenadeWait);
            if (CurrentAnimations.Contains(AnimationID.GrenadeThrow))
                CurrentAnimations.Remove(AnimationID.GrenadeThrow);
            CurrentAnimations.Add(AnimationID.GrenadeThrow);
        }
        /// <summary>
        /// Inputs are thumbstick axes in −1..1, with negative walkAmount pulling back. Below 0.1 on
        /// both axes the player idles with WaveArm and stops horizontally. Otherwise forward speed
        /// dir is computed first, then a gait animation is chosen. The animation list is cleared
        /// and rebuilt only when the wanted gait is absent, so a continuing gait is not replaced
        /// every frame. GrenadeWait is re-added after clearing when it was present beyond the first
        /// slot.
        /// </summary>
        public void UpdateAnimation(float walkAmount,float strafeAmount,float pitchAmount)
        {
            float walkMag = Math.Abs(walkAmount);
            float strafeMag = Math.Abs(strafeAmount);
            float magnitude=Math.Max(walkMag,strafeMag);
            _isRunning = false;
            int airIndex=CurrentAnimations.IndexOf(AnimationID.GrenadeWait);
            _snowBall.Visible = !CurrentAnimations.Contains(AnimationID.GrenadeThrow);
            bool hasAirPose = airIndex > 0;
            if (magnitude < 0.1f)
            {
                Vector3 vel = PlayerPhysics.LocalVelocity;
                vel.X = vel.Z = 0;
                PlayerPhysics.LocalVelocity = vel;
                if (!CurrentAnimations.Contains(AnimationID.WaveArm))
                {
                    AnimationSpeed = 1.0f;
                    CurrentAnimations.Clear();
                    CurrentAnimations.Add(AnimationID.WaveArm);
                    if (hasAirPose)
                    {
                        CurrentAnimations.Add(AnimationID.GrenadeWait);
                    }
                }
                _isMoveing = false;
            }
            else
            {
                float dir = 0;
                float moveSpeed = 4;
                // Walk range: adjMag = (walkMag − 0.1) / 0.4, so 0.5 maps to 1.0. Then dir =
                // ±adjMag × 0.947, with pulling back giving positive dir (+Z) and pushing forward
                // negative.
                if (walkMag < 0.8f)
                {
                    float adjMag = (walkMag - 0.1f) / .4f;
                    if (walkAmount < 0)
                    {
                        dir = adjMag * 0.947f;
                    }
                    else
                    dir = -adjMag * 0.947f;
                }
                else
                {
                    // Run range: adjMag equals walkMag, so full stick gives dir = ±1.0 × 2 × 2 =
                    // 4.
                    float adjMag = 0.8f + (walkMag - 0.8f);
                    if (walkAmount < 0)
                    {
                        dir=adjMag*RunMultiplier*2;
                    }
                    else
                        dir = -adjMag*RunMultiplier*2;
                    
                    _isRunning=true;
                }
                // Forward and back dominate: stick pulled back uses FastWalking or FastRunning,
                // pushed forward uses Walking or Running. AnimationSpeed follows adjMag.
                if (walkMag > strafeMag)
                {
                   

                    if (walkMag < 0.8f)
                    {
                        float adjMag = (walkMag - 0.1f) / .4f;
                        if(walkAmount<0)
                        {
                            if (!CurrentAnimations.Contains(AnimationID.FastWalking))
                            {
                                CurrentAnimations.Clear();
                                CurrentAnimations.Add(AnimationID.FastWalking);
                                if (hasAirPose)
                                {
                                    CurrentAnimations.Add(AnimationID.GrenadeWait);
                                }
                            }
                        }
                        else
                        if (!CurrentAnimations.Contains(AnimationID.Walking))
                        {
                            CurrentAnimations.Clear();
                            CurrentAnimations.Add(AnimationID.Walking);
                            if (hasAirPose)
                            {
                                CurrentAnimations.Add(AnimationID.GrenadeWait);
                            }
                        }
                        AnimationSpeed = adjMag;
                    }
                    else
                    {
                        float adjMag = 0.8f + (walkMag - 0.8f);
                        if (walkAmount < 0)
                        {
                            if (!CurrentAnimations.Contains(AnimationID.FastRunning))
                            {
                                CurrentAnimations.Clear();
                                CurrentAnimations.Add(AnimationID.FastRunning);
                                if (hasAirPose)
                                {
                                    CurrentAnimations.Add(AnimationID.GrenadeWait);
                                }
                            }
                        }
                        else
                        {
                            // Forward-run velocity set here is replaced by the grounded velocity
                            // below whenever InContact is true, so it only survives while
                            // airborne.
                            PlayerPhysics.LocalVelocity=new Vector3(strafeAmount*.947f,PlayerPhysics.LocalVelocity.Y,-adjMag*RunMultiplier*2);
                            if (!CurrentAnimations.Contains(AnimationID.Running))
                            {
                                CurrentAnimations.Clear();
                                CurrentAnimations.Add(AnimationID.Running);
                                if (hasAirPose)
                                {
                                    CurrentAnimations.Add(AnimationID.GrenadeWait);
                                }
                            }
                        }
                        AnimationSpeed = adjMag;
                    }
                    
                }
                else
                    if (strafeMag > 0.1f)
                    {
                        if (magnitude > 0.8f)
                        {
                            if (!CurrentAnimations.Contains(AnimationID.Running))
                            {
                                CurrentAnimations.Clear();
                                CurrentAnimations.Add(AnimationID.Running);
                                if (hasAirPose)
                                {
                                    CurrentAnimations.Add(AnimationID.GrenadeWait);
                                }
                            }
                        }
                        else
                            if (!CurrentAnimations.Contains(AnimationID.Walking))
                            {
                                CurrentAnimations.Clear();
                                CurrentAnimations.Add(AnimationID.Walking);
                                if (hasAirPose)
                                {
                                    CurrentAnimations.Add(AnimationID.GrenadeWait);
                                }
                            }
                        AnimationSpeed = strafeMag;
                        
                    }
                // Velocity is only driven while grounded, and Y is kept so gravity and jumps
                // continue. Both axes are scaled by SpeedMult and by the ground normal's up
                // component. On a 45° slope dot is about 0.707, so full strafe at SpeedMult 1.25
                // gives 4 × 1.25 × 0.707 ≈ 3.5.
                if (InContact)
                {
                    float dot = Math.Abs(Vector3.Dot(GroundNormal, Vector3.Up));
                    PlayerPhysics.LocalVelocity = new Vector3(strafeAmount * moveSpeed*SpeedMult*dot, PlayerPhysics.LocalVelocity.Y, dir*SpeedMult*dot);
                }
                // Multiplying after the gait choice keeps step rate in line with travel speed, and
                // the footstep timer in UpdateAudio uses the same value.
                AnimationSpeed *= SpeedMult;
                _isMoveing = true;
            }
            // After every call the list holds either the held-snowball wait pose or the throw.
            if (!CurrentAnimations.Contains(AnimationID.GrenadeWait)&&!CurrentAnimations.Contains(AnimationID.GrenadeThrow))
            {
                CurrentAnimations.Add(AnimationID.GrenadeWait);
            }
        }
        /// <summary>
        /// Reuses a pooled Contact when one is available; Init fully resets any reused one.
        /// </summary>
        private Contact AllocContact()
        {
            if (oldContacts.Count == 0)
                return new Contact();
            return oldContacts.Pop();
        }
        /// <summary>
        /// Only Environment gets extra handling; every entity still reaches base.ResolveCollsion.
        /// The player is an upright ellipsoid centred half its height above the feet, with radius
        /// 0.5 horizontally and half of AvatarHeight + 0.18 + 0.15 vertically.
        /// </summary>
        public override bool ResolveCollsion(Entity e, out Plane collsionPlane, GameTime dt)
        {
            if (e is Environment)
            {
                Environment env = (Environment)e;
                float height = AvatarHeight + GimbalHeight+.15f;
                Ellipsoid ell = new Ellipsoid(WorldPosition + new Vector3(0, height / 2, 0), 
                    new Vector3(CollsionRadius, height / 2, CollsionRadius),Quaternion.Identity);
                env._collsion.FindCollisions(ell, bspContacts);
                // Last pass's Contact objects go back to the pool before this pass's contacts are
                // rebuilt from bspContacts.
                for (int i = 0; i < contacts.Count; i++)
                {
                    oldContacts.Push(contacts[i]);
                }
                contacts.Clear();
                

                bool inFloor=false;
                for (int i = 0; i < bspContacts.Count; i++)
                {
                    Contact contact = AllocContact();
                    contact.Init(this, bspContacts[i]);
                    contacts.Add(contact);
                    // A contact whose push direction points mostly upward (Y above 0.6428) counts
                    // as standing in the floor.
                    if (bspContacts[i].PenetrationDirection.Y > 0.6428f)
                        inFloor = true;
                }
                bool done = false;
                // An idle or inactive player pressed into the floor while falling has all velocity
                // zeroed, and the iteration is skipped so it does not slide. Moving players fall
                // through to the contact solver.
                if (inFloor)
                    if (!IsActive || !IsMoving)
                    {
                    if (PlayerPhysics.WorldVelocity.Y < 0)
                    {
                        PlayerPhysics.WorldVelocity = Vector3.Zero;
                        done = true;
                    }
                }
                // Repeats until every contact reports it has settled, capped at 10 passes so
                // conflicting contacts cannot loop forever.
                int maxTries = 10;
                while (!done && maxTries > 0)
                {
                    maxTries--;
                    done = true;
                    for (int i = 0; i < contacts.Count; i++)
                    {
                        if (!contacts[i].StepContact())
                        {
                            done = false;
                        }
                    }
                }
            }
            return base.ResolveCollsion(e, out collsionPlane, dt);
        }
        /// <summary>
        /// Both are written by the ground ray in OnUpdate and read by UpdateAnimation and Jump, so
        /// they describe the ground found on the last update.
        /// </summary>
        Vector3 GroundNormal;
        bool InContact = false;
        /// <summary>
        /// Where the camera's look ray last hit the environment, or null when it hit nothing.
        /// </summary>
        Vector3? _lookAtPoint;
        
        /// <summary>
        /// All input is ignored while inactive; the else branch then only stops horizontal motion
        /// and releases the trigger.
        /// </summary>
        public void ProcessInput(GameController controller, GameTime gameTime)
        {
            if (IsActive)
            {
                float walkValue = controller.CurrentState.ThumbSticks.Left.Y;
                float strafeValue = controller.CurrentState.ThumbSticks.Left.X;

                float yawValue = controller.CurrentState.ThumbSticks.Right.X;
                float pitchValue = controller.CurrentState.ThumbSticks.Right.Y;
                
                if (InvertYControls)
                    pitchValue = -pitchValue;

                IsSprinting = false;

                if (controller.CurrentState.Buttons.LeftStick == ButtonState.Pressed)
                {
                    IsSprinting = true;
                }
                if (controller.CurrentState.Buttons.RightStick == ButtonState.Pressed)
                {
                    // The front camera is shown only while the right stick is held; releasing it
                    // restores ActiveCamera on the next call.
                    AvatarSnowballFightGame.Instance._gameScreen.Scene.ActiveCamera = _frontCamera;
                }
                else
                {
                    AvatarSnowballFightGame.Instance._gameScreen.Scene.ActiveCamera = ActiveCamera;
                }
                if (controller.PressedButtons.A == ButtonState.Pressed)
                {
                    Jump();
                }
                Angle mouseRotationRate = Angle.FromDegrees(180.0f);
                // Turning uses a squared response that keeps the sign, at up to 180°/s. Half stick
                // gives 0.25 × 180 = 45°/s. The axis is Vector3.Down, which reverses the usual
                // sign for Up.
                LocalRotation = LocalRotation*
                    Quaternion.CreateFromAxisAngle(Vector3.Down, (float)
                    (yawValue * Math.Abs(yawValue) *
                    mouseRotationRate.Radians * gameTime.ElapsedGameTime.TotalSeconds));
                // Full stick moves torsoPitch by 1 per second, so sweeping the whole −80°..80°
                // range takes one second. For example, 0.75 lerps to 40°. Rotating the gimbal
                // pitches both the third-person camera and fpsLookAt.
                torsoPitch += pitchValue * (float)gameTime.ElapsedGameTime.TotalSeconds;
                torsoPitch = Math.Max(0, torsoPitch);
                torsoPitch = Math.Min(1, torsoPitch);

                Angle startAngle = Angle.FromDegrees(-80);
                Angle endAngle = Angle.FromDegrees(80);
                Angle relAngle = Angle.Lerp(startAngle, endAngle, torsoPitch);
                cameraGibal.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, relAngle.Radians);

                // Fires only on the frame the trigger crosses above 0.5, not while it is held.
                // Release happens once it drops below 0.5 while the gun is still triggered;
                // exactly 0.5 does neither.
                if (controller.CurrentState.Triggers.Right > 0.5f &&
                    controller.LastState.Triggers.Right <= 0.5f)
                {
                    Gun.PullTrigger(true);
                    CurrentAnimations.Add(AnimationID.GrenadeThrow);
                }
                else
                {
                    if (controller.CurrentState.Triggers.Right < 0.5f )
                    {
                        if(Gun.TriggerState)Gun.PullTrigger(false);
                    }
                }
                AvatarSnowballFightGame.Instance._gameUI.ShowScores = controller.CurrentState.Buttons.Back == ButtonState.Pressed;

                if (controller.PressedButtons.Y == ButtonState.Pressed)
                {
                    if (Guide.IsTrialMode)
                    {
                        AvatarSnowballFightGame.Instance.ShowMarketPlace(controller.PlayerIndex);
                    }
                }
                // Base 1.25. A full sprint charge adds 1 (2.25), half charge gives 1.75, and the
                // speed power-up doubles the result, up to 4.5. This must run before
                // UpdateAnimation, which reads SpeedMult.
                SpeedMult = 1.25f;
                if (IsSprinting)
                {
                    SpeedMult += RunAmount * (RunMultiplier - 1);
                }
                if (HasSpeedPowerUp)
                {
                    SpeedMult *= SpeedPowerUpMultiplier;
                }
                
                UpdateAnimation(walkValue, strafeValue, torsoPitch);
            }
            else
            {
                Vector3 vel = PlayerPhysics.WorldVelocity;
                vel.X = vel.Z = 0;
                PlayerPhysics.WorldVelocity = vel;
                if (Gun.TriggerState)
                    Gun.PullTrigger(false);
            }
        }
        /// <summary>
        /// Only works when the last ground ray found ground within reach. The impulse adds to the
        /// current velocity, scaled by the normal's up component: 10 on flat ground, 8 where the
        /// normal's Y is 0.8.
        /// </summary>
        public void Jump()
        {
            if (InContact)
            {
                float dot = Vector3.Dot(GroundNormal, Vector3.Up);
                PlayerPhysics.WorldVelocity = PlayerPhysics.WorldVelocity + new Vector3(0, JumpImpulse * dot, 0);
            }
        }
        
        /// <summary>
        /// Forward is the avatar's −Z axis in world space. Only the game's own player moves the
        /// listener, placed at head height 1.8. Every player moves its own emitter and re-applies
        /// 3D to its playing cues, so looping power-up sounds follow the avatar.
        /// </summary>
        private void UpdateAudio(GameTime gameTime)
        {
            Vector3 forward = new Vector3(0, 0, -1);
            forward = Vector3.TransformNormal(forward, LocalToWorld);

            if (AvatarSnowballFightGame.Instance._player == this)
            {
                AvatarSnowballFightGame.Instance.Listener.Position = WorldPosition + new Vector3(0, 1.8f, 0);
                AvatarSnowballFightGame.Instance.Listener.Forward = forward;
                AvatarSnowballFightGame.Instance.Listener.Up = new Vector3(0, 1, 0);
                AvatarSnowballFightGame.Instance.Listener.Velocity = PlayerPhysics.WorldVelocity;
            }
            Emitter.Position = WorldPosition;
            Emitter.Forward = forward;
            Emitter.Up = Vector3.Up;

            Emitter.Velocity = PlayerPhysics.WorldVelocity;
            
            if (_speedCue != null && _speedCue.IsPlaying)
            {
                _speedCue.Apply3D(AvatarSnowballFightGame.Instance.Listener, Emitter);
            }
            if (_shieldCue != null && _shieldCue.IsPlaying)
            {
                _shieldCue.Apply3D(AvatarSnowballFightGame.Instance.Listener, Emitter);
            }
            if (_accuracyCue != null && _accuracyCue.IsPlaying)
            {
                _accuracyCue.Apply3D(AvatarSnowballFightGame.Instance.Listener, Emitter);
            }
            if (IsMoving&&IsActive)
            {
                // The footstep timer runs at animation speed, so faster gaits step more often.
                _footStepTimer-=TimeSpan.FromSeconds(gameTime.ElapsedGameTime.TotalSeconds*AnimationSpeed);
                if(_footStepTimer<=TimeSpan.Zero)
                {
                    SoundManager.Instance.PlayInstance("FootStep", AvatarSnowballFightGame.Instance.Listener, Emitter);
                    if (IsRunning)
                    {
                        // Reset values are counted in animation time, because the decrement above
                        // is scaled by AnimationSpeed.
                        _footStepTimer = TimeSpan.FromSeconds(.4);
                    }
                    else
                    {
                        _footStepTimer = TimeSpan.FromSeconds(.5);
                    }
                }
            }
        }
        /// <summary>
        /// Only stops the cues; power-up timers keep running.
        /// </summary>
        public void StopAllSounds()
        {
            if (_shieldCue != null && _shieldCue.IsPlaying)
            {
                _shieldCue.Stop(AudioStopOptions.Immediate);
            }
            if (_speedCue != null && _speedCue.IsPlaying)
            {
                _speedCue.Stop(AudioStopOptions.Immediate);
            }
            if (_accuracyCue != null && _accuracyCue.IsPlaying)
            {
                _accuracyCue.Stop(AudioStopOptions.Immediate);
            }
        }
        /// <summary>
        /// Returns the environment hit from the last look ray when there is one. Otherwise it
        /// extends the camera-to-fpsLookAt vector tenfold from the camera; with the camera 2 units
        /// back, that lands about 20 units from the camera.
        /// </summary>
        public Vector3 LookingAt
        {
            get
            {
                Vector3 lookPoint = Vector3.Transform(Vector3.Zero,
                    fpsLookAt.LocalToWorld);
                Vector3 start = Vector3.Transform(Vector3.Zero, Camera3rdPerson.LocalToWorld);
                if (_lookAtPoint.HasValue)
                    return _lookAtPoint.Value;
                
                return start + (lookPoint - start) * 10.0f;
            }
        }
        /// <summary>
        /// Per-frame order: audio, accuracy target, sprint charge, power-up expiry, effects, ground
        /// ray, look ray, menu input, then the base update.
        /// </summary>
        protected override void OnUpdate(GameTime gameTime)
        {
            UpdateAudio(gameTime);
            Entity closest = null;
            Vector3 curPos = WorldPosition;
            float closestDistance = float.MaxValue;
            // Picks the nearest other active network player by squared distance. Game-item
            // DummyAvatars are searched only when no such player exists.
            foreach (KeyValuePair<NetworkGamer, PlayerEntity> item in
                AvatarSnowballFightGame.Instance._netPlayers)
            {
                if (item.Value != this && item.Value.IsActive)
                {
                    Vector3 otherPos = item.Value.WorldPosition;
                    float distSquared = Vector3.DistanceSquared(curPos, otherPos);
                    if (distSquared < closestDistance)
                    {
                        closestDistance = distSquared;
                        closest = item.Value;
                    }
                }
            }
            if (closest == null)
                foreach (KeyValuePair<int, GameItemEntity> item in
                    AvatarSnowballFightGame.Instance._environment._gameItems)
                {
                    if (item.Value is DummyAvatar)
                    {
                        Vector3 otherPos = item.Value.WorldPosition;
                        float distSquared = Vector3.DistanceSquared(curPos, otherPos);
                        if (distSquared < closestDistance)
                        {
                            closestDistance = distSquared;
                            closest = item.Value;
                        }
                    }
                }

            // A target right above or below gives no direction, and MonoGame's Decompose throws on
            // the NaN that would make, so the indicator then spins as with no target.
            if (closest != null && (closest.WorldPosition.X != WorldPosition.X || closest.WorldPosition.Z != WorldPosition.Z))
            {
                // Builds a world matrix at the player's ground-plane position facing the target,
                // then multiplies by WorldToLocal so the decomposed rotation is relative to the
                // player. A further −90° about Up is applied to the indicator's rotation.
                Vector3 toPoint = new Vector3(closest.WorldPosition.X, 0, closest.WorldPosition.Z) -
                    new Vector3(WorldPosition.X, 0, WorldPosition.Z);
                Matrix m = Matrix.CreateWorld(new Vector3(WorldPosition.X, 0, WorldPosition.Z), toPoint, Vector3.Up);
                m = m * WorldToLocal;

                Vector3 pos;
                Vector3 scale;
                Quaternion rot;

                m.Decompose(out pos, out rot, out scale);

                _accuracyIndicator.LocalRotation = rot * Quaternion.CreateFromAxisAngle(Vector3.Up, (float)-Math.PI / 2);
            }
            else
            {
                // With no usable target the indicator spins at 3 radians per second.
                _accuracyIndicator.LocalRotation = _accuracyIndicator.LocalRotation *
                    Quaternion.CreateFromAxisAngle(Vector3.UnitY, 3.0f * (float)gameTime.ElapsedGameTime.TotalSeconds);
            }
            if (IsSprinting)
            {
                // Full drain takes 10 s and a full refill 5 s. At 60 fps that is about 0.0017 lost
                // or 0.0033 regained per frame, clamped to 0..1.
                RunAmount -= (float)(gameTime.ElapsedGameTime.TotalSeconds/TotalRunTime.TotalSeconds);
                RunAmount = Math.Max(0, RunAmount);
            }
            else
            {
                RunAmount += (float)(gameTime.ElapsedGameTime.TotalSeconds/RunChargeTime.TotalSeconds);
                RunAmount = Math.Min(1, RunAmount);
            }
            // Each timer loses this frame's elapsed time and is clamped at zero. Once expired it
            // dips below zero again every frame, so the expired branch and its cue stop repeat
            // each frame.
            ShieldPowerUpTimer -= gameTime.ElapsedGameTime;
            if (ShieldPowerUpTimer < TimeSpan.Zero)
            {
                ShieldPowerUpTimer = TimeSpan.Zero;
                _shieldBubble.Visible = false;
                if (_shieldCue != null && _shieldCue.IsPlaying)
                {
                    _shieldCue.Stop(AudioStopOptions.Immediate);
                }
            }
            else
            {
                _shieldBubble.Visible = true;
            }
            SpeedPowerUpTimer -= gameTime.ElapsedGameTime;
            if (SpeedPowerUpTimer < TimeSpan.Zero)
            {
                SpeedPowerUpTimer = TimeSpan.Zero;

                if (_speedCue != null && _speedCue.IsPlaying)
                {
                    _speedCue.Stop(AudioStopOptions.Immediate);
                }
            }
            
            BouncePowerUpTimer -= gameTime.ElapsedGameTime;
            if (BouncePowerUpTimer < TimeSpan.Zero)
            {
                BouncePowerUpTimer = TimeSpan.Zero;
            }

            // Stealth status is read before the decrement so the puff plays only on the frame it
            // runs out. Visible is forced every frame, false while stealthed and true otherwise.
            bool hadstealth=HasStealthPowerUp;
            StealthPowerUpTimer -= gameTime.ElapsedGameTime;
            if (StealthPowerUpTimer < TimeSpan.Zero)
            {
                if(hadstealth)PlayStealthEffect(AvatarSnowballFightGame.Instance._environment);
                StealthPowerUpTimer = TimeSpan.Zero; 
                Visible = true;
            }
            else
            {
                Visible = false;
            }
            AccuracyPowerUpTimer -= gameTime.ElapsedGameTime;
            // Uses <= so a timer sitting at exactly zero counts as expired. While active,
            // AccuracyMult is 0.5.
            if (AccuracyPowerUpTimer <= TimeSpan.Zero)
            {
                AccuracyPowerUpTimer = TimeSpan.Zero;
                AccuracyMult = 1.0f;
                _accuracyIndicator.Visible = false;
                if (_accuracyCue != null && _accuracyCue.IsPlaying)
                {
                    _accuracyCue.Stop(AudioStopOptions.Immediate);
                }
            }
            else
            {
                AccuracyMult = .5f;
                _accuracyIndicator.Visible = true;
            }

            

            for (int i = 0; i < _streakEmitters.Length; i++)
                _streakEmitters[i].Emitting = IsMoving && HasSpeedPowerUp;
            _dustEmitter.LocalPosition=new Vector3(0, .05f, 0);
            _dustEmitter.Emitting = IsMoving && HasSpeedPowerUp;
            // InContact is cleared first, so a ray that hits nothing leaves the player airborne.
            InContact = false;
            Vector3 start = WorldPosition+new Vector3(0,.15f,0);
            // Cast straight down from 0.15 above the feet, so a hit within 0.5 counts as ground no
            // more than 0.35 below the feet.
            Ray groundRay = new Ray(start, new Vector3(0, -1, 0));
            Triangle3D tri=new Triangle3D();
            float? t = AvatarSnowballFightGame.Instance._environment._collsion.CollidesWith(groundRay , ref tri);
            if (t == null)
            {
                // No ground and below FloorLevel means the player fell out of the level: motion
                // stops. Only the owning machine teleports to a spawn, so remote copies wait for
                // the owner's update.
                if(LocalPosition.Y<FloorLevel)
                {
                    PlayerPhysics.LocalVelocity = Vector3.Zero;
                    if (Gamer.IsLocal)
                    {
                        AvatarSnowballFightGame.Instance.TeleportToRandomSpawn(this, false, false);
                    }
                }
            }
            else
            {
                InContact = t < .5f;
                GroundNormal = tri.GetPlane().Normal;
                GroundNormal.Normalize();
            }
            // Cast from the third-person camera through fpsLookAt. position + direction × t gives
            // the hit point whatever the direction's length.
            Ray lookRay = new Ray(Camera3rdPerson.WorldPosition,
                fpsLookAt.WorldPosition - Camera3rdPerson.WorldPosition);
            t = AvatarSnowballFightGame.Instance._environment._collsion.CollidesWith(lookRay, ref tri);

            if (t == null)
                _lookAtPoint = null;
            else
                _lookAtPoint = lookRay.Position + lookRay.Direction * t.Value;

            // While the in-game menu is open, input comes from dummyController instead of the
            // player's own controller.
            if (AvatarSnowballFightGame.Instance.InGameMenuActive)
            {
                ProcessInput(dummyController,gameTime);
            }
            base.OnUpdate(gameTime);
        }

        GameController dummyController = new GameController(PlayerIndex.One);
        /// <summary>
        /// Cameras are rebuilt because the gimbal height depends on AvatarHeight, which can change
        /// with a new description.
        /// </summary>
        protected override void OnDescriptionChanged()
        {
            SetupCameras();
            base.OnDescriptionChanged();
        }
        private void SetupCameras()
        {
            // Passed unchanged to both BoundedLookAtCamera constructors along with the
            // environment's BSP tree.
            int RecognizedCollidableTypes = 4;
            BSPTree tree = AvatarSnowballFightGame.Instance._environment._collsion;

            _3rdPersonCamera = new BoundedLookAtCamera(tree, RecognizedCollidableTypes);

            // The gimbal sits at head height plus GimbalHeight. It carries fpsLookAt at its origin
            // and the third-person camera 0.2 up and 2 back along +Z. ProcessInput pitches it,
            // which orbits the camera around that point.
            cameraGibal = new Entity();
            Children.Add(cameraGibal);
            
            cameraGibal.LocalPosition = new Vector3(0, AvatarHeight+GimbalHeight, 0);
            fpsLookAt = new Entity();
            cameraGibal.Children.Add(fpsLookAt);
            cameraGibal.Children.Add(_3rdPersonCamera);
            fpsLookAt.LocalPosition = new Vector3(0, 0, 0);
            _3rdPersonCamera.LookAtEntity = fpsLookAt;
            _3rdPersonCamera.LocalPosition = new Vector3(0, .2f, 2f);

            // The front camera is parented to the avatar itself, 2 units ahead (−Z) and 1.5 up,
            // looking back at a point 1.5 up. It does not follow torso pitch.
            _frontCamera = new BoundedLookAtCamera(tree,RecognizedCollidableTypes);
            _frontCamera.LocalPosition = new Vector3(0, 1.5f, -2);
            Entity e = new Entity();
            e.LocalPosition = new Vector3(0, 1.5f, 0);
            Children.Add(e);
            _frontCamera.LookAtEntity = e;
            Children.Add(_frontCamera);

            _activeCamera = _3rdPersonCamera;
        }
        Entity cameraGibal;
        public Entity fpsLookAt;
        /// <summary>
        /// Async callback for BeginGetProfile in Connect. Any exception is swallowed, so Profile or
        /// GamerPicture can stay null. Profile is assigned before the picture is read, so it can be
        /// set even when the picture fails.
        /// </summary>
        public void ProfileReceived(IAsyncResult result)
        {
            try
            {
                Profile = _gamer.EndGetProfile(result);
                using (System.IO.Stream stream = Profile.GetGamerPicture())
                {
                    GamerPicture = Texture2D.FromStream(
                        AvatarSnowballFightGame.Instance.GraphicsDevice, stream);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Must be called before IsLocal, PlayerName, OnActionStarted or the fall-out check in
        /// OnUpdate, all of which read _gamer.
        /// </summary>
        public void Connect(NetworkGamer gamer, Color paintColor)
        {
            _gamer = gamer;
            Stats.GamerTag = _gamer.Gamertag;
            gamer.BeginGetProfile(ProfileReceived, null);
            PaintColor = paintColor;
        }
        /// <summary>
        /// Time to drain a full sprint charge, and to refill an empty one.
        /// </summary>
        static readonly TimeSpan TotalRunTime=TimeSpan.FromSeconds(10);
        static readonly TimeSpan RunChargeTime = TimeSpan.FromSeconds(5);


        /// <summary>
        /// A local player sends each animation action it starts to the session, so remote copies
        /// can play it. The cast to LocalNetworkGamer holds because IsLocal is checked first. The
        /// base call runs for every action.
        /// </summary>
        protected override void OnActionStarted(State action)
        {
            if(IsLocal)
            if (action is PlayAnimationAction)
            {
                PlayAnimationAction paction = (PlayAnimationAction)action;
                PlayAnimationMessage.Send((LocalNetworkGamer)_gamer, paction.AnimationID);
            }

            base.OnActionStarted(action);
        }
        /// <summary>
        /// Per-contact velocity projector reused through the pool in ResolveCollsion. It remembers
        /// its last push so repeated passes replace that push rather than stacking on it.
        /// </summary>
        private class Contact
        {
            PlayerEntity _object;
            Vector3 _lastDelta;
            Vector3 _normal;
            float _lastDot;
            bool _lastDeltaIsValid;
            public Contact() { }
            /// <summary>
            /// Clears history so a pooled instance behaves like a new one; the push direction comes
            /// from the BSP contact.
            /// </summary>
            public void Init(PlayerEntity entity,BSPTree.ContactPoint contact)
            {
                _lastDelta = Vector3.Zero;
                _lastDot = 0;
                _lastDeltaIsValid = false;
                _object = entity;
                _normal = contact.PenetrationDirection;
            }
            /// <summary>
            /// Undoes this contact's previous push, then, if velocity still points into the
            /// surface, pushes it out to 0.01 along the normal. For a unit upward normal and Y
            /// velocity −5: dot = −5, delta = 5.01 up, so Y becomes 0.01. It reports settled when
            /// dot changed by under 0.01 since its last push, or when velocity already points away.
            /// </summary>
            public bool StepContact()
            {
                bool finished = false;
                if (_lastDeltaIsValid)
                {
                    _object.PlayerPhysics.WorldVelocity -= _lastDelta;
                }
                float dot = Vector3.Dot(_normal, _object.PlayerPhysics.WorldVelocity);
                if (dot < 0)
                {
                    Vector3 delta = Vector3.Multiply(_normal, -dot + 1e-2f);
                    _object.PlayerPhysics.WorldVelocity += delta;
                    if (_lastDeltaIsValid)
                    {
                        finished = Math.Abs(_lastDot - dot) < 1e-2f;
                    }
                    else
                    {
                        // The first push of a run is never treated as settled, so each contact is
                        // checked at least twice while it is pushing.
                        finished = false;
                    }
                    _lastDeltaIsValid = true;
                    _lastDelta = delta;
                    _lastDot = dot;
                }
                else
                {
                    _lastDeltaIsValid = false;
                    finished = true;
                }
                return finished;
            }
        }
    }
}
