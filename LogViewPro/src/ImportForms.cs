/*
 * Two modal WinForms dialogs for imports. ImportConfigForm edits a configuration name, a log
 * folder path and a copy-settings flag: the caller assigns ConfigName and ConfigPath, Load copies
 * them into the text boxes, and after closing the caller reads Ok and the updated fields.
 * IPImportForm runs an IPImporter over a chosen CSV file on a background Task, shows its progress,
 * and exposes the parsed ranges through IPRanges after a successful run. While an import runs, the
 * form refuses to close.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Drawing;
using LogViewLib;

namespace LogViewPro
{
    #region Import Configuration Dialog

    public class ImportConfigForm : Form
	{
		public string ConfigName;
		public string ConfigPath;
        /// <summary>
        /// Only buttonOk_Click sets this true, so closing by Cancel, Escape or the title bar leaves
        /// it false; check it before using the other fields.
        /// </summary>
        public bool Ok = false;
        public bool CopyApplicationSettings = false;

        private IContainer components = null;
        private Label label1;
        private TextBox textName;
        private Label label2;
        private TextBox textPath;
        private Button buttonSelect;
        private Button buttonCancel;
        private Button buttonOk;
        private CheckBox checkCopyApplicationSettings;

		public ImportConfigForm()
		{
			InitializeComponent();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			Ok = false;
			Close();
		}

		private void buttonOk_Click(object sender, EventArgs e)
		{
			// The fields are overwritten only here, so on cancel they keep whatever the caller
			// assigned before showing the dialog.
			ConfigName = textName.Text;
			ConfigPath = textPath.Text;
            Ok = true;
            CopyApplicationSettings = checkCopyApplicationSettings.Checked;
			Close();
		}

		private void buttonSelect_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog f = new FolderBrowserDialog();
			// Browsing starts at the folder already typed, if any.
			f.SelectedPath = textPath.Text;
			if (f.ShowDialog(this) == DialogResult.OK)
			{
				// An empty selection leaves the typed path unchanged.
				if (f.SelectedPath != string.Empty)
					textPath.Text = f.SelectedPath;
			}
		}

        /// <summary>
        /// Runs when the form is first shown, so ConfigName and ConfigPath must be set before then.
        /// </summary>
        private void ImportConfigForm_Load (object sender, EventArgs e)
        {
			textName.Text = ConfigName;
			textPath.Text = ConfigPath;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            label1 = new Label();
            textName = new TextBox();
            label2 = new Label();
            textPath = new TextBox();
            buttonSelect = new Button();
            buttonCancel = new Button();
            buttonOk = new Button();
            checkCopyApplicationSettings = new CheckBox();
            SuspendLayout();
            // label1
            label1.AutoSize = true;
            label1.Location = new Point(16, 27);
            label1.Name = "label1";
            label1.Size = new Size(100, 13);
            label1.TabIndex = 0;
            label1.Text = "Configuration Name";
            // textName
            textName.Location = new Point(121, 24);
            textName.Name = "textName";
            textName.Size = new Size(215, 20);
            textName.TabIndex = 1;
            // label2
            label2.AutoSize = true;
            label2.Location = new Point(16, 60);
            label2.Name = "label2";
            label2.Size = new Size(80, 13);
            label2.TabIndex = 2;
            label2.Text = "Path to Logfiles";
            // textPath
            textPath.Location = new Point(121, 56);
            textPath.Name = "textPath";
            textPath.Size = new Size(215, 20);
            textPath.TabIndex = 3;
            // buttonSelect
            buttonSelect.Location = new Point(342, 55);
            buttonSelect.Name = "buttonSelect";
            buttonSelect.Size = new Size(26, 21);
            buttonSelect.TabIndex = 4;
            buttonSelect.Text = "...";
            buttonSelect.UseVisualStyleBackColor = true;
            buttonSelect.Click += new EventHandler(buttonSelect_Click);
            // buttonCancel
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(102, 130);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(109, 27);
            buttonCancel.TabIndex = 5;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += new EventHandler(buttonCancel_Click);
            // buttonOk
            buttonOk.Location = new Point(227, 130);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new Size(109, 27);
            buttonOk.TabIndex = 6;
            buttonOk.Text = "Ok";
            buttonOk.UseVisualStyleBackColor = true;
            buttonOk.Click += new EventHandler(buttonOk_Click);
            // checkCopyApplicationSettings
            checkCopyApplicationSettings.AutoSize = true;
            checkCopyApplicationSettings.Location = new Point(121, 91);
            checkCopyApplicationSettings.Name = "checkCopyApplicationSettings";
            checkCopyApplicationSettings.Size = new Size(244, 17);
            checkCopyApplicationSettings.TabIndex = 7;
            checkCopyApplicationSettings.Text = "Copy and overrwrite global application settings";
            checkCopyApplicationSettings.UseVisualStyleBackColor = true;
            // ImportConfigForm
            AcceptButton = buttonOk;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new Size(432, 169);
            Controls.Add(checkCopyApplicationSettings);
            Controls.Add(buttonOk);
            Controls.Add(buttonCancel);
            Controls.Add(buttonSelect);
            Controls.Add(textPath);
            Controls.Add(label2);
            Controls.Add(textName);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ImportConfigForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Import Configuration";
            Load += new EventHandler(ImportConfigForm_Load);
            ResumeLayout(false);
            PerformLayout();
        }
  }
    #endregion

    #region IP-Import

    public class IPImportForm : Form
    {
        private IContainer components = null;
        private StatusStrip statusStrip1;
        private ToolStripProgressBar toolStripProgressBar1;
        private Label label1;
        private TextBox textFilename;
        private Button buttonFilename;
        private Button buttonImport;
        private Button buttonCancel;
        private Label label2;
        private Button buttonHelp;

        public IPImportForm()
        {
            InitializeComponent();

        }

        private void buttonFilename_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Filter = "CSV Text Files (*.csv)|*.csv|All files(*.*)|*.*";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                textFilename.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// Set true when the import task starts and false only in Importer_Finished; it switches
        /// buttonImport between starting and cancelling and makes FormClosing refuse to close.
        /// </summary>
        bool running = false;

        LogViewLib.IPImporter importer;

        private void Importer_Finished(object sender, IPImporterEventArgs e)
        {
            running = false;
            buttonImport.Text = "Import";
            if (e.Error == null)
            {
                // IPRanges is assigned only on success; after an error it keeps its previous
                // value, null if no import has succeeded.
                IPRanges = importer.IPRanges;
                toolStripProgressBar1.Value = 100;
                MessageBox.Show(this,"Import finished.","CSV Import",MessageBoxButtons.OK,MessageBoxIcon.Information);
                Close();
            }
            else
            {
                MessageBox.Show(this, e.Error,"Import error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Runs on both paths, so on success the bar is reset after Close has been called.
            toolStripProgressBar1.Value = 0;
        }

        private void Importer_Progress(object sender, IPImporterEventArgs e)
        {
            toolStripProgressBar1.Value = e.Progress;
        }

        private void buttonImport_Click(object sender, EventArgs e)
        {
            if (!running)
            {
                // A fresh importer per run; handlers are attached before the task starts so no
                // Progress or Finished event is missed.
                importer = new IPImporter(textFilename.Text);
                importer.Progress += Importer_Progress;
                importer.Finished += Importer_Finished;

                buttonImport.Text = "Cancel";
                running = true;

                Task t = new Task(importer.Run);
                t.Start();
            }
            else
            {
                // A second click only requests cancellation; the button keeps the text "Cancel"
                // until Importer_Finished resets it.
                importer.Cancel = true;
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // While running, this only requests cancellation; the Close below is then refused by
            // IPImportForm_FormClosing because running is still true.
            if (running)
                importer.Cancel = true;
            Close();
        }

        private void buttonHelp_Click(object sender, EventArgs e)
        {
            // The help file name is relative, so it is looked up relative to the current
            // directory.
            Help.ShowHelp(this, "LogViewProHelp.chm", "Tools.htm");
        }

        public List<IPRange> IPRanges
        {
            get; private set;
        }

        /// <summary>
        /// Covers every close path, including the title bar, while an import is in progress.
        /// </summary>
        private void IPImportForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (running)
                e.Cancel = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            statusStrip1 = new StatusStrip();
            toolStripProgressBar1 = new ToolStripProgressBar();
            label1 = new Label();
            textFilename = new TextBox();
            buttonFilename = new Button();
            buttonImport = new Button();
            buttonCancel = new Button();
            label2 = new Label();
            buttonHelp = new Button();
            statusStrip1.SuspendLayout();
            SuspendLayout();
            // statusStrip1
            statusStrip1.ImageScalingSize = new Size(20, 20);
            statusStrip1.Items.AddRange(new ToolStripItem[] { toolStripProgressBar1 });
            statusStrip1.Location = new Point(0, 158);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.Size = new Size(334, 22);
            statusStrip1.TabIndex = 0;
            statusStrip1.Text = "statusStrip1";
            // toolStripProgressBar1
            toolStripProgressBar1.Name = "toolStripProgressBar1";
            toolStripProgressBar1.Size = new Size(300, 16);
            // label1
            label1.AutoSize = true;
            label1.Location = new Point(13, 67);
            label1.Name = "label1";
            label1.Size = new Size(49, 13);
            label1.TabIndex = 1;
            label1.Text = "Filename";
            // textFilename
            textFilename.Location = new Point(68, 64);
            textFilename.Name = "textFilename";
            textFilename.Size = new Size(212, 20);
            textFilename.TabIndex = 2;
            // buttonFilename
            buttonFilename.Location = new Point(286, 64);
            buttonFilename.Name = "buttonFilename";
            buttonFilename.Size = new Size(24, 20);
            buttonFilename.TabIndex = 3;
            buttonFilename.Text = "...";
            buttonFilename.UseVisualStyleBackColor = true;
            buttonFilename.Click += new EventHandler(buttonFilename_Click);
            // buttonImport
            buttonImport.Location = new Point(17, 112);
            buttonImport.Name = "buttonImport";
            buttonImport.Size = new Size(99, 32);
            buttonImport.TabIndex = 4;
            buttonImport.Text = "Import";
            buttonImport.UseVisualStyleBackColor = true;
            buttonImport.Click += new EventHandler(buttonImport_Click);
            // buttonCancel
            buttonCancel.Location = new Point(122, 112);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(97, 31);
            buttonCancel.TabIndex = 5;
            buttonCancel.Text = "Exit";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += new EventHandler(buttonCancel_Click);
            // label2
            label2.AutoSize = true;
            label2.Location = new Point(16, 9);
            label2.Name = "label2";
            label2.Size = new Size(276, 52);
            label2.TabIndex = 6;
            label2.Text = "Import a CSV file containing IP-Ranges with their country.\r\n\r\nColumns:  IPfrom, IPto, Country (ISO)\r\n\r\n";
            // buttonHelp
            buttonHelp.Location = new Point(225, 112);
            buttonHelp.Name = "buttonHelp";
            buttonHelp.Size = new Size(97, 31);
            buttonHelp.TabIndex = 7;
            buttonHelp.Text = "Help";
            buttonHelp.UseVisualStyleBackColor = true;
            buttonHelp.Click += new EventHandler(buttonHelp_Click);
            // IPImportForm
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(334, 180);
            Controls.Add(buttonHelp);
            Controls.Add(label2);
            Controls.Add(buttonCancel);
            Controls.Add(buttonImport);
            Controls.Add(buttonFilename);
            Controls.Add(textFilename);
            Controls.Add(label1);
            Controls.Add(statusStrip1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "IPImportForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Iport IP-Country Database";
            FormClosing += new FormClosingEventHandler(IPImportForm_FormClosing);
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }

    #endregion IP-Import
}
