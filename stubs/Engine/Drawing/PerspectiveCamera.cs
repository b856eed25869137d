// Stand-in for the in-house engine's cameras (DRARAVAN.Drawing): a perspective camera placed and turned by hand.
namespace DRARAVAN.Drawing
{
    public class PerspectiveCamera : Camera
    {
    }
}
