/*
 * Keeps a list's scroll viewer at the bottom as items are added, but only if it was already there.
 * setupView must run first. It finds the enclosing ItemsControl and registers a handler in a weak
 * table, so an entry disappears once its control is collected. addingItem passes the call to every
 * registered handler. Each handler acts only when its control's DataContext is the given view
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace EngineCommon.Views
{
	using System.Windows;

	public static class SegmentAutoScroll
	{
		private static readonly ConditionalWeakTable<ItemsControl, Impl> weakTable = new ConditionalWeakTable<ItemsControl, Impl>();

		private static readonly Action inaction = () => { };

		private sealed class Impl
		{
			private readonly ScrollViewer scroll;
			private readonly ItemsControl owner;
			private readonly Dispatcher dispatcher;

			private bool m_adding;

			public Impl(ScrollViewer scroll, ItemsControl owner, Dispatcher dispatcher)
			{
				this.scroll = scroll;
				this.owner = owner;
				this.dispatcher = dispatcher;
			}

			public async void addingItem(object vm)
			{
				if (owner.DataContext != vm)
					return;

				// Ignores calls made while an earlier one is still awaiting, so a burst of
				// additions scrolls only once.
				if (m_adding)
					return;

				m_adding = true;

				try
				{
					// The position is sampled before the new item is laid out. Awaiting a
					// Background-priority no-op lets pending higher-priority layout finish, so
					// ScrollToBottom sees the grown extent.
					bool bottom = atTheBottom(scroll);
					await dispatcher.InvokeAsync(inaction, DispatcherPriority.Background);

					// should we auto-scroll down
					if (bottom)
					{
						scroll.ScrollToBottom();
					}
				}
				finally
				{
					m_adding = false;
				}
			}
		}

		public static void addingItem(object vm)
		{
			foreach (var pair in weakTable.list())
			{
				pair.Value.addingItem(vm);
			}
		}

		public static void setupView(ScrollViewer scrollViewer, Dispatcher dispatcher)
		{
			// check that we're in an item control
			ItemsControl item = visualParents(scrollViewer).OfType<ItemsControl>().FirstOrDefault();
			if (item == null)
				throw new ArgumentException("Expected a scroll viewer inside an ItemsControl");

			// hook up the auto-scroll
			Impl impl = new Impl(scrollViewer, item, dispatcher);
			// If the same control is set up twice, TryAdd keeps the first handler.
			weakTable.TryAdd(item, impl);
		}

		private static bool atTheBottom(ScrollViewer scroll)
		{
			if (scroll.ExtentHeight <= scroll.ViewportHeight)
				return true;

			// The half-pixel tolerance absorbs fractional offsets near the end.
			return Math.Abs(scroll.VerticalOffset - scroll.ScrollableHeight) < 0.5;
		}

		private static IEnumerable<DependencyObject> visualParents(DependencyObject obj)
		{
			while(true) {
				obj = VisualTreeHelper.GetParent(obj);
				if (obj == null)
					break;
				yield return obj;
			}
		}
	}
}
