/*
 * Reads and writes named parameters on Revit rooms, floors and levels that hold daylighting
 * analysis results: percentages, areas derived from them, pass ratings and hours above a
 * threshold. Each accessor looks the parameter up on the element and skips it when the element
 * lacks it, so a missing parameter gives a default (false, 0 or an empty string) instead of an
 * error. Most room results are stored twice, once as a number and once as text, and the Get
 * methods read back what the Set methods wrote. In numeric fields -1 means no result, and in text
 * fields an empty string does; the Clear methods reset collections of rooms to these markers.
 * Revit only accepts parameter changes inside an open transaction, so callers must run the setters
 * and Clear methods within one.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ThresholdResults
{
    /// <summary>
    /// This class separates from the original code so its easier to see what we do.
    /// </summary>
    public class SharedParamUtil
    {
        /// <summary>
        /// Tell whether a given room is included in daylighting.
        /// </summary>
        /// <param name="room"> The room to check. </param>
        /// <returns> True if it is included, false if not. </returns>
        public static bool IsRoomIncludedInDaylighting(Autodesk.Revit.DB.Architecture.Room room)
        {
            // retVal stays false unless the parameter exists and holds 1, so a room without the
            // daylighting parameter counts as excluded.
            bool retVal = false;
            Autodesk.Revit.DB.Parameter param = room.LookupParameter(Resources.DaylightingText);
            if (null != param)
            {
                // A Yes/No parameter stores 1 when checked and 0 when not, so any value other than
                // 1 leaves the room excluded.
                if (1 == param.AsInteger())
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Set an element's given parameter's value.
        /// </summary>
        /// <param name="element"> The element with the parameter. </param>
        /// <param name="paramName"> The name of the parameter. </param>
        /// <param name="value"> The value to set. </param>
        /// <returns> True if the parameter was set, false if not. </returns>
        public static bool SetParameter(Autodesk.Revit.DB.Element element, string paramName, double value)
        {
            // The result is whatever Parameter.Set reports, so false covers both a missing
            // parameter and a write that Revit rejects.
            bool retVal = false;
            Autodesk.Revit.DB.Parameter param = element.LookupParameter(paramName);
            if (null != param)
            {
                retVal = param.Set(value);
            }
            return retVal;
        }

        /// <summary>
        /// Get a parameter's value.
        /// </summary>
        /// <param name="element"> The element to get the parameter from. </param>
        /// <param name="paramName"> The name of the parameter. </param>
        /// <param name="value"> The retrieved value. </param>
        /// <returns> True if the parameter was retrieved, false if not. </returns>
        public static bool GetParameter(Autodesk.Revit.DB.Element element, string paramName, out double value)
        {
            bool retVal = false;
            // An out parameter must be assigned on every path, so value starts at 0. A false
            // return, not a 0, is what marks a missing parameter.
            value = 0;
            Autodesk.Revit.DB.Parameter param = element.LookupParameter(paramName);
            if (null != param)
            {
                value = param.AsDouble();
                retVal = true;
            }
            return retVal;
        }


        /// <summary>
        /// Set the SDA and sDA rating for a room.
        /// </summary>
        /// <param name="room"> The room to set the parameters for. </param>
        /// <returns> Always false. </returns>
        public static bool SetSDARoomResults(Autodesk.Revit.DB.Architecture.Room room,
            int percentSDApass,
            int percentASEfail,
            int percentBothpass,
            int sDATwoPoints,
            int sDAThreePoints,
            int aSENo)
        {

            bool retVal = false;
            // Each result is written twice: to a numeric parameter named in LAUtility.Resources
            // and to a text copy named in Resources. Each lookup is separate, so a room that lacks
            // one of them still gets the others.
            Autodesk.Revit.DB.Parameter param = room.LookupParameter(LAUtility.Resources.RoomPercentValBothPass);
            if (null != param)
            {
                param.Set(percentBothpass);
            }
            param = room.LookupParameter(Resources.RoomPercentBothPass);
            if (null != param)
            {
                // "G" gives the plain integer text, so 75 is stored as "75".
                param.Set(percentBothpass.ToString("G"));
            }


            param = room.LookupParameter(LAUtility.Resources.RoomPercentValSDAPass);
            if (null != param)
            {
                param.Set(percentSDApass);
            }
            param = room.LookupParameter(Resources.RoomPercentSDAPass);
            if (null != param)
            {
                param.Set(percentSDApass.ToString("G"));
            }

            param = room.LookupParameter(LAUtility.Resources.RoomPercentValASEFail);
            if (null != param)
            {
                param.Set(percentASEfail);
            }
            param = room.LookupParameter(Resources.RoomPercentASEFail);
            if (null != param)
            {
                param.Set(percentASEfail.ToString("G"));
            }
           

            // The three-point threshold is tested first, so a value that meets both thresholds
            // gets ThreePt, and both tests are inclusive. With sDATwoPoints 55 and sDAThreePoints
            // 75, a room at 80 or exactly 75 gets ThreePt, one at 60 gets TwoPt, and one at 40
            // gets NoPt. A room without this parameter gets no rating.
            Autodesk.Revit.DB.Parameter sdaParam = room.LookupParameter(LAUtility.Resources.SDAPass);
            if (null != sdaParam)
            {
                if (percentSDApass >= sDAThreePoints)
                {
                    sdaParam.Set(Resources.ThreePt);
                }
                else if (percentSDApass >= sDATwoPoints)
                {
                    sdaParam.Set(Resources.TwoPt);
                }
                else
                {
                    sdaParam.Set(Resources.NoPt);
                }
            }

            Autodesk.Revit.DB.Parameter aseParam = room.LookupParameter(LAUtility.Resources.ASEFail);
            Autodesk.Revit.DB.Parameter bothParam = room.LookupParameter(LAUtility.Resources.BothPass);
            if (aseParam != null)
            {
                // ASE fails only when the percentage is strictly above aSENo. With aSENo 10, 10
                // gives Yes and 11 gives No. A failing ASE sets the combined rating to NoPt
                // whatever the SDA rating is. If the ASE parameter is missing, the combined rating
                // is not written at all.
                if (percentASEfail > aSENo)
                {
                    aseParam.Set(Resources.No);
                    if (bothParam != null)
                    {
                        bothParam.Set(Resources.NoPt);
                    }
                }
                else
                {
                    aseParam.Set(Resources.Yes);
                    if (bothParam != null && sdaParam != null)
                    {
                        // Only the ASE check passes through, so the combined rating copies
                        // whatever SDA rating was written above; a room without the SDA parameter
                        // has none to copy.
                        bothParam.Set(sdaParam.AsString());
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Set the hours above the threshold access for a given room.
        /// </summary>
        public static bool SetSolarAccessRoomResults(Autodesk.Revit.DB.Architecture.Room room, int numHoursPassed)
        {
            bool retVal = false;
            // The hour count is stored as text and as a number. GetNumHoursAboveThreshold reads
            // the numeric one back.
            Autodesk.Revit.DB.Parameter param = room.LookupParameter(Resources.RoomHoursAboveSolarAccess);
            if (null != param)
            {
                param.Set(numHoursPassed.ToString("G"));
            }

            param = room.LookupParameter(LAUtility.Resources.RoomHoursValAboveSolarAccess);
            if (null != param)
            {
                param.Set(numHoursPassed);
            }
            return retVal;
        }


        /// <summary>
        /// Get whether room has automated shades enabled or not.
        /// </summary>
        public static bool GetAutomatedShades(Autodesk.Revit.DB.Architecture.Room room)
        {
            bool retVal = false;
            Autodesk.Revit.DB.Parameter autoShadesParam = room.LookupParameter(Resources.AutomatedShadesText);
            // A room without the automated shades parameter has no automated shades.
            if (null != autoShadesParam && 1 == autoShadesParam.AsInteger())
            {
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Set whether a room passed or not, normally done after everything is calculated
        /// </summary>
        public static void SetRoomPassed(Autodesk.Revit.DB.Architecture.Room room, bool passed)
        {
            // Only the Yes and No resource strings are written here, and GetRoomPassed compares
            // against Resources.Yes. Both methods must use the same strings for a pass to read
            // back as true.
            Autodesk.Revit.DB.Parameter passedParam = room.LookupParameter(LAUtility.Resources.RoomPassedSolarAccess);
            if (null != passedParam)
            {
                if (passed == true)
                {
                    passedParam.Set(Resources.Yes);
                }
                else
                {
                    passedParam.Set(Resources.No);
                }
            }
        }

        /// <summary>
        /// Get the floor area for a given floor.
        /// </summary>
        public static double GetFloorArea(Autodesk.Revit.DB.Floor floor)
        {
            double retVal = 0;
            // The area comes from the built-in computed host area rather than a name lookup. It is
            // in Revit's internal units, and a floor without it gives 0.
            Autodesk.Revit.DB.Parameter param = floor.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED);
            if (null != param)
            {
                retVal = param.AsDouble();
            }

            return retVal;
        }

        /// <summary>
        /// Get the value for the area for a given (level, might be any element) and given parameter name.
        /// </summary>
        public static double GetValueForArea(Autodesk.Revit.DB.Element element, string paramName, double area)
        {
            double retVal = 0;
            Autodesk.Revit.DB.Parameter param = element.LookupParameter(paramName);
            if (null != param)
            {
                // The parameter value is used as a per-area factor. A value of 0.4 on an area of
                // 250 gives 100. A missing parameter gives 0, the same result as a factor of 0.
                retVal = param.AsDouble() * area;
            }

            return retVal;
        }

        /// <summary>
        /// Perform the basic work of setting basic level values.
        /// </summary>
        public static void SetValueLevel(Autodesk.Revit.DB.Level level, string valueParam, double value)
        {
            // The value is written as given; no area is derived from it, unlike
            // SetPercentAndAreaValuesLevel.
            Autodesk.Revit.DB.Parameter param = level.LookupParameter(valueParam);
            if (null != param)
            {
                param.Set(value);
            }
        }

        /// <summary>
        /// Perform the basic work of setting level values.
        /// </summary>
        public static void SetPercentAndAreaValuesLevel(Autodesk.Revit.DB.Level level, double area, string percentParam,
            string areaParam, double percent)
        {
            // The percent is written unchanged. The area parameter gets that share of the area
            // passed in, because a level has no area of its own here. An area of 200 at 35 percent
            // gives 70.
            Autodesk.Revit.DB.Parameter param = level.LookupParameter(percentParam);
            if (null != param)
            {
                param.Set(percent);
            }

            param = level.LookupParameter(areaParam);
            if (null != param)
            {
                // A percent of zero or below, including the -1 no-result marker, writes an area of
                // 0 so that no negative area is stored.
                if (percent > 0)
                {
                    param.Set(area * percent / 100.0);
                }
                else
                {
                    param.Set(0);
                }
            }
        }


        /// <summary>
        /// Perform the basic work of setting basic floor values.
        /// </summary>
        public static void SetValueFloor(Autodesk.Revit.DB.Floor floor, string valueParam, double value)
        {
            double area = GetFloorArea(floor);
            // The value goes to the floor parameter unchanged.
            Autodesk.Revit.DB.Parameter param = floor.LookupParameter(valueParam);
            if (null != param)
            {
                param.Set(value);
            }
        }

        /// <summary>
        /// Perform the basic work of setting floor values.
        /// </summary>
        public static void SetPercentAndAreaValuesFloor(Autodesk.Revit.DB.Floor floor, string percentParam,
            string areaParam, double percent)
        {
            // Here the area is the floor's own computed area, so the same percent gives different
            // areas on different floors. A floor without a computed area gets 0 whatever the
            // percent is.
            double area = GetFloorArea(floor);
            Autodesk.Revit.DB.Parameter param = floor.LookupParameter(percentParam);
            if (null != param)
            {
                param.Set(percent);
            }

            param = floor.LookupParameter(areaParam);
            if (null != param)
            {
                if (percent > 0)
                {
                    param.Set(area * percent / 100.0);
                }
                else
                {
                    param.Set(0);
                }
            }
        }

        /// <summary>
        /// Perform the basic work of setting room values.
        /// </summary>
        public static void SetValueRoom(Autodesk.Revit.DB.Architecture.Room room, string valueParam, double value)
        {
            // This follows the same pattern as SetValueLevel and SetValueFloor: the value is
            // written as given, with no area derived.
            Autodesk.Revit.DB.Parameter param = room.LookupParameter(valueParam);
            if (null != param)
            {
                param.Set(value);
            }
        }

        /// <summary>
        /// Perform the basic work of setting room percent and area values.
        /// </summary>
        public static void SetPercentAndAreaValuesRoom(Autodesk.Revit.DB.Architecture.Room room, string percentParam,
            string areaParam, double percent)
        {
            Autodesk.Revit.DB.Parameter param = room.LookupParameter(percentParam);
            if (null != param)
            {
                param.Set(percent);
            }

            param = room.LookupParameter(areaParam);
            if (null != param)
            {
                if (percent > 0)
                {
                    // The area share is taken from the room's own Area, in Revit's internal units.
                    // A room of 300 at 20 percent gives 60.
                    param.Set(room.Area * percent / 100.0);
                }
                else
                {
                    param.Set(0);
                }
            }
        }

        /// <summary>
        /// Get the number of hours above threshold.
        /// </summary>
        public static int GetNumHoursAboveThreshold(Autodesk.Revit.DB.Architecture.Room room)
        {
            // A missing parameter gives 0, which cannot be told apart from zero hours. A room
            // cleared by ClearSolarAccessRoomResults gives -1.
            int nHours = 0;
            Autodesk.Revit.DB.Parameter param = room.LookupParameter(LAUtility.Resources.RoomHoursValAboveSolarAccess);
            if (null != param)
            {
                nHours = param.AsInteger();
            }
            return nHours;
        }

        /// <summary>
        /// Get the SDA and sDA rating for a room.
        /// </summary>
        /// <param name="room"> The room to retrieve the parameters for. </param>
        /// <returns> The number of values that were retrieved. </returns>
        public static int GetSDARoomResults(Autodesk.Revit.DB.Architecture.Room room, out string passedSda, out bool passedAse, out string passedBoth)
        {
            // The outputs start empty and false, so a room with no stored results returns 0 with
            // blank outputs.
            passedSda = "";
            passedBoth = "";
            passedAse = false;

            // numChecks counts how many of the three parameters hold a usable value, from 0 to 3.
            int numChecks = 0;
            Autodesk.Revit.DB.Parameter sdaParam = room.LookupParameter(LAUtility.Resources.SDAPass);
            if (null != sdaParam)
            {
                string param = sdaParam.AsString();
                if (param.Length > 0)
                {
                    passedSda = param;
                    numChecks++;
                }
            }
            sdaParam = room.LookupParameter(LAUtility.Resources.ASEFail);
            if (null != sdaParam)
            {
                string param = sdaParam.AsString();
                if (param.Length > 0)
                {
                    // The ASE text counts only if it is exactly Yes or No. Any other non-empty
                    // text is counted here and then removed again below, and passedAse stays
                    // false. For example, a room with an SDA rating, unrecognised ASE text and a
                    // combined rating returns 2.
                    numChecks++;
                    if (param == Resources.No)
                    {
                        passedAse = false;
                    }
                    else if (param == Resources.Yes)
                    {
                        passedAse = true;
                    }
                    else
                    {
                        numChecks--;
                    }
                }
            }
            sdaParam = room.LookupParameter(LAUtility.Resources.BothPass);
            if (null != sdaParam)
            {
                string param = sdaParam.AsString();
                if (param.Length > 0)
                {
                    // The combined rating is passed back as raw text, the same string
                    // SetSDARoomResults wrote.
                    passedBoth = param;
                    numChecks++;
                }
            }
            return numChecks;
        }

        /// <summary>
        /// Reads the three numeric percentages that SetSDARoomResults writes and returns how many
        /// of them hold a value other than -1.
        /// </summary>
        public static int GetSDARoomPercentVals(Autodesk.Revit.DB.Architecture.Room room, out int percentSdaP, out int percentAseF, out int percentBothP)
        {
            int numChecks = 0;
            // The outputs start at -1, the marker ClearSDARoomResults writes, so a missing
            // parameter and a cleared one look the same to the caller. For example, SDA 62, ASE -1
            // and Both 40 return 2 with those three values.
            percentSdaP = percentAseF = percentBothP = -1;
            Autodesk.Revit.DB.Parameter sdaParam = room.LookupParameter(LAUtility.Resources.RoomPercentValSDAPass);
            if (null != sdaParam)
            {
                percentSdaP = sdaParam.AsInteger();
                if (-1 != percentSdaP)
                {
                    numChecks++;
                }
            }
            sdaParam = room.LookupParameter(LAUtility.Resources.RoomPercentValASEFail);
            if (null != sdaParam)
            {
                percentAseF = sdaParam.AsInteger();
                if (-1 != percentAseF)
                {
                    numChecks++;
                }
            }
            sdaParam = room.LookupParameter(LAUtility.Resources.RoomPercentValBothPass);
            if (null != sdaParam)
            {
                percentBothP = sdaParam.AsInteger();
                if (-1 != percentBothP)
                {
                    numChecks++;
                }
            }

            return numChecks;
        }

        /// <summary>
        /// Resets the AM, PM, Both and Either result parameters on each room. Percent parameters
        /// become -1, and area and average parameters become 0. It returns false if any step
        /// throws.
        /// </summary>
        public static bool ClearLeedRoomResults(ICollection<Element> rooms)
        {
            bool retVal = true;
            try
            {
                // foreach casts each element to Room, so an element of another type throws and
                // ends the loop. Rooms reached before that keep their cleared values, and later
                // ones are left as they were.
                foreach (Autodesk.Revit.DB.Architecture.Room room in rooms)
                {
                    Autodesk.Revit.DB.Parameter param = room.LookupParameter(LAUtility.Resources.AMPercentWithin);
                    if (null != param)
                    {
                        param.Set(-1);
                    }
                    param = room.LookupParameter(LAUtility.Resources.AMPercentAbove);
                    if (null != param)
                    {
                        param.Set(-1);
                    }
                    param = room.LookupParameter(LAUtility.Resources.AMPercentBelow);
                    if (null != param)
                    {
                        param.Set(-1);
                    }
                    param = room.LookupParameter(LAUtility.Resources.AMAreaWithin);
                    if (null != param)
                    {
                        param.Set(0);
                    }
                    param = room.LookupParameter(LAUtility.Resources.AMAreaAbove);
                    if (null != param)
                    {
                        param.Set(0);
                    }
                    param = room.LookupParameter(LAUtility.Resources.AMAreaBelow);
                    if (null != param)
                    {
                        param.Set(0);
                    }
                    param = room.LookupParameter(LAUtility.Resources.PMPercentWithin);
                    if (null != param)
                    {
                        param.Set(-1);
                    }
                    param = room.LookupParameter(LAUtility.Resources.PMPercentAbove);
                    if (null != param)
                    {
                        param.Set(-1);
                    }
                    param = room.LookupParameter(LAUtility.Resources.PMPercentBelow);
                    if (null != param)
                    {
                        param.Set(-1);
                    }
                    param = room.LookupParameter(LAUtility.Resources.PMAreaWithin);
                    if (null != param)
                    {
                        param.Set(0);
                    }
                    param = room.LookupParameter(LAUtility.Resources.PMAreaAbove);
                    if (null != param)
                    {
                        param.Set(0);
                    }
                    param = room.LookupParameter(LAUtility.Resources.PMAreaBelow);
                    if (null != param)
                    {
                        param.Set(0);
                    }

                    param = room.LookupParameter(LAUtility.Resources.BothPercentWithin);
                    if (null != param)
                    {
                        param.Set(-1);
                    }
                    param = room.LookupParameter(LAUtility.Resources.EitherPercentAbove);
                    if (null != param)
                    {
                        param.Set(-1);
                    }
                    param = room.LookupParameter(LAUtility.Resources.EitherPercentBelow);
                    if (null != param)
                    {
                        param.Set(-1);
                    }
                    param = room.LookupParameter(LAUtility.Resources.BothAreaWithin);
                    if (null != param)
                    {
                        param.Set(0);
                    }
                    param = room.LookupParameter(LAUtility.Resources.EitherAreaAbove);
                    if (null != param)
                    {
                        param.Set(0);
                    }
                    param = room.LookupParameter(LAUtility.Resources.EitherAreaBelow);
                    if (null != param)
                    {
                        param.Set(0);
                    }
                    param = room.LookupParameter(LAUtility.Resources.AMAverage);
                    if (null != param)
                    {
                        param.Set(0);
                    }
                    param = room.LookupParameter(LAUtility.Resources.PMAverage);
                    if (null != param)
                    {
                        param.Set(0);
                    }
                }
            }
            catch
            {
                // The bare catch also takes exceptions from Revit during Set. The caller only sees
                // false and gets no exception details.
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Resets the SDA and ASE results. Numeric percentages become -1 and text copies and
        /// ratings become empty, which are the values GetSDARoomPercentVals and GetSDARoomResults
        /// treat as absent.
        /// </summary>
        public static bool ClearSDARoomResults(ICollection<Element> rooms)
        {
            bool retVal = true;
            try
            {
                foreach (Autodesk.Revit.DB.Architecture.Room room in rooms)
                {
                    Autodesk.Revit.DB.Parameter param = room.LookupParameter(LAUtility.Resources.RoomPercentValSDAPass);
                    if (null != param)
                    {
                        // -1 is the value GetSDARoomPercentVals does not count.
                        param.Set(-1);
                    }
                    param = room.LookupParameter(LAUtility.Resources.RoomPercentSDAPass);
                    if (null != param)
                    {
                        param.Set(string.Empty);
                    }
                    param = room.LookupParameter(LAUtility.Resources.RoomPercentValASEFail);
                    if (null != param)
                    {
                        param.Set(-1);
                    }
                    param = room.LookupParameter(Resources.RoomPercentASEFail);
                    if (null != param)
                    {
                        param.Set(string.Empty);
                    }
                    param = room.LookupParameter(LAUtility.Resources.RoomPercentValBothPass);
                    if (null != param)
                    {
                        param.Set(-1);
                    }
                    param = room.LookupParameter(Resources.RoomPercentBothPass);
                    if (null != param)
                    {
                        param.Set(string.Empty);
                    }
                    param = room.LookupParameter(LAUtility.Resources.SDAPass);
                    if (null != param)
                    {
                        // An empty rating is the value GetSDARoomResults does not count.
                        param.Set(string.Empty);
                    }
                    param = room.LookupParameter(LAUtility.Resources.ASEFail);
                    if (null != param)
                    {
                        param.Set(string.Empty);
                    }
                    param = room.LookupParameter(LAUtility.Resources.BothPass);
                    if (null != param)
                    {
                        param.Set(string.Empty);
                    }
                }
            }
            catch
            {
                // Any exception, including a cast failure on a non-Room element, ends the loop and
                // gives false. Rooms already processed stay cleared.
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Resets the solar access results. The pass text and hour text become empty, and the
        /// numeric hours become -1, which GetNumHoursAboveThreshold then returns.
        /// </summary>
        public static bool ClearSolarAccessRoomResults(ICollection<Element> rooms)
        {
            bool retVal = true;
            try
            {
                foreach (Autodesk.Revit.DB.Architecture.Room room in rooms)
                {
                    Autodesk.Revit.DB.Parameter param = room.LookupParameter(LAUtility.Resources.RoomPassedSolarAccess);
                    if (null != param)
                    {
                        param.Set(string.Empty);
                    }
                    param = room.LookupParameter(LAUtility.Resources.RoomHoursValAboveSolarAccess);
                    if (null != param)
                    {
                        // -1 marks the hours as not calculated, unlike 0, which is a real count.
                        param.Set(-1);
                    }
                    param = room.LookupParameter(Resources.RoomHoursAboveSolarAccess);
                    if (null != param)
                    {
                        param.Set(string.Empty);
                    }
                }
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }


        /// <summary>
        /// Get whether a given room passed or not, normally done after everything is calculated
        /// </summary>
        public static bool GetRoomPassed(Autodesk.Revit.DB.Architecture.Room room, out bool passed)
        {
            // The return value tells whether a stored result exists, and passed tells whether that
            // result is a pass. A missing parameter gives true with passed false, empty text gives
            // false, Yes gives true with passed true, and any other text gives true with passed
            // false.
            passed = false;
            bool retVal = true;
            Autodesk.Revit.DB.Parameter passedParam = room.LookupParameter(LAUtility.Resources.RoomPassedSolarAccess);
            if (null != passedParam)
            {
                string param = passedParam.AsString();
                if (param.Length < 1)
                {
                    // Empty text is what ClearSolarAccessRoomResults leaves, so false here means
                    // the room has been cleared and not yet evaluated.
                    retVal = false;
                }
                else
                {
                    // CompareTo returns 0 only when the stored text matches Resources.Yes under
                    // the current culture's comparison. No is not checked, so any other text
                    // counts as not passed.
                    if (0 == param.CompareTo(Resources.Yes))
                    {
                        passed = true;
                    }
                }
            }

            return retVal;
        }
    }
}
