using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;

namespace LAUtility
{
    /// <summary>The add-in's results folder and the info file of a run.</summary>
    public static class LARInfoFileMgr
    {
        /// <summary>The folder for logs, copied result files and exports, under the user's local data.</summary>
        public static string GetDefaultLAPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LightingAnalysis");
        }

        public static void SaveLARInfoFile(LightingAnalysisInfo info, string name, string stamp, string userDir)
        {
            LARResultFileMgr.WriteXml(info, LARResultFileMgr.GetFilePath(userDir, name + "_" + stamp + "_Info.xml"));
        }
    }

    /// <summary>Writes a run's report, scene and CSV files to the results folder or the user's.</summary>
    public static class LARResultFileMgr
    {
        public static void SaveLARResultFile(LightingAnalysisResults results, string name, string stamp, string userDir)
        {
            WriteXml(results, GetFilePath(userDir, name + "_" + stamp + ".xml"));
        }

        /// <summary>Copies the exported scene file next to the other files, named after the model.</summary>
        public static void SaveRaasSpdToFile(LightingAnalysisResults results, string spdFilePath, string userDir)
        {
            File.Copy(spdFilePath, GetFilePath(userDir, results.CurrentModelName + Path.GetExtension(spdFilePath)), true);
        }

        public static void SaveLARCsvFile(LightingAnalysisResults results, string csvText, string runName, string stamp, string userDir)
        {
            File.WriteAllText(GetFilePath(userDir, runName + "_" + stamp + ".csv"), csvText);
        }

        internal static string GetFilePath(string userDir, string fileName)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, '_');
            }
            string folder = string.IsNullOrEmpty(userDir) ? LARInfoFileMgr.GetDefaultLAPath() : userDir;
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, fileName);
        }

        internal static void WriteXml<T>(T report, string path)
        {
            using (StreamWriter writer = new StreamWriter(path, false))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, report);
            }
        }
    }

    /// <summary>Brings a version 1 job's result file from the render service to the results folder.</summary>
    public static class SDFFileMgr
    {
        /// <summary>
        /// Returns the local copy's path, named after the job; on failure, a text starting with
        /// "Error" in its place.
        /// </summary>
        public static string GetLocalCopyOfSdfFile(string url, string jobId, string folder)
        {
            try
            {
                string localPath = LARResultFileMgr.GetFilePath(folder, jobId + ".sdf");
                if (File.Exists(url))
                {
                    File.Copy(url, localPath, true);
                }
                else
                {
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadFile(url, localPath);
                    }
                }
                return localPath;
            }
            catch (Exception e)
            {
                return "Error copying result file of job " + jobId + ": " + e.Message;
            }
        }
    }
}
