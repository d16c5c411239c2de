/*
 * Wraps a TrackBar in a user control and exposes its orientation, range and value through its own
 * properties. value_changed is forwarded from the trackbar's ValueChanged only when
 * ignore_slider_moved is false. adjust_value sets that flag around its own write, so setting value
 * from code raises no event. Changing minimum or maximum recomputes LargeChange and disables the
 * control when the range is empty. OnEnabledChanged copies the enabled state to the trackbar.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZenroNex.Visual
{
	public class Slider : UserControl
	{
		private System.ComponentModel.IContainer components;

		protected override void Dispose(Boolean disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Name = "Slider";
			this.Size = new System.Drawing.Size(100, 20);
			this.ResumeLayout(false);
		}

		private TrackBar trackbar;
		private Boolean ignore_slider_moved;

		public enum Orientation { HORIZONTAL = 0, VERTICAL = 1 }
		
		public Slider() : base()
		{
			this.SuspendLayout();

			InitializeComponent();

			this.trackbar = new TrackBar();
			
			this.trackbar.TickStyle = TickStyle.None;
			this.trackbar.Minimum = 0;
			this.trackbar.Maximum = 100;
			this.trackbar.Value = 0;
			this.trackbar.Dock = DockStyle.Fill;
			// Every trackbar value change passes through slider_moved, which decides whether to
			// raise value_changed.
			this.trackbar.ValueChanged += new EventHandler(this.slider_moved);

			this.Controls.Add(this.trackbar);
			this.ResumeLayout();

			this.ignore_slider_moved = false;
		}

		public event EventHandler value_changed;

		/// <summary>
		/// Maps between this class's own Orientation enum and the WinForms one of the same name.
		/// </summary>
		public Orientation orientation
		{
			get
			{
				return this.trackbar.Orientation == System.Windows.Forms.Orientation.Horizontal ? Slider.Orientation.HORIZONTAL : Slider.Orientation.VERTICAL;
			}
			set
			{
				this.trackbar.Orientation = value == Slider.Orientation.HORIZONTAL ? System.Windows.Forms.Orientation.Horizontal : System.Windows.Forms.Orientation.Vertical;
			}
		}

		public Int32 minimum
		{
			get { return this.trackbar.Minimum; }
			set
			{
				this.trackbar.Minimum = value;
				this.extents_changed();
			}
		}

		public Int32 maximum
		{
			get { return this.trackbar.Maximum; }
			set
			{
				this.trackbar.Maximum = value;
				this.extents_changed();
			}
		}
		
		public Int32 value
		{
			get { return this.trackbar.Value; }
			set { this.adjust_value(value); }
		}

		private void extents_changed()
		{
			// A page step is a tenth of the range, by integer division: 0..100 gives 10, and any
			// range under 10 gives 0.
			this.trackbar.LargeChange = (this.maximum - this.minimum) / 10;
			// An equal minimum and maximum disables the control; it runs after either bound is
			// set.
			this.Enabled = this.maximum > this.minimum;
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
			
			this.trackbar.Enabled = this.Enabled;
		}
		
		private void adjust_value(Int32 value)
		{
			// Setting the current value again does nothing at all.
			if (value != this.trackbar.Value)
			{
				// Suppresses value_changed for changes made in code; the flag is reset even if the
				// trackbar throws on an out-of-range value.
				this.ignore_slider_moved = true;
				try
				{
					this.trackbar.Value = value;
				}
				finally
				{
					this.ignore_slider_moved = false;
				}
			}
		}
		
		private void slider_moved(Object sender, EventArgs e)
		{
			if (!this.ignore_slider_moved)
			{
				this.on_value_changed(e);
			}
		}

		protected virtual void on_value_changed(EventArgs e)
		{
			EventHandler h = this.value_changed;
			if (h != null) h(this, e);
		}
	}
}
