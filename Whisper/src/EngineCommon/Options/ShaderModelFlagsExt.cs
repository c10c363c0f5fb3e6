/*
 * Turns a set of ShaderModelFlags into the ShaderModel values they name by testing each flag of a
 * fixed table in turn; the result always starts with the empty model, so no flags at all gives a
 * one-element array.
 */
using System.Collections.Generic;
using Cgml;

namespace EngineCommon.Options
{
    static class ShaderModelFlagsExt
    {
        /// <summary>
        /// Kept in ascending order, which is the order models() returns them in.
        /// </summary>
        static readonly (ShaderModelFlags flag, ShaderModel model)[] all =
        {
            (ShaderModelFlags.SM50, new ShaderModel(5, 0)),
            (ShaderModelFlags.SM60, new ShaderModel(6, 0)),
            (ShaderModelFlags.SM62, new ShaderModel(6, 2)),
            (ShaderModelFlags.SM64, new ShaderModel(6, 4)),
            (ShaderModelFlags.SM610, new ShaderModel(6, 10)),
        };

        /// <summary>
        /// The models the flags name, ascending, after the empty model that lists as "max".
        /// </summary>
        public static ShaderModel[] models(this ShaderModelFlags flags)
        {
            var list = new List<ShaderModel> { ShaderModel.empty };
            foreach (var (flag, model) in all)
                if ((flags & flag) != 0)
                    list.Add(model);
            return list.ToArray();
        }
    }
}
