namespace WhisperClient
{
	/// <summary>
	/// Success codes returned to native callers.
	/// </summary>
	static class HResults
	{
		public const int S_OK = 0;
		public const int S_FALSE = 1;
	}
}
