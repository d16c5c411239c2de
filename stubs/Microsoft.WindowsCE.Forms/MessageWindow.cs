// Stand-in for the Windows CE device API (Microsoft.WindowsCE.Forms): a window that receives
// system messages. A desktop sends it none.
using System;

namespace Microsoft.WindowsCE.Forms
{
    public struct Message
    {
        public IntPtr HWnd;
        public int Msg;
        public IntPtr WParam;
        public IntPtr LParam;
        public IntPtr Result;
    }

    public class MessageWindow : IDisposable
    {
        public IntPtr Hwnd
        {
            get { return IntPtr.Zero; }
        }

        protected virtual void WndProc(ref Message m)
        {
        }

        public void Dispose()
        {
        }
    }
}
