/*
 * Loads a web server log into sessions, filters them, and shows either the selected session's
 * requests or daily statistics. Opening a log runs LoadForm, which returns the sessions plus the
 * byte positions of the log's field and date definition lines. Those positions, the log filename
 * and the IP index are kept so that selecting a session re-reads only that session's requests
 * through ReplaySession. Every filter change goes through ApplyFilter, which sets each session's
 * Active flag before the list and the daily chart are rebuilt. Importing a configuration replaces
 * the analyzer settings, and the window's placement is saved on closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;
using LogViewLib;

namespace LogViewPro
{
	/// <summary>
	/// The main window: the sessions of the loaded log file.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Analyzer settings used for loading and replaying. They start as defaults and are
		/// replaced as a whole when a configuration is imported.
		/// </summary>
		AnalyzerSettings settings;
		Sessions sessions;
		/// <summary>
		/// Positions returned by the last successful load. They are handed back to OpenMonitor on
		/// every replay, so they are replaced together with logFilename and always describe that
		/// same file.
		/// </summary>
		long[] fieldDefPositions;
		long[] dateDefPositions;
		/// <summary>
		/// Set only after a successful load. ReplaySession reopens this file for each selected
		/// session, so the file must stay readable while sessions are browsed.
		/// </summary>
		string logFilename;
		/// <summary>
		/// Stays null until an IP database is imported. It is passed as is to LoadForm and to each
		/// replay analyzer, so only loads and replays started after an import use the new index.
		/// </summary>
		Dictionary<int, List<IPRange>> ipIndex;
		/// <summary>
		/// Stays null until the first log is loaded. That is why both filter menu items start
		/// disabled and are enabled only in OpenLogfile.
		/// </summary>
		FilterDefinition filter;
		ApplicationSettings applicationSettings;
		/// <summary>
		/// Decides which panel menuCopy_Click puts on the clipboard. It changes only through
		/// SetDisplayMode.
		/// </summary>
		DisplayMode displayMode = DisplayMode.ShowGraph;
		WindowSettings windowSettings;

		/// <summary>
		/// The program's data folder, where WindowSettings.xml and ApplicationSettings.xml are kept.
		/// </summary>
		internal static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LogViewPro");
		internal static readonly string ApplicationSettingsFile = Path.Combine(DataFolder, "ApplicationSettings.xml");

		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem menuFile;
		private System.Windows.Forms.ToolStripMenuItem menuOpenLogfile;
		private System.Windows.Forms.ToolStripMenuItem menuExit;
		private System.Windows.Forms.ToolStripMenuItem menuEdit;
		private System.Windows.Forms.ToolStripMenuItem menuCopy;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private LogViewPro.SessionViewControl sessionView;
		private LogViewPro.DailyStatsControl dailyStats;
		private System.Windows.Forms.ToolStripMenuItem menuView;
		private System.Windows.Forms.ToolStripMenuItem menuViewSession;
		private System.Windows.Forms.ToolStripMenuItem menuViewDailyStats;
		private System.Windows.Forms.ToolStripMenuItem menuFilter;
		private System.Windows.Forms.ToolStripMenuItem menuFilterIPRange;
		private System.Windows.Forms.ToolStripMenuItem menuFilterCountries;
		private System.Windows.Forms.ToolStripMenuItem menuTools;
		private System.Windows.Forms.ToolStripMenuItem menuImportIPDatabase;
		private System.Windows.Forms.ToolStripMenuItem menuImportConfiguration;
		private System.Windows.Forms.ToolStripMenuItem menuDisplaySettings;
		private System.Windows.Forms.ToolStripMenuItem menuHelp;
		private System.Windows.Forms.ToolStripMenuItem menuInstallSamples;
		private System.Windows.Forms.ListView listSessions;
		private System.Windows.Forms.ColumnHeader columnStart;
		private System.Windows.Forms.ColumnHeader columnHost;
		private System.Windows.Forms.ColumnHeader columnCountry;
		private System.Windows.Forms.ColumnHeader columnPages;
		private System.Windows.Forms.ColumnHeader columnHits;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel statusLabel;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Builds the controls, then starts from default analyzer settings. Application settings
		/// come from ApplicationSettingsFile if it exists, otherwise from defaults, and the last
		/// saved window placement is restored.
		/// </summary>
		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			settings = new AnalyzerSettings();
			settings.SetDefaultValues();
			// Creates the data folder if it is missing, and does nothing if it already exists.
			// ImportConfiguration later writes ApplicationSettingsFile into it.
			Directory.CreateDirectory(DataFolder);
			if (File.Exists(ApplicationSettingsFile))
			{
				applicationSettings = (ApplicationSettings)ReadXml(typeof(ApplicationSettings), ApplicationSettingsFile);
			}
			else
			{
				applicationSettings = new ApplicationSettings();
				applicationSettings.SetDefaultValues();
			}
			windowSettings = WindowSettings.Load();
			// InitializeComponent sets CenterScreen. Switching to Manual before assigning Bounds
			// lets the saved position take effect instead of being re-centred.
			StartPosition = FormStartPosition.Manual;
			Bounds = new Rectangle(windowSettings.MainLeft, windowSettings.MainTop, windowSettings.MainWidth, windowSettings.MainHeight);
			WindowState = windowSettings.WindowState;
		}

		private void MainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// While maximized, Bounds is the maximized rectangle. RestoreBounds is saved instead,
			// so the next start restores the normal size and WindowState maximizes it again.
			Rectangle bounds = WindowState == FormWindowState.Maximized ? RestoreBounds : Bounds;
			windowSettings.WindowState = WindowState;
			windowSettings.MainLeft = bounds.Left;
			windowSettings.MainTop = bounds.Top;
			windowSettings.MainWidth = bounds.Width;
			windowSettings.MainHeight = bounds.Height;
			windowSettings.Save();
		}

		/// <summary>
		/// Deserializes the whole file as the given type. The stream is closed on return, and any
		/// read or XML error reaches the caller.
		/// </summary>
		internal static object ReadXml(Type type, string filename)
		{
			using (FileStream file = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				return new XmlSerializer(type).Deserialize(file);
			}
		}

		/// <summary>
		/// Reads the chosen .lvs file first so its name and path can prefill ImportConfigForm.
		/// Nothing changes if either dialog is cancelled.
		/// </summary>
		private void menuImportConfiguration_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "Configurations (*.lvs)|*.lvs|All files (*.*)|*.*";
			if (dialog.ShowDialog(this) != DialogResult.OK)
			{
				return;
			}
			AnalyzerSettings configuration = (AnalyzerSettings)ReadXml(typeof(AnalyzerSettings), dialog.FileName);
			ImportConfigForm form = new ImportConfigForm();
			form.ConfigName = configuration.Name;
			form.ConfigPath = configuration.Path;
			form.ShowDialog(this);
			if (form.Ok)
			{
				ImportConfiguration(dialog.FileName, configuration, form.ConfigName, form.ConfigPath, form.CopyApplicationSettings);
			}
		}

		/// <summary>
		/// Makes the configuration the window's settings; with copyApplicationSettings the
		/// ApplicationSettings.xml beside it replaces the global application settings.
		/// </summary>
		internal void ImportConfiguration(string filename, AnalyzerSettings configuration, string name, string path, bool copyApplicationSettings)
		{
			// The name and path edited in the dialog overwrite the imported values before the
			// configuration becomes the active settings.
			configuration.Name = name;
			configuration.Path = path;
			settings = configuration;
			Text = "LogViewPro - " + settings.Name;
			if (copyApplicationSettings)
			{
				// Reads ApplicationSettings.xml from the configuration file's own folder. It is
				// then written over ApplicationSettingsFile, so the imported settings also apply
				// on the next start.
				applicationSettings = (ApplicationSettings)ReadXml(typeof(ApplicationSettings), Path.Combine(Path.GetDirectoryName(filename), "ApplicationSettings.xml"));
				using (FileStream file = new FileStream(ApplicationSettingsFile, FileMode.Create, FileAccess.Write))
				{
					new XmlSerializer(typeof(ApplicationSettings)).Serialize(file, applicationSettings);
				}
			}
		}

		private void menuInstallSamples_Click(object sender, System.EventArgs e)
		{
			// The samples go to a LogViewPro folder under the user's documents. CreateDirectory
			// leaves an existing folder in place.
			string target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "LogViewPro");
			Directory.CreateDirectory(target);
			SampleSetup.CopySamples(target);
			MessageBox.Show(this, "The samples have been installed in " + target + ".", "Install Samples", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void menuDisplaySettings_Click(object sender, System.EventArgs e)
		{
			new DisplaySettingsForm().ShowDialog(this);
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
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.menuFile = new System.Windows.Forms.ToolStripMenuItem();
			this.menuOpenLogfile = new System.Windows.Forms.ToolStripMenuItem();
			this.menuExit = new System.Windows.Forms.ToolStripMenuItem();
			this.menuEdit = new System.Windows.Forms.ToolStripMenuItem();
			this.menuCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.sessionView = new LogViewPro.SessionViewControl();
			this.dailyStats = new LogViewPro.DailyStatsControl();
			this.menuView = new System.Windows.Forms.ToolStripMenuItem();
			this.menuViewSession = new System.Windows.Forms.ToolStripMenuItem();
			this.menuViewDailyStats = new System.Windows.Forms.ToolStripMenuItem();
			this.menuFilter = new System.Windows.Forms.ToolStripMenuItem();
			this.menuFilterIPRange = new System.Windows.Forms.ToolStripMenuItem();
			this.menuFilterCountries = new System.Windows.Forms.ToolStripMenuItem();
			this.menuTools = new System.Windows.Forms.ToolStripMenuItem();
			this.menuImportIPDatabase = new System.Windows.Forms.ToolStripMenuItem();
			this.menuImportConfiguration = new System.Windows.Forms.ToolStripMenuItem();
			this.menuDisplaySettings = new System.Windows.Forms.ToolStripMenuItem();
			this.menuHelp = new System.Windows.Forms.ToolStripMenuItem();
			this.menuInstallSamples = new System.Windows.Forms.ToolStripMenuItem();
			this.listSessions = new System.Windows.Forms.ListView();
			this.columnStart = new System.Windows.Forms.ColumnHeader();
			this.columnHost = new System.Windows.Forms.ColumnHeader();
			this.columnCountry = new System.Windows.Forms.ColumnHeader();
			this.columnPages = new System.Windows.Forms.ColumnHeader();
			this.columnHits = new System.Windows.Forms.ColumnHeader();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.menuStrip1.SuspendLayout();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.menuFile, this.menuEdit, this.menuView, this.menuFilter, this.menuTools, this.menuHelp });
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(1008, 24);
			this.menuStrip1.TabIndex = 0;
			// 
			// menuFile
			// 
			this.menuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.menuOpenLogfile, this.menuImportConfiguration, this.menuExit });
			this.menuFile.Name = "menuFile";
			this.menuFile.Text = "&File";
			// 
			// menuOpenLogfile
			// 
			this.menuOpenLogfile.Name = "menuOpenLogfile";
			this.menuOpenLogfile.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O;
			this.menuOpenLogfile.Text = "&Open Logfile...";
			this.menuOpenLogfile.Click += new System.EventHandler(this.menuOpenLogfile_Click);
			// 
			// menuImportConfiguration
			// 
			this.menuImportConfiguration.Name = "menuImportConfiguration";
			this.menuImportConfiguration.Text = "&Import Configuration...";
			this.menuImportConfiguration.Click += new System.EventHandler(this.menuImportConfiguration_Click);
			// 
			// menuExit
			// 
			this.menuExit.Name = "menuExit";
			this.menuExit.Text = "E&xit";
			this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
			// 
			// menuEdit
			// 
			this.menuEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.menuCopy });
			this.menuEdit.Name = "menuEdit";
			this.menuEdit.Text = "&Edit";
			// 
			// menuCopy
			// 
			this.menuCopy.Name = "menuCopy";
			this.menuCopy.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C;
			this.menuCopy.Text = "&Copy";
			this.menuCopy.Click += new System.EventHandler(this.menuCopy_Click);
			// 
			// menuView
			// 
			this.menuView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.menuViewSession, this.menuViewDailyStats, this.menuDisplaySettings });
			this.menuView.Name = "menuView";
			this.menuView.Text = "&View";
			// 
			// menuViewSession
			// 
			this.menuViewSession.Checked = true;
			this.menuViewSession.Name = "menuViewSession";
			this.menuViewSession.Text = "&Session";
			this.menuViewSession.Click += new System.EventHandler(this.menuViewSession_Click);
			// 
			// menuViewDailyStats
			// 
			this.menuViewDailyStats.Name = "menuViewDailyStats";
			this.menuViewDailyStats.Text = "&Daily Statistics";
			this.menuViewDailyStats.Click += new System.EventHandler(this.menuViewDailyStats_Click);
			// 
			// menuDisplaySettings
			// 
			this.menuDisplaySettings.Name = "menuDisplaySettings";
			this.menuDisplaySettings.Text = "Display Se&ttings...";
			this.menuDisplaySettings.Click += new System.EventHandler(this.menuDisplaySettings_Click);
			// 
			// menuFilter
			// 
			this.menuFilter.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.menuFilterIPRange, this.menuFilterCountries });
			this.menuFilter.Name = "menuFilter";
			this.menuFilter.Text = "F&ilter";
			// 
			// menuFilterIPRange
			// 
			this.menuFilterIPRange.Enabled = false;
			this.menuFilterIPRange.Name = "menuFilterIPRange";
			this.menuFilterIPRange.Text = "&IP Range...";
			this.menuFilterIPRange.Click += new System.EventHandler(this.menuFilterIPRange_Click);
			// 
			// menuFilterCountries
			// 
			this.menuFilterCountries.Enabled = false;
			this.menuFilterCountries.Name = "menuFilterCountries";
			this.menuFilterCountries.Text = "&Countries...";
			this.menuFilterCountries.Click += new System.EventHandler(this.menuFilterCountries_Click);
			// 
			// menuTools
			// 
			this.menuTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.menuImportIPDatabase });
			this.menuTools.Name = "menuTools";
			this.menuTools.Text = "&Tools";
			// 
			// menuImportIPDatabase
			// 
			this.menuImportIPDatabase.Name = "menuImportIPDatabase";
			this.menuImportIPDatabase.Text = "&Import IP Database...";
			this.menuImportIPDatabase.Click += new System.EventHandler(this.menuImportIPDatabase_Click);
			// 
			// menuHelp
			// 
			this.menuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.menuInstallSamples });
			this.menuHelp.Name = "menuHelp";
			this.menuHelp.Text = "&Help";
			// 
			// menuInstallSamples
			// 
			this.menuInstallSamples.Name = "menuInstallSamples";
			this.menuInstallSamples.Text = "&Install Samples";
			this.menuInstallSamples.Click += new System.EventHandler(this.menuInstallSamples_Click);
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Panel1.Controls.Add(this.listSessions);
			this.splitContainer1.Panel2.Controls.Add(this.sessionView);
			this.splitContainer1.Panel2.Controls.Add(this.dailyStats);
			this.splitContainer1.Size = new System.Drawing.Size(1008, 635);
			this.splitContainer1.SplitterDistance = 440;
			this.splitContainer1.TabIndex = 1;
			// 
			// sessionView
			// 
			this.sessionView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sessionView.Name = "sessionView";
			this.sessionView.TabIndex = 0;
			this.sessionView.ItemClick += new LogViewPro.SessionViewEventDelegate(this.sessionView_ItemClick);
			// 
			// dailyStats
			// 
			this.dailyStats.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dailyStats.Name = "dailyStats";
			this.dailyStats.TabIndex = 1;
			this.dailyStats.Visible = false;
			// 
			// listSessions
			// 
			this.listSessions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnStart, this.columnHost, this.columnCountry, this.columnPages, this.columnHits });
			this.listSessions.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listSessions.FullRowSelect = true;
			this.listSessions.HideSelection = false;
			this.listSessions.MultiSelect = false;
			this.listSessions.Name = "listSessions";
			this.listSessions.TabIndex = 1;
			this.listSessions.View = System.Windows.Forms.View.Details;
			this.listSessions.SelectedIndexChanged += new System.EventHandler(this.listSessions_SelectedIndexChanged);
			// 
			// columnStart
			// 
			this.columnStart.Text = "Start";
			this.columnStart.Width = 130;
			// 
			// columnHost
			// 
			this.columnHost.Text = "IP Address / Host";
			this.columnHost.Width = 140;
			// 
			// columnCountry
			// 
			this.columnCountry.Text = "Country";
			this.columnCountry.Width = 60;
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
			this.columnHits.Width = 50;
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.statusLabel });
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.TabIndex = 2;
			// 
			// statusLabel
			// 
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Spring = true;
			this.statusLabel.Text = "Ready";
			this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1008, 681);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.menuStrip1);
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "LogViewPro";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			this.menuStrip1.ResumeLayout(false);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// settings.Path may name a folder or a file. For a folder the dialog opens in it. For a
		/// file the dialog opens in that file's folder with the file preselected. If it names
		/// neither, the dialog's own default is used.
		/// </summary>
		private void menuOpenLogfile_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "Logfiles (*.log)|*.log|All files (*.*)|*.*";
			if (Directory.Exists(settings.Path))
			{
				dialog.InitialDirectory = settings.Path;
			}
			else if (File.Exists(settings.Path))
			{
				dialog.InitialDirectory = Path.GetDirectoryName(settings.Path);
				dialog.FileName = Path.GetFileName(settings.Path);
			}
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				OpenLogfile(dialog.FileName);
			}
		}

		/// <summary>
		/// Loads a log file through LoadForm; a failed or cancelled load keeps the sessions shown.
		/// </summary>
		internal void OpenLogfile(string filename)
		{
			// LoadedSessions stays null when loading fails or is cancelled. In that case every
			// field below keeps describing the previously loaded log.
			LoadForm form = new LoadForm();
			form.Filename = filename;
			form.Settings = settings;
			form.IPIndex = ipIndex;
			form.ShowDialog(this);
			if (form.LoadedSessions != null)
			{
				sessions = form.LoadedSessions;
				fieldDefPositions = form.FieldDefPositions;
				dateDefPositions = form.DateDefPositions;
				logFilename = filename;
				// Clears the view because its items came from the previous log and could not be
				// replayed against the new file.
				sessionView.Clear();
				// A fresh filter, sized by the counts of flag, ID and path definitions, drops any
				// IP or country filter from the previous log.
				filter = new FilterDefinition(settings.FlagDefinitions.Count, settings.IDDefinitions.Count, settings.PathDefinitions.Count);
				menuFilterIPRange.Enabled = true;
				menuFilterCountries.Enabled = true;
				ApplyFilter();
			}
		}

		/// <summary>
		/// Marks the sessions that pass the current filter active, then lists them and charts them.
		/// </summary>
		void ApplyFilter()
		{
			// FillSessionList skips sessions whose Active flag is false, so activation has to
			// happen before the list is rebuilt.
			ActivateSessions(sessions, filter, applicationSettings);
			dailyStats.LoadStatistics(sessions);
			dailyStats.RePaint();
			FillSessionList();
		}

		/// <summary>
		/// Overwrites Active on every session, so a session hidden by an earlier filter reappears
		/// once it matches again.
		/// </summary>
		internal static void ActivateSessions(Sessions sessions, FilterDefinition filter, ApplicationSettings applicationSettings)
		{
			foreach (SessionInfo si in sessions)
			{
				si.Active = filter.Matches(si, applicationSettings.KnownBots, applicationSettings.Networks);
			}
		}

		/// <summary>
		/// Lists only active sessions, in collection order. The status line compares that count
		/// with all sessions, for example 3 active out of 10 gives "3 of 10 sessions".
		/// </summary>
		void FillSessionList()
		{
			int count = 0;
			listSessions.BeginUpdate();
			listSessions.Items.Clear();
			foreach (SessionInfo si in sessions)
			{
				if (!si.Active)
				{
					continue;
				}
				count++;
				ListViewItem item = new ListViewItem(new string[] { si.StartTime.ToString("yyyy-MM-dd HH:mm:ss"), si.HostName, si.Country, si.Pages.ToString(), si.Hits.ToString() });
				// The Tag keeps the SessionInfo so the selection handler can replay it without
				// searching the collection.
				item.Tag = si;
				listSessions.Items.Add(item);
			}
			listSessions.EndUpdate();
			statusLabel.Text = count.ToString() + " of " + sessions.Count.ToString() + " sessions";
		}

		private void listSessions_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// SelectedIndexChanged also fires when the selection is cleared. Acting only on
			// exactly one item ignores that case and leaves the last session shown.
			if (listSessions.SelectedItems.Count == 1)
			{
				ShowSession((SessionInfo)listSessions.SelectedItems[0].Tag);
			}
		}

		void ShowSession(SessionInfo si)
		{
			// The requests are re-read from the log file on every selection instead of being kept
			// in memory. Session, texts and referer option are set before Recalculate is called.
			sessionView.Items = ReplaySession(settings, ipIndex, logFilename, si, fieldDefPositions, dateDefPositions);
			sessionView.Session = si;
			sessionView.SessionText = si.HostName + "  " + si.StartTime.ToString("yyyy-MM-dd HH:mm:ss") + "  " + si.Pages.ToString() + " pages, " + si.Hits.ToString() + " hits";
			sessionView.SessionCountry = si.Country;
			sessionView.DisplayReferer = settings.DisplayReferer;
			sessionView.Recalculate();
		}

		/// <summary>
		/// Reads a session's requests again from the log file, in the monitor mode of LogFileAnalyzer.
		/// </summary>
		internal static ArrayList ReplaySession(AnalyzerSettings settings, Dictionary<int, List<IPRange>> ipIndex, string filename, SessionInfo session, long[] fieldDefPositions, long[] dateDefPositions)
		{
			// Uses a new analyzer per call and closes it before returning. The loop reads from the
			// session's start until LastPos reaches session.EndPos or the file ends. Reads that
			// produce no CurrentRequest add nothing, so the list holds only the requests that were
			// read.
			LogFileAnalyzer analyzer = new LogFileAnalyzer(settings);
			analyzer.IPIndex = ipIndex;
			analyzer.OpenMonitor(filename, session, fieldDefPositions, dateDefPositions);
			ArrayList items = new ArrayList();
			while (!analyzer.Eof && analyzer.LastPos < session.EndPos)
			{
				analyzer.MonitorRead();
				if (analyzer.CurrentRequest != null)
				{
					items.Add(new SessionViewItem(analyzer.CurrentRequest));
				}
			}
			analyzer.Close();
			return items;
		}

		private void sessionView_ItemClick(object sender, SessionClickEventArgs e)
		{
			// Shows the raw log line of the clicked request in the status bar.
			statusLabel.Text = e.Item.Request.OriginalLine;
		}

		private void menuCopy_Click(object sender, System.EventArgs e)
		{
			// Copies an image of whichever panel SetDisplayMode made visible: the daily statistics
			// or the session graph.
			if (displayMode == DisplayMode.ShowDailyStats)
			{
				Clipboard.SetImage(dailyStats.Copy());
			}
			else
			{
				Clipboard.SetImage(sessionView.CopyGraph(true));
			}
		}

		private void menuViewSession_Click(object sender, System.EventArgs e)
		{
			SetDisplayMode(DisplayMode.ShowGraph);
		}

		private void menuViewDailyStats_Click(object sender, System.EventArgs e)
		{
			SetDisplayMode(DisplayMode.ShowDailyStats);
		}

		/// <summary>
		/// Both panels fill the same split panel, so only the chosen one is made visible. The menu
		/// check marks follow the visibility.
		/// </summary>
		void SetDisplayMode(DisplayMode mode)
		{
			displayMode = mode;
			sessionView.Visible = mode == DisplayMode.ShowGraph;
			dailyStats.Visible = mode == DisplayMode.ShowDailyStats;
			menuViewSession.Checked = sessionView.Visible;
			menuViewDailyStats.Checked = dailyStats.Visible;
		}

		private void menuFilterIPRange_Click(object sender, System.EventArgs e)
		{
			// The dialog gets the live filter object. The range it returns is converted with
			// AddrConv.StringToUInt into the filter's bounds, and then all sessions are filtered
			// again.
			IPSelectorForm form = new IPSelectorForm();
			form.AnalyzerSessions = sessions;
			form.Filter = filter;
			form.KnownBots = applicationSettings.KnownBots;
			form.Networks = applicationSettings.Networks;
			form.Settings = settings;
			form.ShowDialog(this);
			if (form.FilterSet)
			{
				filter.IPAddressFrom = AddrConv.StringToUInt(form.IPAddressFrom);
				filter.IPAddressTo = AddrConv.StringToUInt(form.IPAddressTo);
				ApplyFilter();
			}
		}

		/// <summary>
		/// The filter is changed and applied again only when the dialog is confirmed. Cancelling
		/// keeps the previous country selection.
		/// </summary>
		private void menuFilterCountries_Click(object sender, System.EventArgs e)
		{
			CountrySelectorForm form = new CountrySelectorForm();
			form.AnalyserSessions = sessions;
			form.Countries = filter.Countries;
			form.ShowDialog(this);
			if (form.OkPressed)
			{
				filter.Countries = form.Countries;
				ApplyFilter();
			}
		}

		private void menuImportIPDatabase_Click(object sender, System.EventArgs e)
		{
			IPImportForm form = new IPImportForm();
			form.ShowDialog(this);
			// A cancelled import returns no ranges and keeps the current index.
			if (form.IPRanges != null)
			{
				ipIndex = BuildIPIndex(form.IPRanges);
			}
		}

		/// <summary>
		/// Indexes the ranges by their /16 block, as LogFileAnalyzer looks them up; a range that
		/// spans several blocks goes under -1.
		/// </summary>
		internal static Dictionary<int, List<IPRange>> BuildIPIndex(List<IPRange> ranges)
		{
			Dictionary<int, List<IPRange>> index = new Dictionary<int, List<IPRange>>();
			foreach (IPRange range in ranges)
			{
				int key = range.IPStart / Constants.BlockSize == range.IPEnd / Constants.BlockSize ? (int)(range.IPStart / Constants.BlockSize) : -1;
				if (!index.ContainsKey(key))
				{
					index.Add(key, new List<IPRange>());
				}
				index[key].Add(range);
			}
			return index;
		}

		/// <summary>
		/// Close raises FormClosing, so the window placement is also saved on this path.
		/// </summary>
		private void menuExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
