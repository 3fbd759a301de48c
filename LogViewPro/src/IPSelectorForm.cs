/*
 * Groups the loaded sessions into IP address blocks of a chosen size and lets the user pick one
 * block, returned as from/to address strings. The caller fills AnalyzerSessions, Filter,
 * KnownBots, Networks and Settings before showing the dialog. On load the dialog restores the
 * static choices kept from its last use and calls FillIPList, which rebuilds the block list with
 * GetIPs and then lets SortAndFill sort and display it. Changing the block size, the filter
 * checkbox or the counter rebuilds the blocks, while a column click only re-sorts the existing
 * list. Ok copies the selected row's first two cells into IPAddressFrom and IPAddressTo and sets
 * FilterSet.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using LogViewLib;

namespace LogViewPro
{
	public class IPSelectorForm : System.Windows.Forms.Form
	{
		public LogViewLib.Sessions AnalyzerSessions;
		public LogViewLib.FilterDefinition Filter;
		public string[] KnownBots;
		public LogViewLib.Network[] Networks;
		public LogViewLib.AnalyzerSettings Settings;
		
		public bool FilterSet;
		public string IPAddressFrom;
		public string IPAddressTo;

		ArrayList ips;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.RadioButton radio1;
		private System.Windows.Forms.RadioButton radio16;
		private System.Windows.Forms.RadioButton radio32;
		private System.Windows.Forms.RadioButton radio64;
		private System.Windows.Forms.RadioButton radio128;
		private System.Windows.Forms.RadioButton radio256;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.ColumnHeader columnIPfrom;
		private System.Windows.Forms.ColumnHeader columnIPto;
		private System.Windows.Forms.ColumnHeader columnSessions;
		private System.Windows.Forms.ColumnHeader columnPages;
		private System.Windows.Forms.ColumnHeader columnHits;
		private System.Windows.Forms.Button buttonHelp;
		private System.Windows.Forms.CheckBox checkBoxCurrent;
		private System.Windows.Forms.Label label1;
		
		/// <summary>
		/// Set while Load restores the controls, so each CheckedChanged or SelectedIndexChanged
		/// raised there skips the rebuild and only one FillIPList runs at the end.
		/// </summary>
		bool suppressDisplay;
		private System.Windows.Forms.ColumnHeader columnCounter;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox comboCounter;
		private System.Windows.Forms.ColumnHeader columnCountry;
		private System.Windows.Forms.ColumnHeader columnPerSession;
		private System.Windows.Forms.ColumnHeader columnPerPage;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// These statics outlive each dialog instance, so the next time the dialog opens it shows
		/// the same block size, sort key, filter choice and counter.
		/// </summary>
		static uint currentRangeSize = 1;
		static int currentSort = 1;
		static bool currentFilter = false;
		/// <summary>
		/// 0 counts pages; a value n above 0 sums session.Flags[n-1], which matches the combo list
		/// where index 0 is "all pages" and the flag definitions follow.
		/// </summary>
		public static int currentCounter = 0;
		
		public IPSelectorForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public void FillIPList()
		{
			if (suppressDisplay)
				return;
			ips = GetIPs();
			SortAndFill();
		}

		public void SortAndFill()
		{
			// Nothing has been aggregated yet, so the list is left as it is.
			if (ips==null)
			{
				return;
			}
			// The comparer gets the sort key number set by the last column click, so the top rows
			// shown are the top of the whole aggregate.
			IPComparer c = new IPComparer(currentSort);
			ips.Sort(c);
			
			listView1.Items.Clear();
			// display only the first 2000 lines
			int lines = 0;
			foreach (IPInfo info in ips)
			{
				// p.Ses divides by Sessions without a guard, which holds because a block is only
				// created for a session, so Sessions is at least 1; p.Pg is the counter as a
				// percent of pages, e.g. Counter 3 and Pages 12 give 25%, and 0 when there are no
				// pages.
				listView1.Items.Add(new ListViewItem(new string[] {
					AddrConv.UIntToString(info.IPAddressFrom),
					AddrConv.UIntToString(info.IPAddressTo),
				    info.Country ?? "",
					info.Sessions.ToString(),
					info.Pages.ToString(),
					info.Hits.ToString(),
					info.Counter.ToString(),
					string.Format("{0:#0.0}", info.Counter / (double)info.Sessions),
				    string.Format("{0:#0}%", info.Pages > 0 ? info.Counter / (double)info.Pages * 100 : 0)
				}));
				lines++;
				// Rows past 2000 stay in ips and are used again on re-sort, but they are never
				// shown.
				if (lines>=2000)
				{
					return;
				}
			}
		}

		public ArrayList GetIPs()
		{
			Cursor.Current = Cursors.WaitCursor;
			Hashtable ips = new Hashtable();
			for (int ix=0; ix<AnalyzerSessions.Count; ix++)
			{
				SessionInfo session = AnalyzerSessions[ix];
				if (!currentFilter || Filter.Matches(session, KnownBots, Networks))
				{
					// Integer division rounds the address down to the start of its block, e.g.
					// address value 1000 with size 16 gives 1000/16 = 62, times 16 = 992, so the
					// block is 992 to 1007.
					uint ipFrom = session.IPAddress / currentRangeSize * currentRangeSize;
					// The Hashtable indexer returns null for a missing key, which marks the first
					// session seen in this block.
					IPInfo ipInfo = (IPInfo)ips[ipFrom];
					if (ipInfo==null)
					{
						ipInfo = new IPInfo();
						ipInfo.IPAddressFrom = ipFrom;
						ipInfo.IPAddressTo = ipFrom + currentRangeSize-1;
						ipInfo.Country = session.Country;
						ips.Add(ipFrom, ipInfo);
					}
					else
					{
						// "**" marks a block whose sessions come from more than one country; once
						// set, it stays.
						if (ipInfo.Country!=session.Country && ipInfo.Country!="**") ipInfo.Country = "**";
					}
					ipInfo.Sessions += 1;
					ipInfo.Pages += session.Pages;
					ipInfo.Hits += session.Hits;
					if (currentCounter==0) ipInfo.Counter += session.Pages;
					else ipInfo.Counter += session.Flags[currentCounter-1];
				}
			}
			Cursor.Current = Cursors.Default;
			// we want only the info, no more hashtable
			return new ArrayList(ips.Values);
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
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnIPfrom = new System.Windows.Forms.ColumnHeader();
            this.columnIPto = new System.Windows.Forms.ColumnHeader();
            this.columnCountry = new System.Windows.Forms.ColumnHeader();
            this.columnSessions = new System.Windows.Forms.ColumnHeader();
            this.columnPages = new System.Windows.Forms.ColumnHeader();
            this.columnHits = new System.Windows.Forms.ColumnHeader();
            this.columnCounter = new System.Windows.Forms.ColumnHeader();
            this.columnPerSession = new System.Windows.Forms.ColumnHeader();
            this.columnPerPage = new System.Windows.Forms.ColumnHeader();
            this.radio1 = new System.Windows.Forms.RadioButton();
            this.radio16 = new System.Windows.Forms.RadioButton();
            this.radio32 = new System.Windows.Forms.RadioButton();
            this.radio64 = new System.Windows.Forms.RadioButton();
            this.radio128 = new System.Windows.Forms.RadioButton();
            this.radio256 = new System.Windows.Forms.RadioButton();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.checkBoxCurrent = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.comboCounter = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnIPfrom,
            this.columnIPto,
            this.columnCountry,
            this.columnSessions,
            this.columnPages,
            this.columnHits,
            this.columnCounter,
            this.columnPerSession,
            this.columnPerPage});
            this.listView1.FullRowSelect = true;
            this.listView1.HideSelection = false;
            this.listView1.Location = new System.Drawing.Point(16, 34);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(576, 387);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView1_ColumnClick);
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            this.listView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView1_KeyDown);
            // 
            // columnIPfrom
            // 
            this.columnIPfrom.Text = "IP from";
            this.columnIPfrom.Width = 100;
            // 
            // columnIPto
            // 
            this.columnIPto.Text = "IP to";
            this.columnIPto.Width = 100;
            // 
            // columnCountry
            // 
            this.columnCountry.Text = "";
            this.columnCountry.Width = 30;
            // 
            // columnSessions
            // 
            this.columnSessions.Text = "Sessions";
            this.columnSessions.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnSessions.Width = 50;
            // 
            // columnPages
            // 
            this.columnPages.Text = "Pages";
            this.columnPages.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnPages.Width = 50;
            // 
            // columnHits
            // 
            this.columnHits.Text = "Hits";
            this.columnHits.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // columnCounter
            // 
            this.columnCounter.Text = "Counter";
            this.columnCounter.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // columnPerSession
            // 
            this.columnPerSession.Text = "p.Ses";
            this.columnPerSession.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // columnPerPage
            // 
            this.columnPerPage.Text = "p.Pg";
            this.columnPerPage.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnPerPage.Width = 40;
            // 
            // radio1
            // 
            this.radio1.Location = new System.Drawing.Point(104, 427);
            this.radio1.Name = "radio1";
            this.radio1.Size = new System.Drawing.Size(112, 24);
            this.radio1.TabIndex = 1;
            this.radio1.Text = "Single Address";
            this.radio1.CheckedChanged += new System.EventHandler(this.radio1_CheckedChanged);
            // 
            // radio16
            // 
            this.radio16.Location = new System.Drawing.Point(216, 427);
            this.radio16.Name = "radio16";
            this.radio16.Size = new System.Drawing.Size(40, 24);
            this.radio16.TabIndex = 2;
            this.radio16.Text = "16";
            this.radio16.CheckedChanged += new System.EventHandler(this.radio16_CheckedChanged);
            // 
            // radio32
            // 
            this.radio32.Location = new System.Drawing.Point(264, 427);
            this.radio32.Name = "radio32";
            this.radio32.Size = new System.Drawing.Size(48, 24);
            this.radio32.TabIndex = 3;
            this.radio32.Text = "32";
            this.radio32.CheckedChanged += new System.EventHandler(this.radio32_CheckedChanged);
            // 
            // radio64
            // 
            this.radio64.Location = new System.Drawing.Point(312, 427);
            this.radio64.Name = "radio64";
            this.radio64.Size = new System.Drawing.Size(40, 24);
            this.radio64.TabIndex = 4;
            this.radio64.Text = "64";
            this.radio64.CheckedChanged += new System.EventHandler(this.radio64_CheckedChanged);
            // 
            // radio128
            // 
            this.radio128.Location = new System.Drawing.Point(368, 427);
            this.radio128.Name = "radio128";
            this.radio128.Size = new System.Drawing.Size(48, 24);
            this.radio128.TabIndex = 5;
            this.radio128.Text = "128";
            this.radio128.CheckedChanged += new System.EventHandler(this.radio128_CheckedChanged);
            // 
            // radio256
            // 
            this.radio256.Location = new System.Drawing.Point(424, 427);
            this.radio256.Name = "radio256";
            this.radio256.Size = new System.Drawing.Size(72, 24);
            this.radio256.TabIndex = 6;
            this.radio256.Text = "C Class";
            this.radio256.CheckedChanged += new System.EventHandler(this.radio256_CheckedChanged);
            // 
            // buttonOk
            // 
            this.buttonOk.Location = new System.Drawing.Point(152, 457);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(96, 24);
            this.buttonOk.TabIndex = 7;
            this.buttonOk.Text = "Ok";
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(256, 457);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(88, 24);
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonHelp
            // 
            this.buttonHelp.Location = new System.Drawing.Point(352, 457);
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Size = new System.Drawing.Size(96, 24);
            this.buttonHelp.TabIndex = 9;
            this.buttonHelp.Text = "Help";
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // checkBoxCurrent
            // 
            this.checkBoxCurrent.AutoSize = true;
            this.checkBoxCurrent.Location = new System.Drawing.Point(220, 9);
            this.checkBoxCurrent.Name = "checkBoxCurrent";
            this.checkBoxCurrent.Size = new System.Drawing.Size(85, 17);
            this.checkBoxCurrent.TabIndex = 10;
            this.checkBoxCurrent.Text = "Current Filter";
            this.checkBoxCurrent.UseVisualStyleBackColor = true;
            this.checkBoxCurrent.CheckedChanged += new System.EventHandler(this.checkBoxCurrent_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(132, 13);
            this.label1.TabIndex = 11;
            this.label1.Text = "Select IP range or address";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(364, 10);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(44, 13);
            this.label2.TabIndex = 12;
            this.label2.Text = "Counter";
            // 
            // comboCounter
            // 
            this.comboCounter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboCounter.FormattingEnabled = true;
            this.comboCounter.Location = new System.Drawing.Point(414, 7);
            this.comboCounter.Name = "comboCounter";
            this.comboCounter.Size = new System.Drawing.Size(178, 21);
            this.comboCounter.TabIndex = 13;
            this.comboCounter.SelectedIndexChanged += new System.EventHandler(this.comboCounter_SelectedIndexChanged);
            // 
            // IPSelectorForm
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(609, 487);
            this.Controls.Add(this.comboCounter);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.checkBoxCurrent);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.radio256);
            this.Controls.Add(this.radio128);
            this.Controls.Add(this.radio64);
            this.Controls.Add(this.radio32);
            this.Controls.Add(this.radio16);
            this.Controls.Add(this.radio1);
            this.Controls.Add(this.listView1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IPSelectorForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select IP Address";
            this.Load += new System.EventHandler(this.IPSelectorForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		private void buttonOk_Click(object sender, System.EventArgs e)
		{
			if (listView1.SelectedItems.Count>0)
			{
				// The cells hold the text form of the block bounds; with no row selected the
				// dialog stays open.
				IPAddressFrom = listView1.SelectedItems[0].SubItems[0].Text;
				IPAddressTo = listView1.SelectedItems[0].SubItems[1].Text;
				FilterSet = true;
				Close();
			}
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			FilterSet = false;
			Close();
		}

		private void IPSelectorForm_Load(object sender, System.EventArgs e)
		{
			// Column widths were designed for a 576-pixel list, so when the form is auto-scaled
			// each width is stretched by the same factor as the list.
			float f = listView1.Width / 576F;
			foreach(System.Windows.Forms.ColumnHeader c in listView1.Columns)
			{
				c.Width = (int)Math.Round(c.Width * f);
			}
			// Index 0 must stay "all pages" so comboCounter.SelectedIndex maps straight onto
			// currentCounter.
			comboCounter.Items.Add("all pages");
			if (Settings.FlagDefinitions!=null)
			{
				foreach(FlagDefinition def in Settings.FlagDefinitions)
				{
					comboCounter.Items.Add(def.Name);
				}
			}
			suppressDisplay = true;
			checkBoxCurrent.Checked = currentFilter;
			radio1.Checked = currentRangeSize==1;
			radio16.Checked = currentRangeSize==16;
			radio32.Checked = currentRangeSize==32;
			radio64.Checked = currentRangeSize==64;
			radio128.Checked = currentRangeSize==128;
			radio256.Checked = currentRangeSize==256;
			comboCounter.SelectedIndex = currentCounter;
			suppressDisplay = false;
			FillIPList();
		}

		private void RadioChecked()
		{
			// Both the button being unchecked and the button being checked raise an event;
			// comparing with currentRangeSize skips the rebuild when the checked size is already
			// the current one.
			uint newRangeSize = 0;
			if (radio1.Checked) newRangeSize = 1;
			else if (radio16.Checked) newRangeSize = 16;
			else if (radio32.Checked) newRangeSize = 32;
			else if (radio64.Checked) newRangeSize = 64;
			else if (radio128.Checked) newRangeSize = 128;
			else if (radio256.Checked) newRangeSize = 256;

			if (newRangeSize!=currentRangeSize)
			{
				currentRangeSize = newRangeSize;
				FillIPList();
			}
		}

		private void radio1_CheckedChanged(object sender, System.EventArgs e)
		{
			RadioChecked();
		}

		private void radio16_CheckedChanged(object sender, System.EventArgs e)
		{
			RadioChecked();
		}

		private void radio32_CheckedChanged(object sender, System.EventArgs e)
		{
			RadioChecked();
		}

		private void radio64_CheckedChanged(object sender, System.EventArgs e)
		{
			RadioChecked();
		}

		private void radio128_CheckedChanged(object sender, System.EventArgs e)
		{
			RadioChecked();
		}

		private void radio256_CheckedChanged(object sender, System.EventArgs e)
		{
			RadioChecked();
		}

		private void listView1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		private void listView1_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Columns 3 to 8 (Sessions to p.Pg) map to sort keys 1 to 6; clicks on IP from, IP to
			// or country leave the order unchanged.
			if (e.Column==3) 
			{
				currentSort = 1;
				SortAndFill();
			}
			else if (e.Column==4) 
			{
				currentSort = 2;
				SortAndFill();
			}
			else if (e.Column==5)
			{
				currentSort = 3;
				SortAndFill();
			}
			else if (e.Column==6)
			{
				currentSort = 4;
				SortAndFill();
			}
			else if (e.Column == 7)
			{
				currentSort = 5;
				SortAndFill();
			}
			else if (e.Column == 8)
			{
				currentSort = 6;
				SortAndFill();
			}
		}

		private void buttonHelp_Click(object sender, System.EventArgs e)
		{
			Help.ShowHelp(this, "LogViewProHelp.chm", "IPRange.htm");
		}

		private void checkBoxCurrent_CheckedChanged(object sender, System.EventArgs e)
		{
			// When checked, GetIPs keeps only sessions that Filter.Matches accepts.
			currentFilter = checkBoxCurrent.Checked;
			FillIPList();
		}

		private void comboCounter_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			currentCounter = comboCounter.SelectedIndex;
			FillIPList();
		}

		private void listView1_KeyDown(object sender, KeyEventArgs e)
		{
			// Ctrl+C copies one address for single-address blocks, otherwise "from - to".
			if (e.KeyCode==Keys.C && e.Modifiers == Keys.Control && listView1.SelectedItems.Count>0)
			{
				if (currentRangeSize == 1)
				{
					Clipboard.SetText(listView1.SelectedItems[0].SubItems[0].Text);
				}
				else
				{
					Clipboard.SetText(listView1.SelectedItems[0].SubItems[0].Text + " - " + listView1.SelectedItems[0].SubItems[1].Text);
				}
			}
		}
	}
}
