/*
 * Draws a one-day chart of per-minute activity built from session data. LoadStatistics clears and
 * refills the 1440 minute-of-day arrays, finds their maxima and picks rounded axis scales;
 * PaintGraph then reads those arrays and scales to draw. The paint handler draws onto the control,
 * and Copy draws the same chart into a fixed-size bitmap. Whenever any active session carries
 * time-taken data, the chart splits into two panels: an upper one for sessions, pages and service
 * requests, and a lower one for average time taken on a log axis plus open requests.
 */
using System;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using LogViewLib;

namespace LogViewPro
{
	public class DailyStatsControl : UserControl
	{
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Number of grid intervals on the main chart, giving six horizontal lines from the
		/// baseline to the scale maximum.
		/// </summary>
		const double Lines = 5.0;
		/// <summary>
		/// Number of decades on the time-taken axis; its labels run from 0.01 at the bottom to 10
		/// at the top.
		/// </summary>
		const int LinesTT = 3;
		/// <summary>
		/// Adds one minute so that a session's pages are spread over every minute it touches; a
		/// session from 10:00 to 10:04 gets a timeSpan of 5, matching the five indices the loop
		/// visits.
		/// </summary>
		const double OverTime = 1.0;

		public float LineWidth = 1;
		/// <summary>
		/// Multiplies the 1200 by 320 bitmap size used in Copy.
		/// </summary>
		public double PixelSize = 1.0;

		/// <summary>
		/// Sessions.
		/// </summary>
		private double[] sessions = new double[1440];

		/// <summary>
		/// Pages.
		/// </summary>
		private double[] pages = new double[1440];

		/// <summary>
		/// Async.
		/// </summary>
		private double[] async = new double[1440];

		/// <summary>
		/// TimeTakenCount.
		/// </summary>
		private float[] timeTakenCount = new float[1440];

		/// <summary>
		/// TimeTakenTime.
		/// </summary>
		private float[] timeTakenTime = new float[1440];

		/// <summary>
		/// OpenRequests.
		/// </summary>
		private float[] openRequests = new float[1440];

		/// <summary>
		/// Set by LoadStatistics when any active session has TimeTakenPerMinute; it switches
		/// PaintGraph to the two-panel layout.
		/// </summary>
		private bool drawTimeTaken = false;

		/// <summary>
		/// MaxSessions.
		/// </summary>
		private double maxSessions = 0;

		/// <summary>
		/// MaxPages.
		/// </summary>
		private double maxPages = 0;

		/// <summary>
		/// MaxAsync.
		/// </summary>
		private double maxAsync = 0;

		/// <summary>
		/// MaxOpenRequests.
		/// </summary>
		private float maxOpenRequests = 0;

		/// <summary>
		/// SessionsScale.
		/// </summary>
		private double sessionsScale = 1.0;

		/// <summary>
		/// PagesScale.
		/// </summary>
		private double pagesScale = 1.0;

		private decimal openRequestsScale = 1.0m;

