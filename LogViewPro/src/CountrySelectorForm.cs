/*
 * Shows a checkable list of countries built from a set of sessions, with each country's session
 * and page totals, and returns the checked country codes. The caller sets AnalyserSessions, and
 * optionally Countries, before showing the form. On load, CollectCountryData groups the sessions
 * by country, DisplayCountryData sorts and fills the list, and CheckSelected re-checks the codes
 * found in Countries. Ok writes the checked codes back to Countries and sets OkPressed, Cancel
 * leaves Countries untouched, and a header click re-sorts the list without losing the checks.
 */
namespace LogViewPro
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    using LogViewLib;

    public class CountrySelectorForm : Form
    {
        /// <summary>
        /// Per-country totals filled by CollectCountryData; DisplayCountryData sorts this list in
        /// place, so its order follows the last sort.
        /// </summary>
        private List<CountryDataItem> countryData;

        private IContainer components = null;
        private ListView listViewCountries;
        private Button buttonOk;
        private Button buttonCancel;
        private ColumnHeader columnHeaderIso;
        private ColumnHeader columnHeaderCountry;
        private ColumnHeader columnHeaderSessions;
        private ColumnHeader columnHeaderPageViews;
        private Button buttonAll;
        private Button buttonNone;
        private Label label1;

        /// <summary>
        /// Holds the codes to pre-check on load and the result after Ok; null stands both for no
        /// country checked and for every country checked.
        /// </summary>
        public string[] Countries { get; set; }

        /// <summary>
        /// Set true by Ok and false by Cancel; nothing else changes it.
        /// </summary>
        public bool OkPressed { get; private set; }

        public Sessions AnalyserSessions { get; set; }

        public CountrySelectorForm()
        {
            this.InitializeComponent();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.OkPressed = false;
            this.Close();
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            this.GetSelected();

            this.OkPressed = true;
            this.Close();
        }

        void CountrySelectorForm_Load(object sender, System.EventArgs e)
        {
            // The designer makes the list 407 pixels wide, so this ratio carries any autoscaling
            // over to the columns; at a list width of 814 the 180-pixel Country column becomes
            // 360.
            float scale = (float)this.listViewCountries.Width / 407;
            foreach (ColumnHeader ch in this.listViewCountries.Columns)
            {
                ch.Width = (int)Math.Round(ch.Width * scale);
            }

            // The list must be filled before CheckSelected runs, or there are no items for it to
            // check.
            this.CollectCountryData();
            this.DisplayCountryData(2);

            this.CheckSelected();
        }

        private void GetSelected()
        {
            // With none or all items checked, Countries becomes null, so a caller cannot tell the
            // two cases apart; otherwise it holds the first-column codes in checked order.
            if (this.listViewCountries.CheckedItems.Count == 0 || this.listViewCountries.CheckedItems.Count == this.listViewCountries.Items.Count)
            {
                this.Countries = null;
                return;
            }

            this.Countries = new string[this.listViewCountries.CheckedItems.Count];
            for (int i = 0; i < this.Countries.Length; i++)
            {
                this.Countries[i] = this.listViewCountries.CheckedItems[i].SubItems[0].Text;
            }
        }

        private void CheckSelected()
        {
            if (this.Countries == null)
            {
                return;
            }

            foreach (ListViewItem lvi in this.listViewCountries.Items)
            {
                // Codes in Countries that have no matching row are ignored; when Countries is
                // null, nothing gets checked.
                if (this.Countries.Contains(lvi.SubItems[0].Text))
                {
                    lvi.Checked = true;
                }
            }
        }

        private void CollectCountryData()
        {
            // Sessions without a country are counted under "??", so each session lands in exactly
            // one row.
            Dictionary<string, CountryDataItem> data = new Dictionary<string, CountryDataItem>();

            foreach (SessionInfo si in this.AnalyserSessions)
            {
                string country = si.Country;
                if (country == null)
                {
                    country = "??";
                }

                CountryDataItem cdi;
                if (data.ContainsKey(country))
                {
                    cdi = data[country];
                }
                else
                {
                    cdi = new CountryDataItem
                    {
                        Country = country,
                    };
                    data.Add(country, cdi);
                }

                cdi.Sessions++;
                cdi.Pages += si.Pages;
            }

            this.countryData = new List<CountryDataItem>(data.Values);
        }

        private void DisplayCountryData(int sortColumn)
        {
            // Column 2 sorts by sessions and column 3 by pages, both largest first; any other
            // value, including 0, sorts by ISO code in ascending order.
            if (sortColumn == 2)
            {
                this.countryData.Sort(delegate(CountryDataItem a, CountryDataItem b) { return b.Sessions.CompareTo(a.Sessions); });
            }
            else if (sortColumn == 3)
            {
                this.countryData.Sort(delegate(CountryDataItem a, CountryDataItem b) { return b.Pages.CompareTo(a.Pages); });
            }
            else
            {
                this.countryData.Sort(delegate(CountryDataItem a, CountryDataItem b) { return a.Country.CompareTo(b.Country); });
            }

            this.listViewCountries.Items.Clear();
            foreach (var item in this.countryData)
            {
                // The four strings fill the ISO, Country, Sessions and Pages columns; the counts
                // get group separators, so 12345 shows as 12,345 under a culture that groups with
                // commas.
                this.listViewCountries.Items.Add(new ListViewItem(new string[]
                {
                    item.Country,
                    CountryNames.GetName(item.Country),
                    string.Format("{0:#,##0}", item.Sessions),
                    string.Format("{0:#,##0}", item.Pages)
                }));
            }
        }

        private void buttonAll_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in this.listViewCountries.Items)
            {
                item.Checked = true;
            }
        }

        private void buttonNone_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in this.listViewCountries.Items)
            {
                item.Checked = false;
            }
        }

        private void listViewCountries_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Column 1, the country name, has no sort of its own and is ignored; GetSelected must
            // run before the rebuild because Items.Clear drops every check.
            if (e.Column != 1)
            {
                // GetSelected gives null for all checked as for none, so all checked is kept here.
                bool all = this.listViewCountries.CheckedItems.Count == this.listViewCountries.Items.Count;
                this.GetSelected();
                this.DisplayCountryData(e.Column);
                this.CheckSelected();
                if (all)
                {
                    this.buttonAll_Click(sender, e);
                }
            }
        }

        #region Windows Form Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The list width of 407 set here must stay in step with the divisor in
        /// CountrySelectorForm_Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.listViewCountries = new System.Windows.Forms.ListView();
            this.columnHeaderIso = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderCountry = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderSessions = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderPageViews = new System.Windows.Forms.ColumnHeader();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonAll = new System.Windows.Forms.Button();
            this.buttonNone = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // listViewCountries
            //
            this.listViewCountries.CheckBoxes = true;
            this.listViewCountries.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                this.columnHeaderIso,
                this.columnHeaderCountry,
                this.columnHeaderSessions,
                this.columnHeaderPageViews});
            this.listViewCountries.HideSelection = false;
            this.listViewCountries.Location = new System.Drawing.Point(10, 40);
            this.listViewCountries.Name = "listViewCountries";
            this.listViewCountries.Size = new System.Drawing.Size(407, 409);
            this.listViewCountries.TabIndex = 0;
            this.listViewCountries.UseCompatibleStateImageBehavior = false;
            this.listViewCountries.View = System.Windows.Forms.View.Details;
            this.listViewCountries.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewCountries_ColumnClick);
            //
            // columnHeaderIso
            //
            this.columnHeaderIso.Tag = "ISO Code";
            this.columnHeaderIso.Text = "ISO";
            //
            // columnHeaderCountry
            //
            this.columnHeaderCountry.Text = "Country";
            this.columnHeaderCountry.Width = 180;
            //
            // columnHeaderSessions
            //
            this.columnHeaderSessions.Text = "Sessions";
            //
            // columnHeaderPageViews
            //
            this.columnHeaderPageViews.Text = "Pages";
            //
            // buttonOk
            //
            this.buttonOk.Location = new System.Drawing.Point(96, 463);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(115, 27);
            this.buttonOk.TabIndex = 1;
            this.buttonOk.Text = "Ok";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            //
            // buttonCancel
            //
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(217, 463);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(112, 27);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            //
            // buttonAll
            //
            this.buttonAll.Location = new System.Drawing.Point(298, 7);
            this.buttonAll.Name = "buttonAll";
            this.buttonAll.Size = new System.Drawing.Size(58, 27);
            this.buttonAll.TabIndex = 3;
            this.buttonAll.Text = "All";
            this.buttonAll.UseVisualStyleBackColor = true;
            this.buttonAll.Click += new System.EventHandler(this.buttonAll_Click);
            //
            // buttonNone
            //
            this.buttonNone.Location = new System.Drawing.Point(362, 7);
            this.buttonNone.Name = "buttonNone";
            this.buttonNone.Size = new System.Drawing.Size(54, 27);
            this.buttonNone.TabIndex = 4;
            this.buttonNone.Text = "None";
            this.buttonNone.UseVisualStyleBackColor = true;
            this.buttonNone.Click += new System.EventHandler(this.buttonNone_Click);
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(139, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Select countries from the list";
            //
            // CountrySelectorForm
            //
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(430, 502);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonNone);
            this.Controls.Add(this.buttonAll);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.listViewCountries);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CountrySelectorForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Countries";
            this.Load += new System.EventHandler(this.CountrySelectorForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Accumulator for one country code: Sessions counts that country's sessions and Pages sums
        /// their page counts.
        /// </summary>
        private class CountryDataItem
        {
            public string Country;
            public int Sessions;
            public int Pages;
        }
    }
}
