using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using TranscribeFile.ViewModels;
using TranscribeFile.Views;

using EngineCommon;
using EngineCommon.ViewModels;
using EngineCommon.Views;

using Voxtral;

using Whisper;
using Whisper.Views;
using Whisper.ViewModels;

namespace TranscribeFile;

public partial class MainWindow: WindowBase
{
public MainWindow()
    {
    InitializeComponent();
    Startup.setEvaluationTitle(this);
    }
// =======================================================================================

private bool rootLoaded;    // Has contentRoot_Loaded() been started?

private async void contentRoot_Loaded(object sender, RoutedEventArgs e)
    {
    // Loaded can fire more than once, for example when the element is re-attached to the visual
    // tree; this guard ensures only one workflow ever starts.
    if (rootLoaded) return;
    rootLoaded  = true;
    Task mainWizzard;                // the overall workflow task
    try     {
            var viewModel   = new MainWindowVM(this);
            // Creating the task is kept inside the first try so a failure in constructing the view
            // model closes the window with an initialisation message instead of reaching the
            // await.
            mainWizzard     = wizzardMain(viewModel);
            }
    catch (Exception xx)
            {
            var msg = "Unable to initialise the application.\n" + xx.Message;
            MessageBox.Show(this, msg, "Operation failed",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
            Close();
            return;
            }

    // Cancellation is the normal way the workflow ends once the window is closing, so it closes
    // silently without a message box.
    try     { await mainWizzard; }
    catch (TaskCanceledException) { Close(); }
    catch (Exception xx)    {
                            MessageBox.Show(this, xx.Message, "Operation failed",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                            Close();
                            }
    }

/// <summary> The main workflow for this application </summary>
private async Task wizzardMain(MainWindowVM viewModel)
    {
    // The view model is disposed when the workflow ends, however it ends.
    using var _ = viewModel;

    // === Initialise this session
    bool loadLastModel  = true;
    TranscribeEngine? engine = null;
    bool allowSkip      = true;
    try
        {
        // Any outstanding CrashDump is handled before the workflow starts.
        await compressCrashDumps(viewModel);

        // The workflow only leaves this loop by an exception, typically cancellation when the
        // window closes.
        while (true)
            {
            engine          = await loadModel(viewModel, loadLastModel);
            while (true)
                {
                EngineFileOptions? fileOptions = null;
                if      (engine.isVoxtral)
                        fileOptions     = await transcribeTestVoxtral(viewModel, engine, allowSkip);
                else if (engine.isWhisper)
                        fileOptions     = await transcribeTestWhisper(viewModel, engine, allowSkip);
                else    throw new NotSupportedException();
                // A null result means the user rejected this model, so it is disposed and the
                // model menu is shown instead of reloading the last model.
                if (fileOptions == null) break;

                await transcribeForReal(viewModel, engine, fileOptions);
                // The test step may be skipped only before the first real transcription;
                // afterwards the user always sees the test view again.
                allowSkip       = false;
                }
            engine.Dispose();
            engine          = null;
            loadLastModel   = false;
            }
        }
    finally
        {
        // Covers exceptions thrown while an engine is loaded; the normal path already disposed it
        // and set it to null.
        engine?.Dispose();
        }
    }

/// <summary> Compress any outstanding CrashDumpfiles before starting and after
/// finishing. These are intended for onward transmission to a developer. </summary>
private Task compressCrashDumps(MainWindowVM owner)
    {
    var view            = new CrashDumpCompressView();
    // Nothing to compress, so no view is shown and the workflow continues at once.
    if (view.completedSynchronously) return Task.CompletedTask;

    contentRoot.Child   = view;
    return view.pendingTask;
    }

/// <summary> Display either the choice of models, or the intermediate view
/// while the last model is loading. </summary>
private async Task<TranscribeEngine> loadModel(MainWindowVM owner, bool loadLastModel)
    {
    using var vm        = new ModelConfigVM(this, owner.registryKey, forEngine:false);
    // === Load the model
    if (loadLastModel && vm.hasLastModel)
        {// User has previously loaded a model, and they may like to do so again
        var view            = new LoadLastModelView { DataContext=vm };
        view.setMessage($"Loading {vm.lastModelName}…");
        contentRoot.Child   = view;

        // Any failure loading the last model is swallowed so the user can pick another model from
        // the menu.
        try { return await vm.loadLastModel(); }
        catch { }   // after failed attempt, show the menu
        }

    var modelConfigView = new ModelConfigView { DataContext=vm };
    contentRoot.Child   = modelConfigView;
    return await vm.task;
    }

/// <summary> Set the window to be large and resizable, to allow the user
/// to configure this engine. Disposing the returned backup restores the previous state. </summary>
private WindowStateBackup setupLargeWindow()
    {
    var backup          = new WindowStateBackup(this);
    ResizeMode          = ResizeMode.CanResize;
    SizeToContent       = SizeToContent.Manual;
    MinWidth            = 832;
    MinHeight           = 450;
    Width               = 832;
    Height              = 480;
    return backup;
    }

private async Task<EngineFileOptions?> transcribeTestVoxtral(MainWindowVM owner, TranscribeEngine engine, bool allowSkip)
    {
    using var vm        = new VoxtralTestVM(owner, engine);

    // =================== Test the model with a sample file until the user approves it ===================
    if (allowSkip && vm.skipThisStep)
        {
        VoxtralFileOptions  optVoxtral  = vm.makeFileOptions();
        return              (EngineFileOptions)optVoxtral;
        }

    var view            = new VoxtralTestView { DataContext=vm };
    contentRoot.Child   = view;
    // Disposing the backup on return restores the window to its previous size and resize mode.
    using var _         = setupLargeWindow();

    return await vm.task;
    }

private async Task<EngineFileOptions?> transcribeTestWhisper(MainWindowVM owner, TranscribeEngine engine, bool allowSkip)
    {
    using var vm        = new TranscribeTestVM(owner, engine);

    // =================== Test the model with a sample file until the user approves it ===================
    if (allowSkip && vm.skipThisStep && vm.selectedLanguage != null)
        {
        var optFile         = FileOptionsModel.load(owner.registryKey);
        InputFileOptions    optWhisper  = vm.makeFileOptions(optFile, isTest:false);
        return              (EngineFileOptions)optWhisper;
        }

    var view            = new TranscribeTestView { DataContext=vm };
    contentRoot.Child   = view;
    using var _         = setupLargeWindow();

    return await vm.task;
    }

/// <summary> This has to be the core of the application, everything else is a shell. </summary>
private async Task<bool> transcribeForReal(MainWindowVM owner, /*borrow*/TranscribeEngine transcribe, EngineFileOptions fileOptions)
    {
    using var vm        = new TranscribeVM(owner, transcribe, fileOptions);

    var view            = new TranscribeView { DataContext = vm };
    contentRoot.Child   = view;
    using var _         = setupLargeWindow();
    return await vm.task;
    }
// =======================================================================================

private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
    // Returning true keeps the window open, either because the current view refused or because
    // shutdown is postponed until work stops.
    e.Cancel            = shouldCancelClose();
    }

private void window_Closed(object sender, EventArgs e)
    {
    // Cancels outstanding pending work once the window has really closed, which ends the workflow
    // through TaskCanceledException.
    PendingTask.cancel();
    }

private bool pendingShutdown;
private bool shouldCancelClose()
    {
    // A second close request during a postponed shutdown is refused; waitForShutdown closes the
    // window itself when the task finishes.
    if (pendingShutdown) return true;     // It is already being done!
    if (contentRoot.Child is not FrameworkElement element) return false;
    if (element.DataContext is not iCancelWindowClose closer) return false;

    var response    = closer.requestClose();
    switch (response.response)
        {
        case eWindowCloseResponse.Proceed:  return false;
        case eWindowCloseResponse.Cancel:   return true;
        case eWindowCloseResponse.Postpone: pendingShutdown = true;
                                            // Runs without being awaited; it calls Close again
                                            // after the task finishes, and that second request
                                            // passes because pendingShutdown is cleared first.
                                            waitForShutdown(response.task!);
                                            return true;
        default:    throw new ApplicationException();
        }
    }

private async void waitForShutdown(Task task)
    {
    showCancellationView(null);
    // Failures in the task being waited for are ignored so the window still closes.
    await TranscribeFileUtils.ignoreFails(task);
    pendingShutdown = false;
    Close();
    }

internal bool showCancellationView(object? dataContext)
    {
    // Returns false when the cancellation view is already shown, leaving its data context as it
    // is.
    if (contentRoot.Child is CancellationView) return false;

    contentRoot.Child   = new CancellationView() { DataContext=dataContext };
    ResizeMode          = ResizeMode.CanMinimize;
    SizeToContent       = SizeToContent.WidthAndHeight;

    // Clears the minimums set by setupLargeWindow so the window can shrink to fit this smaller
    // view.
    ClearValue(FrameworkElement.MinWidthProperty);
    ClearValue(FrameworkElement.MinHeightProperty);
    return true;
    }
}
