/*
 * Turns a 64-bit voice activity bitmap, which may arrive on any thread, into a row of UI items,
 * each lit by one bit. onVoiceActivity masks the bitmap to its top count bits, stores it in the
 * volatile pending field, and posts a callback only when it changed. On the dispatcher thread, the
 * callback compares it with the last applied bitmap and updates each item, which notifies only
 * when its own bit flips. Several posts can collapse into one update because the callback always
 * reads the latest pending value.
 */
using System;
using Cgml;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Globalization;

namespace EngineCommon.ViewModels
{
    public sealed class VoiceActivityStatusVM
    {
        private readonly PropertyChangedEventArgs changedEventArgs;
        private readonly Action vadActivityCallback;

        private readonly System.Windows.Threading.Dispatcher dispatcher;
        public Item[] items { get; }

        private readonly ulong inputMask;
        private volatile nuint vadBitmapPending;
        private nuint vadBitmapGui;
        private VoiceActivityStatusVM(System.Windows.Threading.Dispatcher dispatcher, byte count, bool rtl)
        {
            this.dispatcher = dispatcher;
            if (count < 8 || count > 64) throw new ArgumentOutOfRangeException();
            // count 8 keeps the top 8 bits, 0xFF00000000000000; count 64 keeps all bits.
            inputMask = ulong.MaxValue << (64 - count);
            items = new Item[count];
            for (int i = 0; i < count; i++)
            {
                int ibit = 63 - i;
                Item item = new(1UL << ibit);
                // Item i watches bit 63 - i. Right-to-left cultures store it at index i; otherwise
                // the order is reversed, so bit 63 ends up last.
                int ix = rtl ? i : count - 1 - i;
                items[ix] = item;
            }
            changedEventArgs = new(nameof(Item.active));
            vadActivityCallback = updateVadCallback;
        }
        public VoiceActivityStatusVM(Dispatcher dispatcher, byte count = 64)
            : this(dispatcher, count, System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
        {
        }
        private void updateVadCallback()
        {
            nuint pending = vadBitmapPending;
            if (pending == vadBitmapGui) return;
            vadBitmapGui = pending;
            foreach (var item in items)
                item.update(pending, changedEventArgs);
        }

        public void onVoiceActivity(ulong bitmap)
        {
            bitmap &= inputMask;
            // checked makes the conversion throw OverflowException when the masked value does not
            // fit in nuint.
            nuint nintBitmap = checked((nuint)bitmap);
            if (vadBitmapPending == nintBitmap) return;
            vadBitmapPending = nintBitmap;
            dispatcher.BeginInvoke(vadActivityCallback);
        }

        public void resetToIdle()
        {
            vadBitmapPending = 0;
            // On the dispatcher thread the items are cleared at once instead of after a posted
            // callback.
            if (dispatcher.CheckAccess())
                updateVadCallback();
            else
                dispatcher.BeginInvoke(vadActivityCallback);
        }

        public sealed class Item : INotifyPropertyChanged
        {
            private readonly ulong bit;
            internal Item(ulong bit) { this.bit = bit; }
            public bool active
            {
                get; private set;
            }
            internal void update(ulong bitmap, PropertyChangedEventArgs pcea)
            {
                // The nuint bitmap from updateVadCallback widens to ulong, so bit masks up to bit
                // 63 compare directly.
                bool b = (bitmap & bit) != 0;
                if (b == active) return;
                active = b;
                PropertyChanged?.Invoke(this, pcea);
            }

            public event PropertyChangedEventHandler PropertyChanged;
            public override string ToString() => string.Format("Active = {0}, bit = {1:X16}", active, bit);
        }
    }
}
