/*
 * Wraps a packed 32-bit option word: the low 16 bits are feature flags, bits 16 to 23 are
 * extension flags, and the top byte is printed as extra. ToString lists only the nonzero parts,
 * separated by semicolons.
 */
using System.Text;

namespace Cgml.VK
{
	public readonly struct OptionalFeatures
	{
		public readonly uint packed;
		public OptionalFeatures(uint packed)
			=> this.packed = packed;
		public FeatureFlags featureFlags => (FeatureFlags)(ushort)packed;
		public ExtensionFlags extensions => (ExtensionFlags)(byte)(packed>>16);
		public override string ToString()
		{
			if (packed == 0) return "Empty";
			var sb = new StringBuilder();
			if ((ushort)featureFlags != 0)
				sb.AppendFormat("flags {0}", featureFlags);
			if ((byte)extensions != 0)
			{
				if (sb.Length > 0) sb.Append(";  ");
				sb.AppendFormat("extensions {0}", extensions);
			}
			if (packed>>24 != 0)
			{
				if (sb.Length > 0) sb.Append(";  ");
				sb.AppendFormat("extra 0x{0:X2}", packed>>24);
			}
			return sb.ToString();
		}
		public bool isBasic
			=> packed == 0u;
	}
}
