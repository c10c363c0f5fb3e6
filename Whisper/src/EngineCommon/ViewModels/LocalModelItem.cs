using System.IO;

namespace EngineCommon.ViewModels {
/// <summary>
/// A model file on this computer, shown by its file name.
/// </summary>
public sealed class LocalModelItem {
	public string path { get; }

	public LocalModelItem(string path) {
		this.path = path;
	}

	public override string ToString() => Path.GetFileName(path);
}
}
