/*
 * Pops up shootable target billboards that score a point when hit and are pooled for reuse. Create
 * first looks through the static _activeItems list for an instance whose Parent is null, resets it
 * and hands it back. If none is free, it builds a new one, which adds itself to that list, so the
 * list only grows. During setup each target rises from two units below its anchor to the anchor
 * over half a second. When it dies it sinks back down, unless it was consumed, in which case it
 * finishes at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRARAVAN;
using DRARAVAN.Audio;
using DRARAVAN.Drawing;
using DRARAVAN.Avatars;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Games.AvatarSnowballFight
{
    public class DummyAvatar : GameItemEntity
    {
        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.DummyAvatar; }
        }

        /// <summary>
        /// Progress through the rise animation, from zero up to _totalFlipTime. DoDie counts the
        /// same value back down, so the sink starts from wherever the rise left off.
        /// </summary>
        TimeSpan _setupTime = TimeSpan.Zero;
        TimeSpan _dieTime = TimeSpan.Zero;

        /// <summary>
        /// Pool of every instance ever built; starts with room for 100 but grows without limit, and
        /// entries are never removed.
        /// </summary>
        static List<DummyAvatar> _activeItems = new List<DummyAvatar>(100);
        static List<Model> _models = new List<Model>();
        static readonly TimeSpan _totalFlipTime = TimeSpan.FromSeconds(0.5);

        /// <summary>
        /// Picks a random model from _models, which the static constructor fills before any
        /// instance exists, and spins the target to a random heading around the vertical axis.
        /// </summary>
        private DummyAvatar(Random rand, int id, TimeSpan lifeTime)
            : base(_models[rand.Next(_models.Count)], id, lifeTime)
        {
            ModelEntity.EnableDefaultLighting();

            _activeItems.Add(this);
            ModelEntity.LocalPosition = new Vector3(0, 0, 0);
            ModelEntity.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.Down, (float)(rand.NextDouble() * Math.PI * 2));
        }

        public override bool Shootable
        {
            get { return true; }
        }

        public override bool Touchable
        {
            get { return false; }
        }

        /// <summary>
        /// A squared radius of 0.25 gives a hit radius of 0.5 units.
        /// </summary>
        public override float RadiusSquared
        {
            get { return .25f; }
        }

        public override bool FullOnly
        {
            get { return false; }
        }

        public override void OnCreated()
        {
            SoundManager.Instance.PlayInstance("TargetPopup",
                AvatarSnowballFightGame.Instance.Listener,
                Emitter);

            base.OnCreated();
        }

        /// <summary>
        /// Returns true once the rise is done. Example: at _setupTime 0.25 s, percent = 1 -
        /// 0.25/0.5 = 0.5, so y = -1. Past 0.5 s the time is clamped, percent becomes 0 and y is 0.
        /// </summary>
        protected override bool DoSetup(GameTime gameTime)
        {
            bool complete = false;
            _setupTime += gameTime.ElapsedGameTime;

            if (_setupTime > _totalFlipTime)
            {
                _setupTime = _totalFlipTime;
                complete = true;
            }

            float percent = 1 - (float)(_setupTime.TotalSeconds / _totalFlipTime.TotalSeconds);
            ModelEntity.LocalPosition = new Vector3(0, -2 * percent, 0);
            return complete;
        }

        /// <summary>
        /// Runs the rise in reverse. Example: from 0.5 s, after 0.1 s the time is 0.4 s, percent =
        /// 0.2 and y = -0.4. Once the time falls below zero it is clamped and the method reports
        /// completion.
        /// </summary>
        protected override bool DoDie(GameTime gameTime)
        {
            // A target that was shot skips the sink animation and counts as dead right away.
            if (Consumed)
                return true;

            bool complete = false;
            _setupTime -= gameTime.ElapsedGameTime;

            if (_setupTime < TimeSpan.Zero)
            {
                _setupTime = TimeSpan.Zero;
                complete = true;
            }

            float percent = 1 - (float)(_setupTime.TotalSeconds / _totalFlipTime.TotalSeconds);
            ModelEntity.LocalPosition = new Vector3(0, -2 * percent, 0);
            return complete;
        }

        public override bool Eligible(PlayerEntity player)
        {
            return true;
        }

        /// <summary>
        /// Each hit adds one to the shooter's TargetsDown stat and awards one point.
        /// </summary>
        public override void ApplyEffect(PlayerEntity player)
        {
            player.Stats.TargetsDown++;
            player.AddPoints(1);
        }

        protected override void OnConsume()
        {
            SoundManager.Instance.PlayInstance("Cash");

            base.OnConsume();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            base.OnUpdate(gameTime);
        }

        public override void Reset(int id, TimeSpan lifeTime)
        {
            _setupTime = TimeSpan.Zero;
            _dieTime = TimeSpan.Zero;

            base.Reset(id, lifeTime);
        }

        /// <summary>
        /// Reuses the first pooled target that is no longer attached to a parent. Reset clears both
        /// timers so the rise animation starts from the bottom again.
        /// </summary>
        public static DummyAvatar Create(Random rand, int id, TimeSpan span)
        {
            for (int i = 0; i < _activeItems.Count; i++)
            {
                if (_activeItems[i].Parent == null)
                {
                    _activeItems[i].Reset(id, span);
                    return _activeItems[i];
                }
            }

            return new DummyAvatar(rand, id, span);
        }

        public static DummyAvatar Create(Random rand)
        {
            int id = GetItemID();
            // Gives each new target a random lifetime between 5 and 10 seconds.
            TimeSpan span = TimeSpan.FromSeconds(5.0 + (rand.NextDouble() * 5.0));

            return Create(rand, id, span);
        }

        /// <summary>
        /// Runs once, before the first instance is built, and needs the game's content manager to
        /// be ready.
        /// </summary>
        static DummyAvatar()
        {
            _models.Add(AvatarSnowballFightGame.Instance.Content.Load<Model>("Billboard1"));
        }
    }
}
