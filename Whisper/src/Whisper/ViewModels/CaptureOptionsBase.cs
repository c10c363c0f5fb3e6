using System;
using EngineCommon;
using EngineCommon.Audio;
using EngineCommon.ViewModels;
using Microsoft.Win32;

namespace Whisper.ViewModels
{
	/// <summary> Capture device list, and the load, validate and save flow of capture options kept in the registry. </summary>
	public abstract class CaptureOptionsBase : PropertyChangedBase
	{
		/// <summary> Subkey of the options, below the custom key or the application key. </summary>
		protected const string registryKey = "CaptureOptions";
		private readonly RegistryKey? customKey;

		protected CaptureOptionsBase( RegistryKey? key )
		{
			customKey = key;
		}

		public CaptureSourceItem[] captureSources { get; private set; } = Array.Empty<CaptureSourceItem>();
		public CaptureSourceItem? selectedCaptureSource { get; set; }

		/// <summary> List the engine's capture devices, then load the saved options over the defaults. </summary>
		public void initialize( TranscribeEngine engine )
		{
			captureSources = engine.whisper.captureSources();
			// The default input device, else the first one.
			selectedCaptureSource = Array.Find( captureSources, i => ( i.role & CaptureDeviceRole.Console ) != 0 )
				?? ( captureSources.Length != 0 ? captureSources[ 0 ] : null );
			initializeExtra( engine );
			using( RegistryKey? key = ( customKey ?? WhisperRegistry.key ).OpenSubKey( registryKey, false ) )
			{
				if( key != null )
				{
					// A saved device is restored only while it is still present.
					if( key.getDword( "captureBackend" ) is int backend && key.getString( "captureEndpoint" ) is string endpoint )
						selectedCaptureSource = Array.Find( captureSources, i => (int)i.backend == backend && i.endpoint == endpoint ) ?? selectedCaptureSource;
					load( key );
				}
			}
			Refresh();
		}

		/// <summary> The first problem as a message for the user, or null when the options are usable. </summary>
		public string? validate()
		{
			if( captureSources.Length == 0 )
				return "This computer doesn't have any microphones";
			if( selectedCaptureSource == null )
				return "Please select audio capture device";
			return validateExtra();
		}

		public void save()
		{
			using( RegistryKey key = ( customKey ?? WhisperRegistry.key ).CreateSubKey( registryKey, true ) )
			{
				if( selectedCaptureSource != null )
				{
					key.setDword( "captureBackend", (int)selectedCaptureSource.backend );
					key.setString( "captureEndpoint", selectedCaptureSource.endpoint );
				}
				save( key );
			}
		}

		protected abstract void initializeExtra( TranscribeEngine engine );
		protected abstract string? validateExtra();
		protected abstract void save( RegistryKey key );
		protected abstract void load( RegistryKey key );
	}
}