		/// <summary>
		/// Initializes a new instance of the DailyStatsControl class.
		/// </summary>
		public DailyStatsControl()
		{
			// Double-buffered user painting keeps the full redraw on each Paint and Resize from
			// flickering.
			SetStyle(ControlStyles.UserPaint |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.OptimizedDoubleBuffer, true);

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Load Statistics.
		/// </summary>
		/// <param name="sessions">Sessions for statistics.</param>
		public void LoadStatistics(Sessions sessions)
		{
			// Every array and maximum is reset, so repeated calls never add to the previous load.
			for (int i = 0; i < 1440; i++)
			{
				this.sessions[i] = 0;
				this.pages[i] = 0;
				this.async[i] = 0;
				this.timeTakenTime[i] = 0;
				this.timeTakenCount[i] = 0;
				this.openRequests[i] = 0;
			}
			this.maxSessions = 0;
			this.maxPages = 0;
			this.maxAsync = 0;
			this.maxOpenRequests = 0;
			this.drawTimeTaken = false;

			// With no sessions the arrays stay at zero, while the three scales keep the values
			// from the previous call, or their starting values.
			if (sessions.Count == 0)
			{
				return;
			}

			foreach (SessionInfo si in sessions)
			{
				if (si.Active)
				{
					double timeSpan = (si.EndTime - si.StartTime).TotalMinutes + OverTime;
					// DayOfYear shifts the index so that a span crossing midnight keeps rising,
					// and the modulo below wraps it; 23:58 to 00:02 visits minutes 1438, 1439, 0,
					// 1 and 2.
					int startIndex = si.StartTime.Hour * 60 + si.StartTime.Minute + si.StartTime.DayOfYear * 1440;
					int endIndex = startIndex + (int)(si.EndTime - si.StartTime).TotalMinutes;
					for (int i = startIndex; i <= endIndex; i++)
					{
						int minute = i % 1440;

						this.sessions[minute] = this.sessions[minute] + 1;

						// Without both per-minute maps, the session's totals are spread evenly
						// over its minutes; otherwise each minute takes its exact count, keyed by
						// minute of day.
						if (si.PagesPerMinute == null || si.AsyncPerMinute == null)
						{
							pages[minute] += si.Pages / timeSpan;
							async[minute] += si.AsyncRequests / timeSpan;
						}
						else
						{
							short minute_s = (short)minute;
							if (si.PagesPerMinute.ContainsKey(minute_s))
							{
								pages[minute] += si.PagesPerMinute[minute_s];
							}
							if (si.AsyncPerMinute.ContainsKey(minute_s))
							{
								async[minute] += si.AsyncPerMinute[minute_s];
							}
						}

						// Only counts and summed times are kept here; PaintGraph divides one by
						// the other to get the per-minute average.
						if (si.TimeTakenPerMinute != null)
						{
							this.drawTimeTaken = true;
							short minute_s = (short)minute;
							if (si.TimeTakenPerMinute.ContainsKey(minute_s))
							{
								this.timeTakenCount[minute] = this.timeTakenCount[minute] + si.TimeTakenPerMinute[minute_s].Count;
								this.timeTakenTime[minute] = this.timeTakenTime[minute] + si.TimeTakenPerMinute[minute_s].Time;
							}
						}
					}

					if (si.TimeTotal != null)
					{
						// Each key is used directly as an array index, so keys must lie between 0
						// and 1439.
						foreach (short minute in si.TimeTotal.Keys)
						{
							this.openRequests[minute] = this.openRequests[minute] +
								si.TimeTotal[minute] / 60000.0f;
						}
					}
				}
			}

			for (int minute = 0; minute < 1440; minute++)
			{
				if (this.sessions[minute] > this.maxSessions)
				{
					this.maxSessions = this.sessions[minute];
				}
				if (this.pages[minute] > this.maxPages)
				{
					this.maxPages = this.pages[minute];
				}
				if (this.async[minute] > this.maxAsync)
				{
					this.maxAsync = this.async[minute];
				}
				if (this.openRequests[minute] > this.maxOpenRequests)
				{
					this.maxOpenRequests = this.openRequests[minute];
				}
			}

			this.sessionsScale = this.FindScale(this.maxSessions);
			// Pages and service requests share one scale because both lines are drawn against the
			// same right-hand axis with factorPages.
			double maxP = this.maxPages > this.maxAsync ? this.maxPages : this.maxAsync;
			this.pagesScale = this.FindScale(maxP);
			this.openRequestsScale = this.FindOpenRequestsScale(this.maxOpenRequests);
		}

		/// <summary>
		/// Steps through 1, 2 and 5 times a power of ten, starting at 10, and returns the first
		/// step strictly above maxVal; 37 gives 50, and 0 gives 10.
		/// </summary>
		private double FindScale(double maxVal)
		{
			double scale = 10;
			while (true)
			{
				if (scale * OverTime > maxVal)
				{
					return scale * OverTime;
				}
				if (scale * 2 > maxVal)
				{
					return scale * 2;
				}
				if (scale * 5 > maxVal)
				{
					return scale * 5;
				}
				scale *= 10;
			}
		}

		/// <summary>
		/// Steps through 1, 1.5, 2, 3, 5 and 8 times 0.3 times a power of ten; 0.4 gives 0.45, 2
		/// gives 2.4, and 0 gives 0.3.
		/// </summary>
		private decimal FindOpenRequestsScale(float maxVal)
		{
			decimal scale = 0.3m;
			while (true)
			{
				if (scale * 1.0m > (decimal)maxVal)
				{
					return scale * 1.0m;
				}
				if (scale * 1.5m > (decimal)maxVal)
				{
					return scale * 1.5m;
				}
				if (scale * 2.0m > (decimal)maxVal)
				{
					return scale * 2.0m;
				}
				if (scale * 3.0m > (decimal)maxVal)
				{
					return scale * 3.0m;
				}
				if (scale * 5.0m > (decimal)maxVal)
				{
					return scale * 5.0m;
				}
				if (scale * 8.0m > (decimal)maxVal)
				{
					return scale * 8.0m;
				}
				scale *= 10m;
			}
		}

		/// <summary>
		/// Repaint.
		/// </summary>
		public void RePaint()
		{
			this.Refresh();
		}

		/// <summary>
		/// Copy.
		/// </summary>
		/// <returns>Image.</returns>
		public Bitmap Copy()
		{
			// Draws off screen onto a white background, so the image size depends only on
			// PixelSize and not on the control's size.
			Bitmap bmp = new Bitmap((int)(1200 * this.PixelSize), (int)(320 * this.PixelSize),
				System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			Graphics g = Graphics.FromImage(bmp);
			g.Clear(Color.White);
			this.PaintGraph(g, bmp.Width, bmp.Height);
			g.Dispose();
			return bmp;
		}

		private void PaintGraph(Graphics g, int width, int height)
		{
			const double border = 0.05;
			const double heightB = 0.8;
			const double heightTT = 0.15;
			// The 1440 minutes take 90 percent of the width after a 5 percent left border; at a
			// width of 1200 each minute is 0.75 pixels and the day spans x from 60 to 1140.
			double widthM = width / 24.0 / 60.0 * 0.9;

			double leftOffset = width * border;
			// In two-panel mode the main baseline sits at 60 percent of the height with 40 percent
			// of drawing room; otherwise it sits at 80 percent with 60 percent of room.
			double bottomHeight = this.drawTimeTaken ? height * 0.6 : height * heightB;
			double stepWidth = widthM;
			double stepHeight = this.drawTimeTaken ? height * 0.4 : height * 0.6;
			double factorHeight = stepHeight / this.sessionsScale;
			double factorPages = stepHeight / this.pagesScale;

			// Three decades fill the lowest 15 percent of the height, from a baseline at 85
			// percent; the open-request scale maximum maps to that same 15 percent.
			double stepHeightTT = height / 3.0 * heightTT;
			double bottomHeightTT = height * (1 - heightTT);

			double factorOpenRequests = height / (double)this.openRequestsScale * heightTT;

			Brush brushS = new SolidBrush(Color.FromArgb(120, 180, 120));
			Brush brushOR = new SolidBrush(Color.FromArgb(160, 210, 160));
			Brush brushLine = new SolidBrush(Color.FromArgb(60, 120, 80));

			// draw the first layer
			for (int i = 0; i < 1440; i++)
			{
				// The extra pixel in width and height makes bars of fractional width touch and
				// lets zero minutes still show a one-pixel line.
				g.FillRectangle(brushS, (int)(leftOffset + i * stepWidth), (int)(bottomHeight - this.sessions[i] * factorHeight), (int)stepWidth + 1, (int)(this.sessions[i] * factorHeight) + 1);
			}

			if (this.drawTimeTaken)
			{
				for (int i = 0; i < 1440; i++)
				{
					g.FillRectangle(brushOR, (int)(leftOffset + i * stepWidth), (int)(bottomHeightTT - this.openRequests[i] * factorOpenRequests), (int)stepWidth + 1, (int)(this.openRequests[i] * factorOpenRequests) + 1);
				}
			}

			// draw the second layer
			int lastX = -1, lastY = -1;
			Pen linePen = new Pen(Color.DarkBlue, this.LineWidth);
			Brush pagesBrush = new SolidBrush(Color.DarkBlue);
			if (this.drawTimeTaken)
			{
				Pen linePenTT = new Pen(Color.DarkBlue, this.LineWidth);
				for (int i = 0; i < 1440; i++)
				{
					int x = (int)(leftOffset + i * stepWidth);
					int y;
					if (this.timeTakenCount[i] > 0)
					{
						// The average is mapped to decades above 0.01 and clamped to the panel; an
						// average of 500 gives log10(0.5) + 2, about 1.70 decades above the
						// baseline.
						double val = Math.Log10(this.timeTakenTime[i] / this.timeTakenCount[i] / 1000) + 2;
						if (val < 0)
						{
							y = (int)bottomHeightTT;
						}
						else if (val > LinesTT)
						{
							y = (int)(bottomHeightTT - LinesTT * stepHeightTT);
						}
						else
						{
							y = (int)(bottomHeightTT - val * stepHeightTT);
						}
					}
					else
					{
						y = (int)bottomHeightTT;
					}

					// lastY starts at -1, so the first minute only sets the starting point.
					if (lastY >= 0 && y >= 0)
					{
						g.DrawLine(linePenTT, lastX, lastY, x, y);
					}
					lastX = x;
					lastY = y;
				}
				linePenTT.Dispose();
			}

			lastX = -1;
			lastY = -1;
			for (int i = 0; i < 1440; i++)
			{
				int x = (int)(leftOffset + i * stepWidth);
				int y = (int)(bottomHeight - this.pages[i] * factorPages);
				if (lastX >= 0)
				{
					g.DrawLine(linePen, lastX, lastY, x, y);
				}
				lastX = x;
				lastY = y;
			}

			// draw the third layer
			lastX = -1;
			lastY = -1;
			Pen linePen3 = new Pen(Color.DarkRed, this.LineWidth);
			Brush asyncBrush = new SolidBrush(Color.DarkRed);
			for (int i = 0; i < 1440; i++)
			{
				int x = (int)(leftOffset + i * stepWidth);
				// The async line reuses factorPages, which keeps it comparable with the pages
				// line.
				int y = (int)(bottomHeight - this.async[i] * factorPages);
				if (lastX >= 0)
				{
					g.DrawLine(linePen3, lastX, lastY, x, y);
				}
				lastX = x;
				lastY = y;
			}

			// draw the lines
			Pen blackPen = new Pen(Color.Black);
			Font font = new Font("Arial", 8);
			float x1 = 0, y1 = 0, x2 = 0;
			g.MeasureString(this.sessionsScale.ToString(), font);
			for (int i = 0; i <= Lines; i++)
			{
				// The labels skip i = 0; the left labels show session counts and the right labels
				// page counts, both at the same grid heights.
				g.DrawLine(blackPen, (int)leftOffset, (int)(bottomHeight - this.sessionsScale * factorHeight * i / Lines),
					(int)(leftOffset + stepWidth * 60 * 24), (int)(bottomHeight - this.sessionsScale * factorHeight * i / Lines));

				string text = (this.sessionsScale * i / Lines).ToString();
				SizeF textSize = g.MeasureString(text, font);
				if (i > 0)
				{
					x1 = (float)(leftOffset) - textSize.Width - 3;
					y1 = (float)(bottomHeight - this.sessionsScale * factorHeight * i / Lines) - textSize.Height / 2;
					g.DrawString(text, font, brushLine, x1, y1);
				}

				text = (this.pagesScale * i / Lines).ToString();
				textSize = g.MeasureString(text, font);
				if (i > 0)
				{
					// x2 records the right edge of the right-hand labels; the legend texts below
					// are right-aligned against it.
					x2 = (float)(leftOffset + stepWidth * 60 * 24 + 3) + 3 + textSize.Width;
					g.DrawString(text, font, pagesBrush, (float)(leftOffset + stepWidth * 60 * 24 + 3), y1);
				}
			}

			// The legend sits one grid step above the top label.
			g.DrawString("Simultanous Sessions", font, brushLine, x1, y1 - (float)(this.sessionsScale * factorHeight / Lines));

			string text2 = " / Pages per Minute (approx.)";
			float x2Range = x2 - g.MeasureString(text2, font).Width;
			g.DrawString(text2, font, pagesBrush, x2Range, y1 - (float)(this.sessionsScale * factorHeight / Lines));

			text2 = "Service requests";
			// The service-request legend is placed directly to the left of the pages legend.
			x2Range -= g.MeasureString(text2, font).Width;

			g.DrawString(text2, font, asyncBrush, x2Range, y1 - (float)(this.sessionsScale * factorHeight / Lines));

			Brush textBrush = new SolidBrush(Color.Black);
			for (int i = 0; i <= 24; i++)
			{
				g.DrawLine(blackPen, (int)(leftOffset + i * 60 * stepWidth), (int)bottomHeight,
					(int)(leftOffset + i * 60 * stepWidth), (int)(bottomHeight - this.sessionsScale * factorHeight));

				text2 = string.Format("{0:00}", i);
				SizeF textSize2 = g.MeasureString(text2, font);
				x1 = (float)(leftOffset + i * 60 * stepWidth - textSize2.Width / 2);

				g.DrawString(text2, font, textBrush, x1, (float)bottomHeight);
			}

			if (this.drawTimeTaken)
			{
				for (int i = 0; i <= LinesTT; i++)
				{
					g.DrawLine(blackPen, (int)(leftOffset), (int)(bottomHeightTT - i * stepHeightTT),
						(int)(leftOffset + stepWidth * 60 * 24), (int)(bottomHeightTT - i * stepHeightTT));

					string text = (Math.Pow(10.0, i - 2.0)).ToString();
					SizeF textSize = g.MeasureString(text, font);
					x1 = (float)(leftOffset + stepWidth * 60 * 24 + 3);
					y1 = (float)(bottomHeightTT - i * stepHeightTT) - textSize.Height / 2;
					if (i > 0)
					{
						g.DrawString(text, font, pagesBrush, x1, y1);
					}

					// Left labels divide the open-request scale into thirds, with whole numbers
					// from 5 upward and two decimals below; a scale of 0.45 gives 0.15, 0.30 and
					// 0.45.
					text = this.openRequestsScale >= 5.0m ?
						string.Format("{0:#0}", this.openRequestsScale * i / LinesTT) :
						string.Format("{0:#0.00}", this.openRequestsScale * i / LinesTT);
					textSize = g.MeasureString(text, font);
					x1 = (float)(leftOffset) - textSize.Width - 3;
					if (i > 0)
					{
						g.DrawString(text, font, brushLine, x1, y1);
					}
				}

				for (int i = 0; i <= 24; i++)
				{
					g.DrawLine(blackPen, (int)(leftOffset + i * 60 * stepWidth), (int)bottomHeightTT,
						(int)(leftOffset + i * 60 * stepWidth), (int)(bottomHeightTT - stepHeightTT * LinesTT));

					text2 = string.Format("{0:00}", i);
					SizeF textSize2 = g.MeasureString(text2, font);
					x1 = (float)(leftOffset + i * 60 * stepWidth - textSize2.Width / 2);
					g.DrawString(text2, font, textBrush, x1, (float)bottomHeightTT);
				}
			}

			g.DrawRectangle(blackPen, 0, 0, width - 1, height - 1);

			// linePenTT is disposed separately inside its own branch.
			foreach (IDisposable tool in new IDisposable[] { brushS, brushOR, brushLine, linePen, pagesBrush, linePen3, asyncBrush, blackPen, font, textBrush })
			{
				tool.Dispose();
			}
		}

		#region Component Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// DailyStatsControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Name = "DailyStatsControl";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.DailyStatsControl_Paint);
			this.Resize += new System.EventHandler(this.DailyStatsControl_Resize);
			this.ResumeLayout(false);

		}
		#endregion

		private void DailyStatsControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			this.PaintGraph(g, this.Width, this.Height);
		}

		private void DailyStatsControl_Resize(object sender, System.EventArgs e)
		{
			// PaintGraph lays everything out from the current size, so any resize needs a full
			// redraw.
			this.Refresh();
		}
	}
}
