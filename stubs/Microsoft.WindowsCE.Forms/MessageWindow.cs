// Stand-in for the Windows CE device API (Microsoft.WindowsCE.Forms): a window that receives
// system messages. A desktop sends it none.
using System;

namespace Microsoft.WindowsCE.Forms
{
    public struct Message
    {
        public int Msg;
        public IntPtr WParam;
    }

    public class MessageWindow
    {
        protected virtual void WndProc(ref Message m)
        {
        }
    }
}
