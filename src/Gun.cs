/*
 * The player's snowball thrower. SetupGun sets fire rate, speed, spread and mode from a level from
 * 0 to 4. PullTrigger spends ammo and sends a ShootMessage carrying a random seed and the aim
 * point. ProcessShootMessage seeds the gun's generator from that seed to spawn the balls. Peers
 * using the same seed therefore draw the same spread. OnUpdate counts down the shot cooldown and
 * repeats the trigger pull in Auto mode.
 */
#region Using Statements

using System;
using DRARAVAN;
using DRARAVAN.Audio;
using DRARAVAN.Collections.Generic;
using DRARAVAN.Collections.Queues;
using DRARAVAN.Drawing;
using DRARAVAN.Net.GamerServices;
using DRARAVAN.Input;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input.Touch;

using DRARAVAN.Net;
using DRARAVAN.Net.Messages;
using DRARAVAN.Games.AvatarSnowballFight.Network.Messages;


#endregion

namespace DRARAVAN.Games.AvatarSnowballFight
{
    public class Gun : Drawing.Entity
    {
        public enum FireModes
        {
            Semi = 0,
            Auto = 1
        }

        public static Vector3 BulletSaftyOffset = new Vector3(0.5f, 0, 0);

        AudioEmitter _emitter = new AudioEmitter();
        Entity _barrelTip = new Entity();

        protected Vector3 BarrelTipLocation;

        public int GunLevel = 0;


        /// <summary>
        /// Cooldown left before the next shot. PullTrigger sets it to FireRate and OnUpdate counts
        /// it down, clamping at zero.
        /// </summary>
        TimeSpan _timeToNextShot = TimeSpan.Zero;

        public TimeSpan FireRate = TimeSpan.FromSeconds(0.25f);
        public float ProjectileSpeed = 15f;
        public Angle Accuracy = Angle.FromDegrees(5);

        public FireModes FireMode = FireModes.Semi;


        protected static Random _random = new Random();
        /// <summary>
        /// Reseeded from each shoot message, so its draws depend only on the sent seed.
        /// </summary>
        FastRand _rand = new FastRand();

        public PlayerEntity Owner;


        public int MaxAmmo = int.MaxValue;
        int _ammo;
        public int Ammo
        {
            get { return _ammo; }
            set { _ammo = value; }
        }

        int _shotsPerFire = 1;
        public int ShotsPerFire
        {
            get { return _shotsPerFire; }
            set { _shotsPerFire = value; }
        }


        public bool ReadyToShoot
        {
            get
            {
                return _timeToNextShot <= TimeSpan.Zero;
            }
        }


        /// <summary>
        /// Last trigger value passed to PullTrigger. Auto mode reads it to keep firing while held.
        /// </summary>
        public bool TriggerState = false;

        public void SetupGun()
        {
            SetupGun(Owner.PlayerLevel);
        }


        /// <summary>
        /// Levels 0–4 each set every field listed. Any other level keeps the previous values but
        /// still clamps ammo and resets the barrel tip.
        /// </summary>
        public void SetupGun(int level)
        {
            GunLevel = level;
            switch (GunLevel)
            {
                case 0: //START
                    MaxAmmo = int.MaxValue;
                    ShotsPerFire = 1;
                    ProjectileSpeed = 25;
                    FireRate = TimeSpan.FromSeconds(0.5);
                    Accuracy = Angle.FromDegrees(5);
                    FireMode = FireModes.Semi;
                    Name = "None";
                    break;
                case 1:
                    MaxAmmo = int.MaxValue;
                    ShotsPerFire = 1;
                    ProjectileSpeed = 25;
                    FireRate = TimeSpan.FromSeconds(0.25f);
                    Accuracy = Angle.FromDegrees(5);
                    FireMode = FireModes.Semi;
                    Name = "Quick Throw";
                    break;
                case 2:
                    MaxAmmo = int.MaxValue;
                    ShotsPerFire = 1;
                    ProjectileSpeed = 50;
                    FireRate = TimeSpan.FromSeconds(0.25f);
                    Accuracy = Angle.FromDegrees(5);
                    FireMode = FireModes.Semi;
                    Name = "Fast Ball";
                    break;
                case 3:
                    MaxAmmo = int.MaxValue;
                    ShotsPerFire = 1;
                    ProjectileSpeed = 50;
                    FireRate = TimeSpan.FromSeconds(0.5f);
                    Accuracy = Angle.FromDegrees(2.5f);
                    FireMode = FireModes.Semi;
                    Name = "Bullseye";
                    break;
                case 4:
                    MaxAmmo = int.MaxValue;
                    ShotsPerFire = 1;
                    ProjectileSpeed = 50;
                    FireRate = TimeSpan.FromSeconds(0.25f);
                    Accuracy = Angle.FromDegrees(2.5f);
                    FireMode = FireModes.Auto;
                    Name = "Rapidfire";
                    break;
            }
            // Clamps ammo into the new maximum; every listed level sets it to int.MaxValue.
            if (_ammo > MaxAmmo)
            {
                _ammo = MaxAmmo;
            }
            SetBarrelTip();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // The audio emitter follows the gun's facing and the owner's velocity each frame.
            _emitter.Forward = Vector3.Transform(new Vector3(0, 0, -1), LocalToWorld);
            _emitter.Position = Vector3.Transform(BarrelTipLocation, LocalToWorld);
            _emitter.Up = Vector3.Up;
            _emitter.Velocity = Owner.PlayerPhysics.WorldVelocity;


            _timeToNextShot -= gameTime.ElapsedGameTime;
            // Only when the cooldown goes strictly below zero does Auto mode pull again. At 0.25 s
            // fire rate, a held trigger fires roughly four times a second.
            if (_timeToNextShot < TimeSpan.Zero)
            {
                _timeToNextShot = TimeSpan.Zero;
                
                if (FireMode == FireModes.Auto && TriggerState)
                {
                    PullTrigger(true);
                }

            }
            base.OnUpdate(gameTime);
        }


