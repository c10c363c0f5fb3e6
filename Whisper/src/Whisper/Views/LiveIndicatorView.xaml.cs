/*
 * Draws a live status indicator as a circle whose colour comes from a converter that maps
 * eLiveIndicatorStatus values to an idle brush or one of two blink brushes. When the control's
 * data context is a LiveIndicatorVM, the circle inherits it. Otherwise the circle's data context
 * is set to a private view model that always reports Idle, so it shows the idle brush. The public
 * properties forward size and stroke to the circle, and forward the three brushes to the converter
 * instance stored in the resources under brushConverter.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;
using EngineCommon.ViewModels;

namespace Whisper.Views
{
  public sealed class LiveIndicatorBrushConverter : IValueConverter
  {
    public Brush IdleBrush { get; set; } = Brushes.DarkGray;
    public Brush Blink1Brush { get; set; } = Brushes.GreenYellow;
    public Brush Blink2Brush { get; set; } = Brushes.YellowGreen;

    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Any value that is not a status, including null, falls back to the idle brush, and so does
      // any enum value not listed here.
      if (value is eLiveIndicatorStatus val)
      {
        switch(val)
        {
        case eLiveIndicatorStatus.Blink1: return Blink1Brush;
        case eLiveIndicatorStatus.Blink2: return Blink2Brush;
        default: return IdleBrush;
        }
      }
      return IdleBrush;
    }
    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

  /// <summary>
  /// Interaction logic for LiveIndicatorView.xaml
  /// </summary>
  public partial class LiveIndicatorView : UserControl
  {
    private readonly IdleVM idleViewModel;
    private LiveIndicatorBrushConverter converter => (LiveIndicatorBrushConverter)this.Resources["brushConverter"];

    public LiveIndicatorView()
    {
      InitializeComponent();
      idleViewModel = new IdleVM();
      this.DataContextChanged += control_DataContextChanged;
      onDataContextChanged(this.DataContext);
    }

    private void control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      onDataContextChanged(e.NewValue);
    }

    private void onDataContextChanged(object obj)
    {
      // Clearing the local value lets the circle inherit the LiveIndicatorVM from this control
      // instead of keeping the idle dummy.
      if (obj is LiveIndicatorVM)
        circle.ClearValue(DataContextProperty);
      else
        // provide a dummy that represents the "Idle" state
        circle.DataContext = idleViewModel; 
    }

    /// <summary>
    /// Setting the diameter writes width and height together so the circle stays round; the getter
    /// reports the width only.
    /// </summary>
    public double diameter 
    {
      get => circle.Width;
      set {
        circle.Width = value;
        circle.Height = value;
      }
    }

    public double strokeThickness
    {
      get => circle.StrokeThickness;
      set => circle.StrokeThickness = value;
    }

    public Brush strokeBrush
    {
      get => circle.Stroke;
      set => circle.Stroke = value;
    }

    /// <summary>
    /// These setters change the shared converter instance, so a binding that has already been
    /// evaluated keeps its old brush until it is re-evaluated.
    /// </summary>
    public Brush idle
    {
      get => converter.IdleBrush;
      set => converter.IdleBrush = value;
    }

    public Brush blink1
    {
      get => converter.Blink1Brush;
      set => converter.Blink1Brush = value;
    }

    public Brush blink2
    {
      get => converter.Blink2Brush;
      set => converter.Blink2Brush = value;
    }

    public sealed class IdleVM
    {
      public eLiveIndicatorStatus status => eLiveIndicatorStatus.Idle;
    }
  }
}
