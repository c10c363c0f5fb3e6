/*
 * Lets the user pick a shader model from the items the current backend offers. desiredValue
 * remembers the choice, and the shown item is derived from it each time: the exact match,
 * otherwise the last listed model below it, otherwise the first item. A single item is always
 * shown, and the control is disabled. The setter stores the choice, raises selectionChanged and
 * calls updateCurrent, except while updateAvailable runs.
 */
using System;
using System.Linq;
using Cgml;

namespace EngineCommon.ViewModels
{
    public sealed class ShaderModelVM : PropertyChangedBase
    {
        private readonly iPrefsReset prefsReset;
        // While the available items are being replaced, the setter of selectedItem ignores
        // the changes coming from the Gui, so they aren't taken for a new user selection.
        private byte updating;

        internal ShaderModelVM(iPrefsReset prefsReset)
        {
            this.prefsReset = prefsReset;
        }

        public ShaderModelItem[] items { get; private set; }
        public bool enabled { get; private set; }

        public ShaderModelItem selectedItem
        {
            get => currentItem();
            set
            {
                if (0 != updating) return;
                if (value == null) return;

                desiredValue = value.value;
                selectionChanged?.Invoke(value.value);
                prefsReset.updateCurrent();
            }
        }

        private ShaderModelItem currentItem()
        {
            if (items == null || items.Length == 0) return null;
            // During the first phase of updateAvailable the control gets null, so it shows no
            // stale selection while the items are swapped.
            if (1 == updating) return null;
            if (1 == items.Length) return items[0];

            // https://learn.microsoft.com/en-us/windows/win32/direct3dhlsl/hlsl-shader-model-6-downlevel-compilation
            var selected = items.FirstOrDefault(i => i.value == desiredValue);
            if (selected != null) return selected;

            // With items listed as 6.0, 6.2, 6.5 and a desired 6.4, this picks 6.2.
            selected = items.LastOrDefault(i => i.value < desiredValue);
            if (selected != null) return selected;

            // Reached when the desired value is below every item.
            return items[0];
        }

        internal ShaderModel desiredValue { get; private set; }

        internal void updateAvailable(ShaderModelItem[] items)
        {
            updating = 1;
            try
            {
                this.items = items;
                this.enabled = items != null && items.Length > 1;
                Refresh();
                updating = 2;
                // In phase 2 the getter returns the real item again, and the setter still ignores
                // the control echoing it back.
                NotifyOfPropertyChange(nameof(selectedItem));
            }
            finally
            {
                updating = 0;
            }
        }
        internal void reset(ShaderModel desiredValue = default)
        {
            this.desiredValue = desiredValue;
            NotifyOfPropertyChange(nameof(selectedItem));
        }
        internal event Action<ShaderModel> selectionChanged;

        internal bool bitcastSupported()
        {
            var selected = this.currentItem();

            byte? packed = selected?.value.packed;
            if (!packed.HasValue) return false;
            // A selected model with packed value 0 falls back to the highest packed value among
            // all items.
            if (packed != 0)
                return packed >= 98;
            return items.Max(i => i.value.packed) >= 98;
        }
    }
}
