using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace TranscribeFile.ViewModels {
	/// <summary>
	/// The input files of the batch view.
	/// </summary>
	sealed class InputFilesVM {
		public ObservableCollection<InputFileVM> collection { get; } = new ObservableCollection<InputFileVM>();

		/// <summary>
		/// Extensions of the media files that browsing and adding a folder pick up.
		/// </summary>
		internal static readonly string[] audioExtensions = { ".wav", ".mp3", ".wma", ".m4a", ".aac", ".flac", ".mp4", ".wmv", ".mkv" };

		/// <summary>
		/// Filter of the open-file dialog.
		/// </summary>
		internal static string fileDialogFilter =>
			"Audio and video files|" + string.Join( ";", audioExtensions.Select( e => "*" + e ) ) + "|All files|*.*";

		/// <summary>
		/// A file already in the list is not added again.
		/// </summary>
		public void add( IEnumerable<string> paths ) {
			foreach ( string p in paths ) {
				string path = Path.GetFullPath( p );
				if ( collection.Any( f => string.Equals( f.path, path, StringComparison.OrdinalIgnoreCase ) ) ) continue;
				collection.Add( new InputFileVM( this, path ) );
			}
		}

		/// <summary>
		/// Adds the media files of a folder, without its subfolders.
		/// </summary>
		public void addFolder( string folder ) {
			var files = Directory.EnumerateFiles( folder )
				.Where( f => audioExtensions.Contains( Path.GetExtension( f ), StringComparer.OrdinalIgnoreCase ) )
				.Order( StringComparer.OrdinalIgnoreCase );
			add( files );
		}

		/// <summary>
		/// Dropped files are added whatever their type; dropped folders add their media files.
		/// </summary>
		public void drop( IDataObject data ) {
			if ( data.GetData( DataFormats.FileDrop ) is not string[] paths ) return;

			foreach ( string path in paths ) {
				if ( Directory.Exists( path ) ) addFolder( path );
				else add( new[] { path } );
			}
		}

		public void removeAll() {
			collection.Clear();
		}
	}
}
