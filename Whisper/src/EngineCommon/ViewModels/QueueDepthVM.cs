/*
 * Backs a numeric queue depth control whose allowed range depends on the GPU backend. desired
 * holds the user's value, and display holds what the control shows, clamped to the range.
 * Switching backends therefore restores the desired value whenever it fits. While updating is set,
 * values written back by the control through display's setter do not replace desired. canInc and
 * canDec follow display against the range and notify only when they change.
 */
using Cgml;

namespace EngineCommon.ViewModels
{
    public sealed class QueueDepthVM : PropertyChangedBase
    {
        private readonly iPrefsReset prefsReset;
        private GpuBackend backend = GpuBackend.Direct3D12;
        internal int desired { get; private set; } = defaultQueueLength;
        public bool enabled { get; private set; } = true;

        public bool canInc { get; private set; } = true;
        public bool canDec { get; private set; } = true;

        readonly struct Range
        {
            public readonly int minimum, maximum;
            public Range(int minimum, int maximum)
            {
                this.minimum = minimum; this.maximum = maximum;
            }
            public int clamp(int i) { return Net4Compat.clamp(i, minimum, maximum); }
        }

        private const int defaultQueueLength = 64;
        private bool updating;

        private readonly Range[] backendRanges;
        private Range currentRange;

        private int m_display = defaultQueueLength;

        private readonly System.ComponentModel.PropertyChangedEventArgs
            pceaVal = new(nameof(display)),
            pceaInc = new(nameof(canInc)), pceaDec = new(nameof(canDec));

        internal QueueDepthVM(iPrefsReset prefsReset)
        {
            this.prefsReset = prefsReset;

            // Indexed by the backend's byte value; every lookup of currentRange goes through this
            // array.
            backendRanges = new Range[3];
            // Direct3D12 allows 2 to 64; Direct3D11 and Vulkan share one range of 1 to 128.
            backendRanges[(byte)GpuBackend.Direct3D12] = new(2, defaultQueueLength);
            backendRanges[(byte)GpuBackend.Direct3D11] =
                backendRanges[(byte)GpuBackend.Vulkan] = new(1, 128);
            currentRange = backendRanges[(byte)backend];
        }

        // Internal bookkeeping; clobbers the Gui's control state

        internal void setBackend(GpuBackend backend)
        {
            updating = true;
            try
            {
                this.backend = backend;
                currentRange = backendRanges[(byte)backend];
                // With desired 100 on Vulkan the control shows 100. Switching to Direct3D12 shows
                // 64 while desired stays 100, so switching back shows 100 again.
                this.m_display = currentRange.clamp(desired);
                enabled = true;
                updateIncDec();
                // Refresh notifies every property, and updating keeps the control's echo of the
                // clamped value out of desired.
                Refresh();
            }
            finally
            {
                updating = false;
            }
        }
        internal void setDisabled()
        {
            enabled = false;
            this.NotifyOfPropertyChange(nameof(enabled));
        }
        internal void reset(int desired = defaultQueueLength)
        {
            // Zero is treated as unset and becomes 64.
            if (desired == 0) desired = defaultQueueLength;
            this.desired = desired;
            this.currentRange = backendRanges[(byte)backend];
            this.m_display = currentRange.clamp(desired);
            updateIncDec();
            // updating only wraps the notification, so the control writing back the clamped
            // display leaves desired as given.
            updating = true;
            try
            {
                NotifyOfPropertyChange(nameof(display));
            }
            finally
            {
                updating = false;
            }
        }

        // Gui control support

        public int display
        {
            get => m_display;
            set
            {
                m_display = value;
                if (!updating)
                    desired = value;
                updateIncDec();
                // Runs on every write, including the guarded ones during setBackend and reset.
                prefsReset.updateCurrent();
            }
        }

        public int minimum => currentRange.minimum;
        public int maximum => currentRange.maximum;

        internal void onLostFocus()
        {
            if (!enabled) return;
            // A typed value outside the range is corrected on focus loss: 200 on Vulkan becomes
            // 128 and is stored as desired too.
            var modified = currentRange.clamp(m_display);
            if (modified == this.display) return;
            m_display = modified;
            desired = modified;
            this.Notify(pceaVal);
            updateIncDec();
        }

        /// <summary>
        /// Each flag raises its notification only when its value flips.
        /// </summary>
        private void updateIncDec()
        {
            bool b = m_display < maximum;
            if (b != canInc)
            {
                canInc = b;
                this.Notify(pceaInc);
            }
            b = m_display > minimum;
            if (b != canDec)
            {
                canDec = b;
                this.Notify(pceaDec);
            }
        }
    }
}
