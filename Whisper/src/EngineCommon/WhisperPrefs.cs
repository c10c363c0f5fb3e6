/*
 * Stores and reloads compute-engine and Voxtral preferences as registry values, under either a
 * caller-supplied key or the application's own key. saveComputePrefs and setDefaultPrefs both
 * write the adapter, performance mode and adapter type, and loadComputePrefs reads those back
 * before it checks the customPrefs flag. The backend settings are rebuilt only when that flag,
 * written true by the first and false by the second, is set. loadOptions layers the compute values
 * and a debug logging switch over a default with Info logging.
 */
using Cgml;
using Microsoft.Win32;
using TensorOps;
using Voxtral;

namespace EngineCommon
{
    public static class WhisperPrefs
    {
        public const string registryKeyCompute = "GPGPU";
        const string registryKeyVoxtral = "Voxtral";

        public const string nameBackend = "backend";
        public const string nameQueue = "queue";

        public static void
        saveComputePrefs
        (this in ModelOptions options, RegistryKey? customKey = null)
        {
            using RegistryKey key = (customKey ?? WhisperRegistry.key).CreateSubKey(registryKeyCompute, true);
            // An empty adapter name or "0" is not stored; the value is deleted so no earlier
            // choice survives.
            if(!string.IsNullOrEmpty(options.graphicAdapter) && options.graphicAdapter != "0")
                key.setString("adapter", options.graphicAdapter);
            else
                key.deleteValue("adapter");
            key.setDword(nameQueue, options.config.queue);
            key.setDword("performanceMode", (byte)options.performanceMode);
            key.setDword(nameBackend, (byte)options.config.backend);
            // Like the adapter, each optional value below is deleted when it holds its default, so
            // nothing from an earlier save lingers.
            if(options.config.shaderModel != default)
                key.setDword(Names.sm, options.config.shaderModel.packed);
            else
                key.deleteValue(Names.sm);

            if(options.adapterType != Options.GraphicsAdapterType.Auto)
                key.setDword("adapterType", (byte)options.adapterType);
            else key.deleteValue("adapterType");

            if(options.config.bitcasts != default)
                key.setDword(Names.bitcast, (byte)options.config.bitcasts);
            else key.deleteValue(Names.bitcast);

            if(options.config.flags != 0)
                key.setDword(Names.flags, options.config.flags);
            else key.deleteValue(Names.flags);

            // Marks the stored backend settings as user-chosen; loadComputePrefs builds a config
            // only when this is true.
            key.setBool(Names.custom, true);
        }

        public static void
        setDefaultPrefs
        (string gpu, PerformanceMode performanceMode, Options.GraphicsAdapterType adapterType,
         RegistryKey? customKey = null)
        {
            using RegistryKey key = (customKey ?? WhisperRegistry.key).CreateSubKey(registryKeyCompute, true);
            if(!string.IsNullOrEmpty(gpu) && gpu != "0")
                key.setString("adapter", gpu);
            else
                key.deleteValue("adapter");
            // Every backend-specific value is removed and customPrefs cleared, leaving only
            // adapter, performance mode and adapter type for the loader.
            key.deleteValue(nameQueue);
            key.setDword("performanceMode", (byte)performanceMode);
            key.deleteValue(nameBackend);
            key.deleteValue(Names.sm);

            if(adapterType != Options.GraphicsAdapterType.Auto)
                key.setDword("adapterType", (byte)adapterType);
            else key.deleteValue("adapterType");

            key.deleteValue(Names.bitcast);

            key.deleteValue(Names.flags);

            key.setBool(Names.custom, false);
        }

