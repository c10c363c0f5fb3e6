using ComLight;
using System.ComponentModel;
namespace TensorOps
{
    /// <summary>
    /// Key-value cache data structure.
    /// This option affects memory optimizations.
    /// </summary>
    public enum KeyValueCacheFormat : byte
    {
        /// <summary>
        /// Values start at 1, so zero is not a valid format.
        /// </summary>
        [Description("Uncompressed")]
        Uncompressed = 1,
        [Description("Quantised 8 bits")]
        Int8
    }
}
