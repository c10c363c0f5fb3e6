using System.Threading.Tasks;

namespace TranscribeFile.ViewModels {
	/// <summary>
	/// The answer of iCancelWindowClose; the default proceeds.
	/// </summary>
	readonly struct WindowCloseResponse {
		WindowCloseResponse( eWindowCloseResponse response, Task? task ) {
			this.response = response;
			this.task = task;
		}

		public readonly eWindowCloseResponse response;
		/// <summary>
		/// With Postpone, the window closes once this task ends.
		/// </summary>
		public readonly Task? task;

		public static WindowCloseResponse proceed() => new WindowCloseResponse( eWindowCloseResponse.Proceed, null );
		public static WindowCloseResponse cancel() => new WindowCloseResponse( eWindowCloseResponse.Cancel, null );
		public static WindowCloseResponse postpone( Task task ) => new WindowCloseResponse( eWindowCloseResponse.Postpone, task );
	}
}
