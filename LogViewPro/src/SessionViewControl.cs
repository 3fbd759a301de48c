/*
 * Lays out and draws the requests of one session as a time-scaled graph. Recalculate sorts each
 * SessionViewItem in Items into a page, redirect, async request or image. It links each item to
 * the page it came from, stacks connector arcs, gives every item a position and size, then sets
 * the scroll-bar ranges. Drawing goes through PaintGraphToGraphics into the off-screen
 * screenBuffer, shifted by the scroll offsets x0/y0, and the panel's Paint handler copies that
 * buffer to the screen. Load scales the geometry from the font height, Resize recreates the
 * buffer, and mouse handlers hit-test the laid-out boxes and raise ItemClick.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using System.Drawing.Drawing2D;
using LogViewLib;

namespace LogViewPro
{
    /// <summary>
    /// Hosts one content panel and two scroll bars; all layout state lives in the fields below and
    /// is rebuilt by Recalculate.
    /// </summary>
    public class SessionViewControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Number of label rows stacked above the graph; textRowPos has one slot per row.
        /// </summary>
        const int TextRows = 4;
        /// <summary>
        /// Used as a pixel margin: added to StartYOffset for the smallest graph height and to both
        /// extents in CopyGraph.
        /// </summary>
        const int ImageRows = 100;
        /// <summary>
        /// Seconds: an image's backward referer search stops at the first candidate older than
        /// this.
        /// </summary>
        const int ImageInterval = 60;
        public object Resources { get; private set; }
        /// <summary>
        /// Default pixel geometry; CalculateSizes overwrites these from the measured font height
        /// when the control loads.
        /// </summary>
        private int StartXOffset = 280;
        private int StartYOffset = 180;
        private int AsyncYOffset = 24;
        private int PageWidth = 16;
        private int PageHeight = 24;
        private int RedirectWidth = 16;
        private int RedirectHeight = 24;
        private int ImageWidth = 16;
        private int ImageHeight = 12;
        private int RowHeight = 24;
        private int ImageOffset = 12;
        private int Space = 8; // horisontal space between boxes
        /// <summary>
        /// Horizontal pixels per minute between consecutive non-image items; for example, a 30
        /// second gap at 200 adds 100 pixels.
        /// </summary>
        private double PixelPerMinute = 200;
        private int TextSpace = 20;
        private int TextRowHeight = 40;
        private int MaxTextLength = 22;
        private int LinkSpace = 8;
        private int SessionTextX = 10;
        private int SessionTextY = 10;
        private int ArrowSize1 = 4;
        private int ArrowSize2 = 4;
        /// <summary>
        /// Upper bound of the backward referer scan; with 250, item 300 looks back no further than
        /// item 50.
        /// </summary>
        private int MaxBackItems = 250;
        private int ImageYOffset = 2;
        /// <summary>
        /// Scale factor, font height times 0.1, applied to the small text and badge offsets used
        /// while painting.
        /// </summary>
        private float ppp = 1;

        /// <summary>
        /// File names tried after a referer that ends in '/', so that a referer naming a folder can
        /// match a request for that folder's index file.
        /// </summary>
        private string[] defaultPages =
					{
						"index.htm",
						"index.html",
						"default.htm",
						"default.html",
						"default.asp",
						"default.aspx",
						"home.htm",
						"home.html",
						"home.asp",
						"home.aspx"
					};

        /// <summary>
        /// Shared drawing objects; SetLineWidth replaces the pens but keeps the brushes and font.
        /// </summary>
        private Font defaultFont = new Font("Small Fonts", 7);
        private Brush defaultBrush = new SolidBrush(Color.Black);
        private Brush whiteBrush = new SolidBrush(Color.White);
        private Pen defaultPen = new Pen(Color.FromArgb(255, 64, 64, 64));
        private Brush redBrush = new SolidBrush(Color.Red);
        private Pen redPen = new Pen(Color.Red, 1);
        private Pen whitePen = new Pen(Color.White);
        private Pen linkPen = new Pen(Color.Black);
        private Pen refPen = new Pen(Color.FromArgb(255, 32, 32, 32), 1);
        private Brush arrowBrush = new SolidBrush(Color.FromArgb(255, 32, 32, 32));
        /// <summary>
        /// For each label row, the X where the leftmost label drawn so far begins; labels are
        /// placed right to left.
        /// </summary>
        private int[] textRowPos = new int[TextRows];
        private int[] imageRowPos = new int[ImageRows];
        /// <summary>
        /// Off-screen image the size of the panel; it stays null until the first Resize with a
        /// panel larger than 10x10, and PaintGraph does nothing until then.
        /// </summary>
        private Bitmap screenBuffer;
        /// <summary>
        /// Clear resets this to -1.
        /// </summary>
        public int SessionID = -1;
        /// <summary>
        /// ArrayList of SessionViewItem, cast on every access; call Recalculate after changing it
        /// so types, links and coordinates match.
        /// </summary>
        public ArrayList Items;
        public SessionInfo Session;
        public bool Complete;
        public string SessionText;
        public string SessionCountry;
        /// <summary>
        /// Current scroll offsets in graph coordinates, copied from the scroll bars' values.
        /// </summary>
        private int x0;
        private int y0;
        /// <summary>
        /// Largest item X and Y from the last Recalculate; they set the scroll ranges and the
        /// CopyGraph size.
        /// </summary>
        private int maxX;
        private int maxY;
        public int ID;
        /// <summary>
        /// When true, Recalculate matches each Referer header to an earlier or slightly later page;
        /// otherwise every item links to the previous page.
        /// </summary>
        public bool DisplayReferer = false;
        /// <summary>
        /// While true, MouseMove leaves the cursor unchanged.
        /// </summary>
        public bool Analyzing = false;

        /// <summary>
        /// Raised once for every item whose box contains the mouse-down point.
        /// </summary>
        public event SessionViewEventDelegate ItemClick;

        /// <summary>
        /// Deepest arc nesting found by Recalculate; the item row moves down by LinkSpace for each
        /// level past the first so arcs have room above the boxes.
        /// </summary>
        private int maxConnectorLevel;
        private System.Windows.Forms.Panel panelContent;
        private System.Windows.Forms.VScrollBar vScrollBar1;
        private System.Windows.Forms.HScrollBar hScrollBar1;
        private System.ComponentModel.Container components = null;

        public SessionViewControl()
        {
            InitializeComponent();

            // Dotted pattern of one unit on and two off, in multiples of the pen width; unmatched
            // links are drawn with it.
            linkPen.DashStyle= DashStyle.Dash;
            linkPen.DashPattern=new float[] {1,2};
            linkPen.DashOffset=0;

            // DoubleBuffered is protected on Panel, so it is set through reflection to stop
            // flicker when PaintGraph refreshes the panel.
            typeof(Panel).InvokeMember("DoubleBuffered", BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.NonPublic, null, panelContent, new object[] { true });

            this.MouseWheel += new MouseEventHandler(SessionViewControl_MouseWheel);
        }

        /// <summary>
        /// Rebuilds the pens at the given width and reapplies linkPen's dotted pattern, because a
        /// new Pen starts solid. Nothing is repainted here; the new pens take effect on the next
        /// PaintGraph.
        /// </summary>
        public void SetLineWidth(float lineWidth)
        {
            defaultPen = new Pen(Color.FromArgb(255, 64, 64, 64), lineWidth);
            redPen = new Pen(Color.Red, lineWidth);
            whitePen = new Pen(Color.White, lineWidth);

            linkPen = new Pen(Color.FromArgb(255, 32, 32, 32), lineWidth);
            linkPen.DashStyle = DashStyle.Dash;
            linkPen.DashPattern = new float[] { 1, 2 };
            linkPen.DashOffset = 0;

            refPen = new Pen(Color.FromArgb(255, 64, 64, 64), lineWidth);
        }

        /// <summary>
        /// Scrolls 50 pixels per wheel notch and clamps to Maximum - LargeChange + 1, the highest
        /// value the bar itself allows; with Maximum 500 and LargeChange 128 that limit is 373.
        /// Setting Value raises ValueChanged, which repaints.
        /// </summary>
        private void SessionViewControl_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta < 0)
            {
                // A negative delta means the wheel turned toward the user, so the view moves down.
                if (vScrollBar1.Value + 50 < vScrollBar1.Maximum - vScrollBar1.LargeChange + 1)
                    vScrollBar1.Value += 50;
                else
                    vScrollBar1.Value = vScrollBar1.Maximum - vScrollBar1.LargeChange + 1;
            }
            else
            {
                // Clamp at the top instead of going below zero.
                if (vScrollBar1.Value - 50 > 0)
                    vScrollBar1.Value -= 50;
                else
                    vScrollBar1.Value = 0;
            }
        }


        protected override void Dispose(bool disposing)
		{
            if (disposing && components!=null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Empties the view and resets the scroll position and session labels. maxX, maxY and the
        /// scroll maxima keep their last values until the next Recalculate. The final repaint draws
        /// only a white background because Items and SessionText are now null.
        /// </summary>
        public void Clear()
        {
            this.Items=null;
            this.x0=0;
            this.y0=0;
            hScrollBar1.Value=0;
            vScrollBar1.Value=0;
            this.SessionText=null;
            this.SessionID=-1;
            this.Complete=false;
            this.SessionCountry=null;
            RefreshView();
        }

        /// <summary>
        /// Runs four passes over Items in a fixed order. The first sets each item's type. The
        /// second links items to referers, and the third assigns arc levels. The last places pages,
        /// redirects and async requests first, then images beneath their referer. Each pass depends
        /// on the one before it, so they cannot be reordered.
        /// </summary>
        public void Recalculate()
        {
            // Minimum extents, so an empty session still has a scroll range.
            maxX=StartXOffset+200;
            maxY=StartYOffset+ImageRows;

            if (this.Items==null || this.Items.Count==0)
            {
                hScrollBar1.Maximum=maxX;
                vScrollBar1.Maximum=maxY;
                RefreshView();
                return;
            }

            for (int i=0;i<Items.Count;i++)
            {
                SessionViewItem item=(SessionViewItem)Items[i];
                // Script requests become pages, or redirects when the status is 301 or 302; all
                // other requests become async requests or images.
                if (item.Request.IsScript)
                {
                    // check for redirect
                    if (item.Request.Status!=null)
                        if (item.Request.Status=="302" || item.Request.Status=="301")
                        {
                            item.Type=SessionViewItemType.Redirect;
                            // Skip the Page assignment below so the redirect type is kept.
                            continue;
                        }
                    item.Type=SessionViewItemType.Page;
                }
                else
                {
                    if (item.Request.IsAsync)
                        item.Type=SessionViewItemType.AsyncRequest;
                    else
                        item.Type=SessionViewItemType.Image;
                }
            }
            // link it
            SessionViewItem lastItem=null;
            // lastItem is the latest page, redirect or async request; lastPage is the latest Page
            // only. Both are updated after each item is linked, so they always refer to earlier
            // items.
            SessionViewItem lastPage=null;
            for (int i=0;i<Items.Count;i++)
            {
                SessionViewItem item=(SessionViewItem)Items[i];
                // Linking images to pages must be done after linking pages
                item.Images=0;
                item.ConnectorLevel=0;
                item.ConnectorHeight=0;

                bool foundRef=false;
                item.LinkedByReferer=false;
                // Referer matching runs only when enabled and when the header holds something
                // other than the "-" placeholder.
                if (item.Request.Referer!=null && item.Request.Referer!="-" && DisplayReferer)
                {
                    // try to find the last item that is refered to
                    for (int back=i-1;back >= 0; back--)
                    {
                        // Stop once the scan is more than MaxBackItems behind the current item.
                        if (back<i-MaxBackItems)
                            break;
                        // For images, stop at the first candidate more than ImageInterval seconds
                        // older; an image at 10:01:30 stops at an item from 10:00:20. Only Page
                        // items can be matched.
                        SessionViewItem backItem=(SessionViewItem)Items[back];
                        // check if it is too long bask
                        if (item.Type==SessionViewItemType.Image && item.Request.Time-backItem.Request.Time>new TimeSpan(0, 0, ImageInterval))
                            break;

                        if (backItem.Type==SessionViewItemType.Page)
                        {
                            // Rebuild the candidate's URL with its query string so it can be
                            // compared with the full path in the referer.
                            string url = backItem.Request.Url;
                            if (backItem.Request.QueryString!=null && backItem.Request.QueryString!="-")
                                url+="?"+backItem.Request.QueryString;
                            if (Refers(url, item.Request.Referer))
                            {
                                // found it
                                item.RefererItem=backItem;
                                item.LinkedByReferer=true;
                                foundRef=true;
                                break;
                            }
                        }
                    }
                    // With no earlier match, also accept a page logged up to 5 seconds after this
                    // item.
                    if (!foundRef)
                    {
                        // didn't find one in back, look forward
                        for (int ahead=i+1; ahead < Items.Count; ahead++ )
                        {
                            SessionViewItem aheadItem=(SessionViewItem)Items[ahead];
                            if (aheadItem.Request.Time-item.Request.Time>new TimeSpan(0, 0, 0, 5, 0))
                                break;
                            if (aheadItem.Type==SessionViewItemType.Page)
                            {
                                string url = aheadItem.Request.Url;
                                if (aheadItem.Request.QueryString!=null && aheadItem.Request.QueryString!="-")
                                    url+="?"+aheadItem.Request.QueryString;
                                if (Refers(url, item.Request.Referer))
                                {
                                    // found it
                                    item.RefererItem=aheadItem;
                                    item.LinkedByReferer=true;
                                    foundRef=true;
                                    break;
                                }
                            }
                        }
                        
                    }
                }
                // Fall back to the last page before this item; for items before any page this
                // stays null and no link is drawn.
                if (!foundRef)
                    item.RefererItem=lastPage;

                // True when the referer is the page, redirect or async request placed just before
                // this item; such links are drawn as a short horizontal line instead of an arc.
                item.DirectLink = item.RefererItem == lastItem;

                // Images and async requests do not break a direct chain between pages.
                if (item.Type != SessionViewItemType.Image && item.Type!=SessionViewItemType.AsyncRequest )
                    lastItem=item;
                if (item.Type==SessionViewItemType.Page)
                    lastPage=item;
            }

            // Calculate sizes and coordinates
            maxConnectorLevel=1;
            // Walks from last to first so that later, shorter arcs get their levels first. A
            // referer whose level is still 0 starts at level 1 and rises one above the tallest arc
            // already marked on any page in between. All pages from the referer to the item are
            // then marked with that height. Example with pages A,B,C,D, where D refers to B and C
            // refers to A: B gets level 1, and B, C and D are marked with height 1. A then sees B
            // at height 1 and gets level 2, so the arc from A to C passes over the arc from B to
            // D.
            for (int i=Items.Count-1;i>=0;i--)
            {
                SessionViewItem item=(SessionViewItem)Items[i];
                if (item.Type!=SessionViewItemType.Image && item.Type!=SessionViewItemType.AsyncRequest && item.RefererItem!=null)
                {
                    if (item.RefererItem.ConnectorLevel==0)
                    {
                        //calculate connector level
                        item.RefererItem.ConnectorLevel=1;
                        // IndexOf is a linear search, which makes this pass quadratic in the
                        // number of items.
                        for (int j=Items.IndexOf(item.RefererItem)+1;j<i;j++)
                        {
                            SessionViewItem node=(SessionViewItem)Items[j];
                            if (node.Type!=SessionViewItemType.Image && node.Type!=SessionViewItemType.AsyncRequest && node.ConnectorHeight>=item.RefererItem.ConnectorLevel)
                            {
                                int level=node.ConnectorHeight+1;
                                item.RefererItem.ConnectorLevel=level;
                                if (level>maxConnectorLevel)
                                    maxConnectorLevel=level;
                            }
                        }
                    }
                    // Raise every page between the referer and the item, both ends included, to at
                    // least the referer's level so that later arcs in that span go higher.
                    for (int j=Items.IndexOf(item.RefererItem);j<=i;j++)
                    {
                        SessionViewItem node=(SessionViewItem)Items[j];
                        if (node.Type!=SessionViewItemType.Image && node.Type!=SessionViewItemType.AsyncRequest && node.ConnectorHeight<=item.RefererItem.ConnectorLevel)
                        {
                            node.ConnectorHeight=item.RefererItem.ConnectorLevel;
                        }
                    }
                }
            }

            // Copy Display flag
            for (int i = 0; i < Items.Count; i++)
            {
                // An item's DisplayRefererFlag is appended to its referer's DisplayFlag unless
                // already contained there: "A" plus "B" gives "AB", and a second "A" leaves it
                // unchanged. An image's checkpoint is copied to its referer only when the referer
                // has none.
                SessionViewItem item = (SessionViewItem)Items[i];
                if (item.Request.DisplayRefererFlag != null && item.RefererItem != null)
                {
                    if (item.RefererItem.Request.DisplayFlag == null)
                        item.RefererItem.Request.DisplayFlag = item.Request.DisplayRefererFlag;
                    else if (item.RefererItem.Request.DisplayFlag.IndexOf(item.Request.DisplayRefererFlag) < 0)
                        item.RefererItem.Request.DisplayFlag += item.Request.DisplayRefererFlag;
                }
                if (item.Request.DisplayCheckpoint > 0 && item.Type == SessionViewItemType.Image && item.RefererItem != null && item.RefererItem.Request.DisplayCheckpoint==0)
                        item.RefererItem.Request.DisplayCheckpoint = item.Request.DisplayCheckpoint;
            }


            // Calculate position

            int y=StartYOffset+(maxConnectorLevel-1)*LinkSpace;
            // All page, redirect and async boxes share row y. For example, with StartYOffset 180,
            // LinkSpace 8 and maxConnectorLevel 3, y is 196.
            int x=StartXOffset;
            // Timing is measured from the previous non-image item, so images never add horizontal
            // space.
            SessionViewItem lastPageItem = null;
            for (int i=0;i<Items.Count;i++)
            {
                SessionViewItem item=(SessionViewItem)Items[i];
                // Each box first moves right by the time since the previous non-image item, then
                // reserves its own width plus Space. A 30 second gap at 200 pixels per minute adds
                // 100 pixels, then 16+8 more after the box.
                if (item.Type==SessionViewItemType.Redirect)
                {
                    if (lastPageItem != null)
                        x += (int)((item.Request.Time - lastPageItem.Request.Time).TotalMinutes * PixelPerMinute);
                    item.X=x;
                    item.Y=y;
                    item.Width=RedirectWidth;
                    item.Height=RedirectHeight;
                    x+=PageWidth+Space;
                }
                else if (item.Type==SessionViewItemType.Page)
                {
                    if (lastPageItem != null)
                        x += (int)((item.Request.Time - lastPageItem.Request.Time).TotalMinutes * PixelPerMinute);
                    item.X=x;
                    item.Y=y;
                    item.Width=PageWidth;
                    item.Height=PageHeight;
                    x+=PageWidth+Space;
                }
                else if (item.Type==SessionViewItemType.AsyncRequest)
                {
                    // Async requests sit AsyncYOffset below the page row as PageWidth squares,
                    // drawn later as circles.
                    if (lastPageItem != null)
                        x += (int)((item.Request.Time - lastPageItem.Request.Time).TotalMinutes * PixelPerMinute);
                    item.X=x;
                    item.Y=y+AsyncYOffset;
                    item.Width=PageWidth;
                    item.Height=PageWidth;
                    x+=PageWidth+Space;
                }

                if (item.Type!=SessionViewItemType.Image)
                    lastPageItem=item;
            }
            // Images are placed in a separate pass because their position comes from their
            // referer's final coordinates. The nth image of a page goes n RowHeights below it.
            // With referer Y 196, Height 24, RowHeight 24 and ImageYOffset 2, the third image
            // lands at Y 294.
            for (int i=0;i<Items.Count;i++)
            {
                SessionViewItem item=(SessionViewItem)Items[i];
                if (item.Type==SessionViewItemType.Image)
                {
                    if (item.RefererItem!=null)
                    {
                        item.RefererItem.Images++;
                        item.X=item.RefererItem.X+ImageOffset;
                        item.Y=item.RefererItem.Y+item.RefererItem.Height+(item.RefererItem.Images*RowHeight)+ImageYOffset;
                        item.Width=ImageWidth;
                        item.Height=ImageHeight;
                    }
                    else
                    {
                        // An image without a referer gets X 0, and both paint loops skip items
                        // with X <= 0.
                        item.X=0;
                    }
                }
                // Track the far edges of the graph for the scroll ranges and CopyGraph.
                if (item.X>maxX)
                    maxX=item.X;
                if (item.Y>maxY)
                    maxY=item.Y;
            }
            hScrollBar1.Maximum=maxX;
            vScrollBar1.Maximum=maxY;
            RefreshView();
        }

        private bool Refers(string url, string referer)
        {
            if (referer.Length<8)
                return false;
            int i;
            i=referer.IndexOf("//");
            if (i<0 || referer.Length<i+2)
                return false;
            int j=referer.IndexOf('/',i+2);
            if (j>=0)
            {
                // The first argument pair reads the referer from its path start j; the second
                // reads the url from its start.
                if (String.Compare(referer, j, url, 0, referer.Length-j, true)==0)
                    return true;
                else
                {
                    // checking named index page
                    if (referer[referer.Length-1]=='/')
                    {
                        for (int x=0;x<defaultPages.Length;x++)
                        {
                            if (String.Compare(referer+defaultPages[x], j, url, 0, url.Length, true)==0)
                                return true;
                        }
                        return false;
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Redraws the whole off-screen buffer at the current scroll position and shows it.
        /// </summary>
        public void RefreshView()
        {
            PaintGraph(true);
        }

        /// <summary>
        /// Renders the entire graph from the origin into a new bitmap that the caller owns and must
        /// dispose. The size is the graph extent plus a 100 pixel margin, capped at 4096x2048, so
        /// wider graphs are cut off on the right or bottom.
        /// </summary>
        public Bitmap CopyGraph(bool clear)
        {
            int graphWidth=maxX+ImageRows;
            int graphHeight=maxY+ImageRows;
            if (graphWidth>4096)
                graphWidth=4096;
            if (graphHeight>2048)
                graphHeight=2048;
            Bitmap bm=new Bitmap(graphWidth, graphHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            Graphics g = Graphics.FromImage(bm);
            g.SmoothingMode=SmoothingMode.AntiAlias;
            PaintGraphToGraphics(g, clear, 0, 0, bm.Width, bm.Height);
            g.Dispose();
            return bm;
        }

        /// <summary>
        /// Draws into screenBuffer, then refreshes the panel so its Paint handler copies the buffer
        /// to screen. It tries up to 9 times to get a Graphics from the bitmap, sleeping 100 ms
        /// after each failure. If every attempt fails, g stays null, and the resulting exception,
        /// like any error while painting, is caught and nothing is shown.
        /// </summary>
        private void PaintGraph(bool clear)
        {
            if (screenBuffer==null)
                return;
            Graphics g=null;
            try
            {
                for (int i = 1; i < 10; i++)
                {
                    try
                    {
                        g = Graphics.FromImage(screenBuffer);
                        break;
                    }
                    catch
                    {
                        Thread.Sleep(100);
                    }
                }
                g.SmoothingMode = SmoothingMode.AntiAlias;
                PaintGraphToGraphics(g, clear, this.x0, this.y0, this.screenBuffer.Width, this.screenBuffer.Height);
                g.Dispose();

                panelContent.Refresh();
            }
            catch
            {}
        }

        /// <summary>
        /// Draws in graph coordinates. The matrix maps the output rectangle onto one shifted by
        /// (-x0,-y0), which is a pure translation, so an item at X 450 with x0 300 appears at 150.
        /// Labels are drawn first, then all links, then boxes on top of the links.
        /// </summary>
        private void PaintGraphToGraphics(Graphics g, bool clear, int x0, int y0, int width, int height)
        {
            g.Transform = new System.Drawing.Drawing2D.Matrix(new Rectangle(0, 0, width, height), new Point[] { new Point(-x0, -y0), new Point(-x0 + width, -y0), new Point(-x0, -y0 + height) });
            if (clear)
                g.Clear(Color.White);

            // Print session identification
            if (SessionText!=null)
            {
                // The session label and flag sit near the graph origin, so they are drawn only
                // while the view's left edge is left of StartXOffset.
                if (x0 < StartXOffset)
                {
                    g.DrawString(SessionText, defaultFont, defaultBrush, SessionTextX, SessionTextY);
                    if (SessionCountry!=null)
                    {
                        // Looks up a bitmap resource named from the lower-cased country plus
                        // "_flag"; none is drawn if the lookup returns null. The flag is scaled by
                        // ppp only when ppp exceeds 1.5, and is drawn at natural size otherwise.
                        Bitmap bm=(Bitmap)Flags.ResourceManager.GetObject(SessionCountry.ToLower()+"_flag");
                        if (bm!=null)
                        {
                            float scale=(ppp > 1.5f) ? ppp : 1f;
                            g.DrawImage(bm, (int)(65*ppp), (int)(11*ppp), bm.Width*scale, bm.Height*scale);
                        }
                    }
                }
            }
            if (Items==null)
                return;
            // A very large start value means every row is free for the first label.
            for (int i=0;i<TextRows;i++)
                textRowPos[i]=9999999;
            // Labels are placed from the last item back to the first. Each goes into the lowest
            // row whose leftmost label begins right of where this label ends. Row r sits r
            // TextRowHeights higher. A label that fits none of the TextRows rows is not drawn.
            Pen textLinkPen=new Pen(Color.LightGray);
            // print text
            for (int i=Items.Count-1;i>=0;i--)
            {
                SessionViewItem item=(SessionViewItem)Items[i];
                // Labels are drawn only for items between 200 pixels left of the view and 400
                // pixels past its right edge.
                if (item.X < x0 -200 || item.X > x0 + width + 400)
                    continue;

                // Print text
                if (item.Type==SessionViewItemType.Page || item.Type==SessionViewItemType.Redirect || item.Type==SessionViewItemType.AsyncRequest )
                {
                    string text=GetItemText(item, MaxTextLength);
                    SizeF size=g.MeasureString(text,defaultFont);
                    for (int r=0;r<TextRows;r++)
                        if (item.X+(int)size.Width<textRowPos[r])
                        {
                            // The label's bottom sits TextSpace above the row line; a light grey
                            // leader runs from the box centre up to that line.
                            g.DrawString(text,defaultFont,defaultBrush,item.X,StartYOffset-r*TextRowHeight - size.Height - TextSpace);
                            textRowPos[r] = item.X;
                            g.DrawLine(textLinkPen, item.X + item.Width / 2, item.Y + item.Height / 2, item.X + item.Width / 2, StartYOffset - r * TextRowHeight - TextSpace);
                            break;
                        }
                }
            }
            textLinkPen.Dispose();

            // links first
            for (int i=0;i<Items.Count;i++)
            {
                // Links come first so the boxes drawn in the next loop cover their ends.
                SessionViewItem item=(SessionViewItem)Items[i];
                // An item counts as visible while any part of it could fall between the view's
                // left edge and 200 pixels beyond its right edge.
                bool inRange = !(item.X < x0 - item.Width || item.X > x0 + width + 200);
                // X <= 0 marks images that have no referer.
                if (item.X <= 0)
                    continue;

                switch (item.Type)
                {
                    // Page and redirect links are drawn whether or not the item is visible,
                    // because an arc can cross the view even when both of its ends are off screen.
                    case SessionViewItemType.Page:
                        PaintPageLink(item, g);
                        break;
                    case SessionViewItemType.Redirect:
                        PaintPageLink(item, g);
                        break;
                    case SessionViewItemType.Image:
                        if (inRange)
                            PaintImageLink(item, g);
                        break;
                    case SessionViewItemType.AsyncRequest:
                        if (inRange)
                            PaintImageLink(item, g);
                        break;
                }

            }

            // then page boxes over
            for (int i = 0; i < Items.Count; i++)
            {
                // Boxes are drawn only when in range, over the links drawn above.
                SessionViewItem item = (SessionViewItem)Items[i];
                bool inRange = !(item.X < x0 - item.Width || item.X > x0 + width + 200);
                if (item.X <= 0)
                    continue;

                switch (item.Type)
                {
                    case SessionViewItemType.Page:
                        if (inRange)
                            PaintPage(item, g);
                        break;
                    case SessionViewItemType.Redirect:
                        if (inRange)
                            PaintRedirect(item, g);
                        break;
                    case SessionViewItemType.Image:
                        if (inRange)
                            PaintImage(item, g);
                        break;
                    case SessionViewItemType.AsyncRequest:
                        if (inRange)
                            PaintAsync(item, g);
                        break;
                }
            } 
        }

        /// <summary>
        /// Draws an elbow from the bottom centre of the referer down to the item's vertical middle,
        /// then across to its left edge, with X rounded down to an even number. The line is solid
        /// when the link came from a referer match and dotted when it came from the last-page
        /// fallback.
        /// </summary>
        private void PaintImageLink(SessionViewItem item, Graphics g)
        {
            if (item.RefererItem != null)
            {
                Pen p;
                if (item.LinkedByReferer)
                    p = refPen;
                else
                    p=linkPen;
                Point[] points=new Point[]{
                    new Point(item.RefererItem.X + item.RefererItem.Width / 2, item.RefererItem.Y + item.RefererItem.Height),
                    new Point(item.RefererItem.X + item.RefererItem.Width / 2, item.Y + item.Height / 2),
                    new Point((item.X / 2) * 2, item.Y + item.Height / 2) 
                };
                g.DrawLines(p,points);
            }
        }

        /// <summary>
        /// A direct link is a horizontal line at the item's mid height, running back to the
        /// referer's right edge. Any other link is an arc: up from the item at a quarter of its
        /// width, across at height level above the boxes, and down to the referer at three quarters
        /// of its width. Redirect ends use the top point of the diamond instead. With
        /// ConnectorLevel 2 and LinkSpace 8, the arc runs 18 pixels above the box tops. Only pages
        /// get an arrowhead.
        /// </summary>
        private void PaintPageLink(SessionViewItem item, Graphics g)
        {
            if (item.RefererItem!=null)
            {
                Pen p;
                if (item.LinkedByReferer)
                    p = refPen;
                else
                    p=linkPen;
                if (item.DirectLink)
                {
                    g.DrawLine(p,item.X,item.Y+item.Height/2,item.RefererItem.X+item.RefererItem.Width,item.Y+item.Height/2);
                    // Draw arrow
                    if (item.Type==SessionViewItemType.Page)
                    {
                        Point[] points=new Point[]{ 
                        new Point(item.X-ArrowSize2,item.Y+item.Height/2-ArrowSize1), 
                        new Point(item.X,item.Y+item.Height/2),
                        new Point(item.X-ArrowSize2,item.Y+item.Height/2+ArrowSize1) 
                    };
                        g.FillPolygon(arrowBrush, points);
                    }
                }
                else
                {
                    int level=item.RefererItem.ConnectorLevel*LinkSpace+2;
                    SessionViewItem node=item.RefererItem;
                    Point point1, point2, point3, point4;
                    if (item.Type == SessionViewItemType.Redirect)
                    {
                        point1 = new Point(item.X + item.Width / 2, item.Y + item.Height / 2 - item.Width / 2);
                        point2 = new Point(item.X + item.Width / 2, item.Y -level);
                    }
                    else
                    {
                        point1=new Point(item.X+item.Width/4,item.Y);
                        point2=new Point(item.X+item.Width/4,item.Y-level);
                    }
                    if (node.Type == SessionViewItemType.Redirect)
                    {
                        point3 = new Point(node.X + node.Width / 2, node.Y + node.Height / 2 - node.Width / 2);
                        point4 = new Point(node.X + node.Width / 2, node.Y - level);
                    }
                    else
                    {
                        point3=new Point(node.X+node.Width*3/4,node.Y);
                        point4=new Point(node.X+node.Width*3/4,node.Y-level);
                    }

                    Point[] points=new Point[]{ point1, point2, point4, point3 };
                    g.DrawLines(p,points);
                    // Draw arrow
                    if (item.Type==SessionViewItemType.Page)
                    {
                        points=new Point[]{ 
								new Point(item.X+item.Width/4-ArrowSize1,item.Y-ArrowSize2), 
								new Point(item.X+item.Width/4,item.Y),
								new Point(item.X+item.Width/4+ArrowSize1,item.Y-ArrowSize2) 
							};
                        g.FillPolygon(arrowBrush,points);
                    }
                }
            }
        }

        /// <summary>
        /// Fill colour follows the status: 4xx or 5xx red, 304 or "000" white, other 3xx light
        /// green, anything else or no status light blue. A "000" page gets a dotted border, and the
        /// mouse handlers ignore it. Below the box, a non-GET method's first letter, the
        /// DisplayFlag text and a red numbered checkpoint badge are added as needed.
        /// </summary>
        private void PaintPage(SessionViewItem item, Graphics g)
        {
			Brush b;
			if (item.Request.Status!=null)
			{
				if (item.Request.Status.StartsWith("5") || item.Request.Status.StartsWith("4") )
					b = new SolidBrush(Color.Red);
				else if (item.Request.Status=="304" || item.Request.Status == "000")
					b = new SolidBrush(Color.White);
				else if (item.Request.Status.StartsWith("3"))
					b = new SolidBrush(Color.LightGreen);
                else
                    b = new SolidBrush(Color.FromArgb(255, 168, 208, 255));
            }
			else
                b = new SolidBrush(Color.FromArgb(255, 168, 208, 255));
            Rectangle rectangle=new Rectangle(item.X,item.Y,item.Width,item.Height);
			g.FillRectangle(b,rectangle);
            b.Dispose();
            if (item.Request.Status == "000")
                g.DrawRectangle(linkPen, rectangle);
            else
                g.DrawRectangle(defaultPen, rectangle);

            if (item.Request.Method!=null && item.Request.Method!=String.Empty && item.Request.Method!="-" && string.Compare(item.Request.Method, "GET", true) != 0)
                g.DrawString(item.Request.Method.Substring(0, 1), defaultFont, defaultBrush, item.X + (int)(3 * ppp), item.Y + (int)(6 * ppp));
            if (item.Request.DisplayFlag != null)
                g.DrawString(item.Request.DisplayFlag, defaultFont, defaultBrush, item.X + item.Width / 2 + (int)(2 * ppp), item.Y + item.Height + (int)(1 * ppp));
            if (item.Request.DisplayCheckpoint > 0)
            {
                g.FillRectangle(redBrush, item.X + item.Width / 2 - (int)(10 * ppp), item.Y + item.Height + (int)(3 * ppp), (int)(8 * ppp), (int)(9 * ppp));
                g.DrawRectangle(redPen, item.X + item.Width / 2 - (int)(10 * ppp), item.Y + item.Height + (int)(3 * ppp), (int)(8 * ppp), (int)(9 * ppp));
                g.DrawString(item.Request.DisplayCheckpoint.ToString(), defaultFont, whiteBrush, item.X + item.Width / 2 - (int)(10 * ppp), item.Y + item.Height + (int)(1 * ppp));
            }
        }

        /// <summary>
        /// Draws a light green diamond as wide as the item, centred on its mid height, with the
        /// same method letter, flag and checkpoint marks as a page.
        /// </summary>
        private void PaintRedirect(SessionViewItem item, Graphics g)
        {
            Brush b = new SolidBrush(Color.LightGreen);
            Point[] points=new Point[] { 
                new Point(item.X,item.Y+item.Height/2),
                new Point(item.X+item.Width/2,item.Y+item.Height/2-item.Width/2),
                new Point(item.X+item.Width-1,item.Y+item.Height/2),
                new Point(item.X+item.Width/2,item.Y+item.Height/2+item.Width/2)};
            g.FillPolygon(b, points);
            b.Dispose();
            g.DrawPolygon(defaultPen,points);

            if (item.Request.Method!=null && item.Request.Method!=String.Empty && item.Request.Method!="-" && string.Compare(item.Request.Method, "GET", true) != 0)
                g.DrawString(item.Request.Method.Substring(0,1),defaultFont,defaultBrush,item.X+(int)(3.5*ppp),item.Y+(int)(6.5*ppp));
            if (item.Request.DisplayFlag != null)
                g.DrawString(item.Request.DisplayFlag, defaultFont, defaultBrush, item.X + item.Width / 2 + (int)(2 * ppp), item.Y + item.Height - (int)(2 * ppp));
            if (item.Request.DisplayCheckpoint > 0)
            {
                g.FillRectangle(redBrush,item.X+item.Width/2-(int)(10*ppp),item.Y+item.Height+(int)(3*ppp),(int)(8*ppp),(int)(9*ppp));
                g.DrawRectangle(redPen,item.X+item.Width/2-(int)(10*ppp), item.Y+item.Height+(int)(3*ppp),(int)(8*ppp),(int)(9*ppp));
                g.DrawString(item.Request.DisplayCheckpoint.ToString(), defaultFont, whiteBrush, item.X + item.Width / 2 - (int)(10 * ppp), item.Y + item.Height + (int)(1 * ppp));
            }
        }

        /// <summary>
        /// Uses the same status colours as PaintPage except that "000" gets no special case. The
        /// file name is drawn to the right on a white patch so that link lines behind it stay
        /// hidden.
        /// </summary>
        private void PaintImage(SessionViewItem item, Graphics g)
        {
			Brush b;
			if (item.Request.Status!=null)
			{
				if (item.Request.Status.StartsWith("5") || item.Request.Status.StartsWith("4") )
					b = new SolidBrush(Color.Red);
				else if (item.Request.Status=="304")
					b = new SolidBrush(Color.White);
				else if (item.Request.Status.StartsWith("3"))
					b = new SolidBrush(Color.LightGreen);
                else
                    b = new SolidBrush(Color.FromArgb(255, 168, 208, 255));
            }
			else
                b = new SolidBrush(Color.FromArgb(255, 168, 208, 255));
            Rectangle rectangle=new Rectangle(item.X,item.Y,item.Width,item.Height);
            g.FillRectangle(b, rectangle);
            b.Dispose();
            g.DrawRectangle(defaultPen, rectangle);
            string text=GetItemName(item, 20, false);
            SizeF size=g.MeasureString(text,defaultFont);
            g.FillRectangle(whiteBrush, item.Width+item.X + (int)(1 * ppp), item.Y, size.Width + (int)(3 * ppp), size.Height);
            g.DrawString(text, defaultFont, defaultBrush, item.Width + item.X + (int)(3 * ppp), item.Y);
        }

        /// <summary>
        /// Drawn as a circle. OPTIONS requests are white whatever their status, and an async
        /// request with no status is LightBlue rather than the page's light blue.
        /// </summary>
        private void PaintAsync(SessionViewItem item, Graphics g)
        {
			Brush b;
			if (item.Request.Status!=null)
			{
                if (item.Request.Method == "OPTIONS")
                    b = new SolidBrush(Color.White);
                else if (item.Request.Status.StartsWith("5") || item.Request.Status.StartsWith("4") )
					b = new SolidBrush(Color.Red);
				else if (item.Request.Status=="304")
					b = new SolidBrush(Color.White);
				else if (item.Request.Status.StartsWith("3"))
					b = new SolidBrush(Color.LightGreen);
                else
                    b = new SolidBrush(Color.FromArgb(255, 168, 208, 255));
            }
			else
				b = new SolidBrush(Color.LightBlue);

            Rectangle rectangle=new Rectangle(item.X,item.Y,item.Width,item.Height);
			g.FillEllipse(b,rectangle);
            b.Dispose();
            g.DrawEllipse(defaultPen, rectangle);
            if (item.Request.DisplayFlag != null)
                g.DrawString(item.Request.DisplayFlag, defaultFont, defaultBrush, item.X + item.Width / 2 - (int)(2 * ppp), item.Y + item.Height);
        }

        /// <summary>
        /// Builds a label of two or three lines: the time as HH:mm:ss, the URL, then DisplayText
        /// or, failing that, the query string. That last line is cut to maxlength characters plus
        /// "..", so a 30 character query with limit 22 shows its first 22 characters and "..".
        /// </summary>
        private string GetItemText(SessionViewItem item, int maxlength)
        {
            string text = string.Format("{0:HH:mm:ss}", item.Request.Time) + "\r\n" + item.Request.Url + "\r\n";

            if (item.Request.DisplayText != null)
            {
                if (item.Request.DisplayText.Length > maxlength)
                    text += item.Request.DisplayText.Substring(0, maxlength) + "..\r\n";
                else
                    text += item.Request.DisplayText + "\r\n";
            }
            else if (item.Request.QueryString != null && item.Request.QueryString != "-")
            {
                if (item.Request.QueryString.Length > maxlength)
                    text += item.Request.QueryString.Substring(0, maxlength) + "..\r\n";
                else
                    text += item.Request.QueryString + "\r\n";
            }

            return text;
        }

		/// <summary>
		/// Takes the part of the URL after its last '/'. With cutEnd it also drops everything from
		/// the first '.'. Names longer than maxlength keep maxlength-1 characters plus "..", so a
		/// 25 character name with limit 20 becomes 21 characters. A leading '*' is added when the
		/// item has a DisplayFlag.
		/// </summary>
		private string GetItemName(SessionViewItem item, int maxlength, bool cutEnd)
        {
			string name=item.Request.Url;
			int i=name.LastIndexOf("/");
			if (i>=0)
				name=name.Substring(i+1);

            if (cutEnd)
            {
                i = name.IndexOf(".");
                if (i >= 0)
                    name = name.Substring(0, i);
            }

			if (name.Length>maxlength)
				name = name.Substring(0, maxlength - 1) + "..";

            if (item.Request.DisplayFlag != null)
                name = "*" + name;

            return name;
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
		private void InitializeComponent()
		{
			this.panelContent = new System.Windows.Forms.Panel();
			this.vScrollBar1 = new System.Windows.Forms.VScrollBar();
			this.hScrollBar1 = new System.Windows.Forms.HScrollBar();
			this.SuspendLayout();
			// 
			// panelContent
			// 
			this.panelContent.BackColor = System.Drawing.Color.White;
			this.panelContent.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelContent.Location = new System.Drawing.Point(16, 32);
			this.panelContent.Name = "panelContent";
			this.panelContent.Size = new System.Drawing.Size(216, 112);
			this.panelContent.TabIndex = 0;
			this.panelContent.Click += new System.EventHandler(this.panelContent_Click);
			this.panelContent.Paint += new System.Windows.Forms.PaintEventHandler(this.panelContent_Paint);
			this.panelContent.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelContent_MouseDown);
			this.panelContent.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelContent_MouseMove);
			// 
			// vScrollBar1
			// 
			this.vScrollBar1.LargeChange = 128;
			this.vScrollBar1.Location = new System.Drawing.Point(488, 88);
			this.vScrollBar1.Maximum = 500;
			this.vScrollBar1.Name = "vScrollBar1";
			this.vScrollBar1.Size = new System.Drawing.Size(16, 160);
			this.vScrollBar1.SmallChange = 32;
			this.vScrollBar1.TabIndex = 1;
			this.vScrollBar1.ValueChanged += new System.EventHandler(this.vScrollBar1_ValueChanged);
			// 
			// hScrollBar1
			// 
			this.hScrollBar1.LargeChange = 800;
			this.hScrollBar1.Location = new System.Drawing.Point(48, 328);
			this.hScrollBar1.Maximum = 1000;
			this.hScrollBar1.Name = "hScrollBar1";
			this.hScrollBar1.Size = new System.Drawing.Size(192, 16);
			this.hScrollBar1.SmallChange = 32;
			this.hScrollBar1.TabIndex = 2;
			this.hScrollBar1.ValueChanged += new System.EventHandler(this.hScrollBar1_ValueChanged);
			// 
			// SessionViewControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.hScrollBar1);
			this.Controls.Add(this.vScrollBar1);
			this.Controls.Add(this.panelContent);
			this.Name = "SessionViewControl";
			this.Size = new System.Drawing.Size(544, 368);
			this.Load += new System.EventHandler(this.SessionViewControl_Load);
			this.Resize += new System.EventHandler(this.SessionViewControl_Resize);
			this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// The new sizes are used in layout at the next Resize.
        /// </summary>
        public void SetScrollbarSizes(int size)
        {
            vScrollBar1.Width = size;
            hScrollBar1.Height = size;
        }

        /// <summary>
        /// Puts the scroll bars along the right and bottom edges and fills the rest with the panel.
        /// The buffer is recreated only when the panel is larger than 10x10. The old buffer is
        /// disposed first, and the new one matches the panel's graphics resolution.
        /// </summary>
        private void SessionViewControl_Resize(object sender, System.EventArgs e)
        {
            vScrollBar1.Top=0;
            vScrollBar1.Left=this.Width-vScrollBar1.Width;
            vScrollBar1.Height=this.Height-hScrollBar1.Height;
            hScrollBar1.Top=this.Height-hScrollBar1.Height;
            hScrollBar1.Left=0;
            hScrollBar1.Width=this.Width-vScrollBar1.Width;
            panelContent.Top=0;
            panelContent.Left=0;
            panelContent.Width=this.Width-vScrollBar1.Width;
            panelContent.Height=this.Height-hScrollBar1.Height;
            if (panelContent.Width>10 && panelContent.Height>10)
            {
                if (screenBuffer!=null)
                    screenBuffer.Dispose();
                using (Graphics panelGraphics=panelContent.CreateGraphics())
                    screenBuffer=new Bitmap(panelContent.Width, panelContent.Height, panelGraphics);
                PaintGraph(true);
            }
        }

        /// <summary>
        /// Measures the height of "X" in 6.5pt Arial on the panel, which follows the display's DPI,
        /// and scales every layout size from it. A height of 10 gives StartXOffset 270,
        /// StartYOffset 170, PageWidth 14, PixelPerMinute 160 and ppp 1.0. Items laid out earlier
        /// keep their old coordinates until Recalculate runs again.
        /// </summary>
        private void CalculateSizes()
        {
            Graphics graph;
            graph=panelContent.CreateGraphics();
            Font measureFont=new Font("Arial", 6.5f);
            SizeF size = graph.MeasureString("X", measureFont);
            measureFont.Dispose();
            graph.Dispose();
            this.StartXOffset=(int)(size.Height*27);
            this.StartYOffset=(int)(size.Height*17);
            this.AsyncYOffset=(int)(size.Height*2.7);
            this.PageWidth=(int)(size.Height*1.4);
            this.PageHeight=(int)(size.Height*2.2);
            this.RedirectWidth=(int)(size.Height*1.6);
            this.RedirectHeight=(int)(size.Height*2.4);
            this.ImageWidth=(int)(size.Height*1.4);
            this.ImageHeight=(int)(size.Height*1.1);
            this.RowHeight=(int)(size.Height*2.2);
            this.ImageOffset=(int)(size.Height*1.2);
            this.ImageYOffset=(int)(size.Height*0.6);
            this.Space=(int)(size.Height*0.8);
            // Truncated to a whole number of pixels per minute.
            this.PixelPerMinute=(int)(size.Height*16);
            this.TextSpace=(int)(size.Height*2);
            this.TextRowHeight=(int)(size.Height*4);
            this.LinkSpace=(int)(size.Height*0.8);
            this.SessionTextX=(int)(size.Height*1);
            this.SessionTextY=(int)(size.Height*1);
            this.ArrowSize1=(int)(size.Height*0.4);
            this.ArrowSize2=(int)(size.Height*0.4);
            // The backward search limit also scales with font height, to 25 items per pixel of
            // height.
            this.MaxBackItems=(int)(size.Height*25);
            this.ppp = size.Height * 0.1f;
            this.MaxTextLength=22;
        }

        /// <summary>
        /// Store the new horizontal offset and redraw the buffer at it.
        /// </summary>
        private void hScrollBar1_ValueChanged(object sender, System.EventArgs e)
        {
            x0 = hScrollBar1.Value;
            PaintGraph(true);
        }

        /// <summary>
        /// Store the new vertical offset and redraw the buffer at it.
        /// </summary>
        private void vScrollBar1_ValueChanged(object sender, System.EventArgs e)
        {
            y0 = vScrollBar1.Value;
            PaintGraph(true);
        }

        /// <summary>
        /// Copies the finished buffer to the panel; any drawing error is caught and ignored.
        /// </summary>
        private void panelContent_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if (screenBuffer!=null)
            {
                Graphics g=e.Graphics;
                try
                {
                    g.DrawImage(screenBuffer, 0, 0, screenBuffer.Width, screenBuffer.Height);
                }
                catch{}
            }
        }

        private void panelContent_Click(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Converts the panel point to graph coordinates by adding the scroll offsets. ItemClick is
        /// raised for every item whose box contains the point, edges included, so overlapping items
        /// each raise one event. Items with status "000" are skipped, and the event carries the
        /// panel-relative point.
        /// </summary>
        private void panelContent_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (this.ItemClick!=null && Items!=null)
            {
                int x=e.X+this.x0;
                int y=e.Y+this.y0;
                for (int i=0;i<Items.Count;i++)
                {
                    SessionViewItem item=(SessionViewItem)Items[i];
                    if (x>=item.X && x<=item.X+item.Width && y>=item.Y && y<=item.Y+item.Height && item.Request.Status!="000" )
                    {
                        this.ItemClick(sender, new SessionClickEventArgs(item, e.X, e.Y));
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same hit test as MouseDown to show a hand cursor over any clickable item and
        /// the default cursor elsewhere.
        /// </summary>
        private void panelContent_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!Analyzing)
            {
                bool found = false;
                int x = e.X + this.x0;
                int y = e.Y + this.y0;
                if (Items != null)
                {
                    for (int i = 0; i < Items.Count; i++)
                    {
                        SessionViewItem item = (SessionViewItem)Items[i];
                        if (x >= item.X && x <= item.X + item.Width && y >= item.Y && y <= item.Y + item.Height && item.Request.Status != "000")
                        {
                            found = true;
                        }
                    }
                }
                if (found)
                    this.Cursor = Cursors.Hand;
                else
                    this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Sizes are computed once, when the control loads.
        /// </summary>
        private void SessionViewControl_Load(object sender, EventArgs e)
        {
            this.CalculateSizes();
        }
    }
}
