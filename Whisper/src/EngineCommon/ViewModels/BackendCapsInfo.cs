/*
 * Caches one capability query result per backend key and wraps it for the UI, together with shader
 * model items, a printed device description and miscellaneous flags. query checks the static
 * dictionary under syncRoot. On a miss it calls queryCaps, which asks EngineFactory for the
 * capabilities, turns the shader models into items through the shared dictItems cache, and builds
 * the instance. Both dictionaries are static and only touched while the lock is held, so they are
 * shared by all keys.
 */
using System;
using System.Collections.Generic;
using Cgml;
using EngineCommon.Options;

namespace EngineCommon.ViewModels
{
    // Instances are cached per key, so every query with the same key returns the same object.
    // Failed queries are cached as well, and rethrow the same exception.

    public sealed class BackendCapsInfo
    {
        private static readonly object syncRoot = new();
        static readonly Dictionary<BackendCapsKey, object> dictCaps = new();
        static readonly Dictionary<byte, ShaderModelItem> dictItems = new();

        private readonly BackendMiscFlags miscFlags;
        public ShaderModelItem[] shaderModels { get; }
        public string deviceInfo { get; }

        /// <summary>
        /// True when the AmdBitcast bit is set in the flags copied from the capabilities.
        /// </summary>
        public bool amdBitcast => 0 != (miscFlags & BackendMiscFlags.AmdBitcast);

        public BackendInfoValues info { get; }

        public static BackendCapsInfo query(in BackendCapsKey key)
        {
            lock (syncRoot)
            {
                if (dictCaps.TryGetValue(key, out var x))
                {
                    if (x is BackendCapsInfo item) return item;
                    if (x is Exception e) throw e;
                    throw new ApplicationException("Unexpected dictionary value");
                }
                try
                {
                    var info = queryCaps(in key);
                    // Add cannot meet a duplicate here, because the lock is held and TryGetValue
                    // just missed this key.
                    dictCaps.Add(key, info);
                    return info;
                }
                catch (Exception e)
                {
                    // The failure is stored before rethrowing, so this key is never queried again.
                    dictCaps.Add(key, e);
                    throw;
                }
            }
        }
        private static BackendCapsInfo queryCaps(in BackendCapsKey key)
        {
            var caps = EngineFactory.backendCapsQuery(in key);
            // dictItems is shared by all keys, so equal shader models from different backends
            // become the same item object.
            var shaderModels = ShaderModelItem.createItems(caps.shaderModels.models(), dictItems);
            return new BackendCapsInfo(in caps, shaderModels);
        }

        private BackendCapsInfo(in Options.BackendCapabilities caps, ShaderModelItem[] shaderModels)
        {
            this.info = caps.info;
            this.shaderModels = shaderModels;
            this.miscFlags = caps.miscFlags;
            this.deviceInfo = BackendDesc.print(in caps);
        }
    }
}
