using System;
using System.Collections.Generic;
using System.Linq;
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Drawing.Particles;
using Microsoft.Xna.Framework.Input;
using DRARAVAN.Drawing.Drawing2D;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Net;

namespace DRARAVAN.Games.AvatarSnowballFight
{
    /// <summary>
    /// Represents a snowball projectile fired by an avatar
    /// </summary>
    public class SnowBall : ModelEntity
    {
 

        /// <summary>
        /// Pool of every snowball ever created; entries with no parent are free for reuse.
        /// </summary>
        private static List<SnowBall> _garbage = new List<SnowBall>();
        //a bunch of effects to draw on screen
        private static ParticleEffect _trailEffect;
        private static ParticleEffect _spashEffect;
        private static ParticleEffect _hitEffect;

        /// <summary>
        /// A null frame we need to skip to ignore collsions
        /// with people too close
        /// </summary>
        private bool _noCollideFrame;
        /// <summary>
        /// the physics for the snowball
        /// </summary>
        public BasicPhysics SnowballPhysics { get { return (BasicPhysics)Physics; } }
        /// <summary>
        /// The last position of the snowball for continuous collsion detection
        /// </summary>
        Vector3 _lastPosition;
        /// <summary>
        /// The player who threw the snowball
        /// </summary>
        PlayerEntity _shooter;
        /// <summary>
        /// color of the snowball, based on player level
        /// </summary>
        Color _color;
        /// <summary>
        /// The emmiter for the trail for this snowball
        /// </summary>
        ParticleEmitter _trailEmmiter;
        /// <summary>
        /// The number of bounces left before the snowball explodes
        /// </summary>
        public int Bounces = 0;
        /// <summary>
        /// The total life this snowball can exist for
        /// </summary>
        private static readonly TimeSpan TotalLifeTime = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Cache's out the total lifetime of this snowball
        /// </summary>
        private TimeSpan _lifeTime = TotalLifeTime;

        public AudioEmitter Emitter = new AudioEmitter();

        /// <summary>
        /// Loads the effects for a snowball
        /// </summary>
        static SnowBall()
        {
            // Effects load when the type is first touched, which needs the game instance and its
            // content manager ready.
            _trailEffect = AvatarSnowballFightGame.Instance.Content.Load<ParticleEffect>("ThrowTrailEffect");
            _hitEffect = AvatarSnowballFightGame.Instance.Content.Load<ParticleEffect>("HitEffect");
            _spashEffect = AvatarSnowballFightGame.Instance.Content.Load<ParticleEffect>("HitPuff");
        }

        /// <summary>
        /// pre loads the effects for a snowball
        /// </summary>
        public static void PreLoad()
        {
        }
        /// <summary>
        /// Loads a new snow ball ntity 
        /// </summary>
        private SnowBall(PlayerEntity shooter, Color color)
            : base(AvatarSnowballFightGame.Instance._snowBallModel)
        {
            _color = color;
            _trailEmmiter = _trailEffect.CreateEmitter(AvatarSnowballFightGame.Instance);
            _trailEmmiter.DrawPriority = (int)AvatarSnowballFightGame.DrawPriorities.Effects;
            _trailEmmiter.EntityColor = color;
            _trailEmmiter.Emitting = true;
            this.Children.Add(_trailEmmiter);
            _shooter = shooter;
            this.Collider = true;
            Physics = new BasicPhysics(this);
        }


