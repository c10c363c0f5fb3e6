/*
 * Internal contracts for reading and resetting GPU preference values, and a disposable live
 * capture session that exposes a Task.
 */
using EngineCommon.Options;
using System.Threading.Tasks;

namespace EngineCommon.ViewModels
{
    internal interface iPrefsReset
    {
        void updateCurrent();
    }
    internal interface iGpuPrefsView
    {
        BackendConfig currentValues();
        void resetValues(in BackendConfig config);
    }
    public interface iLiveCaptureSession : System.IDisposable
    {
        Task task { get; }
    }
}
