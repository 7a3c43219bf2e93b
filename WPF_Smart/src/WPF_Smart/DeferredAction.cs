using System;
using System.Windows.Threading;

namespace WPF_Smart
{
    /// <summary>
    /// Runs an action once, after a delay that each new Defer starts again: typing that calls
    /// Defer on every key runs the action once, when the typing pauses. The action runs on the
    /// thread that created the DeferredAction (the UI thread).
    /// </summary>
    public class DeferredAction
    {
        private readonly Action action;
        private readonly DispatcherTimer timer;

        private DeferredAction(Action action)
        {
            this.action = action;
            timer = new DispatcherTimer();
            timer.Tick += Timer_Tick;
        }

        public static DeferredAction Create(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            return new DeferredAction(action);
        }

        /// <summary>
        /// Runs the action after the delay; a run still waiting is put off to then.
        /// </summary>
        public void Defer(TimeSpan delay)
        {
            timer.Stop();
            timer.Interval = delay;
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            action();
        }
    }
}
