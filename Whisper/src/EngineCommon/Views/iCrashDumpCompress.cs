using System.Threading.Tasks;

namespace EngineCommon.Views;
/// <summary>
/// A flag for synchronous completion alongside the task to await otherwise.
/// </summary>
public interface iCrashDumpCompress
{
    bool completedSynchronously { get; }
    Task pendingTask { get; }
}
