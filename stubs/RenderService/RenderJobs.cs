// Stand-in for the render service's client side: render jobs and their states, the job monitor that holds
// a run's jobs, the sky environments of a job, and the scene export. No service is contacted: a job's
// result is the local result file its FullImageRemoteUrl names (format in ResultFiles.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JobMonitor
{
  public abstract class JobBase
  {
    public enum CompletionState { None, PushErrorDetected, Unknown, Successful, RasterizationStarted, RasterizationSuccessful, InternalError }

    protected JobBase(string id) { Id = id; }
    public string Id { get; }
    public CompletionState CurrentCompletionState { get; set; }
    public bool Cancelled { get; private set; }

    /// <summary>Asks the service to stop the job; a finished job is not cancelled.</summary>
    public bool TryCancel()
    {
      if (CurrentCompletionState == CompletionState.Successful) return false;
      Cancelled = true;
      return true;
    }
  }

  /// <summary>Holds the jobs of a run (filled by the submit step); messages about them go to the target.</summary>
  public class JobMonitor
  {
    public JobMonitor(Action<string> messageTarget, int pollMilliseconds) { MessageTarget = messageTarget; PollMilliseconds = pollMilliseconds; }
    public Action<string> MessageTarget { get; }
    public int PollMilliseconds { get; }
    public List<JobBase> Jobs { get; } = new List<JobBase>();
  }
}

namespace InsightRaaS
{
  using JobMonitor;

  /// <summary>The sky of an environment: irradiances in W/m2 and the sky model's name.</summary>
  public class SkyModel
  {
    public double GHI { get; set; }
    public double DNI { get; set; }
    public double DHI { get; set; }
    public string Type { get; set; }
  }

  /// <summary>One rendered moment: its time as "yyyy-MM-dd H:mm:ss" and its sky.</summary>
  public class Environment
  {
    public string Time { get; set; }
    public SkyModel SkyModel { get; set; } = new SkyModel();
  }

  public class EnergyInfo
  {
    public List<Environment> Environments { get; } = new List<Environment>();
  }

  public class ImageInfo
  {
    public EnergyInfo Energy { get; } = new EnergyInfo();
  }

  public class Rendering
  {
    public ImageInfo ImageInfo { get; } = new ImageInfo();
  }

  public class Scene
  {
    public List<Rendering> Renderings { get; } = new List<Rendering>();
  }

  public class JobHeader
  {
    public List<Scene> Scenes { get; } = new List<Scene>();
  }

  /// <summary>A render job of one floor: its result file (FullImageRemoteUrl), scene and environments.</summary>
  public class RaasJob : JobBase
  {
    public RaasJob(string id, int version) : base(id) { Version = version; }
    public int Version { get; }
    public string FullImageRemoteUrl { get; set; }
    public string SceneJson { get; set; }
    public JobHeader Header { get; } = new JobHeader();
  }

  public class RenderSetting { }

  public class Result
  {
    public bool Error { get; set; }
    public string Message { get; set; }
  }

  /// <summary>The client of the render service.</summary>
  public class RaaSClient
  {
    /// <summary>The document to export: a model file path.</summary>
    public RaaSClient(string modelPath) { ModelPath = modelPath; }
    public string ModelPath { get; }

    /// <summary>
    /// Writes the scene to send for the named views: a text file beside the model naming the model, the
    /// views and the exporter version. An empty path takes the model's name with .spd.
    /// </summary>
    public Result ExportCurrentDocumentToSpd(ref string spdPath, ref RenderSetting setting, List<string> views, string version)
    {
      try
      {
        if (string.IsNullOrEmpty(spdPath)) spdPath = Path.ChangeExtension(ModelPath, ".spd");
        File.WriteAllLines(spdPath, new[] { "model," + ModelPath, "version," + version }.Concat(views.Select(v => "view," + v)));
        return new Result { Error = false, Message = spdPath };
      }
      catch (Exception e)
      {
        return new Result { Error = true, Message = e.Message };
      }
    }
  }
}
