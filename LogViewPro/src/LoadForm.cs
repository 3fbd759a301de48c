/*
 * Reads a log file into sessions on a worker thread while the dialog shows progress and accepts
 * cancellation. Load reads the file size and starts the thread. The thread drives LogFileAnalyzer
 * through the whole file, gathers the sessions and position tables, reports skipped lines, and
 * closes the form through Invoke. The shared cancel and finished flags tie the Cancel button and
 * FormClosing to the worker. After a cancel, whatever was read up to that point still becomes
 * LoadedSessions.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using LogViewLib;

namespace LogViewPro
{
	public class LoadForm : System.Windows.Forms.Form
	{
		public string Filename;
		public Sessions LoadedSessions;
		public long[] FieldDefPositions;
		public long[] DateDefPositions;
		public Dictionary<int, List<IPRange>> IPIndex { get; set; }
		public LogViewLib.AnalyzerSettings Settings;
		public double ElapsedSeconds;

		/// <summary>
		/// Denominator of the progress percentage.
		/// </summary>
		long fileSize;
		/// <summary>
		/// Set on the UI thread and polled by the worker's read loop.
		/// </summary>
		bool cancel;
		/// <summary>
		/// Lets FormClosing allow the close that the worker itself requests.
		/// </summary>
		bool finished;

		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Button buttonCancel;
		private System.ComponentModel.Container components = null;

		public LoadForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(32, 49);
            this.progressBar1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(224, 20);
            this.progressBar1.TabIndex = 0;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(96, 108);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(104, 39);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // LoadForm
            // 
            this.AcceptButton = this.buttonCancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 163);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoadForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Loading Logfile";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LoadForm_FormClosing);
            this.Load += new System.EventHandler(this.LoadForm_Load);
            this.ResumeLayout(false);
		}
		#endregion

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			// Only raises the flag; the worker finishes the current read, leaves the loop and
			// closes the form.
			cancel = true;
		}

		private void LoadForm_Load(object sender, System.EventArgs e)
		{
			FileInfo info = new FileInfo(Filename);
			fileSize = info.Length;
			cancel = false;
			finished = false;
			Cursor.Current = Cursors.WaitCursor;
			// Reading runs off the UI thread so the Cancel button and closing still get handled
			// during the load. It starts from the message loop, once the handle is complete, so its
			// Invoke calls run on the UI thread.
			System.Threading.Thread analyzerThread = new System.Threading.Thread(new System.Threading.ThreadStart(AnalyzerThreadStart));
			BeginInvoke(new MethodInvoker(analyzerThread.Start));
		}

		private void AnalyzerThreadStart()
		{
			try 
			{
				cancel = false;
				finished = false;
				LogFileAnalyzer analyzer = new LogFileAnalyzer(Settings);
				analyzer.IPIndex = IPIndex;
				System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
				stopWatch.Start();
				analyzer.Open(Filename);
				analyzer.SetPos(0);
				int ix = 0;
				while (!analyzer.Eof && !cancel) 
				{
					analyzer.Read();
					ix++;
					// Progress is pushed once every 1000 reads; the long product is divided before
					// the int cast, e.g. LastPos 5,000,000 of 20,000,000 gives 25.
					if (ix%1000==0) 
					{
						Invoke(new MethodInvoker(delegate { progressBar1.Value = (int)(analyzer.LastPos*100/fileSize); }));
					}
				}
				analyzer.Close();
				stopWatch.Stop();
				// Time covers opening, reading and closing the file, but not building the
				// sessions.
				ElapsedSeconds = stopWatch.ElapsedMilliseconds/1000.0;
				LoadedSessions = analyzer.GetSessions();
				FieldDefPositions = analyzer.GetFieldDefPositions();
				DateDefPositions = analyzer.GetDateDefPositions();
				Cursor.Current = Cursors.Default;
				if (analyzer.Errors>0) 
				{
					string msg = analyzer.Errors.ToString() + " lines with errors have been ignored.";
					if (analyzer.ErrorsTime>0) 
					{
						msg += "\r\n\r\n" + analyzer.ErrorsTime.ToString() + " lines out of order.";
					}
					Invoke(new MethodInvoker(delegate { MessageBox.Show(this, msg, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning); }));
				}
				// Set before Close so that FormClosing lets this close through instead of turning
				// it into a cancel.
				finished = true;
				Invoke(new MethodInvoker(Close));
			}
			catch(Exception exc)
			{
				// A failure also ends in the same message-then-close path, with finished set so
				// the close is allowed.
				Cursor.Current = Cursors.Default;
				Invoke(new MethodInvoker(delegate { MessageBox.Show(this, "Error: " + exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }));
				finished = true;
				Invoke(new MethodInvoker(Close));
			}
		}

		private void LoadForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// A close attempt while loading is vetoed and becomes a cancel request; the worker
			// then closes the form once its loop ends.
			if (!cancel && !finished)
			{
				e.Cancel = true;
				cancel = true;
			}
		}
	}
}
