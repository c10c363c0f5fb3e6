/*
 * Converts GpuBackend values to short ID strings and back, using the enum's byte value as the
 * index into one shared array, so the array order must follow the enum values.
 */
using System;
using System.Buffers;

namespace Cgml
{
	public static class BackendsExt
	{
		public static string id(this GpuBackend e)
			=> s_ids[(byte)e];
		public static GpuBackend parseId(string id)
		{
			if (string.IsNullOrWhiteSpace(id)) throw new ArgumentNullException();
			int found = ((ReadOnlySpan<string>)s_ids).IndexOf(id);
			if (found >= 0) return (GpuBackend)checked((byte)found);
			throw new FormatException("Unable to parse backend ID string \""+id+"\"");
		}
		private static readonly string[] s_ids = ["12", "11", "vk"];
	}
}
