/*
 * Runs a callback when one named property changes on whatever view model is the element's data
 * context. The constructor hooks DataContextChanged and attaches to the current context at once,
 * and each later swap moves the PropertyChanged subscription from the old view model to the new
 * one.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace EngineCommon
{
    public sealed class PropertyListener<T> where T : class, INotifyPropertyChanged
    {
        readonly string propertyName;
        T? viewModel;
        readonly Action<T> propertyChanged;

        public PropertyListener(FrameworkElement element, string propertyName, Action<T> propertyChanged)
        {
            this.propertyName = propertyName;
            this.propertyChanged = propertyChanged;
            element.DataContextChanged += element_DataContextChanged;
            updateDataContext(element.DataContext as T);
        }

        private void
        element_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            updateDataContext(e.NewValue as T);
        }

        private void
        updateDataContext(T? vm)
        {
            // Returning on the same instance stops a second subscription; a context that is not a
            // T counts as null and only detaches.
            if(vm == viewModel) return;
            if(viewModel != null)
                viewModel.PropertyChanged -= onPropertyChanged;
            viewModel = vm;
            if(vm != null)
                vm.PropertyChanged += onPropertyChanged;
        }

        private void
        onPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            string? prop = e.PropertyName;
            // A null or empty name means every property changed, so it also fires the callback.
            if(!string.IsNullOrEmpty(prop) && prop != propertyName)
                return;
            if(viewModel == default(T))
                return;
            propertyChanged(viewModel);
        }
    }
}
