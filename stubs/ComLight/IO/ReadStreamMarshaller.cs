// Stand-in replacement for the ComLight interop library, written from its callers in Whisper.
using System;
using System.IO;

namespace ComLight.IO
{
	/// <summary>Reads native read-stream objects as managed streams</summary>
	public static class ReadStreamMarshaller
	{
		/// <summary>Proxy of the native read stream, whose one method after IUnknown is
		/// <c>HRESULT read(void* buffer, int count, int* cbRead)</c></summary>
		sealed class Proxy : RuntimeClass
		{
			readonly IntPtr m_read;

			internal Proxy(IntPtr nativePointer, bool attach)
				: this(nativePointer, readVirtualTable(nativePointer, 1), attach) { }

			Proxy(IntPtr nativePointer, IntPtr[] vtbl, bool attach)
				: base(nativePointer, vtbl, attach, Guid.Empty)
			{
				m_read = vtbl[3];
			}

			internal unsafe int read(byte* buffer, int count)
			{
				int cbRead;
				ErrorCodes.throwForHR(((delegate* unmanaged[Stdcall]<IntPtr, byte*, int, int*, int>)m_read)(m_nativePointer, buffer, count, &cbRead));
				return cbRead;
			}
		}

		/// <summary>Forward-only readable stream; disposing it releases the native stream</summary>
		sealed class NativeReadStream : Stream
		{
			readonly Proxy proxy;

			internal NativeReadStream(Proxy proxy)
			{
				this.proxy = proxy;
			}

			public override unsafe int Read(byte[] buffer, int offset, int count)
			{
				ValidateBufferArguments(buffer, offset, count);
				fixed(byte* pointer = buffer)
					return proxy.read(pointer + offset, count);
			}

			protected override void Dispose(bool disposing)
			{
				if(disposing)
					proxy.Dispose();
				base.Dispose(disposing);
			}

			public override bool CanRead => true;
			public override bool CanSeek => false;
			public override bool CanWrite => false;
			public override long Length => throw new NotSupportedException();
			public override long Position
			{
				get => throw new NotSupportedException();
				set => throw new NotSupportedException();
			}
			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
			public override void SetLength(long value) => throw new NotSupportedException();
			public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
		}

		/// <param name="attach">true to adopt the caller's reference, false to add one</param>
		public static Stream toManaged(IntPtr nativeStream, bool attach)
		{
			return new NativeReadStream(new Proxy(nativeStream, attach));
		}
	}
}
