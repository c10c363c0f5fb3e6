/*
 * These extension methods turn the engine's callback and pointer-based calls into managed results.
 * Language callbacks either fill a list or capture one match, and device listing goes through a
 * sink. Transcription options are written to a temporary blob, and its address is passed for the
 * length of the call.
 */
using EngineCommon;
using EngineCommon.Audio;
using System;
using System.Collections.Generic;
using Whisper.Transcribe;

namespace Whisper
{
	public static class WhisperTranscribeExt
	{
		public static IEnumerable<(string id, string name)> supportedLanguages ( this iWhisperTranscribe wt )
		{
			var container = new List<(string id, string name)>();

			var ps = new pfnSupportedLanguage(
				( string id, string name, nint pv ) =>
				{
					// An exception is turned into its HResult and returned from the callback
					// instead of being thrown out of it.
					try {
						container.Add((id, name));
						return 0;
					}
					catch ( Exception ex ) {
						return ex.HResult;
					}
				}
			);

			wt.supportedLanguages(ps, 0);

			return container;
		}

		public static string lookupLanguageName ( this iWhisperTranscribe wt, string code )
		{
			string found = null!;

			var ps = new pfnSupportedLanguage(
				( string id, string name, nint pv ) =>
				{
					try {
						if ( id.Equals(code, StringComparison.OrdinalIgnoreCase) ) {
							found = name;
							// The ~0 result marks a case-insensitive match; the call then reports
							// it as an exception with HResult 0xFFFFFFFF, which is caught below.
							return ~0;
						}

						return 0;
					}
					catch ( Exception ex ) {
						return ex.HResult;
					}
				}
			);

			try { wt.supportedLanguages(ps, 0); }
			catch ( Exception ex ) {
				if ( ex.HResult is unchecked((int)0xFFFFFFFF) )
					return found;
				throw;
			}

			// This is reached only when the whole enumeration finished without a match.
			throw new ArgumentException($"Language code \"{code}\" is not supported by the model");
		}

		public static CaptureDevice[] listCaptureDevices ( this iWhisperTranscribe wt )
		{
			var al = new CaptureSink();
			wt.listCaptureDevices(al);
			return al.arr;
		}

		/// <summary>
		/// The capture devices as the options views list them; empty when the engine reports none.
		/// </summary>
		public static CaptureSourceItem[] captureSources ( this iWhisperTranscribe wt )
		{
			// A null result from the device listing is treated as no devices.
			CaptureDevice[] devices = wt.listCaptureDevices() ?? Array.Empty<CaptureDevice>();
			return Array.ConvertAll(devices, d => new CaptureSourceItem(in d));
		}

		public static unsafe void transcribeFile ( this iWhisperTranscribe wt, in InputFileOptions fileOptions, string path, iTextSink sinkManaged, TranscribeOptions options )
		{
			var sink = new TextSinkConsumer(sinkManaged);
			// The blob is disposed on return, after transcribeFile has been given its address.
			using var optBlob = OptionsWrite.write(options);

			wt.transcribeFile(in fileOptions, path, sink, (nint)optBlob);
		}

		public static unsafe iGameChatSession gameChatSession ( this iWhisperTranscribe wt, iGameChatSink sink, in GameChatOptions chat )
		{
			// Without transcribe options, a zero pointer is passed in place of an options blob.
			if ( chat.transcribe is null )
				return wt.gameChatSession(sink, in chat.gameChat, 0);

			using var optBlob = OptionsWrite.write(chat.transcribe);
			return wt.gameChatSession(sink, in chat.gameChat, (nint)optBlob);
		}
	}
}
