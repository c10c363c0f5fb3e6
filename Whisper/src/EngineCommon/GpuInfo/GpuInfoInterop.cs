/*
 * Describes a GPU as a vendor, a device id and a model record with architecture, flags, core-count
 * range and VRAM range. The builders narrow int core counts and gigabyte sizes to ushort with
 * checked casts, so out-of-range inputs throw OverflowException instead of wrapping.
 */
using System;

namespace EngineCommon.GpuInfo
{
	public readonly struct GpuInformation
	{
		public readonly Cgml.eGpuVendor vendor;
		public readonly ushort device;
		public readonly GpuModelInfo info;
		public GpuInformation(Cgml.eGpuVendor vendor, ushort device, GpuModelInfo info)
		{
			this.vendor = vendor;
			this.device = device;
			this.info = info;
		}
	}
	
	public readonly struct GpuModelInfo
	{
		#region -- builders --
		public static GpuModelInfo single(byte arch, GpuInfoFlags flags, int cores32, float gb)
		{
			// Shared-memory GPUs store zero VRAM; otherwise min and max hold the same scaled
			// value, e.g. 8 GB gives 32.
			ushort scaled = (flags & GpuInfoFlags.SharedMemory) != 0 ? (ushort)0 : scaleGb(gb);
			ushort cores = checked((ushort)cores32);
			return new GpuModelInfo(arch, flags, cores, cores, scaled, scaled);
		}
		private static ushort scaleGb(float gb)
		{
			// VRAM is kept in quarter-gigabyte steps: 6.1 GB scales to 24.4 and rounds to 24.
			return checked((ushort)Math.Round(gb * 4.0)); // 4 = 1024/256
		}
		public static GpuModelInfo range(byte arch, GpuInfoFlags flags, int min32, int max32,float minGb, float maxGb)
		{
			ushort min = checked((ushort)min32);
			ushort max = checked((ushort)max32);
			ushort bmin = scaleGb(minGb);
			ushort bmax = scaleGb(maxGb);
			return new GpuModelInfo(arch, flags, min, max, bmin, bmax);
		}
		public static GpuModelInfo range(byte arch, GpuInfoFlags flags, ushort coresMin, ushort coresMax, ushort vramMin, ushort vramMax)
		{
			return new GpuModelInfo(arch, flags, coresMin, coresMax, vramMin, vramMax);
		}
		#endregion

		public readonly byte architecture;
		public readonly GpuInfoFlags flags;
		public readonly ushort coresMin;
		public readonly ushort coresMax;
		public readonly ushort vramMin;
		public readonly ushort vramMax;
		
		private GpuModelInfo(byte arch, GpuInfoFlags flags, ushort coresMin, ushort coresMax, ushort vramMin, ushort vramMax)
		{
			this.architecture = arch;
			this.flags = flags;
			this.coresMin = coresMin;
			this.coresMax = coresMax;
			this.vramMin = vramMin;
			this.vramMax = vramMax;
		}

		/// <summary>
		/// A zero architecture marks an empty record, so a default-initialized value tests false.
		/// </summary>
		public static implicit operator bool(in GpuModelInfo info)
		{
			return info.architecture != 0;
		}
	}
}
