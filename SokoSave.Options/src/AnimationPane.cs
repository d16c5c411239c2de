/*
 * Lets the user set two animation delays, one for pusher movement and one for replay, each through
 * a VelocityControl limited to the millisecond bounds declared below. The constructor reads the
 * localized strings, builds the layout, then sets each control's title, delay range and height.
 * load copies the stored CoreOptions delays into the controls, and save writes them back. activate
 * gives both controls the context's skin when one is present and marks them active; deactivate
 * marks them inactive.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using SokoSave.Core;
using SokoSave.Visual;
using ZenroNex.Core;
using ZenroNex.Options;
using ZenroNex.Visual;

namespace SokoSave.Options {
  public class AnimationPane : UserControl, Pane {
    /// <summary>
    /// Movement delay range in milliseconds; only the movement control may turn animation off
    /// entirely.
    /// </summary>
    public const int MOVEMENT_MIN_MS = 2;
    public const int MOVEMENT_MAX_MS = 150;
    /// <summary>
    /// Replay delay range in milliseconds, used by a control that always keeps animation on.
    /// </summary>
    public const int REPLAY_MIN_MS = 10;
    public const int REPLAY_MAX_MS = 200;

    private IContainer components = null;
    private VelocityControl velocity_movement;
    private VelocityControl velocity_replay;
    private Panel spacer1;
    private Panel divider;
    private Panel spacer2;

    private String localized_text;

    public AnimationPane() {
      ResourceManagerJSON res =
        new ResourceManagerJSON(typeof(AnimationPane));
      localized_text = res["item"];

      InitializeComponent();

      velocity_movement.title = res["velocity.movement"];
      velocity_movement.minimum_delay = MOVEMENT_MIN_MS;
      velocity_movement.maximum_delay = MOVEMENT_MAX_MS;
      velocity_movement.can_disable_animation = true;
      // Height is assigned after InitializeComponent has applied the resource layout, so
      // preferred_height overrides any height from resources.
      velocity_movement.Height = velocity_movement.preferred_height;

      velocity_replay.title = res["velocity.replay"];
      velocity_replay.minimum_delay = REPLAY_MIN_MS;
      velocity_replay.maximum_delay = REPLAY_MAX_MS;
      velocity_replay.can_disable_animation = false;
      velocity_replay.Height = velocity_replay.preferred_height;
    }

    protected override void Dispose(bool disposing) {
      if (disposing) {
        if (components != null) {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      ComponentResourceManager resources =
        new ComponentResourceManager(typeof(AnimationPane));
      spacer1 = new Panel();
      divider = new Panel();
      velocity_replay = new VelocityControl();
      velocity_movement = new VelocityControl();
      spacer2 = new Panel();
      SuspendLayout();

      resources.ApplyResources(spacer1, "spacer1");
      spacer1.Name = "spacer1";

      divider.BackColor = SystemColors.ControlDark;
      resources.ApplyResources(divider, "divider");
      divider.Name = "divider";

      resources.ApplyResources(velocity_replay, "velocity_replay");
      velocity_replay.Name = "velocity_replay";

      resources.ApplyResources(velocity_movement, "velocity_movement");
      velocity_movement.Name = "velocity_movement";

      resources.ApplyResources(spacer2, "spacer2");
      spacer2.Name = "spacer2";

      AutoScaleDimensions = new SizeF(96f, 96f);
      AutoScaleMode = AutoScaleMode.Dpi;
      resources.ApplyResources(this, "$this");
      BackColor = SystemColors.Window;
      Controls.Add(velocity_replay);
      Controls.Add(spacer2);
      Controls.Add(divider);
      Controls.Add(spacer1);
      Controls.Add(velocity_movement);
      Name = "AnimationPane";

      ResumeLayout(false);
    }

    public Control get_pane_control() {
      return this;
    }

    public String get_tag() {
      return "animation";
    }

    public String get_text() {
      return localized_text;
    }

    public String get_help_section() {
      return null;
    }

    public bool has_menu_items() {
      return false;
    }

    public MenuItem[] get_menu_items() {
      return null;
    }

    public String validate(Context c) {
      return null;
    }

    public void load(Context c) {
      velocity_movement.delay = CoreOptions.movement_delay_ms;
      velocity_replay.delay = CoreOptions.replay_delay_ms;
    }

    public void save(Context c) {
      CoreOptions.movement_delay_ms = velocity_movement.delay;
      CoreOptions.replay_delay_ms = velocity_replay.delay;
    }

    public void activate(Context c) {
      // The null default lets a context without a skin leave each control's current skin in place.
      Skin s = c.lookup(ContextTag.SKIN, (Skin)null);
      if (s != null) {
        velocity_movement.skin = s;
        velocity_replay.skin = s;
      }
      velocity_movement.active = true;
      velocity_replay.active = true;
    }

    public void deactivate(Context c) {
      velocity_movement.active = false;
      velocity_replay.active = false;
    }
  }
}
