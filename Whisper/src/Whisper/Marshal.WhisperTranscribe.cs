/*
 * Wraps a native Whisper transcriber in a managed proxy. The constructor turns eight vtable slots
 * into delegates once. Each interface method forwards the native pointer and its arguments, throws
 * on a failed HRESULT through ComLight.ErrorCodes, and only then reads any out value. Interface
 * pointers coming back are wrapped with attach true, so the proxy takes over that reference, and
 * WhisperTranscribeMarshal.toManaged maps a null pointer to null instead of a proxy.
 */
using System;
using EngineCommon;
using EngineCommon.Audio;
using EngineCommon.Stats;

namespace Whisper
{

	sealed class iWhisperTranscribe_proxy : ComLight.RuntimeClass, iWhisperTranscribe, IDisposable
	{
		/// <summary>
		/// One delegate per slot, fixed for the proxy's lifetime.
		/// </summary>
		readonly iWhisperTranscribe_native.getModelVersion m_getModelVersion;
		readonly iWhisperTranscribe_native.supportedLanguages m_supportedLanguages;
		readonly iWhisperTranscribe_native.listCaptureDevices m_listCaptureDevices;
		readonly iWhisperTranscribe_native.transcribeFile m_transcribeFile;
		readonly iWhisperTranscribe_native.gameChatSession m_gameChatSession;
		readonly iWhisperTranscribe_native.captureAudio m_captureAudio;
		readonly iWhisperTranscribe_native.audioFileInfo m_audioFileInfo;
		readonly iWhisperTranscribe_native.getPerformanceStats m_getPerformanceStats;

		internal static iWhisperTranscribe_proxy create(IntPtr nativePointer, Boolean attach)
		{
			// 8 is the method count, covering slots 3 to 10 read in the constructor; adding a
			// method means raising it and appending a slot in native order.
			return new iWhisperTranscribe_proxy(nativePointer, readVirtualTable(nativePointer, 8), attach);
		}

		iWhisperTranscribe_proxy(IntPtr nativePointer, IntPtr[] vtbl, Boolean attach)
			: base(nativePointer, vtbl, attach, WhisperTranscribeMarshal.s_iid)
		{
			// Slots 3 onwards in the declaration order of iWhisperTranscribe.
			m_getModelVersion = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iWhisperTranscribe_native.getModelVersion>(vtbl[3]);
			m_supportedLanguages = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iWhisperTranscribe_native.supportedLanguages>(vtbl[4]);
			m_listCaptureDevices = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iWhisperTranscribe_native.listCaptureDevices>(vtbl[5]);
			m_transcribeFile = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iWhisperTranscribe_native.transcribeFile>(vtbl[6]);
			m_gameChatSession = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iWhisperTranscribe_native.gameChatSession>(vtbl[7]);
			m_captureAudio = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iWhisperTranscribe_native.captureAudio>(vtbl[8]);
			m_audioFileInfo = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iWhisperTranscribe_native.audioFileInfo>(vtbl[9]);
			m_getPerformanceStats = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iWhisperTranscribe_native.getPerformanceStats>(vtbl[10]);
		}

		ModelVersion iWhisperTranscribe.getModelVersion()
		{
			// _RetVal is returned only when the call succeeded.
			ComLight.ErrorCodes.throwForHR(m_getModelVersion(m_nativePointer, out var _RetVal));
			return _RetVal;
		}

		void iWhisperTranscribe.supportedLanguages(pfnSupportedLanguage pfn, nint pv)
		{
			// A nonzero callback result stops the enumeration and is thrown here with its HRESULT.
			ComLight.ErrorCodes.throwForHR(m_supportedLanguages(m_nativePointer, pfn, pv));
			GC.KeepAlive(pfn);
		}

		// The sinks below are lent for the call without AddRef; KeepAlive keeps their native wrappers
		// alive until it returns.
		void iWhisperTranscribe.listCaptureDevices(iCaptureDeviceSink sink)
		{
			ComLight.ErrorCodes.throwForHR(m_listCaptureDevices(m_nativePointer, CaptureDeviceSinkMarshal.toNative(sink, false)));
			GC.KeepAlive(sink);
		}

		void iWhisperTranscribe.transcribeFile(in InputFileOptions options, String path, iTextSinkInterop sink, nint transcribeOptions)
		{
			// transcribeOptions is passed as a raw pointer without conversion.
			ComLight.ErrorCodes.throwForHR(m_transcribeFile(m_nativePointer, in options, path, TextSinkInteropMarshal.toNative(sink, false), transcribeOptions));
			GC.KeepAlive(sink);
		}

		iGameChatSession iWhisperTranscribe.gameChatSession(iGameChatSink sink, in sGameChatOptions options, nint transcribeOptions)
		{
			// A session that keeps the sink adds its own reference to it.
			ComLight.ErrorCodes.throwForHR(m_gameChatSession(m_nativePointer, out var _RetVal, GameChatSinkMarshal.toNative(sink, false), in options, transcribeOptions));
			GC.KeepAlive(sink);
			// Wrapped with attach true, so the returned session reference belongs to the managed
			// object.
			return GameChatSessionMarshal.toManaged(_RetVal, true);
		}

		void iWhisperTranscribe.captureAudio(in CaptureOptions options, iCaptureSink sink)
		{
			ComLight.ErrorCodes.throwForHR(m_captureAudio(m_nativePointer, in options, CaptureSinkMarshal.toNative(sink, false)));
			GC.KeepAlive(sink);
		}

		long iWhisperTranscribe.audioFileInfo(String path, pfnAudioTracks pfn, IntPtr pv)
		{
			ComLight.ErrorCodes.throwForHR(m_audioFileInfo(m_nativePointer, out long _RetVal, path, pfn, pv));
			// pfn is a delegate handed to native code as a function pointer; KeepAlive keeps it
			// from being collected before the call returns.
			GC.KeepAlive(pfn);
			return _RetVal;
		}

		iPerformanceStats iWhisperTranscribe.getPerformanceStats()
		{
			ComLight.ErrorCodes.throwForHR(m_getPerformanceStats(m_nativePointer, out IntPtr _RetVal));
			// Same ownership rule as gameChatSession.
			return PerformanceStatsMarshal.toManaged(_RetVal, true);
		}

	}

	static class WhisperTranscribeMarshal
	{
		internal static iWhisperTranscribe toManaged(IntPtr nativePointer, Boolean attach)
		{
			// A null pointer gives null, so callers must check the result.
			if (nativePointer == IntPtr.Zero)
			{
				return null;
			}

			return iWhisperTranscribe_proxy.create(nativePointer, attach);
		}

		/// <summary>
		/// The iid passed to RuntimeClass for every proxy of this interface; it must match the
		/// native declaration.
		/// </summary>
		internal static readonly Guid s_iid = new Guid("e7b41f08-3869-4c55-81c5-d156451e7a9f");

	}
}
