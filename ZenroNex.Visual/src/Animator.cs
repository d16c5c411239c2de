/*
 * Runs a timed animation on the owner's UI thread. A run stores a context and begin, step and end
 * callbacks, queues start through BeginInvoke, and start calls begin, runs one step at once and
 * enables the timer. Each tick steps again until step returns false or throws, or stop is called.
 * The state field guards each transition, and stop calls end and then disposes the context.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZenroNex.Visual {
  public class Animator:Control {
    public delegate void Begin(object context);

    public interface Client {
      void begin();
      bool step();
      void end();
    }

    public delegate void End(object context);

    private delegate void Starter();

    private enum State {
      IDLE,
      STARTING,
      RUNNING,
      STOPPING,
    }

    public delegate bool Step(object context);

    // -- Fields --

    private State state;
    private object context;
    private List<int> intervals;
    private int phase;
    private Begin begin;
    private Step step;
    private End end;
    private Timer timer;

    // -- Object model --

    public bool running {
      get {
        return !(state==State.IDLE);
      }
    }

    // -- Construction --

    public Animator(Control owner) {
      state=State.IDLE;
      intervals=new List<int>(2);
      phase=-1;
      begin=null;
      step=null;
      end=null;
      context=null;
      timer=new Timer();
      timer.Tick+=timer_tick;
      timer.Enabled=false;

      Size=Size.Empty;
      Visible=false;
      // Being a child of the owner lets BeginInvoke in run queue start on the owner's thread.
      owner.Controls.Add(this);
    }

    protected override void Dispose(bool disposing) {
      if (disposing) {
        timer.Dispose();
      }

      base.Dispose(disposing);
    }

    private void set_interval(int x) {
      intervals.Clear();
      intervals.Add(x);
    }

    private void set_intervals(IEnumerable<int> x) {
      intervals.Clear();
      intervals.AddRange(x);
    }

    public void run(int interval,Client c) {
      stop();
      set_interval(interval);
      run(c);
    }

    public void run(IEnumerable<int> intervals,Client c) {
      stop();
      set_intervals(intervals);
      run(c);
    }

    /// <summary>
    /// The client itself becomes the context, so cleanup disposes it if it implements IDisposable;
    /// the wrappers ignore the context argument.
    /// </summary>
    private void run(Client c) {
      run(c,
          delegate(object o) {
            c.begin();
          },
          delegate(object o) {
            return c.step();
          },
          delegate(object o) {
            c.end();
          });
    }

    public void run(int interval,object context,Begin begin,Step step,End end) {
      stop();
      set_interval(interval);
      run(context,begin,step,end);
    }

    public void run(IEnumerable<int> intervals,object context,
                    Begin begin,Step step,End end) {
      stop();
      set_intervals(intervals);
      run(context,begin,step,end);
    }

    private void run(object context,Begin begin,Step step,End end) {
      // The public run methods have already stopped a run still going, before setting the
      // intervals, so its end has run and its context is disposed.
      this.context=context;
      phase=0;
      this.begin=begin;
      this.step=step;
      this.end=end;
      state=State.STARTING;
      // start runs later from the message loop. If another run replaces this one first, that run's
      // stop ends in IDLE and its STARTING state makes this queued start begin the newer run; the
      // newer run's own start then finds RUNNING and does nothing.
      BeginInvoke(new Starter(start));
    }

    private void start() {
      if (state==State.STARTING) {
        if (begin!=null) {
          begin(context);
        }

        // begin may have stopped the animator, and then no step runs.
        if (state!=State.STARTING) {
          return;
        }

        state=State.RUNNING;
        // The first step runs at once rather than after one interval, and it sets the wait before
        // the second step.
        step_once();

        if (state==State.RUNNING) {
          timer.Enabled=true;
        }
      }
    }

    /// <summary>
    /// Returns true only if a run was pending or active. A call from inside end sees STOPPING and
    /// returns false, so end cannot run twice. A run stopped while still STARTING never gets end,
    /// even if begin already ran.
    /// </summary>
    public bool stop() {
      if ((state!=State.STOPPING)&&(state!=State.IDLE)) {
        bool running=(state==State.RUNNING);

        state=State.STOPPING;
        timer.Enabled=false;

        if (running&&(end!=null)) {
          end(context);
        }

        cleanup();
        state=State.IDLE;
        return true;
      }
      else {
        return false;
      }
    }

    private void cleanup() {
      IDisposable d=context as IDisposable;
      if (d!=null) {
        d.Dispose();
      }

      context=null;
      begin=null;
      step=null;
      end=null;

      intervals.Clear();
      phase=-1;
    }

    private void timer_tick(object sender,EventArgs e) {
      try {
        if (state==State.RUNNING) {
          step_once();
        }
      }
      catch (Exception) {
        stop();
        throw;
      }
    }

    private void step_once() {
      if (step(context)) {
        adjust_interval();
      }
      else {
        stop();
      }
    }

    /// <summary>
    /// Walks intervals once and then keeps the last one: with {500,100}, the wait before the second
    /// step is 500 ms and every later wait is 100 ms. With an empty list the timer keeps whatever
    /// interval it last had.
    /// </summary>
    private void adjust_interval() {
      if (phase<intervals.Count) {
        timer.Interval=intervals[phase++];
      }
    }
  }
}
