/*
 * Builds a multi-line description of a backend's GPU from its capabilities: adapter, memory and
 * shader models first, then the optional feature lines, then architecture, cores and VRAM when
 * model information is present, and the misc flags last.
 */
using System.Text;
using Cgml;
using EngineCommon.GpuInfo;

namespace EngineCommon.ViewModels {
/// <summary>
/// Describes the GPU a backend reports, for the tooltip of the GPU information icon.
/// </summary>
static class BackendDesc {
	public static string print(in Options.BackendCapabilities caps) {
		var info = caps.info;
		var sb = new StringBuilder();
		sb.AppendFormat("{0} GPU 0x{1:X4}, {2}", info.vendor, info.device, info.gpuType);
		sb.AppendFormat("\nVRAM {0:G3} GB, shared memory {1:G3} GB", info.dedicatedVram, info.sharedSystemRam);
		sb.AppendFormat("\nShader model {0}; supported {1}", info.shaderModel, caps.shaderModels);
		if( info.optionalFeatures!=0 )
			sb.AppendFormat("\nOptional features: {0}", info.optionalFeatures);
		// The Vulkan feature value is printed through Cgml.VK.OptionalFeatures, and only for the
		// Vulkan backend.
		if( info.backend==GpuBackend.Vulkan )
			sb.AppendFormat("\nVulkan: {0}", new Cgml.VK.OptionalFeatures(info.vulkanFeatures));

		var model = caps.modelInfo;
		if( model ) {
			sb.AppendFormat("\nArchitecture {0}, ", architecture(info.vendor, model.architecture));
			printRange(sb, model.coresMin, model.coresMax);
			sb.Append(" cores");
			// VRAM is counted in 256 MB units.
			if( 0==(model.flags & GpuInfoFlags.SharedMemory) ) {
				sb.Append(", ");
				// For example, vramMin 32 and vramMax 64 print as 8–16 GB.
				printRange(sb, model.vramMin / 4.0, model.vramMax / 4.0);
				sb.Append(" GB");
			}
			if( 0!=(model.flags & GpuInfoFlags.Mobile) )
				sb.Append(", mobile");
		}
		if( caps.miscFlags!=Options.BackendMiscFlags.None )
			sb.AppendFormat("\nFlags: {0}", caps.miscFlags);
		return sb.ToString();
	}

	/// <summary>
	/// AMD and ATI share one enum; other vendors show the raw byte.
	/// </summary>
	static string architecture(eGpuVendor vendor, byte arch) => vendor switch {
		eGpuVendor.NVidia => ((NVidiaArch)arch).ToString(),
		eGpuVendor.Intel => ((IntelArch)arch).ToString(),
		eGpuVendor.AMD or eGpuVendor.ATI => ((AmdArch)arch).ToString(),
		_ => arch.ToString(),
	};

	static void printRange(StringBuilder sb, double min, double max) {
		// Equal bounds print one number, so 8 and 8 give 8, while 4 and 8 give 4–8.
		if( min==max )
			sb.Append(min);
		else
			sb.AppendFormat("{0}–{1}", min, max);
	}
}
}