        // If there are no saved preferences,
        // the function returns false and the output variable is unmodified.
        public static bool
        loadComputePrefs(ref ModelOptions options, RegistryKey? customKey = null)
        {
            using RegistryKey key = (customKey ?? WhisperRegistry.key).OpenSubKey(registryKeyCompute, false);
            if(key == null)
                return false;
            options.graphicAdapter = key.getString("adapter");
            if(key.getEnum<PerformanceMode>("performanceMode") is var p && p.HasValue)
                options.performanceMode = p.GetValueOrDefault();
            if(key.getEnum<Options.GraphicsAdapterType>("adapterType") is var at && at.HasValue)
                options.adapterType = at.GetValueOrDefault();

            // The three values above apply even without custom prefs; configValid false marks
            // options.config, left untouched here, as not loaded.
            if(!key.getBool(Names.custom))
            {
                options.configValid = false;
                return true;
            }

            options.configValid = true;

            GpuBackend backend = key.getEnum<GpuBackend>(nameBackend) ?? default;
            byte queue = key.getQueue();
            ShaderModel shaderModel = default;
            // A shader model outside ShaderModel.inRange is dropped and the default kept.
            if(key.getDword(Names.sm) is int sm && ShaderModel.inRange(sm))
                shaderModel = new ShaderModel((byte)sm);
            var bitcast = key.getEnum<Options.AmdFp16Bitcast>(Names.bitcast) ?? default;
            ushort shaderFlags = 0;
            // Accepts only 0 to 65535: 0x10000 masks to 0 and a negative value loses its sign
            // bits, so both fail the comparison and the flags stay 0.
            if(key.getDword(Names.flags) is int f && f == (f & 0xFFFF))
                shaderFlags = (ushort)f;
            // The bitcast enum is converted to the Benchmark enum by its numeric value.
            options.config = new BackendConfig
                (backend, shaderModel, queue, (Benchmark.AmdFp16Bitcast)bitcast, shaderFlags);

            return true;
        }

        static byte
        getQueue(this RegistryKey key)
        {
            // Clamps the stored queue into a byte: missing or -5 gives 0, 300 gives 255, and 7
            // stays 7.
            int q = key.getDword(nameQueue) ?? 0;
            if(q <= 0)
                return 0;
            if(q >= 255)
                return 255;
            return (byte)q;
        }

        static void
        loadMiscPrefs(this ref ModelOptions options)
        {
            // Always reads the main application key, even when the compute prefs came from a
            // custom key.
            if(WhisperRegistry.key.getBool("dbgLogToMailslot"))
            {
                options.logLevel = LogLevel.Debug;
                options.builtinLog = BuiltinLogDestination.Local;
            }
        }

        public static ModelOptions
        loadOptions(RegistryKey? customKey = null)
        {
            ModelOptions options = default;
            options.logLevel = LogLevel.Info;
            // The result is ignored: without saved prefs the defaults set above stay in place.
            loadComputePrefs(ref options, customKey);
            loadMiscPrefs(ref options);
            return options;
        }

        public static VoxtralEngineOptions
        loadVoxtral(RegistryKey? customKey = null)
        {
            var def = VoxtralEnginePresets.medium;
            using RegistryKey key = (customKey ?? WhisperRegistry.key).OpenSubKey(registryKeyVoxtral, false);
            // key is null when the Voxtral subkey does not exist; then, as with any single missing
            // value, each setting falls back to the medium preset.
            EmbedsOption embeds = key?.getEnum<EmbedsOption>("embeds") ?? def.embeds;

            KeyValueCacheFormat cacheAudio
                = key?.getEnum<KeyValueCacheFormat>("cacheAudio") ?? def.cacheAudio;
            KeyValueCacheFormat cacheLanguage
                = key?.getEnum<KeyValueCacheFormat>("cacheLanguage") ?? def.cacheLanguage;
            return new VoxtralEngineOptions(embeds, cacheAudio, cacheLanguage);
        }

        public static void
        saveVoxtralEnginePrefs(RegistryKey customKey, in VoxtralEngineOptions options)
        {
            using RegistryKey key = (customKey ?? WhisperRegistry.key).CreateSubKey(registryKeyVoxtral);
            key.setDword("embeds", (byte)options.embeds);
            key.setDword("cacheAudio", (byte)options.cacheAudio);
            key.setDword("cacheLanguage", (byte)options.cacheLanguage);
        }

        /// <summary>
        /// Registry value names shared by saving, default-resetting and loading, so the three stay
        /// in step.
        /// </summary>
        static class Names
        {
            public const string sm = "shaderModel";
            public const string bitcast = "amdFp16Bitcast";
            public const string flags = "customShaderFlags";
            public const string custom = "customPrefs";
        }
    }
}