        /// <summary>
        /// Called when a snowball updates
        /// </summary>
        /// <param name="gameTime"></param>
        protected override void OnUpdate(GameTime gameTime)
        {
            _lifeTime -= gameTime.ElapsedGameTime;
            if (_lifeTime <= TimeSpan.Zero)
            {
                this.RemoveFromParent();
            }
            
            base.OnUpdate(gameTime);
        }
        /// <summary>
        /// Called when a snowball colldes with an entity
        /// </summary>
        /// <param name="e"></param>
        /// <param name="collsionPlane"></param>
        public override void OnCollisionWith(Entity e, Plane collsionPlane)
        {
            
            // A snowball already removed this frame takes no further hits or effects.
            if (Parent == null)
            {
                base.OnCollisionWith(e, collsionPlane);
                return;
            }
            bool bounce = false;
            // The thrower never hits themselves.
            if (e is PlayerEntity && e != _shooter)
            {
                //it's another player
                PlayerEntity plr = (PlayerEntity)e;
                // A shield turns the hit into a bounce and no hit is scored.
                if (plr.HasShieldPowerUp)
                {
                    bounce = true;                    
                }
                else if (plr.IsActive && _shooter.Gamer.IsLocal)
                {
                    plr.IsActive = false;
                    DRARAVAN.Audio.SoundManager.Instance.PlayInstance("Cash");
                    Network.Messages.PlayerHitMessage.Send((LocalNetworkGamer)_shooter.Gamer, plr.Gamer);
                  
                }
            }
            if (e is GameItemEntity)
            {
                GameItemEntity p = (GameItemEntity)e;
                // Items shot by remote players are left to the thrower's machine to report.
                if (_shooter.Gamer.IsLocal)
                {
                    Network.Messages.ItemConsumedMessage.Send((LocalNetworkGamer)_shooter.Gamer, p, true);
                }
            }

            ParticleEmitter hp = _spashEffect.CreateEmitter(AvatarSnowballFightGame.Instance);
            hp.Reset();
            hp.Emitting = true;

            ParticleEmitter p2 = _hitEffect.CreateEmitter(AvatarSnowballFightGame.Instance);
            p2.Reset();
            p2.Emitting = true;
            // Splash and hit effects face back along the reflected direction, away from the
            // surface.
            Vector3 reflection =Vector3.Reflect(SnowballPhysics.WorldVelocity, collsionPlane.Normal);
            reflection.Normalize();


            Matrix m = Matrix.CreateWorld(WorldPosition, -reflection, Vector3.Up);
            hp.LocalToParent = m;
            p2.LocalToParent = m;
            
            Parent.Children.Add(hp);
            Parent.Children.Add(p2);

            Emitter.Velocity = new Vector3(0, 0, 0);
            Emitter.Position = LocalPosition;
            Emitter.Up = new Vector3(0, 1, 0);
            Emitter.Forward = new Vector3(0, 0, 1);

            // Each bounce uses up one of the stored bounces; a shield bounce does not spend one.
            if (Bounces > 0)
            {
                Bounces --;
                bounce = true;
            }
            if (bounce)
            {
                //bounce
                LocalPosition = _lastPosition;
                SnowballPhysics.Reflect(collsionPlane.Normal,1);
                // Set after a bounce, so the next collision pass is skipped.
                _noCollideFrame = true;

                DRARAVAN.Audio.SoundManager.Instance.PlayInstance("Ricochet", AvatarSnowballFightGame.Instance.Listener, Emitter);

                base.OnCollisionWith(e, collsionPlane);
                return;
            }

            //stop the ball from exerting any new energy
            _trailEmmiter.Emitting = false;
            // The velocity is zeroed so the ball stops at the impact point while it leaves the
            // scene.
            SnowballPhysics.WorldVelocity = new Vector3(0, 0, 0);
            // The splat plays only within 10 units of the local player, since 100 is the squared
            // distance, and not for the local player's own balls.
            if (Vector3.DistanceSquared(AvatarSnowballFightGame.Instance._player.LocalPosition, LocalPosition) < 100 && _shooter != AvatarSnowballFightGame.Instance._player)
            {
                DRARAVAN.Audio.SoundManager.Instance.PlayInstance("Splat", AvatarSnowballFightGame.Instance.Listener, Emitter);
            }
            RemoveFromParent();
            
            base.OnCollisionWith(e, collsionPlane);
       }
        /// <summary>
        /// Gets a colisiion plane from a line, the resulting collision
        /// plane is inifinate in height
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public static Plane FromLine(LineF2D line)
        {
            // The plane holds the 2D line on the ground and a point one unit above its end, so it
            // is vertical and unbounded in height.
            return new Plane(
                new Vector3(line.Start.X, 0, line.Start.Y),
                new Vector3(line.End.X, 0, line.End.Y),
                new Vector3(line.End.X, 1, line.End.Y));

        }
        /// <summary>
        /// Gets the color of a snowball from the level of the player
        /// </summary>
        /// <param name="level">Level of the player</param>
        /// <returns></returns>
        public static Color GetPaintColorFromPlayerLevel(int level)
        {

            // Levels past the last colour use the last colour; a negative level would index
            // outside the array.
            if (level < EffectColors.Length)
            {
                return EffectColors[level];
            }
            return EffectColors[EffectColors.Length - 1];
        }
        /// <summary>
        /// COLORS!
        /// </summary>
        private static Color[] EffectColors = new Color[]
        {
            Color.Blue,
            Color.Cyan,
            Color.Green,
            Color.Yellow,
            Color.Red,
        };
        
