// Stand-in for XNA's Storage namespace, which the game imports but never uses (the engine's SaveManager saves): an empty StorageDevice.
namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private StorageDevice()
        {
        }
    }
}
