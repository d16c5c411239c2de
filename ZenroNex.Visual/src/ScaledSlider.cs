/*
 * Lets a Slider work in any integer range by fixing the base control's range at 0 to 1000 and
 * converting between the two ranges. _value keeps the caller's exact value, and the base value is
 * recomputed whenever minimum, maximum or value changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace ZenroNex.Visual {
  public class ScaledSlider:Slider {
    private const int SCALE_FACTOR=1000;

    private IContainer components=null;

    private int _minimum;
    private int _maximum;
    private int _value;

    protected override void Dispose(bool disposing) {
      if (disposing&&(components!=null)) {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      SuspendLayout();
      AutoScaleDimensions=new SizeF(96F,96F);
      AutoScaleMode=AutoScaleMode.Dpi;
      Name="ScaledSlider";
      Size=new Size(100,20);
      ResumeLayout(false);
    }

    public ScaledSlider() {
      SuspendLayout();
      InitializeComponent();
      base.minimum=0;
      base.maximum=SCALE_FACTOR;
      base.value=0;
      scale_minimum(0);
      scale_maximum(100);
      scale_value(0);
      ResumeLayout();
    }

    public int minimum {
      get {
        return _minimum;
      }

      set {
        scale_minimum(value);
      }
    }

    public int maximum {
      get {
        return _maximum;
      }

      set {
        scale_maximum(value);
      }
    }

    public int value {
      get {
        return _value;
      }

      set {
        scale_value(value);
      }
    }

    public void set(int min,int val,int max) {
      _minimum=min;
      _maximum=max;
      scale_value(val);
    }

    public void set(int val,int max) {
      set(_minimum,val,max);
    }

    private void scale_minimum(int x) {
      _minimum=x;
      scale_value(_value);
    }

    private void scale_maximum(int x) {
      _maximum=x;
      scale_value(_value);
    }

    private void scale_value(int x) {
      _value=x;
      // For example, a range of 0 to 100 and a value of 50 give a base value of 500; integer
      // division rounds toward zero.
      base.value=(x-minimum)*SCALE_FACTOR/range();
    }

    protected override void on_value_changed(EventArgs e) {
      // Converts back after the user moves the slider: base 505 in a range of 0 to 100 gives 50.
      _value=((base.value*range())/SCALE_FACTOR)+minimum;
      base.on_value_changed(e);
    }

    private int range() {
      // An empty range counts as 1, so neither conversion divides by zero.
      if (minimum!=maximum) {
        return maximum-minimum;
      }
      else {
        return 1;
      }
    }
  }
}
