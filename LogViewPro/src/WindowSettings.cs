/*
 * Stores the main window's state and bounds as XML in the common application data folder. Load
 * reads them back with XmlSerializer, or builds default values when no file exists. Save writes
 * the current public properties back to the same file, but skips a minimized or very small window
 * so that layout is never written. XmlSerializer round-trips these public read-write properties.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;


namespace LogViewPro
{
    /// <summary>
    /// this class holds the application properties persistently
    /// </summary>
    public class WindowSettings
    {
        // the window state of the main window
        private FormWindowState windowState = FormWindowState.Normal;
        /// <summary>
        /// Each property needs both a public getter and setter, or XmlSerializer leaves it out of
        /// the file.
        /// </summary>
        public FormWindowState WindowState
        {
            get { return this.windowState; }
            set { this.windowState = value; }
        }

        // the size of the main window
        private int mainTop = 0;
        public int MainTop
        {
            get { return this.mainTop; }
            set { this.mainTop = value; }
        }

        private int mainLeft = 0;
        public int MainLeft
        {
            get { return this.mainLeft; }
            set { this.mainLeft = value; }
        }

        private int mainWidth = 0;
        public int MainWidth
        {
            get { return this.mainWidth; }
            set { this.mainWidth = value; }
        }

        private int mainHeight = 0;
        public int MainHeight
        {
            get { return this.mainHeight; }
            set { this.mainHeight = value; }
        }

        /// <summary>
        /// loads settings from a file
        /// </summary>
        /// <returns>the loaded settings or an initialized instance if no
        /// settings file is present</returns>
        public static WindowSettings Load()
        {
            WindowSettings settings;
            // Save builds this same path separately, so any change here must be made there too.
            string filePath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                + "\\LogViewPro\\WindowSettings.xml";

            if (File.Exists(filePath))
            {
                XmlSerializer xml = new XmlSerializer(typeof(WindowSettings));
                using (FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // A malformed file makes Deserialize throw, and nothing in this method catches
                    // it, so the exception reaches the caller.
                    settings = (WindowSettings)xml.Deserialize(file);
                }
            }
            else
            {
                // initialize a new one
                settings = new WindowSettings();
                // Defaults start maximized; the bounds 20,20 and 1240 by 720 are what the window
                // uses when it is restored.
                settings.WindowState = FormWindowState.Maximized;
                settings.MainTop = 20;
                settings.MainLeft = 20;
                settings.MainWidth = 1240;
                settings.MainHeight = 720;
            }

            return settings;
        }

        /// <summary>
        /// saves settings to a file
        /// </summary>
        public void Save()
        {
            // For example, a window 150 pixels wide returns here, so the file from the last save
            // stays as it was.
            if((this.WindowState == FormWindowState.Minimized) || (this.MainWidth < 200) || (this.MainHeight < 200))
            {
                return;
            }
  
            try 
            {
                // FileMode.Create replaces any existing file. If the folder is missing, the
                // constructor throws, the empty catch swallows it, and no file is written.
                using (FileStream file = new FileStream(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) 
                    + "\\LogViewPro\\WindowSettings.xml", System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    XmlSerializer xml = new XmlSerializer(typeof(WindowSettings));
                    xml.Serialize(file, this);
                }
            }
            catch
            {}
        }
    }
}
