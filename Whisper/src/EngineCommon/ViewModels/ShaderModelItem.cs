/*
 * Wraps a ShaderModel as a list item showing its ToString text. createItems maps an array of
 * models to items, reusing the cached item for each packed byte, so equal models share one object
 * across calls.
 */
using System.Collections.Generic;
using Cgml;
namespace EngineCommon.ViewModels
{
    public sealed class ShaderModelItem : PrefsItem
    {
        public readonly ShaderModel value;
        public ShaderModelItem(ShaderModel value) : base(value.ToString()) { this.value = value; }

        public static ShaderModelItem[] createItems(ShaderModel[] values, Dictionary<byte, ShaderModelItem> cached)
        {
            var buf = new ShaderModelItem[values.Length];
            for (int i = 0; i < buf.Length; i++)
            {
                byte packed = values[i].packed;
                var item = cached.ObtainOnce(packed, 
                    _ => new ShaderModelItem(values[i]));
                buf[i] = item;
            }
            return buf;
        }
    }
}
