/*
 * Menu backdrop scene: ground, alpha ground, sky and pre-warmed snow under a camera that follows
 * an animated path. The camera-path model's Tag holds the skinning data. Its "Take 001" clip
 * plays, and each update moves the camera to the first bone's position and heading.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Drawing;
using DRARAVAN;
using DRARAVAN.Drawing.UI;
using DRARAVAN.Drawing.Animation;
using DRARAVAN.Drawing.Particles;
using DRARAVAN.Games.AvatarSnowballFight.Effects;

#endregion

namespace DRARAVAN.Games.AvatarSnowballFight.Screens
{
    public class MenuBackgroundScreen : SceneScreen
    {
        Model _cameraPathModel;
        Ground _environment;
        SkinningData _animData;
        AnimationPlayer _animationPlayer;
        public static ParticleEffect _snowEffect;
        public ParticleEmitter _snowEmmiter;

        static MenuBackgroundScreen()
        {
            // One snow effect is built once and shared by all menu backgrounds.
            _snowEffect = new SnowEffect();
        }
        PerspectiveCamera camera = new PerspectiveCamera();

        public MenuBackgroundScreen(Model env, Model envAlpha, Model skyModel, Model cameraPath)
            : base(false, false)
        {
            _cameraPathModel = cameraPath;
            // With the background color null, the screen does not clear to a solid color.
            BackgroundColor = null;

            _snowEmmiter = _snowEffect.CreateEmitter(AvatarSnowballFightGame.Instance);
            Scene.Children.Add(_snowEmmiter);

            // Same snow setup as the in-game environment: 15 m up over a 75 × 100 area. It is
            // pre-run 20 s so snow is already falling.
            _snowEmmiter.LocalPosition = new Vector3(0, 15, 0);
            _snowEmmiter.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, Angle.FromDegrees(90).Radians);
            _snowEmmiter.EmitterSize = new Vector3(75, 0, 100);
            _snowEmmiter.Emitting = true;
            _snowEmmiter.DrawPriority = (int)AvatarSnowballFightGame.DrawPriorities.Snow;
            _snowEmmiter.AdvanceEffect(TimeSpan.FromSeconds(20));

            _environment = new Ground(env);

            ModelEntity sky = new ModelEntity(skyModel);
            sky.DrawPriority = (int)AvatarSnowballFightGame.DrawPriorities.Sky;
            Scene.Children.Add(sky);

            Scene.Children.Add(_environment);
            Scene.Children.Add(camera);
            Scene.ActiveCamera = camera;

            // The cast throws if the path model's Tag is not SkinningData, and the lookup below
            // throws if the clip is missing.
            _animData = (SkinningData)cameraPath.Tag;
            Scene.Children.Add(new GroundAlpha(envAlpha));
            _animationPlayer = new AnimationPlayer(_animData);

            AnimationClip clip = _animData.AnimationClips["Take 001"];
            _animationPlayer.StartClip(clip);
        }

        public override void Update(TASGame game, GameTime gameTime)
        {
            _animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.Identity);

            Matrix[] bones = _animationPlayer.GetWorldTransforms();


            Matrix pathBone = bones[0];

            // The camera is built from the bone's position and forward with world up. Decompose
            // then splits out the rotation and translation; the scale is ignored.
            Matrix cameraWorld = Matrix.CreateWorld(pathBone.Translation, pathBone.Forward, Vector3.Up);
            Vector3 s;
            Vector3 p;
            Quaternion r;
            cameraWorld.Decompose(out s, out r, out p);

            // The bone position is multiplied by 0.003048 to place the camera in scene units.
            camera.LocalPosition = p * 0.003048f;
            camera.LocalRotation = r;
            base.Update(game, gameTime);
        }
    }
}
