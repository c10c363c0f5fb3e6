/*
 * Base view model for a screen whose transcription job runs in the background and can be
 * cancelled, left with Back, or interrupted by closing the window. Subclasses set cancelJob and
 * transcribeTask when a job starts. Each exit path first asks the user to confirm, then signals
 * the token, then waits for the task before the subclass sets its result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace TranscribeFile.ViewModels {
	using EngineCommon.ViewModels;

	public abstract class BackgroundJobVM: PropertyChangedBase, iCancelWindowClose {
		internal BackgroundJobVM( MainWindowVM owner ) {
			this.owner = owner;
		}

		protected Window window => owner.window;

		/// <summary>
		/// While a job runs, closing waits for the task once the user agrees to cancel, and is
		/// refused when they decline.
		/// </summary>
		WindowCloseResponse iCancelWindowClose.requestClose() {
			if ( cancelJob == null ) return WindowCloseResponse.proceed();

			bool confirmed = confirmClose();

			if ( transcribeTask == null ) return WindowCloseResponse.proceed();

			return confirmed ? WindowCloseResponse.postpone( transcribeTask ) : WindowCloseResponse.cancel();
		}

		/// <summary>
		/// Returns true when no job is running, or when the user answers Yes, which also cancels
		/// the token; No is the default button.
		/// </summary>
		bool confirmClose() {
			if ( cancelJob == null ) return true;

			bool confirmCancelJob() {
				string message = "Transcribe job is in progress.\nDo you want to cancel the job?";

				return MessageBox.Show( window, message, BatchJob.title,
					MessageBoxButton.YesNo, MessageBoxImage.Question,
					MessageBoxResult.No ) == MessageBoxResult.Yes;
			}

			if ( !confirmCancelJob() ) return false;

			cancelJob.Cancel();
			return true;
		}

		internal async void actCancel() {
			if ( !confirmClose() ) return;

			owner.showCancellationView( this );
			// Waits for the job to stop without rethrowing its failure, so the result is set only
			// after the worker has finished.
			await transcribeTask.ignoreFails();

			setCancelledResult();
		}

		internal async void actBack() {
			if ( !confirmClose() ) return;

			owner.showCancellationView( this );
			await transcribeTask.ignoreFails();

			setBackResult();
		}

		protected abstract void setCancelledResult();
		protected abstract void setBackResult();

		internal readonly MainWindowVM owner;
		protected CancellationTokenSource cancelJob = null;
		protected Task transcribeTask = null;
	}
}
