// Stand-in for XNA's GamerServicesComponent: each update finishes the pending asynchronous LIVE calls.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            AsyncOperation.UpdateAll();
            base.Update(gameTime);
        }
    }
}