        public void SetInitalPosition(Vector3 position)
        {
            _lastPosition = position;
            _trailEmmiter.SetInitalPosition(position);
        }
        /// <summary>
        /// Creates a new snowball for a give player
        /// </summary>
        /// <param name="shooter">The player</param>
        /// <returns></returns>
        public static SnowBall Create(PlayerEntity shooter)
         { 
            Color color = GetPaintColorFromPlayerLevel(shooter.PlayerLevel);
            // Takes the first free ball and resets every per-throw field; a new field needs
            // resetting here too or it will carry over from the last throw.
            for (int i = 0; i < _garbage.Count; i++)
            {
                if (_garbage[i].Parent == null)
                {
                    SnowBall snowBall = _garbage[i];
                    snowBall._lifeTime = TotalLifeTime;
                    snowBall.Bounces = 0;
                    snowBall._color = color;
                    snowBall._shooter = shooter;
                    snowBall._trailEmmiter.EntityColor = color;
                    snowBall._trailEmmiter.Emitting = true;
                    snowBall._trailEmmiter.Reset();
                    snowBall._firstUpdate = true;
                    snowBall._noCollideFrame = false;
                    return snowBall;
                }
            }
            // A new ball joins the pool and stays there for good.
            SnowBall newSnowBall = new SnowBall(shooter, color);
            _garbage.Add(newSnowBall);
            return newSnowBall;
        }
        /// <summary>
        /// Indicates if this is the first update of a snow ball
        /// </summary>
        private bool _firstUpdate = true;

