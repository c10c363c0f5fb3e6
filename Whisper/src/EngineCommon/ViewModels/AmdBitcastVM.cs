/*
 * Keeps the AMD FP16 bitcast choice for a bound list: the enum's reflected items while enabled,
 * and a lone placeholder string while disabled. The owner switches it with setEnabled and sets it
 * with reset, and the user's picks flow back into desiredValue.
 */
using System.Linq;

namespace EngineCommon.ViewModels {
using Options;
public sealed class AmdBitcastVM: PropertyChangedBase {
	readonly string notApplicable;
	readonly object[] disabledItems;
	readonly EnumItem<AmdFp16Bitcast>[] enabledItems;
	readonly iPrefsReset prefsReset;
	/// <summary>
	/// 0 when idle, 1 while the item list is swapped, and 2 while the new selection is announced.
	/// The selectedItem setter drops incoming values unless this is 0.
	/// </summary>
	byte updating;

	public object[] items => enabled ? enabledItems : disabledItems;
	public bool enabled { get; private set; }

	public object selectedItem {
		get => currentItem();
		set {
			if( updating==0 && enabled && value is EnumItem<AmdFp16Bitcast> item )
				desiredValue = item.value;
			prefsReset.updateCurrent();
		}
	}

	object? currentItem() {
		if( 1==updating )
			return null;
		if( !enabled )
			return notApplicable;
		// Throws unless desiredValue is one of the reflected values.
		return enabledItems.First(i => i.value==desiredValue);
	}

	internal AmdFp16Bitcast desiredValue { get; private set; }

	internal void setEnabled(bool enabled) {
		if( this.enabled==enabled )
			return;
		updating = 1;
		try {
			this.enabled = enabled;
			Refresh();
			updating = 2;
			NotifyOfPropertyChange(nameof(selectedItem));
		} finally {
			updating = 0;
		}
	}

	internal void reset(AmdFp16Bitcast desiredValue = AmdFp16Bitcast.Auto) {
		this.desiredValue = desiredValue;
		NotifyOfPropertyChange(nameof(selectedItem));
	}

	internal AmdBitcastVM(iPrefsReset prefsReset) {
		this.prefsReset = prefsReset;
		enabledItems = EnumItem<AmdFp16Bitcast>.reflect();
		notApplicable = "Not applicable";
		disabledItems = [notApplicable];
	}
}
}
