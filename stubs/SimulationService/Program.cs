// Stand-in for the energy simulation service: an HTTP server on 127.0.0.1 serving the runs of a
// folder a person makes (see README). Not the real service.
//   GET /runs?modelId=N | /runs?dashboardToken=G  -> {"runId":N} (the newest run; 0 when none)
//   GET /runs/N/status                            -> {"status":"...","currentStep":N,"totalSteps":N}
//   GET /runs/N/eploads                           -> a zip of the files in runs/N/results/
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace SimulationService
{
    public static class Program
    {
        /// <summary>Usage: SimulationService.exe PORT RUNS_FOLDER</summary>
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine($"simulation service on http://127.0.0.1:{args[0]}/ serving {Path.GetFullPath(args[1])}");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts serving on a background thread.</summary>
        public static HttpListener Start(int port, string runsFolder)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                    try { Answer(listener.GetContext(), runsFolder); }
                    catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            }) { IsBackground = true }.Start();
            return listener;
        }

        /// <summary>Each run is a folder named by its run id holding run.txt (key=value lines:
        /// model, token, status, currentStep, totalSteps) and a results/ folder.</summary>
        static Dictionary<string, string> ReadRun(string dir) =>
            File.ReadAllLines(Path.Combine(dir, "run.txt")).Where(l => l.Contains('='))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')).Trim(), l => l.Substring(l.IndexOf('=') + 1).Trim());

        static void Answer(HttpListenerContext ctx, string runsFolder)
        {
            Console.WriteLine("GET " + ctx.Request.Url.PathAndQuery);
            string[] parts = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
            byte[] body = null;
            string type = "application/json";
            if (parts.Length == 1 && parts[0] == "runs")
            {
                string key = ctx.Request.QueryString["modelId"] != null ? "model" : "token";
                string value = ctx.Request.QueryString["modelId"] ?? ctx.Request.QueryString["dashboardToken"] ?? "";
                int runId = Directory.GetDirectories(runsFolder).Select(d => Path.GetFileName(d))
                    .Where(n => int.TryParse(n, out _) && File.Exists(Path.Combine(runsFolder, n, "run.txt")))
                    .Where(n => ReadRun(Path.Combine(runsFolder, n)).TryGetValue(key, out string v) && string.Equals(v, value, StringComparison.OrdinalIgnoreCase))
                    .Select(int.Parse).DefaultIfEmpty(0).Max();
                body = Encoding.UTF8.GetBytes("{\"runId\":" + runId + "}");
            }
            else if (parts.Length == 3 && parts[0] == "runs" && File.Exists(Path.Combine(runsFolder, parts[1], "run.txt")))
            {
                string dir = Path.Combine(runsFolder, parts[1]);
                if (parts[2] == "status")
                {
                    Dictionary<string, string> run = ReadRun(dir);
                    body = Encoding.UTF8.GetBytes($"{{\"status\":\"{run["status"]}\",\"currentStep\":{run["currentStep"]},\"totalSteps\":{run["totalSteps"]}}}");
                }
                else if (parts[2] == "eploads" && Directory.Exists(Path.Combine(dir, "results")))
                {
                    MemoryStream zip = new MemoryStream();
                    using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                        foreach (string f in Directory.GetFiles(Path.Combine(dir, "results")))
                            using (Stream entry = archive.CreateEntry(Path.GetFileName(f)).Open())
                                entry.Write(File.ReadAllBytes(f), 0, (int)new FileInfo(f).Length);
                    body = zip.ToArray();
                    type = "application/zip";
                }
            }
            ctx.Response.StatusCode = body == null ? 404 : 200;
            ctx.Response.ContentType = type;
            if (body != null) ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
    }
}