        public Gun(PlayerEntity owner)
        {
            Owner = owner;
            _ammo = MaxAmmo;

            this.Children.Add(_barrelTip);
            _barrelTip.LocalRotation = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), (float)Math.PI);
        }

        private void SetBarrelTip()
        {
            _barrelTip.LocalPosition = new Vector3(0, 0, 0);
        }

        #region Send/Process Functions

        /// <summary>
        /// The out-of-ammo click and messages play only when the trigger goes from released to
        /// pressed. Holding the trigger does not repeat them.
        /// </summary>
        public virtual void PullTrigger(bool value)
        {
            if (value && !TriggerState && Ammo <= 0)
            {
                SoundManager.Instance.PlayInstance("NoAmmoClick");
                AvatarSnowballFightGame.Instance._gameUI.ShowScreenMessage("Out of Ammo");
                AvatarSnowballFightGame.Instance._gameUI.ShowScreenMessage2("Find An Ammo Powerup");
            }
            TriggerState = value;
            if (value && _ammo > 0 && ReadyToShoot)
            {
                // Uses at most the ammo left: with 3 shots per fire and 2 ammo, 2 are spent and 2
                // balls are sent.
                int ammoToUse = _shotsPerFire;
                if (_ammo < _shotsPerFire)
                {
                    ammoToUse = _ammo;
                }
                _ammo -= ammoToUse;
                // The seed goes in the message so ProcessShootMessage can rebuild the same spread
                // from it.
                int seed = AvatarSnowballFightGame.Instance._rand.Next();
                ShootMessage.Send((LocalNetworkGamer)Owner.Gamer, seed, ammoToUse, Owner.LookingAt);

                _timeToNextShot = FireRate;
            }

        }

        /// <summary>
        /// Does nothing while the gun is not in a scene. Spread grows with movement: ×1.5 running,
        /// else ×1.2 moving, and both times the owner's AccuracyMult.
        /// </summary>
        public void ProcessShootMessage(int seed, int shots, Vector3 targetPoint)
        {
            if (Scene == null)
            {
                return;
            }
            // The draws below come in a fixed order per ball, so the same seed, shot count and
            // target give the same directions.
            _rand.Seed = seed;
            float speedMult = 1f;
            if (Owner.IsRunning)
            {
                speedMult *= 1.5f;
            }
            else if (Owner.IsMoving)
            {
                speedMult *= 1.2f;
            }

            for (int i = 0; i < shots; i++)
            {
                Owner.Stats.ShotsFired++;
                SnowBall ball = SnowBall.Create(Owner);
                Owner.ThrowAnim();
                if (Owner.HasBouncePowerUp)
                {
                    ball.Bounces = 2;
                }

                // The start is the barrel tip plus the offset, mapped to world space. Each ball
                // aims from there toward targetPoint.
                Vector3 ballStart = Vector3.Transform(BarrelTipLocation + BulletSaftyOffset, LocalToWorld);
                Scene.Children.Add(ball);
                ball.LocalPosition = ballStart;
                ball.SetInitalPosition(ballStart);

                Vector3 ballDir = targetPoint - ballStart;
                ballDir.Normalize();

                Quaternion angledRot = Quaternion.CreateFromAxisAngle(Vector3.UnitY, (float)(_rand.GetNextValue(-1f, 1f) * Accuracy.Radians * speedMult * Owner.AccuracyMult / 2f));
                Quaternion angledRot2 = Quaternion.CreateFromAxisAngle(Vector3.UnitX, (float)(_rand.GetNextValue(-1f, 1f) * Accuracy.Radians * speedMult * Owner.AccuracyMult));


                // The pitch range is the full spread and the yaw range is half. At 5° accuracy
                // while running with AccuracyMult 1, pitch is within ±7.5° and yaw within ±3.75°.
                Matrix world = Matrix.CreateRotationX((float)(_rand.GetNextValue(-1f, 1f) * Accuracy.Radians * speedMult * Owner.AccuracyMult));
                world = world * Matrix.CreateRotationY((float)(_rand.GetNextValue(-1f, 1f) * Accuracy.Radians * speedMult * Owner.AccuracyMult / 2f));
                ballDir = Vector3.TransformNormal(ballDir, world);

                ball.SnowballPhysics.LocalVelocity = ballDir * ProjectileSpeed;

                ball.SnowballPhysics.WorldAcceleration = BasicPhysics.Gravity;

                ball.LocalScale = new Vector3(3f, 3f, 3f);
            }

            // One shoot sound per message, not per ball.
            SoundManager.Instance.PlayInstance("Shoot", AvatarSnowballFightGame.Instance.Listener, Owner.Emitter);
        }

        #endregion
    }
}
