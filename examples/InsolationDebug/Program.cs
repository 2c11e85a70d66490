// Example: does the missing main program's part for the debug screen. Reads an input file of sky
// values and point masks (format in README), gives them to Form_Debug through the solar engine
// stand-in, and shows the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Autodesk.Ecotect.EcotectServices;
using InsolationAnalysis.DebugUI;

static class Program
{
  const int AZI = 72, ALT = 18;

  [STAThread]
  static int Main(string[] args)
  {
    if (args.Length != 1)
    {
      Console.Error.WriteLine("usage: InsolationDebug.exe INPUT-FILE");
      return 2;
    }
    float[,] direct = new float[AZI, ALT], diffuse = new float[AZI, ALT];
    // Per point: its exposure and modifier arrays, or null while it has no mask.
    List<float[][,]> points = new List<float[][,]>();
    string[] lines = File.ReadAllLines(args[0]);
    for (int n = 0; n < lines.Length; n++)
    {
      string[] w = lines[n].Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
      if (w.Length == 0)
        continue;
      if (w.Length == 1 && w[0] == "point")
      {
        points.Add(null);
        continue;
      }
      if (w.Length != 5 || (w[0] != "sky" && w[0] != "mask") || (w[0] == "mask" && points.Count == 0))
      {
        Console.Error.WriteLine("{0}:{1}: expected 'sky AZI ALT DIRECT DIFFUSE', 'point' or 'mask AZI ALT EXPOSURE MODIFIER' after a 'point'", args[0], n + 1);
        return 1;
      }
      float[][,] target = w[0] == "sky" ? new[] { direct, diffuse }
        : points[points.Count - 1] ?? (points[points.Count - 1] = new[] { new float[AZI, ALT], new float[AZI, ALT] });
      int[] azi = Range(w[1], AZI), alt = Range(w[2], ALT);
      float v0 = float.Parse(w[3], CultureInfo.InvariantCulture), v1 = float.Parse(w[4], CultureInfo.InvariantCulture);
      for (int a = azi[0]; a <= azi[1]; a++)
        for (int b = alt[0]; b <= alt[1]; b++)
        {
          target[0][a, b] = v0;
          target[1][a, b] = v1;
        }
    }

    Form_Debug form = new Form_Debug();
    form.SetSolarAnalysisController(new SolarAnalysisController(new CumulativeSky(direct, diffuse)));
    form.SetCalculationPoints(points.ConvertAll(p => new CalculationPoint(p == null ? null : new ShadingMask(p[0], p[1]))));
    // Closing only hides the screen, for the main program to show it again; here that ends the run.
    form.VisibleChanged += (s, e) => { if (!form.Visible) form.BeginInvoke(new Action(Application.ExitThread)); };
    Application.Run(form);
    return 0;
  }

  /// <summary>"*" is every segment, "A-B" segments A to B, "A" one segment.</summary>
  static int[] Range(string text, int count)
  {
    if (text == "*")
      return new[] { 0, count - 1 };
    string[] ends = text.Split('-');
    int first = int.Parse(ends[0]), last = int.Parse(ends[ends.Length - 1]);
    if (ends.Length > 2 || first < 0 || last >= count || first > last)
      throw new InvalidDataException("segment range " + text + " is outside 0.." + (count - 1));
    return new[] { first, last };
  }
}
