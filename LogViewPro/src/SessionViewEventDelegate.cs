namespace LogViewPro
{
	/// <summary>
	///		The event handler for session view UI events
	/// </summary>
	public delegate void SessionViewEventDelegate(object sender, SessionClickEventArgs args);
}
