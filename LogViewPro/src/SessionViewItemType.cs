namespace LogViewPro
{
	/// <summary>
	/// Describes the bitmap usage by the session view
	/// </summary>
	public enum SessionViewItemType { Unknown, Page, Image, Redirect, AsyncRequest };
}
