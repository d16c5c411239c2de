/*
 * Extends the soft input panel with a config_changed event. A message window created with the
 * panel watches WM_WININICHANGE and raises the event when wParam is SPI_SETSIPINFO or
 * SPI_SETCURRENTIM. Every message is then passed on to the default handler.
 */
using System;
using Microsoft.WindowsCE.Forms;

namespace ZenroNex.Visual
{
	public class SoftInputPanel : InputPanel
	{
		private const int WM_WININICHANGE = 0x001A;
		private const int SPI_SETSIPINFO = 224;
		private const int SPI_SETCURRENTIM = 226;

		private MessageReceiver receiver;

		public SoftInputPanel()
			: base()
		{
			this.receiver = new MessageReceiver(this);
		}

		public event EventHandler config_changed;
		private void sip_config_changed()
		{
			EventHandler h = this.config_changed;
			if (h != null) h(this, new EventArgs());
		}

		class MessageReceiver : MessageWindow
		{
			private SoftInputPanel panel;

			public MessageReceiver(SoftInputPanel x)
				: base()
			{
				this.panel = x;
			}

			protected override void WndProc(ref Message m)
			{
				int wparam = m.WParam.ToInt32();
				if (m.Msg == WM_WININICHANGE)
				{
					if (wparam == SPI_SETSIPINFO || wparam == SPI_SETCURRENTIM)
						this.panel.sip_config_changed();
				}
				base.WndProc(ref m);
			}
		}
	}
}
