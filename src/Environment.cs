/*
 * Builds the play area: ground, alpha ground, sky and a snow emitter as children, plus a BSP
 * collision tree. It also keeps the dictionary of pickup items by id. Each update tests the local
 * player against every pickup in range and sends a consumed message for it. ConsumeItem then
 * removes an item by id, applies its effect and plays a sparkle burst. After that, PositionShadows
 * drops a pooled shadow under each player and item by ray-casting into the collision tree.
 */
using System;
using System.Collections.Generic;
using DRARAVAN.Collections;
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Drawing.Drawing2D;
using DRARAVAN;
using DRARAVAN.Drawing.Particles;
using DRARAVAN.Drawing.Collision;
using DRARAVAN.Games.AvatarSnowballFight.Network.Messages;

namespace DRARAVAN.Games.AvatarSnowballFight
{
    /// <summary>
    /// The ground's blended layer: anisotropic wrapping sampling on a repeating texture, drawn with
    /// alpha blending.
    /// </summary>
    public class GroundAlpha : ModelEntity
    {

        public GroundAlpha(Model model)
            : base(model)
        {
            this.SamplerState = SamplerState.AnisotropicWrap;
            this.BlendState = BlendState.AlphaBlend;
        }
    }
    public class Environment : Entity
    {
        /// <summary>
        /// The ground height in metres.
        /// </summary>
        public const float GroundLevel = 0.07f; //Meters

        /// <summary>
        /// Loaded once in the static constructor and shared by every Environment to spawn pickup
        /// bursts.
        /// </summary>
        static ParticleEffect _sparkleBurstEffect;
        public static ParticleEffect _snowEffect;

        public ParticleEmitter _snowEmmiter;

        /// <summary>
        /// Replaced by the tree passed to the constructor. Used for the downward shadow ray casts.
        /// </summary>
        public BSPTree _collsion = new BSPTree();
        /// <summary>
        /// Live pickups keyed by their network id. ConsumeItem removes entries from it.
        /// </summary>
        public Dictionary<int, GameItemEntity> _gameItems = new Dictionary<int, GameItemEntity>();
        /// <summary>
        /// Pool of shadow entities reused by index. It grows as needed and is never shrunk; unused
        /// entries are only hidden.
        /// </summary>
        public List<ShadowEntity> _shadows = new List<ShadowEntity>();

        private Ground groundEnt;
        private GroundAlpha groundAlpha;

        /// <summary>
        /// Runs once, before the first Environment is used, so all instances share one snow effect
        /// and one burst effect.
        /// </summary>
        static Environment()
        {
            _snowEffect = new Effects.SnowEffect();
            _sparkleBurstEffect = AvatarSnowballFightGame.Instance.Content.Load<ParticleEffect>("SnowFlakePuff");
        }

        /// <summary>
        /// Returns false when the point lies inside any polygon or within 0.5 m of one, compared
        /// squared against 0.25. A point 0.4 m away gives 0.16 &lt; 0.25 and is rejected.
        /// </summary>
        private bool SpawnPointHelper(IList<Polygon2D> polys, Vector2 v2)
        {
            for (int i = 0; i < polys.Count; i++)
            {
                Polygon2D poly = polys[i];
                if (poly.Contains(v2))
                {
                    return false;
                }
                Vector2 diff = poly.ShortestVectorTo(v2);
                float l2 = diff.LengthSquared();
                if (l2 < (0.5f*0.5f))
                {
                    return false;
                }
            }
            return true;
        }
        public bool ValidSpawnPoint(Vector3 location)
        {
            return true;
        }

        /// <summary>
        /// Returns null when the id is unknown, so a repeated consume of the same id does nothing.
        /// A null player removes the item without applying its effect and without a burst.
        /// </summary>
        public GameItemEntity ConsumeItem(int id, PlayerEntity player)
        {
            GameItemEntity item = null;

            if (_gameItems.TryGetValue(id, out item))
            {
                if (player != null)
                {
                    item.ApplyEffect(player);
                }
                // Removed before Die so the item is no longer found or tested by OnUpdate.
                _gameItems.Remove(id);
                item.Die(player != null);

                if (player != null)
                {
                    // The burst emitter is added as a child of the environment and placed at the
                    // item's position. It is turned -90° about X.
                    ParticleEmitter burstEmitter = _sparkleBurstEffect.CreateEmitter(AvatarSnowballFightGame.Instance);
                    this.Children.Add(burstEmitter);
                    burstEmitter.Emitting = true;
                    burstEmitter.LocalPosition = item.LocalPosition;
                    burstEmitter.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -MathHelper.PiOver2);
                }


            }
   
            return item;

        }

