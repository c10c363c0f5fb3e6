using System;
using System.Collections.Generic;
using System.IO;

namespace TranscribeFile.ViewModels {
	/// <summary>
	/// Names the output file of each input of a job: the input's name with the format's extension, in the
	/// output folder or, without one, beside the input.
	/// </summary>
	sealed class OutputTextNames {
		public OutputTextNames( string? outputFolder, string extension ) {
			this.outputFolder = outputFolder;
			this.extension = extension;
		}

		/// <summary>
		/// Inputs of the same name would write the same output, so the later ones get " (2)", " (3)"… appended.
		/// </summary>
		public string textPath( string inputPath ) {
			string folder = outputFolder ?? Path.GetDirectoryName( inputPath )!;
			string name = Path.GetFileNameWithoutExtension( inputPath );

			string path = Path.Combine( folder, name + "." + extension );
			for ( int i = 2; !used.Add( path ); ++i )
				path = Path.Combine( folder, $"{name} ({i}).{extension}" );
			return path;
		}

		readonly string? outputFolder;
		readonly string extension;
		readonly HashSet<string> used = new HashSet<string>( StringComparer.OrdinalIgnoreCase );
	}
}
