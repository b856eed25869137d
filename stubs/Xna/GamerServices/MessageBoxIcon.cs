// Stand-in for XNA's MessageBoxIcon (the engine's DialogManager takes it).
namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Warning,
    }
}
