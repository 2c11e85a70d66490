// Stand-in for the render service's result files and their importers (SDF for version 1 jobs, EXR for
// version 2): both read the stand-in's own plain text result format, described here and in README.
//
// Result file format (text, one item per line, '#' starts a comment line):
//   plane,<index>,<width>,<height>          starts a plane: <width> columns by <height> rows of cells
//   <row>,<col>,<channel>,<v1>[,<v2>,<v3>]  a cell's value in a channel of the current plane
// A channel holds three floats per cell; one value given is used for all three (a grey, whose
// luminance is that value). Cells not given are 0. Positions are in feet, results in lux.
// Version 1 (SDF) files name their channels POSITION_XYZ_F and FOREGROUND_RGB_F, version 2 (EXR)
// files position and result; plane 0 carries the positions, each plane one environment's results.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SDF
{
  /// <summary>One channel of one plane of a result file.</summary>
  public class SDFChannel
  {
    internal SDFChannel(string name, uint width, uint height) { Name = name; Data = new float[height, width, 3]; }
    public string Name { get; }
    internal float[,,] Data { get; }
  }

  /// <summary>A plane: its channels by name.</summary>
  public class SDFPlane : Dictionary<string, SDFChannel>
  {
    internal SDFPlane(uint width, uint height) { Width = width; Height = height; }
    internal uint Width { get; }
    internal uint Height { get; }
  }

  public class SDFFile
  {
    public Dictionary<uint, SDFPlane> Planes { get; } = new Dictionary<uint, SDFPlane>();

    /// <summary>The plane's width and height in cells.</summary>
    public uint[] GetPlaneResolution(uint plane) => new[] { Planes[plane].Width, Planes[plane].Height };

    /// <summary>Reads the result format above.</summary>
    internal static T Read<T>(IEnumerable<string> lines, string path) where T : SDFFile, new()
    {
      T file = new T();
      SDFPlane plane = null;
      foreach (string line in lines)
      {
        string text = line.Trim();
        if (text.Length == 0 || text.StartsWith("#")) continue;
        string[] f = text.Split(',').Select(s => s.Trim()).ToArray();
        if (f[0] == "plane")
        {
          plane = new SDFPlane(uint.Parse(f[2]), uint.Parse(f[3]));
          file.Planes[uint.Parse(f[1])] = plane;
          continue;
        }
        if (plane == null) throw new InvalidDataException("Result file " + path + ": a cell before any plane.");
        if (!plane.TryGetValue(f[2], out SDFChannel channel)) plane[f[2]] = channel = new SDFChannel(f[2], plane.Width, plane.Height);
        int row = int.Parse(f[0]), col = int.Parse(f[1]);
        float[] v = f.Skip(3).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        for (int k = 0; k < 3; k++) channel.Data[row, col, k] = v.Length == 1 ? v[0] : v[k];
      }
      return file;
    }
  }

  public abstract class SDFPlaneData
  {
    /// <summary>The channel's data, three floats per cell.</summary>
    public static SDFPlaneData Make(SDFFile file, SDFChannel channel) => new SDFPlaneDataFloat3(channel.Data);
  }

  public class SDFPlaneDataFloat3 : SDFPlaneData
  {
    internal SDFPlaneDataFloat3(float[,,] data) { Data = data; }
    /// <summary>Indexed [row, column, component].</summary>
    public float[,,] Data { get; }
  }

  public static class Importer
  {
    /// <summary>Reads a version 1 result file from a local path.</summary>
    public static SDFFile Import(string path) => SDFFile.Read<SDFFile>(File.ReadAllLines(path), path);
  }
}

namespace EXR
{
  using SDF;

  public class EXRFile : SDFFile { }

  public static class EXRPlaneData
  {
    public static SDFPlaneData Make(EXRFile file, SDFChannel channel) => SDFPlaneData.Make(file, channel);
  }

  public static class Importer
  {
    /// <summary>
    /// Fetches a version 2 result from the render service: the stand-in service is the file system, so
    /// the url is a path or a file:// url. Reports the read and parse times in milliseconds. The two
    /// flags (the second asks to keep a local copy) change nothing here, the file being local already.
    /// </summary>
    public static EXRFile Import(string url, ref double downloadMs, ref double processMs, bool flag, bool saveLocal)
    {
      string path = url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
      Stopwatch sw = Stopwatch.StartNew();
      if (!File.Exists(path)) throw new FileNotFoundException("Unable to reach the render service for " + url, path);
      string[] lines = File.ReadAllLines(path);
      downloadMs = sw.ElapsedMilliseconds;
      sw.Restart();
      EXRFile file = SDFFile.Read<EXRFile>(lines, path);
      processMs = sw.ElapsedMilliseconds;
      return file;
    }
  }
}
