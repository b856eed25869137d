// Stand-in for the in-house engine's menu event data (DRARAVAN.Drawing.UI).
using System;
using DRARAVAN.Drawing.UI.Controls;

namespace DRARAVAN.Drawing.UI
{
    public class SelectedControlArgs : EventArgs
    {
        public SelectedControlArgs(Control control)
        {
            Control = control;
        }

        public Control Control { get; private set; }
    }
}
