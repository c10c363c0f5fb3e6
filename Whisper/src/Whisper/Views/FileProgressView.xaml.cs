/*
 * Shows a one-pixel-high bitmap that the progress view model fills, redrawn when the DataContext
 * changes, when the view is resized, or when the model raises updateRequested. setSource moves the
 * subscription to the new model; render either clears the image or lets the model write into the
 * locked back buffer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Whisper.ViewModels;

namespace Whisper.Views
{
    /// <summary>
    /// Draws the progress bitmap of the FileProgressVM in the DataContext, one pixel per column,
    /// stretched to the height of the view.
    /// </summary>
    public partial class FileProgressView : UserControl
    {
        FileProgressVM? source;
        WriteableBitmap? bitmap;

        public FileProgressView()
        {
            InitializeComponent();
            DataContextChanged += control_dataContextChanged;
            SizeChanged += (sender, e) => render();
        }

        void control_dataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            setSource(e.NewValue as FileProgressVM);
        }

        /// <summary>
        /// Unsubscribing first stops a replaced model from still redrawing this view.
        /// </summary>
        void setSource(FileProgressVM? vm)
        {
            if (source != null)
                source.updateRequested -= render;
            source = vm;
            if (vm != null)
                vm.updateRequested += render;
            render();
        }

        /// <summary>
        /// Called on the UI thread, whenever the engine's progress changes.
        /// </summary>
        void render()
        {
            int width = (int)ActualWidth;
            // A zero width, as before layout, clears the image instead of drawing.
            if (source == null || !source.hasSource || width <= 0)
            {
                image.Source = null;
                return;
            }
            // A resize from 300 to 420 pixels allocates a new 420x1 bitmap, while an unchanged
            // width reuses the old one.
            if (bitmap == null || bitmap.PixelWidth != width)
                bitmap = new WriteableBitmap(width, 1, 96, 96, PixelFormats.Bgr32, null);
            bitmap.Lock();
            try
            {
                source.renderBitmap(bitmap.BackBuffer, width, bitmap.BackBufferStride);
                // Marks the whole row as changed so that Unlock shows the new pixels.
                bitmap.AddDirtyRect(new Int32Rect(0, 0, width, 1));
            }
            finally
            {
                bitmap.Unlock();
            }
            image.Source = bitmap;
        }
    }
}
