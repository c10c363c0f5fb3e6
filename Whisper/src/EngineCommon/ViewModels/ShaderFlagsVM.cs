/*
 * Exposes a flags word to the UI, with bit 0 shown as blas4sm62. The flags are enabled only on
 * Direct3D12, and, once a shader model is known, only when its packed value is at least 100.
 * setBackend and setShaderModel recompute enabled. enable refreshes every binding only when
 * enabled changes and reports whether it did, so reset can refresh when it did not.
 */
using Cgml;

namespace EngineCommon.ViewModels
{
    public sealed class ShaderFlagsVM : PropertyChangedBase
    {
        private readonly iPrefsReset prefsReset;
        private GpuBackend backend;
        private ShaderModel shaderModel;

        internal ShaderFlagsVM(iPrefsReset prefsReset)
        {
            this.prefsReset = prefsReset;
        }

        internal void setBackend(GpuBackend backend)
        {
            this.backend = backend;
            enable();
        }
        internal void setDisabled()
        {
            enabled = false;
            Refresh();
        }
        internal void setShaderModel(ShaderModel shaderModel)
        {
            this.shaderModel = shaderModel;
            enable();
        }
        private bool enable()
        {
            bool ok = backend == GpuBackend.Direct3D12;
            // A default shader model means none is known yet, so only the backend decides.
            if (default != shaderModel)
                ok = ok && shaderModel.packed >= 100;
            if (ok == enabled) return false;
            enabled = ok;
            Refresh();
            return true;
        }

        internal void reset(ushort flags)
        {
            this.flags = flags;
            // If no other bindings (backend / shader model) Refresh()ed, refresh now.
            if (!enable()) Refresh();
        }

        // Control-visible state

        public bool enabled { get; private set; }
        internal ushort flags { get; private set; }

        public bool blas4sm62
        {
            // Reads false while disabled, though the bit itself stays in flags.
            get => enabled && 0 != (flags & 1);
            set
            {
                if (value)
                    flags = (ushort)(flags | 1);
                else
                    flags = (ushort)(flags & 0xFFFE);
                prefsReset.updateCurrent();
            }
        }
    }
}
