// Stand-in for the in-house engine's 3D screen (DRARAVAN.Drawing.UI): a screen that updates and draws one scene.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing.UI
{
    public class SceneScreen : Screen
    {
        public SceneScreen(bool isPopup, bool passesInput)
            : base(isPopup, passesInput)
        {
            Scene = new Scene();
        }

        public Scene Scene { get; private set; }

        public override void Update(TASGame game, GameTime gameTime)
        {
            base.Update(game, gameTime);
            Scene.Update(gameTime);
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            Scene.Draw(device, gameTime);
            base.OnDraw(device, spriteBatch, gameTime);
        }
    }
}
