/*
 * Shows voice activity status only while its DataContext is a VoiceActivityStatusVM and collapses
 * itself otherwise. It also lets callers switch the items template between named resource
 * variants.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WinWPF = System.Windows.Input;
using EngineCommon.ViewModels;
using static System.Windows.Media.Brushes;
using System.Windows.Media.Animation;

namespace Whisper.Views
{
    public partial class VoiceActivityStatusView : UserControl
    {
        public enum eItemStyle : byte
		{
			Default = 0,
			Compact = 1
		}

        public VoiceActivityStatusView()
        {
            InitializeComponent();
            DataContextChanged += control_DataContextChanged;
            // Handles a DataContext already present at construction, before any change event
            // fires.
            collapseUnused(DataContext);
            // Must come after InitializeComponent, since the setter uses itemsControl and the
            // control's resources.
            itemStyle = eItemStyle.Default;
        }

        void control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) => collapseUnused(e.NewValue);

        void collapseUnused(Object dataContext)
		{
			bool visible = dataContext is VoiceActivityStatusVM;
			Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
		}


		eItemStyle m_itemStyle;

        public eItemStyle itemStyle
        {
            get => m_itemStyle;
            set
            {
				// The resource key is built from the enum name, so Compact gives
				// itemTemplateCompact, and only this control's own Resources dictionary is
				// searched.
				string resourceId = string.Format("itemTemplate{0}", value);
				itemsControl.ItemTemplate = (DataTemplate)this.Resources[resourceId];
                m_itemStyle = value;
            }
        }
    }
}
