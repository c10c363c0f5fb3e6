/*
 * Extension helpers for the UI and XML reading: observing faults of fire-and-forget tasks, showing
 * a warning dialog, and moving an XmlReader to a named direct child.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

namespace CrashUploader;

internal static class MiscUtils
{
	public static void forget(this Task task)
	{
		// Reading Exception marks the fault as observed, so a failed task is not reported as an
		// unobserved task exception.
		task.ContinueWith(t => { var x = t.Exception; },
			TaskContinuationOptions.OnlyOnFaulted);
	}

	public static void showError(this Window window, Exception ex, string what)
	{
		what = what + "\n" + ex.Message.Trim();
		MessageBox.Show(window, what, "Operation failed", MessageBoxButton.OK,
			MessageBoxImage.Warning);
	}

	/// <summary>
	/// Starting on an element, searches only its direct children; returns true positioned on the
	/// match, or false at the parent's end element or the end of input.
	/// </summary>
	public static bool findChild(this XmlReader reader, string name)
	{
		// An empty element has no children and no end tag, so the reader is left where it is.
		if(reader.IsEmptyElement)
			return false;

		int d = reader.Depth;
		if(!reader.Read())
			return false;

		while(true)
		{
			var nt = reader.NodeType;
			if(nt == XmlNodeType.Element)
			{
				if(reader.Depth == d + 1)
				{
					if(reader.Name == name)
						return true;
					else
					{
						// Skip already moves past the whole subtree to the next node, so continue
						// avoids a Read that would skip a sibling.
						reader.Skip();
						continue;
					}
				}
			}
			else if(nt == XmlNodeType.EndElement && reader.Depth == d)
				break;
			if(!reader.Read())
				break;
		}
		return false;
	}
}
