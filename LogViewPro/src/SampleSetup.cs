/*
 * Unpacks sample log files and a sample configuration from zip archives next to the running
 * assembly into the target folder. It then rewrites the configuration so that it points at the
 * extracted logs. Any exception ends the copy silently.
 */
using System;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.IO;

namespace LogViewPro
{
    public static class SampleSetup
    {
        public static void CopySamples(string targetPath)
        {
            try
            {
                string org = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                ZipFile.ExtractToDirectory(org + @"\SampleLogfiles.zip", targetPath + @"\Samples");
                ZipFile.ExtractToDirectory(org + @"\SampleConfig.zip", targetPath);

                // Replace paths in sample
                string orgFile = targetPath + @"\Sample Website.lvs";
                string tempFile = targetPath + @"\temp.lvs";

                // Moving the original aside lets the rewritten text be written under the original
                // name while the moved copy is read.
                File.Move(orgFile, tempFile);
                using (StreamReader reader = new StreamReader(tempFile, Encoding.Default))
                {
                    using (StreamWriter writer = new StreamWriter(orgFile, false, Encoding.Default))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // With target C:\Data, "V:\Logfiles\Samples\a.log" becomes
                            // "C:\Data\Samples\a.log".
                            line = line.Replace(@"V:\Logfiles\Samples", targetPath + @"\Samples");
                            writer.WriteLine(line);
                        }
                    }
                }
                File.Delete(tempFile);
            }
            catch (Exception)
            {
                // Could not copy samples; do nothing
            }
        }
    }
}