        /// <summary>
        /// Casts a ray straight down from 1 m above each player or item. A hit places a shadow 0.1
        /// m above the hit point. Shadows are taken from the pool in order, and any left over after
        /// both passes are hidden.
        /// </summary>
        public void PositionShadows()
        {
            int shadowIndex = 0;
            // The shadows added here are not players or items, so the type test skips them even
            // though they join Children during the loop.
            for (int i = 0; i < Children.Count; i++)
            {
                Entity ent = Children[i];
                if (ent is PlayerEntity || ent is GameItemEntity)
                {
                    Vector3 pos = ent.LocalPosition;
                    pos.Y += 1f;
                    Ray ray = new Ray(pos, new Vector3(0, -1,0));
                    float? coll = _collsion.CollidesWith(ray);
                    if (coll.HasValue)
                    {
                        // The ray direction is unit length, so the hit distance is the drop. For
                        // example, from Y = 1.5 a hit at 1.4 gives Y = 0.1, then 0.2 after the
                        // lift.
                        pos = ray.Position + (ray.Direction*coll.Value);
                        pos.Y += 0.1f;

                        ShadowEntity shad;
                        if (_shadows.Count <= shadowIndex)
                        {
                            shad = new ShadowEntity();
                            shad.AlphaSort = true;
                            shad.DrawPriority = (int)AvatarSnowballFightGame.DrawPriorities.Shadows;
                            // New shadows are parented to the environment whichever pass created
                            // them. shadowIndex carries on across both passes, so no pool entry is
                            // used twice.
                            Children.Add(shad);
                            _shadows.Add(shad);
                        }
                        else
                        {
                            shad = _shadows[shadowIndex];
                        }
                        shadowIndex++;
                        shad.Visible = true;
                        shad.LocalPosition = pos;
                    }
                }
            }
            // The second pass covers players and items that are siblings of the environment rather
            // than its children. It relies on Parent being set.
            Entity parent = this.Parent;
            for (int i = 0; i < parent.Children.Count; i++)
            {
                Entity ent = parent.Children[i];
                if (ent is PlayerEntity || ent is GameItemEntity)
                {
                    Vector3 pos = ent.LocalPosition;
                    pos.Y += 1f;
                    Ray ray = new Ray(pos, new Vector3(0, -1, 0));
                    float? coll = _collsion.CollidesWith(ray);
                    if (coll.HasValue)
                    {
                        pos = ray.Position + (ray.Direction * coll.Value);
                        pos.Y += 0.1f;

                        ShadowEntity shad;
                        if (_shadows.Count <= shadowIndex)
                        {
                            shad = new ShadowEntity();
                            shad.AlphaSort = true;
                            shad.DrawPriority = (int)AvatarSnowballFightGame.DrawPriorities.Shadows;
                            Children.Add(shad);
                            _shadows.Add(shad);
                        }
                        else
                        {
                            shad = _shadows[shadowIndex];
                        }
                        shadowIndex++;
                        shad.Visible = true;
                        shad.LocalPosition = pos;
                    }
                }
            }

            // Hides pool entries beyond the ones used this frame, e.g. 5 pooled shadows with 3
            // used hides indices 3 and 4.
            while (shadowIndex < (_shadows.Count))
            {
                _shadows[shadowIndex++].Visible = false;
            }
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            PlayerEntity player = AvatarSnowballFightGame.Instance._player;

            // Only the local player's pickups are detected here. Consumption itself happens
            // through ItemConsumedMessage rather than by calling ConsumeItem directly.
            if (player.IsActive)
            {
                Vector3 pos = player.WorldPosition;

                foreach (KeyValuePair<int, GameItemEntity> item in _gameItems)
                {
                    GameItemEntity gameItem = item.Value;
                    // An item counts only if it accepts this player, is active and touchable, and
                    // the player is within its radius (compared squared).
                    if (gameItem.Eligible(player) && gameItem.IsActive && gameItem.Touchable)
                    {
                        Vector3 ipos = gameItem.WorldPosition;
                        if (Vector3.DistanceSquared(ipos, pos) < gameItem.RadiusSquared)
                        {
                            // In trial mode, full-only items are not consumed: the buy prompt and
                            // a notice are shown instead.
                            if (gameItem.FullOnly && Guide.IsTrialMode)
                            {
                                AvatarSnowballFightGame.Instance._gameUI.ShowBuyMessage();
                                AvatarSnowballFightGame.Instance._gameUI.ShowScreenMessage("Powerups available in full mode only");
                            }
                            else
                            {
                                if (gameItem is Powerup)
                                {
                                    Powerup p = (Powerup)gameItem;
                                    AvatarSnowballFightGame.Instance._gameUI.ShowScreenMessage(p.UIMessage);
                                }

                                ItemConsumedMessage.Send((LocalNetworkGamer)player.Gamer, gameItem, true);
                            
                            }
                        }
                    }
                }
            }
            base.OnUpdate(gameTime);

            // Shadows are placed after the base update so they follow this frame's positions.
            PositionShadows();

        }
        public Environment(Model envModel, Model envAlpha, Model skyModel, BSPTree collsionModel)
        {
            _collsion = collsionModel;
            groundEnt = new Ground(envModel);
            groundAlpha = new GroundAlpha(envAlpha);
            groundEnt.DrawPriority = (int)AvatarSnowballFightGame.DrawPriorities.Environment;
            groundAlpha.DrawPriority = (int)AvatarSnowballFightGame.DrawPriorities.EnvironmentAlpha;


            // Each Environment gets its own emitter from the shared snow effect.
            _snowEmmiter = _snowEffect.CreateEmitter(AvatarSnowballFightGame.Instance);

            ModelEntity sky = new ModelEntity(skyModel);
            sky.DrawPriority = (int)AvatarSnowballFightGame.DrawPriorities.Sky;

            Children.Add(sky);
            Children.Add(_snowEmmiter);
            Children.Add(groundEnt);
            Children.Add(groundAlpha);

            // The snow emitter sits 15 m up, turned 90° about X, over a 75 × 100 area.
            _snowEmmiter.LocalPosition = new Vector3(0, 15, 0);
            _snowEmmiter.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, Angle.FromDegrees(90).Radians);
            _snowEmmiter.EmitterSize = new Vector3(75, 0, 100);
            _snowEmmiter.Emitting = true;
            _snowEmmiter.DrawPriority = (int)AvatarSnowballFightGame.DrawPriorities.Snow;
            // Pre-running 20 seconds fills the air with snow so the first frame does not start
            // empty.
            _snowEmmiter.AdvanceEffect(TimeSpan.FromSeconds(20));
            Collidee = true;
        }
    }
}
