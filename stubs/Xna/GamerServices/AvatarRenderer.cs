// Stand-in for XNA's AvatarRenderer: always Ready, keeps its lights and draws nothing.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class AvatarRenderer
    {
        public AvatarRenderer(AvatarDescription avatarDescription)
        {
        }

        public AvatarRendererState State
        {
            get { return AvatarRendererState.Ready; }
        }

        public Vector3 LightDirection { get; set; }

        public Vector3 AmbientLightColor { get; set; }

        public Vector3 LightColor { get; set; }
    }

    public enum AvatarRendererState
    {
        Ready,
    }
}
