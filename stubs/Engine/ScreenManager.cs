// Stand-in for the in-house engine's root screen stack (DRARAVAN).
using DRARAVAN.Drawing.UI;

namespace DRARAVAN
{
    public class ScreenManager : ScreenGroup
    {
        public ScreenManager()
            : base(false)
        {
        }
    }
}
