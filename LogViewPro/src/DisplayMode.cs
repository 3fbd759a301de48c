namespace LogViewPro
{
	/// <summary>
	///	describes the properties that are commonly used by the output
	///	generators
	/// </summary>
	public enum DisplayMode
	{
		/// <summary>
		/// The order sets each member's integer value, so inserting or reordering members changes
		/// the numbers stored or compared elsewhere.
		/// </summary>
		ShowGeneral,
		ShowPages,
		ShowHits,
		ShowWhois,
		ShowGraph,
		ShowLogfile,
		ShowDailyStats,
		ShowSummary,
		ShowPaths,
		ShowTraceRoute,
		ShowReferer
	}
}
