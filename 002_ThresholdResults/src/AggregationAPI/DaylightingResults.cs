using System.Collections.Generic;
using EXR;
using SDF;

namespace AggregationAPI
{
    /// <summary>A grid point and its aggregate value.</summary>
    public class PtResult
    {
        public PtLocation loc;
        public double Val;
    }

    public struct PtLocation
    {
        public double X, Y, Z;
    }

    /// <summary>Sums a result file's environments (one plane each) point by point.</summary>
    public static class DaylightingResults
    {
        public enum AggregationType { SDA }

        /// <summary>
        /// For each grid point, the number of environments whose value (the luminance of the
        /// result's colour) meets the threshold. Plane 0 carries the positions. The file is
        /// imported from path when not given; maxEnviros -1 takes all environments.
        /// </summary>
        public static List<PtResult> AggregateEnvironments(string path, EXRFile file, int ver, out uint totalEnviros, out uint startEnviros, AggregationType type, int threshold, int maxEnviros, bool saveLocal)
        {
            if (file == null)
            {
                double downloadMs = 0, processMs = 0;
                file = EXR.Importer.Import(path, ref downloadMs, ref processMs, false, saveLocal);
            }
            startEnviros = 0;
            totalEnviros = (uint)file.Planes.Count;
            if (maxEnviros >= 0 && maxEnviros < totalEnviros)
            {
                totalEnviros = (uint)maxEnviros;
            }

            SDFPlaneDataFloat3 positions = (SDFPlaneDataFloat3)EXRPlaneData.Make(file, file.Planes[0]["position"]);
            List<SDFPlaneDataFloat3> values = new List<SDFPlaneDataFloat3>();
            for (uint env = startEnviros; env < startEnviros + totalEnviros; env++)
            {
                values.Add((SDFPlaneDataFloat3)EXRPlaneData.Make(file, file.Planes[env]["result"]));
            }

            uint[] resolution = file.GetPlaneResolution(0);
            List<PtResult> results = new List<PtResult>();
            for (int row = 0; row < resolution[1]; row++)
            {
                for (int col = 0; col < resolution[0]; col++)
                {
                    int hours = 0;
                    foreach (SDFPlaneDataFloat3 plane in values)
                    {
                        double value = 0.2126 * plane.Data[row, col, 0] + 0.7152 * plane.Data[row, col, 1] + 0.0722 * plane.Data[row, col, 2];
                        if (value >= threshold)
                        {
                            hours++;
                        }
                    }
                    results.Add(new PtResult
                    {
                        loc = new PtLocation { X = positions.Data[row, col, 0], Y = positions.Data[row, col, 1], Z = positions.Data[row, col, 2] },
                        Val = hours
                    });
                }
            }
            return results;
        }
    }
}
