using System;
using LogViewLib;

namespace LogViewPro
{
    /// <summary>
    ///		Represents an Item (Row) within the session View
    /// </summary>
    public class SessionViewItem
    {
        private RequestInfo request;
		public int X;	// computed horizontal position
		public int Y;	// computed vertical position
        public int Width;	// computed width
		public int Height;	// computed height
		public int ConnectorLevel;	// thread number of the remote request
		public int ConnectorHeight;	// height of the remote connector
		public bool DirectLink;	// true if this request is directly (not indirectly) linked to the previous one
		public bool LinkedByReferer;	// true if this requesst is linked by the Referer field
		/// <summary>
		/// Stays null unless a matching referer item is found, so check it before dereferencing.
		/// </summary>
		public SessionViewItem RefererItem;	// referer item if found
		public SessionViewItemType Type; // Unknown (not yet cached), Page, Image, Redirect or AsyncRequest
		public int Images;	// number of referenced images on a page (if type==Page)

		/// <summary>
		///		Creates a new item
		/// </summary>
		/// <param name="req">The request entry</param>
		public SessionViewItem(RequestInfo req)
		{
			// The request is fixed at construction. Layout fields start at zero and are filled in
			// later by the view.
			this.request = req;
            this.RefererItem = null;
            // Unknown marks an item whose kind has not been worked out yet. Images only counts
            // when the type is Page.
            this.Type = SessionViewItemType.Unknown;
		}

		/// <summary>
		///		Reference to the request entry
		/// </summary>
		public RequestInfo Request
		{
			get
			{
				return this.request;
			}
		}
    }
}
