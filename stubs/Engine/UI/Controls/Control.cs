// Stand-in for the in-house engine's UI controls (DRARAVAN.Drawing.UI.Controls): the base of buttons and the console.
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing.UI.Controls
{
    public class Control
    {
        public int ID { get; set; }
        public Vector2 Location { get; set; }
        public Vector2 Size { get; set; }
    }
}
