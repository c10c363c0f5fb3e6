/*
 * Code-behind for a panel whose buttons act on the owner of a LiveSegmentPrefsVM set as
 * DataContext: clearing it, copying its final text to the clipboard, or saving that text to a
 * file. Copy and save both go through finalText, which shows a notice and returns null when there
 * is nothing to use, so both handlers stop early.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Whisper.ViewModels;

namespace Whisper.Views;

public partial class LiveSegmentPrefsView : UserControl
{
    /// <summary>
    /// Null when DataContext is unset or of another type; the null-conditional calls below then do
    /// nothing.
    /// </summary>
    LiveSegmentPrefsVM? viewModel => DataContext as LiveSegmentPrefsVM;

    public LiveSegmentPrefsView()
    {
        InitializeComponent();
    }

    void clear_Click(object sender, RoutedEventArgs e)
    {
        viewModel?.owner?.clear();
    }

    string? finalText(Window window)
    {
        var text = viewModel?.owner?.collectFinalText();

        // A null and an empty string both count as no text.
        if (string.IsNullOrEmpty(text))
        {
            MessageBox.Show(window, "Please run a capture and transcribe some text", "No text available",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return null;
        }

        return text;
    }

    void copy_Click(object sender, RoutedEventArgs e)
    {
        var window = Window.GetWindow(this);
        var text = finalText(window);
        if (text == null) return;

        Clipboard.SetText(text);
    }

    void save_Click(object sender, RoutedEventArgs e)
    {
        var window = Window.GetWindow(this);
        var text = finalText(window);
        if (text == null) return;

        var dlg = new SaveFileDialog
        {
            Title = "Select destination file",
            Filter = "Text files (*.txt)|*.txt",
            OverwritePrompt = true
        };

        // ShowDialog returns bool?, so only an explicit true goes on; cancelling gives false or
        // null.
        if (dlg.ShowDialog(window) != true) return;

        try
        {
            // Passing true makes the encoding write a UTF-8 byte order mark at the start of the
            // file.
            var enc = new UTF8Encoding(true);
            File.WriteAllText(dlg.FileName, text, encoding: enc);
        }
        catch (Exception ex)
        {
            var msg = $"Unable to save the text\n{ex.Message}";
            MessageBox.Show(window, msg, "Save unsuccessful", 
                MessageBoxButton.OK, MessageBoxImage.Warning);
            // Returning here keeps the success message from showing after a failed write.
            return;
        }
        var msg2 = $"Saved the text file:\n{dlg.FileName}";
        MessageBox.Show(window,  msg2, "Saved successfully", 
            MessageBoxButton.OK, MessageBoxImage.Information);
    }

    public bool showClearButton
    {
        // The getter reads the live visibility, so Hidden also reads as false; the setter
        // collapses rather than hides, so the buttons take no space.
        get => rightButtons.Visibility == Visibility.Visible;
        set => rightButtons.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }
}
