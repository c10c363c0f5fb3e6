using ComLight;

namespace Whisper.Capture;

[ComInterface ("97d043fe-9342-42ca-8b8f-7d47a2bab77c", eMarshalDirection.reverse)]
public partial interface iLiveTokensFilter
	{
	/// <summary>
	/// Filters are returned by value as the method result.
	/// </summary>
	[RetValIndex(0)]
	LiveTokensFilters getFilters ();
	}