        private List<DRARAVAN.Drawing.Drawing2D.Polygon2D.IntersectionData> intersections  = new List<Polygon2D.IntersectionData>();
        private List<Polygon2D> colPolys = new List<Polygon2D>();
        /// <summary>
        /// Sepcial resolving function for snowballs.
        /// </summary>
        /// <param name="collidees"></param>
        /// <param name="dt"></param>
        public override void ResolveCollsions(List<Entity> collidees, GameTime dt)
        {
            //skip collsion frame from reflection
            if (_noCollideFrame)
            {
                _noCollideFrame = false;
                return;
            }
            Entity collidedWith = null;
            Plane collsionPlane = new Plane();
            Triangle3D tri = default(Triangle3D);
            for (int i = 0; i < collidees.Count; i++ )
            {
                Entity entity = collidees[i];
                //check if should collide first
                if(!CollidesAgainist(entity))
                {
                    //entity should not be tested against for collision with this entity
                    continue;
                }

                //build line segment
                LineF3D line;
                // The first segment runs from the shooter's ground position at the ball's height,
                // so targets between the thrower and the spawn point still get hit.
                if (_firstUpdate)
                {
                    //on first update, do a "Hit Scan", or raycast
                    //done to ensure the player will eventually hit
                    //what they are shooting at
                    line = new LineF3D(
                     new Vector3(_shooter.LocalPosition.X, LocalPosition.Y, _shooter.LocalPosition.Z),
                     LocalPosition);
                }
                else
                {
                    //standard continuous collison 
                    line = new LineF3D(_lastPosition, LocalPosition);
                }
                if (entity is GameItemEntity)
                {
                    //check for game item collsion
                    GameItemEntity item = (GameItemEntity)entity;
                    if (item.IsActive && item.Shootable)
                    {
                        float playerRadius = .5f;
                        float height = 1.8f;
                        Capsule c = new Capsule(new LineF3D(entity.LocalPosition +
                            new Vector3(0, playerRadius, 0), entity.LocalPosition + new Vector3(0, height - playerRadius, 0)),
                            playerRadius);
                        float? stX, stY;
                        // When the segment starts inside the capsule, the test is skipped so a
                        // ball is not caught inside the shape it just left.
                        if (!(c.Contains(_lastPosition)))
                        {
                            if (line.Intersects(c, out stX, out stY) > 0)
                            {
                                float st = stX.Value;
                                collidedWith = entity;
                                LocalPosition = line.GetValue(st);
                                Vector3 playerPosition = new Vector3(entity.LocalPosition.X, 0, entity.LocalPosition.Z);
                                Vector3 position = new Vector3(LocalPosition.X, 0, LocalPosition.Z);
                                Vector3 delta = playerPosition - position;
                                // Turning the horizontal offset by 90 degrees gives a vertical
                                // plane facing the target's centre, so bounces reflect off a round
                                // body.
                                delta = new Vector3(-delta.Z, 0, delta.X);
                                collsionPlane = new Plane(
                                    LocalPosition,
                                    new Vector3(LocalPosition.X, 1000, LocalPosition.Z),
                                    LocalPosition + delta);
                                collidedWith = entity;
                                // The loop goes on, so a later entity overrides this hit; the last
                                // match wins, not the nearest.
                                continue;
                            }
                        }
                    } 
                }
                if (entity is Environment)
                {
                    Environment env = (Environment)entity;
                    //do bsp collision
                    float? s = env._collsion.CollidesWith(line, ref tri);
                    
                    colPolys.Clear();
                    // The ball is moved to the first point where the segment meets the level
                    // geometry.
                    if (s != null)
                    {
                        LocalPosition = line.GetValue(s.Value);
                        collsionPlane = tri.GetPlane();
                        collidedWith = env;
                        
                        continue;

                    }
                }
                else if (entity is PlayerEntity && entity != _shooter && !_firstUpdate)
                {
                    PlayerEntity plr = (PlayerEntity)entity;
                    //do a capsule check against player
                    
                    Capsule c = new Capsule(new LineF3D(entity.LocalPosition +
                        new Vector3(0, PlayerEntity.CollsionRadius, 0), entity.LocalPosition + new Vector3(0, plr.AvatarHeight-1, 0)),
                        PlayerEntity.CollsionRadius);
                    float? st, en;
                    if (!(c.Contains(_lastPosition)))
                    {
                        if (line.Intersects(c, out st, out en) > 0)
                        {
                            float start = st.Value;
                            // A touch at the very start of the segment is ignored, along with its
                            // plane.
                            if (start == 0)
                            {
                                collsionPlane = new Plane();
                                continue;
                            }
                            collidedWith = entity;
                            LocalPosition = line.GetValue(start);
                            Vector3 playerPosition = new Vector3(entity.LocalPosition.X, 0, entity.LocalPosition.Z);
                            Vector3 position = new Vector3(LocalPosition.X, 0, LocalPosition.Z);
                            Vector3 delta = playerPosition - position;
                            delta = new Vector3(-delta.Z, 0, delta.X);
                            collsionPlane = new Plane(
                                LocalPosition,
                                new Vector3(LocalPosition.X, 1000, LocalPosition.Z),
                                LocalPosition + delta);
                            collidedWith = entity;
                            continue;
                        }
                    }

                }
            }
            if (collidedWith != null)
            {
                OnCollisionWith(collidedWith, collsionPlane);
            }
            
            // Stored after resolving, so the next frame's segment starts where this one ended.
            _lastPosition = LocalPosition;
            _firstUpdate = false;
        }

    }
}
