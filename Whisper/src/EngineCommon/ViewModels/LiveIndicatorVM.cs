using System;
using System.ComponentModel;
using System.Windows.Threading; // Requires the WindowsBase.dll assembly.

namespace EngineCommon.ViewModels {
    /// <summary>View model for the LiveIndicator control.</summary>
    public sealed class LiveIndicatorVM : INotifyPropertyChanged {
        private const int msDefaultBlink = 750;

        public eLiveIndicatorStatus status { get; private set; }

        private readonly PropertyChangedEventArgs changedEventArgs;
        private readonly Action                   changedCallback;
        private readonly Dispatcher               dispatcher;
        private readonly int                      blinkFrequency;
        private          long                     nextBlink;

        /// <summary>Initializes a new instance of the <see cref="LiveIndicatorVM"/> class.</summary>
        public LiveIndicatorVM(Dispatcher dispatcher, int msBlinkFrequency = msDefaultBlink) {
            this.dispatcher = dispatcher;
            // The value is kept within 100–2000 ms, so 50 becomes 100 and 5000 becomes 2000.
            blinkFrequency  = Net4Compat.clamp(msBlinkFrequency, 100, 2000);

            // These are cached once so that repeated updates do not allocate new event args.
            changedEventArgs = new PropertyChangedEventArgs("status");
            changedCallback  = updateCallback;
        }

        private void updateCallback() {
            PropertyChanged?.Invoke(this, changedEventArgs);
        }

        /// <summary>
        /// Post an update during a live capture.
        /// Writes the updated status to be used the next time the PropertyChanged event is raised.
        /// </summary>
        public void postUpdate() {
            // This is in milliseconds, the same units as nextBlink and blinkFrequency.
            long ms = Net4Compat.tickCount64;
            bool raise;

            if ( status != eLiveIndicatorStatus.Idle ) {
                // Calls between blinks change nothing and queue nothing, so postUpdate can be
                // called often at little cost.
                raise = ms >= nextBlink;

                if ( raise ) {
                    status = status == eLiveIndicatorStatus.Blink1 ? eLiveIndicatorStatus.Blink2 : eLiveIndicatorStatus.Blink1;

                    if ( ms < nextBlink + 256 ) {
                        nextBlink += blinkFrequency;
                    }
                    else {
                        nextBlink = ms + blinkFrequency;
                    }
                }
            }
            else {
                // The first update shows Blink1 at once and schedules the next toggle one interval
                // later, e.g. ms 10000 with 750 gives nextBlink 10750.
                status     = eLiveIndicatorStatus.Blink1;
                raise      = true;
                nextBlink  = ms + blinkFrequency;
            }

            // Raise on main thread: a decent compromise for a cheap blinking control.
            // The Dispatcher does throttle high speed calls so it isn't quite
            // as bad as it could be.
            // Also essential if the model is updated without raising the event,
            // as then this call will be the one that refreshes the control.
            if ( raise && PropertyChanged != null ) {
                // The reused delegate avoids allocating a new one on every queued call.
                dispatcher.BeginInvoke(changedCallback);
            }
        }

        /// <summary>
        /// Return to idle slightly off-main thread. Useful at the end of a Record.
        /// </summary>
        public void resetToIdle() {
            status = eLiveIndicatorStatus.Idle;

            // On the dispatcher thread the event is raised synchronously. Otherwise it is queued
            // there, so handlers always run on the UI thread.
            if ( dispatcher.CheckAccess() ) {
                updateCallback();
            }
            else {
                dispatcher.BeginInvoke(changedCallback);
            }
        }

        /// <summary>Occurs when a property value changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
