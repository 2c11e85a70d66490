using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RdaRevitCommon
{
    /// <summary>
    /// Writes tables to CSV files in the add-in's results folder. SetFileName picks the file the
    /// next writer opens.
    /// </summary>
    public static class CSVExportUtil
    {
        private static string filePath = string.Empty;

        /// <summary>Names the file "name_suffix.csv"; characters a file name cannot hold become '_'.</summary>
        public static bool SetFileName(string name, string suffix)
        {
            string fileName = name + (string.IsNullOrEmpty(suffix) ? "" : "_" + suffix) + ".csv";
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, '_');
            }
            string folder = LAUtility.LARInfoFileMgr.GetDefaultLAPath();
            Directory.CreateDirectory(folder);
            filePath = Path.Combine(folder, fileName);
            return true;
        }

        public static string GetFilePath()
        {
            return filePath;
        }

        /// <summary>Writes rows to a new file, replacing any file of that name.</summary>
        public class CsvFileWriter : IDisposable
        {
            private readonly StreamWriter writer;

            public CsvFileWriter(string path)
            {
                writer = new StreamWriter(path, false);
            }

            /// <summary>A value holding a comma, quote or line break is quoted, its quotes doubled.</summary>
            public void WriteRow(List<string> row)
            {
                writer.WriteLine(string.Join(",", row.Select(v => (v ?? "").IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0 ? v : "\"" + v.Replace("\"", "\"\"") + "\"")));
            }

            public void Dispose()
            {
                writer.Dispose();
            }
        }
    }
}
