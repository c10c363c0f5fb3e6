/*
 * A WPF window that edits transcription options through a `TranscribeOptionsVM` created by
 * `showDialog`. The window is shown with `Show`, so `showDialog` returns at once and the caller
 * controls it through `iOptionsWindow`. Window events restore and save its position and tell the
 * view model to close. OK, `saveCurrent` and `Dispose` each call `close` with a flag and then
 * close the window; Cancel does the same.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EngineCommon.Views;
using Whisper.ViewModels;

namespace Whisper.Views;

public partial class TranscribeOptionsPopup : WindowBase, iOptionsWindow
{
    public TranscribeOptionsPopup()
    {
        InitializeComponent();
    }

    TranscribeOptionsPopup(TranscribeOptionsVM vm, Window owner) : this() 
    {
        DataContext = vm;

        Owner = owner;
        
        // `Closed` calls `close(false)`, so it also runs after OK has already called `close(true)`
        // and then `Close`.
        Closed += popup_Closed;
        Closing += popup_Closing;
        SourceInitialized += popup_SourceInitialized;
        Deactivated += popup_Deactivated;
    }

    void popup_SourceInitialized(object? sender, EventArgs e)
    {
        var position = (DataContext as TranscribeOptionsVM)?.loadWindowPosition();
        position?.apply(this);
    }

    void popup_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        WindowPosition positionToSave = new(this);
        (DataContext as TranscribeOptionsVM)?.saveWindowPosition(positionToSave);
    }

    void popup_Closed(object? sender, EventArgs e)
    {
        (DataContext as TranscribeOptionsVM)?.close(false);
    }

    void popup_Deactivated(object? sender, EventArgs e)
    {
        // Pushes any pending TextBox edit into the view model when the window loses activation.
        // Without this, `changedMade` or `currentOptions` queried from elsewhere could miss it,
        // assuming the binding updates on focus loss.
        var fe = Keyboard.FocusedElement as TextBox;
        if (fe is null) return;
        fe.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
    }

    public static iOptionsWindow showDialog(Window? ownerWindow, Microsoft.Win32.RegistryKey? appKey, iOptionsOwner owner)
    {
        var instance = new TranscribeOptionsPopup(new TranscribeOptionsVM(appKey, owner), ownerWindow!);
        instance.ShowActivated = true;
        instance.Show();
        return instance;
    }

    TranscribeOptionsVM viewModel => (TranscribeOptionsVM)DataContext;

    void ok_Click(object sender, RoutedEventArgs e)
    {
        try 
        {
            // If `close(true)` throws, `Close` is skipped and the window stays open behind the
            // message box.
            viewModel.close(true);
            this.Close();
        }
        catch (Exception exc)
        {
            string msg = exc.Message.Trim();
            msg = "Unable to save the preferences" + "\n" + msg;
            MessageBox.Show(this.Owner, msg, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }

    void cancel_Click(object sender, RoutedEventArgs e)
    {
        viewModel.close(false);
        this.Close();
    }

    void reset_Click(object sender, RoutedEventArgs e)
    {
        viewModel.reset();
    }

    OptionsModel iOptionsWindow.currentOptions => viewModel.currentOptions();

    bool iOptionsWindow.changedMade => viewModel.changedMade();
    
    void iOptionsWindow.saveCurrent()
    {
        viewModel.close(true);
        this.Close();
    }

    void iOptionsWindow.bringToFront()
    {
        this.Activate();
    }

    void IDisposable.Dispose()
    {
        viewModel.close(false);
        this.Close();
    }

    void resetWordFilters_click(object sender, RoutedEventArgs ev)
    {
        viewModel.wordFiltersVM.reset();
    }
}
