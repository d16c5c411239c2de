/*
 * Link-styled label: underlined font, blue by default and red while pressed. Mouse down shows the
 * active color. Moves keep it only while a button is down and the pointer is inside, and mouse up
 * restores the inactive color. Enter raises Click. New active or inactive colors show only at the
 * next mark_active call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenroNex.Visual
{
	public class TransparentLinkLabel : TransparentLabel
	{
		private Color _inactive_color;
		private Color _active_color;
		
		public Color inactive_color
		{
			get { return this._inactive_color; }
			set { this._inactive_color = value; }
		}

		public Color active_color
		{
			get { return this._active_color;}
			set { this._active_color = value; }
		}

		public TransparentLinkLabel() : base()
		{
			this._inactive_color = Color.Blue;
			this._active_color = Color.Red;
			
			this.ForeColor = this._inactive_color;
			this.highlight_color = Color.Transparent;
			this.shadow_color = Color.Transparent;

			Font old = this.Font;
			// Keeps the inherited font's name, size and style, and adds underline.
			this.Font = new Font(old.Name, old.Size, old.Style | FontStyle.Underline);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			// Carriage return, i.e. Enter, acts as a click and is marked handled so the base does
			// not process it.
			if (e.KeyChar == '\x0D')
			{
				e.Handled = true;
				this.OnClick(e);
			}
			else
			{
				base.OnKeyPress(e);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			this.mark_active(true);
			base.OnMouseDown(e);
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Dragging outside the client area switches the label back to inactive_color while the
			// button stays down; a move with no button down leaves it inactive.
			this.mark_active(e.Button != MouseButtons.None && this.mouse_inside(e));
			base.OnMouseMove(e);
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			this.mark_active(false);
			base.OnMouseUp(e);
		}

		private Boolean mouse_inside(MouseEventArgs e)
		{
			return this.ClientRectangle.Contains(new Point(e.X, e.Y));
		}

		private void mark_active(Boolean active)
		{
			Color c = active ? this.active_color : this.inactive_color;
			// Refresh repaints at once so the color change shows during the press; unchanged
			// colors skip the repaint.
			if (this.ForeColor != c)
			{
				this.ForeColor = c;
				this.Refresh();
			}
		}
	}
}
