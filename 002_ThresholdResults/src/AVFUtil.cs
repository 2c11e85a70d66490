/*
 * Displays daylighting, daylight factor, solar access and sDA/ASE results in Revit views through
 * the Analysis Visualization Framework. CreateAnalysisDisplayStyles first adds named display
 * styles, each built from an ordered colour list and a matching list of value stops.
 * InitAVFDisplayForView then gives a view one of those styles by analysis type and clears its old
 * results. DisplayAVFLevelByFloor or DisplayAVFLevelByRoom gets or rebuilds the view's
 * SpatialFieldManager with per-type measurement names, registers one result schema per level, and
 * projects result points onto floor or room faces as field primitives. Schema names end in an
 * underscore plus the level elevation, which HideSchemaOutsideRange parses to show only levels
 * inside the view's range, while the static maxIllForAvf cap and updateThreshold flag are shared
 * by every call.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Analysis;
using Color = Autodesk.Revit.DB.Color;

namespace ThresholdResults
{
    /// <summary>
    /// All members are static, so the colour fields, maxIllForAvf and updateThreshold are shared by
    /// every caller in the process rather than held per document. Each method takes the Document or
    /// View it acts on as an argument.
    /// </summary>
    public class AVFUtil
    {
        /// <summary>
        /// UpdateSDAASEStyles sets this true once it has written threshold-based stops into the
        /// sDA/ASE detail style and the LEEDv40o1 style. ResetSDAASEStyles rewrites the default
        /// stops only while it is true and then clears it, so a reset with no earlier update leaves
        /// both styles as they are.
        /// </summary>
        public static bool updateThreshold = false;
        /// <summary>
        /// This caps each illuminance value for Custom, LEED2009 and LEEDv40 runs in
        /// CreateSpatialFieldPrimative; Daylight Factor runs are capped at 100 instead.
        /// CalculatePointsAndValues treats any cap of 101 or less as a single-value run. Setting
        /// this to 101 or below through SetMaxIllumForAvf would therefore also drop the second and
        /// combined values for those runs.
        /// </summary>
        public static double maxIllForAvf = 6000.0;
        /// <summary>
        /// Palette entries are given as red, green and blue bytes. The Get...Colors methods gather
        /// them into ordered lists, and GetDisplayColorSettings pairs each entry with the value
        /// stop at the same index. It also uses the first and last entries as the style's minimum
        /// and maximum colours, so a colour's position in its list matters more than its field
        /// name.
        /// </summary>
        static Color red = new Color(255, 0, 0);
        static Color black = new Color(0, 0, 0);
        static Color ltRed = new Color(159, 0, 0);
        static Color dkRed = new Color(204, 0, 51);
        static Color brightRed = new Color(255, 51, 0);
        static Color redOrange = new Color(255, 102, 0);
        static Color medOrange = new Color(255, 153, 0);
        static Color medOrange2 = new Color(255, 176, 0);
        static Color paleOrange = new Color(255, 204, 0);
        static Color yellow = new Color(255, 255, 0);
        static Color yellowGreen = new Color(145, 255, 78);
        static Color brightGreen = new Color(145, 255, 34);
        static Color dkGreen = new Color(0, 150, 0);
        static Color blue = new Color(0, 0, 255);
        static Color dkBlue = new Color(23, 23, 255);
        static Color dkBlue2 = new Color(51, 0, 204);
        static Color medBlue2 = new Color(0, 176, 255);
        static Color cyan = new Color(0, 255, 255);
        static Color cyan2 = new Color(29, 255, 210);
        static Color medBlue = new Color(13, 166, 255);
        static Color blue3 = new Color(9, 163, 255);
        static Color blue4 = new Color(4, 209, 255);
        static Color purple = new Color(102, 0, 153);
        static Color violet = new Color(153, 0, 102);
        static Color green = new Color(0, 255, 0);
        static Color ltGreen = new Color(58, 255, 166);
        static Color ltGreen2 = new Color(176, 255, 0);
        static Color medGreen = new Color(0, 175, 0);
        static Color medGreen2 = new Color(0, 201, 0);
        static Color green3 = new Color(87, 255, 122);
        static Color idlStyle1 = new Color(128, 128, 128);
        static Color idlStyle2 = new Color(139, 136, 116);
        static Color idlStyle3 = new Color(150, 143, 104);
        static Color idlStyle4 = new Color(160, 151, 93);
        static Color idlStyle5 = new Color(171, 158, 81);
        static Color idlStyle6 = new Color(182, 165, 69);
        static Color idlStyle7 = new Color(192, 173, 58);
        static Color idlStyle8 = new Color(203, 180, 46);
        static Color idlStyle9 = new Color(214, 187, 34);
        static Color idlStyle10 = new Color(224, 195, 23);
        static Color idlStyle11 = new Color(245, 209, 0);
        static Color darkGrey = new Color(69, 69, 69);
        static Color darkOlive = new Color(120, 120, 0);
        static Color lightYellow = new Color(255, 255, 190);
        /// <summary>
        /// GetDaylightFactorColors lists the df entries in order from df00 to df20. They pair one
        /// to one with the stops 0 to 10 and then 12, 14, 16, 18 and 20 in GetDaylightFactorValues,
        /// sixteen colours for sixteen stops, with each name's digits matching its stop.
        /// </summary>
        static Color df00 = new Color(0, 0, 0);
        static Color df01 = new Color(0, 0, 255);
        static Color df02 = new Color(0, 255, 255);
        static Color df03 = new Color(0, 255, 191);
        static Color df04 = new Color(0, 255, 127);
        static Color df05 = new Color(0, 255, 63);
        static Color df06 = new Color(0, 255, 0);
        static Color df07 = new Color(64, 255, 0);
        static Color df08 = new Color(128, 255, 0);
        static Color df09 = new Color(192, 255, 0);
        static Color df10 = new Color(255, 255, 0);
        static Color df12 = new Color(255, 204, 0);
        static Color df14 = new Color(255, 153, 0);
        static Color df16 = new Color(255, 102, 0);
        static Color df18 = new Color(255, 51, 0);
        static Color df20 = new Color(255, 0, 0);
        static Color solmin = new Color(196, 196, 196);
        static Color red100 = new Color(100, 0, 0);
        static Color red140 = new Color(140, 0, 0);
        static Color red170 = new Color(170, 0, 0);
        static Color red200 = new Color(200, 0, 0);
        static Color olive = new Color(150, 150, 0);
        static Color lightOlive = new Color(190, 190, 0);
        static Color greenYellow = new Color(220, 220, 0);
        static Color darkYellow = new Color(240, 250, 20);
        static Color asemin = new Color(255, 255, 255);
        static Color ase0000 = new Color(255, 255, 255);
        static Color ase0249 = new Color(255, 255, 255);
        static Color ase0250 = new Color(213, 164, 164);
        static Color ase0500 = new Color(166, 77, 77);
        static Color ase3650 = new Color(202, 0, 0);
        static Color asemax = new Color(179, 0, 0);
        static Color sdamin = new Color(70, 70, 70);
        static Color sda0049 = new Color(133, 133, 133);
        static Color sda0050 = new Color(223, 179, 2);
        static Color sda0054 = new Color(133, 133, 133);
        static Color sda0055 = new Color(255, 128, 64);
        static Color sda0074 = new Color(253, 214, 57);
        static Color sda0075 = new Color(255, 255, 40);
        static Color sda0089 = new Color(255, 255, 191);
        static Color sda0090 = new Color(196, 255, 255);
        static Color sdamax = new Color(255, 255, 128);
        //colors for showing pass/fail ases and sdas
        static Color sdaPass = new Color(255, 255, 40);
        /// <summary>
        /// GetSDAPFColors orders these as aseFail, sdaFail, sdaPass against the stops -1, 0 and 1.
        /// Those are the values the plan-view pass/fail properties produce once
        /// CalculatePointsAndValues has shifted PassesASE down by one.
        /// </summary>
        static Color sdaFail = new Color(185, 185, 185);
        static Color aseFail = new Color(222, 82, 82);
        //used by sdaase color
        static Color sdaasemin = new Color(245, 245, 245);
        /// <summary>
        /// sdaasemin through sdaase100too, taken in the order GetSDAASEColors2 lists them, give the
        /// sixteen colours for the sixteen stops of either GetSDAASEValues2 overload. Because they
        /// are paired by position, reordering the list would recolour every band of the LEEDv40o1
        /// styles.
        /// </summary>
        static Color sdaase125 = new Color(232, 231, 195);
        static Color sdaase249 = new Color(219, 217, 142);
        static Color sdaase250 = new Color(213, 164, 164);
        static Color sdaase500 = new Color(211, 82, 82);
        static Color sdaase729 = new Color(210, 0, 0);
        static Color sdaase020 = new Color(120, 120, 120);
        static Color sdaase020too = new Color(98, 98, 98);
        static Color sdaase030 = new Color(149, 149, 149);
        static Color sdaase040 = new Color(175, 175, 175);
        static Color sdaase049 = new Color(200, 200, 200);
        static Color sdaase050 = new Color(223, 179, 2);
        static Color sdaase050too = new Color(190, 152, 1);
        static Color sdaase060 = new Color(223, 204, 100);
        static Color sdaase070 = new Color(239, 230, 149);
        static Color sdaase080 = new Color(247, 243, 174);
        static Color sdaase090 = new Color(251, 249, 186);
        static Color sdaase100too = new Color(255, 255, 220);
        static Color sdaase100 = new Color(255, 255, 128);
        static Color sdaasemax = new Color(255, 255, 128);
        //used by SDA/ASE combined detailed styles
        static Color sdadetmax = new Color(255, 255, 128);
        /// <summary>
        /// GetSDAASEDetColors lists the sdadet entries from sdadet000 upward, and they pair with
        /// the 29 stops of GetSDAASEDetValues. In the default stops the digits of most names match
        /// their stop, for example sdadet205 with 2.05 and sdadet959 with 9.59. With custom
        /// thresholds the stops move while the colours keep their order.
        /// </summary>
        static Color sdadet100 = new Color(255, 255, 128);
        static Color sdadet090 = new Color(249, 240, 103);
        static Color sdadet080 = new Color(243, 225, 78);
        static Color sdadet070 = new Color(236, 210, 53);
        static Color sdadet060 = new Color(230, 195, 28);
        static Color sdadet050 = new Color(223, 179, 2);
        static Color sdadet049 = new Color(0, 255, 255);
        static Color sdadet045 = new Color(145, 227, 232);
        static Color sdadet040 = new Color(191, 215, 187);
        static Color sdadet035 = new Color(174, 192, 171);
        static Color sdadet030 = new Color(156, 168, 154);
        static Color sdadet025 = new Color(138, 144, 137);
        static Color sdadet020 = new Color(120, 120, 120);
        static Color sdadet199 = new Color(210, 0, 0);
        static Color sdadet178 = new Color(219, 31, 31);
        static Color sdadet157 = new Color(228, 63, 63);
        static Color sdadet123 = new Color(237, 95, 95);
        static Color sdadet959 = new Color(246, 127, 127);
        static Color sdadet685 = new Color(255, 159, 159);
        static Color sdadet684 = new Color(253, 205, 254);
        static Color sdadet616 = new Color(239, 204, 226);
        static Color sdadet548 = new Color(232, 203, 212);
        static Color sdadet479 = new Color(225, 203, 198);
        static Color sdadet411 = new Color(218, 202, 183);
        static Color sdadet342 = new Color(211, 201, 169);
        static Color sdadet274 = new Color(204, 201, 155);
        static Color sdadet205 = new Color(197, 200, 141);
        static Color sdadet010 = new Color(190, 199, 126);
        static Color sdadet000 = new Color(245, 245, 245);
        static Color sdadetmin = new Color(245, 245, 245);
        //used by SDA/ASE average and total colors
        static Color sdavmin = new Color(100, 100, 100);
        /// <summary>
        /// sdav000 through asev2k0 make up the 21 colours of GetSDAASEValColors, matched by index
        /// to the 21 stops of GetSDAASEValValues. The seven sdav entries cover 0 to 299.99, the
        /// eight pssv entries cover 300 to 999.99, and the six asev1k/asev2k0 entries cover 1000 to
        /// 2000.
        /// </summary>
        static Color sdav000 = new Color(0, 21, 168);
        static Color sdav050 = new Color(0, 102, 176);
        static Color sdav100 = new Color(0, 143, 180);
        static Color sdav150 = new Color(0, 163, 182);
        static Color sdav200 = new Color(0, 173, 183);
        static Color sdav250 = new Color(0, 178, 183);
        static Color sdav299 = new Color(0, 183, 183);
        static Color pssv300 = new Color(211, 149, 1);
        static Color pssv400 = new Color(233, 202, 65);
        static Color pssv500 = new Color(244, 229, 97);
        static Color pssv600 = new Color(250, 242, 113);
        static Color pssv700 = new Color(253, 249, 121);
        static Color pssv800 = new Color(254, 252, 125);
        static Color pssv900 = new Color(255, 254, 127);
        static Color pssv999 = new Color(255, 255, 128);
        static Color asev1k0 = new Color(183, 0, 0);
        static Color asev1k2 = new Color(219, 112, 112);
        static Color asev1k4 = new Color(237, 168, 168);
        static Color asev1k6 = new Color(246, 196, 196);
        static Color asev1k8 = new Color(251, 210, 210);
        static Color asev2k0 = new Color(255, 223, 223);
        static Color asevmax = new Color(255, 223, 223);
        /// <summary>
        /// asevsmn, asev001 to asev020 and asevsmx form the 22-entry GetASESAValColors list, one
        /// colour for each whole-number stop from 0 to 21 in GetASESAValValues.
        /// </summary>
        static Color asevsmn = new Color(196, 196, 196);
        static Color asev001 = new Color(120, 120, 0);
        static Color asev002 = new Color(150, 150, 0);
        static Color asev003 = new Color(159, 160, 2);
        static Color asev004 = new Color(167, 169, 4);
        static Color asev005 = new Color(175, 178, 6);
        static Color asev006 = new Color(183, 187, 8);
        static Color asev007 = new Color(191, 196, 10);
        static Color asev008 = new Color(200, 205, 11);
        static Color asev009 = new Color(208, 214, 13);
        static Color asev010 = new Color(216, 223, 15);
        static Color asev011 = new Color(224, 232, 17);
        static Color asev012 = new Color(232, 241, 19);
        static Color asev013 = new Color(236, 246, 20);
        static Color asev014 = new Color(255, 150, 150);
        static Color asev015 = new Color(255, 128, 128);
        static Color asev016 = new Color(255, 64, 64);
        static Color asev017 = new Color(255, 32, 32);
        static Color asev018 = new Color(255, 16, 16);
        static Color asev019 = new Color(255, 8, 8);
        static Color asev020 = new Color(255, 4, 4);
        static Color asevsmx = new Color(202, 0, 0);

        //UTILITY METHODS/////////////////////////////////////////////////////////////////////////////////////////////////////////////

        public static bool AreResultsInView(View activeView)
        {
            // The result stays false unless a matching schema is found. A null view, or a view
            // without a SpatialFieldManager, reports no results, and the loop returns true on the
            // first match without reading the remaining schemas.
            bool holder = false;
            if (activeView != null)
            {
                SpatialFieldManager sfm = SpatialFieldManager.GetSpatialFieldManager(activeView);
                if (sfm != null)
                {
                    foreach (int index in sfm.GetRegisteredResults())
                    {
                        AnalysisResultSchema resultSchema = sfm.GetResultSchema(index);
                        // A schema counts when its name contains any of the five result prefixes.
                        // GetAVFResultsSchemaIndex builds every schema name it registers from one
                        // of these prefixes, so results drawn by this code are detected on any
                        // level.
                        if (resultSchema.Name.Contains(Properties.Resources.DaylightingResultsAVF) ||
                            resultSchema.Name.Contains(Properties.Resources.DaylightFactorResultsAVF) ||
                            resultSchema.Name.Contains(Properties.Resources.SolarAccessResultsAVF) ||
                            resultSchema.Name.Contains(Properties.Resources.SDAViewResultsAVF) ||
                            resultSchema.Name.Contains(Properties.Resources.SDAPlanResultsAVF))
                            return true;
                    }
                }
            }
            return holder;
        }

        /// <summary>
        /// Shows the result schemas of levels whose elevation lies within the view's vertical range
        /// and hides the rest, reading each level's elevation back from the schema name. Schemas
        /// whose names lack one of the result prefixes are left untouched.
        /// </summary>
        public static void HideSchemaOutsideRange(View view)
        {
            // GetViewElevRange pads the plan clip range by 0.01 on each side, and the test below
            // widens it by another 0.01. Example: a plan on a level at 10.0 with a top clip offset
            // of 12.0 and a bottom offset of 0.0 gives 22.01 and 9.99. Schemas whose elevation
            // suffix lies from 9.98 to 22.02 then stay visible.
            double topZ, botZ;
            GetViewElevRange(view, out topZ, out botZ, 0.01);
            int nameNum = 0;
            double value = 0.0;
            bool dirty = false;
            SpatialFieldManager sfm = SpatialFieldManager.GetSpatialFieldManager(view);
            if (sfm != null)
            {
                // All visibility edits are grouped in one ResetAVFVisibility change opened through
                // ModelUtil, because SetResultSchema modifies the document.
                Transaction tr = ModelUtil.StartModify(view.Document, "ResetAVFVisibility");
                try
                {
                    foreach (int index in sfm.GetRegisteredResults())
                    {
                        AnalysisResultSchema resultSchema = sfm.GetResultSchema(index);
                        // For a recognised result schema, the last underscore marks where the
                        // elevation suffix starts. Names are built as prefix, colon, level name,
                        // underscore, then the elevation to two decimals. Taking the last
                        // underscore still works when the level name itself contains underscores,
                        // and unrecognised schemas get 0 and are skipped below.
                        if (resultSchema.Name.Contains(Properties.Resources.DaylightingResultsAVF) ||
                            resultSchema.Name.Contains(Properties.Resources.DaylightFactorResultsAVF) ||
                            resultSchema.Name.Contains(Properties.Resources.SolarAccessResultsAVF) ||
                            resultSchema.Name.Contains(Properties.Resources.SDAViewResultsAVF) ||
                            resultSchema.Name.Contains(Properties.Resources.SDAPlanResultsAVF))
                            nameNum = resultSchema.Name.LastIndexOf('_');
                        else
                            nameNum = 0;
                        if (nameNum > 0)
                        {
                            // Example: a schema for a level named Level 2 at 12.5 ends in _12.50,
                            // so value becomes 12.5. The suffix was written with ToString("F2")
                            // and is read back with double.Parse, both under the current culture.
                            value = double.Parse(resultSchema.Name.Substring(nameNum + 1));
                            // Schemas whose level falls outside the padded range are hidden, and
                            // the change is written back to the manager at the same index.
                            if (value < botZ - 0.01 || value > topZ + 0.01)
                            {
                                resultSchema.IsVisible = false;
                                dirty = true;
                                sfm.SetResultSchema(index, resultSchema);
                            }
                            else
                            {
                                // Visibility is written back even for schemas that are already
                                // visible. This restores any level hidden by an earlier call or by
                                // the section-box check in CreateSpatialFieldPrimative, for
                                // example after the view range has been widened.
                                resultSchema.IsVisible = true;
                                sfm.SetResultSchema(index, resultSchema);
                            }
                        }
                    }
                }
                catch
                {
                    ModelUtil.EndModify(view.Document, tr, true);
                }
                ModelUtil.EndModify(view.Document, tr, false);
            }
        }

        /// <summary>
        /// Returns the vertical span a view shows, in model Z, through eltop and elbot. Views that
        /// are neither plans nor 3D views make it return false, so callers can skip range checks.
        /// The zbuffer padding is applied only to plan views.
        /// </summary>
        public static bool GetViewElevRange(View view, out double eltop, out double elbot, double zbuffer = 0.01)
        {
            XYZ bp, pz;
            double bpa, pza;
            ModelUtil.GetBasePoints(view.Document, out bp, out bpa, out pz, out pza);
            // Plan clip offsets are added to the elevation of the plan's generating level.
            // Example: a level at 10.0 with a top offset of 12.0, a bottom offset of 0.0 and
            // zbuffer 0.01 gives 22.01 and 9.99.
            if (view is ViewPlan)
            {
                ViewPlan viewplan = (view) as ViewPlan;
                PlanViewRange pvr = viewplan.GetViewRange();
                eltop = pvr.GetOffset(PlanViewPlane.TopClipPlane) + viewplan.GenLevel.Elevation + zbuffer;
                elbot = pvr.GetOffset(PlanViewPlane.BottomClipPlane) + viewplan.GenLevel.Elevation - zbuffer;
            }
            else if (view is View3D)
            {
                View3D view3d = view as View3D;
                // With an active section box, the box corners are mapped through the box transform
                // into model coordinates, and their Z values are used unpadded as the range.
                if (view3d.IsSectionBoxActive)
                {
                    BoundingBoxXYZ bbox = view3d.GetSectionBox();
                    Transform bboxtrans = bbox.Transform;
                    eltop = bboxtrans.OfPoint(bbox.Max).Z;
                    elbot = bboxtrans.OfPoint(bbox.Min).Z;
                }
                else
                {
                    // Without a section box the range spans every double, so every level counts as
                    // in range.
                    eltop = double.MaxValue;
                    elbot = double.MinValue;
                }
            }
            else
            {
                // Other view kinds get a zero range and the method returns false.
                eltop = 0.0;
                elbot = 0.0;
                return false;
            }
            return true;
        }

        private static double GetPlaneHeight(Document revitDocument, AnalysisType analysisType, string timeStamp)
        {
            double planeHeightInFeet = LARDataAccess.GetAnalysisPlaneHeightValue(revitDocument, timeStamp) / 12.0;
            return planeHeightInFeet;
        }

        /// <summary>
        /// Clears all analysis results from a view inside its own ClearAVFforView change. With del
        /// true the SpatialFieldManager element is deleted as well, so the next display call has to
        /// create a new one. Exceptions from the clear are swallowed, and the change is ended the
        /// same way whether or not the clear failed.
        /// </summary>
        public static void ClearAVFForView(View view, bool del = false)
        {
            Transaction tr = ModelUtil.StartModify(view.Document, "ClearAVFforView");
            try
            {
                ClearAVF(view, del);
            }
            catch { }
            ModelUtil.EndModify(view.Document, tr, false);
        }

        private static void ClearAVF(View view, bool del = false)
        {
            SpatialFieldManager sfm = SpatialFieldManager.GetSpatialFieldManager(view);
            if (sfm != null)
            {
                sfm.Clear();
            }
            if (del)
            {
                view.Document.Delete(sfm.Id);
            }
        }

        /// <summary>
        /// Moves the legend of the view's results to the given model point. It goes through
        /// GetSpatialFieldManager, so besides finding the manager it rewrites the measurement
        /// names. It may also delete and recreate the manager when the run's measurement count
        /// differs from the stored one. Any exception, including one from that lookup, is
        /// swallowed.
        /// </summary>
        public static void SetLegendPosition(Document revitDocument, View view, AnalysisRunInfoLive runInfo, double x, double y, double z)
        {
            try
            {
                SpatialFieldManager sfm = GetSpatialFieldManager(revitDocument, view, runInfo);
                if (sfm != null)
                {
                    Transaction tr = ModelUtil.StartModify(view.Document, "SetLegendPosition");
                    try
                    {
                        sfm.LegendPosition = new XYZ(x, y, z);
                    }
                    catch
                    {
                        ModelUtil.EndModify(view.Document, tr, true);
                    }
                    ModelUtil.EndModify(view.Document, tr, false);
                }
            }
            catch { }
        }

        /// <summary>
        /// Prepares a view before results are drawn, inside one InitAVFView transaction. It first
        /// assigns a display style chosen for the analysis type, then clears any results already in
        /// the view. It returns true only when both steps succeed and the transaction commits;
        /// otherwise it rolls everything back, including the style change, and returns false.
        /// ClearAVFForView opens its own ModelUtil change while this transaction is still open.
        /// </summary>
        public static bool InitAVFDisplayForView(Document revitDocument, View view, AnalysisType analysisType)
        {
            bool holder = false;
            using (Transaction t = new Transaction(revitDocument))
            {
                t.Start(Properties.Resources.InitAVFView);
                try
                {
                    SetAnalysisDisplayStyle(revitDocument, view, analysisType);
                    ClearAVFForView(view, false);
                    t.Commit();
                    holder = true;
                }
                catch
                {
                    t.RollBack();
                }
            }
            return holder;
        }

        /// <summary>
        /// Draws one level's results over the top faces of the floors on that level, inside one
        /// DisplayResults transaction. The manager and the level's schema index are fetched once,
        /// so every face on the level shares one schema. Each top face gets its own primitive fed
        /// the whole results list, and only the points that project onto that face are kept. Any
        /// exception rolls back the whole level, and no return value reports it.
        /// </summary>
        public static void DisplayAVFLevelByFloor(Document revitDocument, View view, Level level, AnalysisRunInfoLive runInfo, IList<ResultPointBase> results)
        {
            Transaction tr = new Transaction(revitDocument);
            tr.Start(Properties.Resources.DisplayResults);
            try
            {
                SpatialFieldManager sfm = GetSpatialFieldManager(revitDocument, view, runInfo);
                int schemaIndex = GetResultsSchemaIndex(view, sfm, level, runInfo.AnalysisType);
                foreach (Floor floor in runInfo.ResultsDataMgr.GetFloorsAtLevel(level.Id, view, false))
                {
                    Autodesk.Revit.DB.Face face = null;
                    foreach (Reference reference in HostObjectUtils.GetTopFaces(floor))
                    {
                        // A reference that does not resolve to a Face gives null from the cast,
                        // and that reference is skipped.
                        face = revitDocument.GetElement(reference).GetGeometryObjectFromReference(reference) as Autodesk.Revit.DB.Face;
                        if (face != null)
                        {
                            // -1.0 is the altVal sentinel meaning there is no room-level value.
                            // Daylighting points ignore it, while solar access points carry it as
                            // their second value.
                            CreateSpatialFieldPrimative(face, level.Elevation, view, runInfo, sfm, schemaIndex, results, -1.0);
                        }
                    }
                }
                tr.Commit();
            }
            catch
            {
                tr.RollBack();
            }
        }

        /// <summary>
        /// Draws one level's results room by room on each room's lowest horizontal face, and grows
        /// legendPt to cover them. It returns true when at least one included room had result
        /// points. Only then is the DisplayResults transaction committed; otherwise it is rolled
        /// back.
        /// </summary>
        public static bool DisplayAVFLevelByRoom(Document revitDocument, View view, Level level, AnalysisRunInfoLive runInfo, ref XYZ legendPt)
        {
            double maxX, maxY;
            // These start as sentinels but are overwritten for each room before use. The running
            // extent is carried in legendPt itself, so a caller passing the same legendPt for
            // several levels ends up with a point covering all of them.
            maxX = maxY = int.MinValue;
            double minZ = int.MaxValue;
            bool hasResults = false;
            ElementId viewPhId = ViewUtil.GetPhaseIdForView(view);
            // Levels are matched by integer id, and the room's stored phase must equal the phase
            // shown in the view. A room stored for another phase is therefore not drawn here.
            IEnumerable<ElementId> roomIds = runInfo.ResultsDataMgr.ElevationRooms
                .Where(e => e.room.LevelId.IntegerValue == level.Id.IntegerValue && e.phId == viewPhId)
                .Select(e => e.room.Id);
            // With no rooms, no transaction is started and the method returns false.
            if (roomIds.Any())
            {
                Transaction tr = new Transaction(revitDocument);
                tr.Start(Properties.Resources.DisplayResults);
                try
                {
                    SpatialFieldManager sfm = GetSpatialFieldManager(revitDocument, view, runInfo);
                    // One schema per level is shared by every room primitive drawn below.
                    int schemaIndex = GetResultsSchemaIndex(view, sfm, level, runInfo.AnalysisType);
                    foreach (ElementId roomId in roomIds)
                    {
                        Room room = revitDocument.GetElement(roomId) as Room;
                        // Rooms excluded from daylighting through their shared parameter are
                        // skipped and do not set hasResults.
                        if (SharedParamUtil.IsRoomIncludedInDaylighting(room))
                        {
                            IList<ResultPointBase> roomResults = runInfo.ResultsDataMgr.GetRoomResultPoints(roomId);
                            // Rooms with no stored result points are skipped. hasResults turns
                            // true for any room that has points, even if no bottom face is found
                            // for it later.
                            if (roomResults != null && roomResults.Count > 0)
                            {
                                hasResults = true;
                                // legendPt becomes the maximum X and Y and the minimum Z taken
                                // over this room's points and the previous legendPt. Example:
                                // legendPt (0, 0, 100) with points reaching max X 50, max Y 30 and
                                // min Z 10 gives (50, 30, 10). A later room reaching X 80 then
                                // moves only X, to 80.
                                double ptMaxX = roomResults.Max(p => p.Location.X);
                                double ptMaxY = roomResults.Max(p => p.Location.Y);
                                double ptMinZ = roomResults.Min(p => p.Location.Z);
                                maxX = ptMaxX > legendPt.X ? ptMaxX : legendPt.X;
                                maxY = ptMaxY > legendPt.Y ? ptMaxY : legendPt.Y;
                                minZ = ptMinZ < legendPt.Z ? ptMinZ : legendPt.Z;
                                legendPt = new XYZ(maxX, maxY, minZ);

                                Autodesk.Revit.DB.Face bottomFace = null;
                                // The lowest horizontal planar face of the room's closed shell is
                                // taken as the floor to draw on. Because the search starts at
                                // 10000, a room whose horizontal faces all lie at or above Z 10000
                                // gets no face and no primitive.
                                double lowestZ = 10000.0;
                                foreach (GeometryObject geomObj in room.ClosedShell)
                                {
                                    Solid solid = geomObj as Solid;
                                    if (solid != null)
                                    {
                                        foreach (Autodesk.Revit.DB.Face face in solid.Faces)
                                        {
                                            PlanarFace planarFace = face as PlanarFace;
                                            if (planarFace != null)
                                            {
                                                // A face counts as horizontal when its normal Z is
                                                // within 0.01 of +1 or -1, so both upward and
                                                // downward faces qualify. Among them, the one with
                                                // the smallest origin Z wins.
                                                if (Math.Abs(planarFace.FaceNormal.Z - 1.0) < 0.01 || Math.Abs(planarFace.FaceNormal.Z + 1.0) < 0.01)
                                                {
                                                    if (planarFace.Origin.Z < lowestZ)
                                                    {
                                                        lowestZ = planarFace.Origin.Z;
                                                        bottomFace = planarFace;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                if (bottomFace != null)
                                {
                                    // altVal defaults to the -1 sentinel, and for solar access it
                                    // becomes the room's hours above threshold, sent as each
                                    // point's second value. For sDA runs it becomes 0 when the
                                    // room's failedASE text equals the No resource, which makes
                                    // CalculatePointsAndValues set PassesBoth false on every
                                    // point. Any other text leaves -1, and PassesBoth then follows
                                    // PassesSDA.
                                    double altVal = -1.0;
                                    if (runInfo.AnalysisType == AnalysisType.SolarAccess)
                                    {
                                        altVal = SharedParamUtil.GetNumHoursAboveThreshold(room);
                                    }
                                    else if (runInfo.AnalysisType == AnalysisType.sDA || runInfo.AnalysisType == AnalysisType.sDAinsight)
                                    {
                                        Parameter param = room.get_Parameter(SdaAseScheduleUtil.failedASE);
                                        if (param != null && param.AsString().CompareTo(Properties.Resources.No) == 0)
                                        {
                                            altVal = 0.0;
                                        }
                                    }
                                    // The section-box visibility check in
                                    // CreateSpatialFieldPrimative compares level.Elevation, not
                                    // the height of the face.
                                    CreateSpatialFieldPrimative(bottomFace, level.Elevation, view, runInfo, sfm, schemaIndex, roomResults, altVal);
                                }
                            }
                        }
                    }
                    // Committing only when something was drawn means a level with no results
                    // leaves no new or rebuilt manager and no empty schema behind.
                    if (hasResults)
                        tr.Commit();
                    else
                        tr.RollBack();
                }
                catch
                {
                    tr.RollBack();
                }
            }
            return hasResults;
        }

        /// <summary>
        /// This changes the shared cap for later displays only; primitives already drawn keep the
        /// values they were sent.
        /// </summary>
        public static void SetMaxIllumForAvf(double maxIllum)
        {
            maxIllForAvf = maxIllum;
        }

        /// <summary>
        /// Adds one field primitive for a face, lifted by the analysis plane height. It fills the
        /// primitive with one value list per result point that projects onto the face, under the
        /// given schema, with clamping limits chosen by analysis type. In 3D views with a section
        /// box, the level's schema is hidden when the level elevation lies outside the box.
        /// </summary>
        private static void CreateSpatialFieldPrimative(Autodesk.Revit.DB.Face face, double elevation, View view, AnalysisRunInfoLive runInfo, SpatialFieldManager sfm, int schemaIndex,
                                                           IList<ResultPointBase> results, double altVal = -1.0)
        {
            AnalysisType analysisType = runInfo.AnalysisType;

            // AnalysisPlaneHeight is divided by 12 to give feet, the unit the transform works in.
            // Example: 30 becomes 2.5.
            double planeHeightInFeet = runInfo.AnalysisPlaneHeight / 12d;

            Transform transformToFace = GetTransformForFace(face, planeHeightInFeet);
            // The returned primitive index is needed later to attach points and values; the
            // primitive stays empty if none are attached.
            int index = sfm.AddSpatialFieldPrimitive(face, transformToFace);

            IList<UV> uvPts = new List<UV>();
            IList<ValueAtPoint> valList = new List<ValueAtPoint>();
            switch (analysisType)
            {
                case AnalysisType.Custom:
                case AnalysisType.DaylightFactor:
                case AnalysisType.LEED2009:
                case AnalysisType.LEEDv40:
                    // Daylighting values are capped at maxIllForAvf with no lower limit. The run
                    // thresholds decide the combined third value. Daylight factors are percentages,
                    // capped at 100: one value per point, for their one measure.
                    CalculatePointsAndValues(face, view, results, out uvPts, out valList, -1, analysisType == AnalysisType.DaylightFactor ? 100 : maxIllForAvf, -1, runInfo.MinThreshold, runInfo.MaxThreshold);
                    break;
                // Solar access values pass through unclamped, and altVal becomes the second value
                // of each point.
                case AnalysisType.SolarAccess:
                    CalculatePointsAndValues(face, view, results, out uvPts, out valList, -1, -1, altVal);
                    break;
                case AnalysisType.sDA:
                case AnalysisType.sDAinsight:
                    // For sDA, the minimum of 20 raises PassingSDApct values below 20 up to 20,
                    // and the maximum of 19.99 lowers FailingASEpct values above 19.99 down to
                    // 19.99. This keeps the two measures on either side of the 19.99/20 boundary
                    // in the sDA/ASE style stops. Example: a PassingSDApct of 12 shows as 20, and
                    // a FailingASEpct of 35 shows as 19.99.
                    double sdaThresh = 20;
                    double floatAdjustedSdaThresh = sdaThresh - .01;
                    CalculatePointsAndValues(face, view, results, out uvPts, out valList, sdaThresh, floatAdjustedSdaThresh, altVal);
                    break;
            }

            // Points are attached only when at least one result projected onto the face. The
            // equal-count check matches what FieldDomainPointsByUV and FieldValues need together:
            // one value list per point.
            if (uvPts.Count > 0 && valList.Count == uvPts.Count)
            {
                FieldDomainPointsByUV pnts = new FieldDomainPointsByUV(uvPts);
                FieldValues vals = new FieldValues(valList);

                sfm.UpdateSpatialFieldPrimitive(index, pnts, vals, schemaIndex);

                double eltop, elbot;
                if (GetViewElevRange(view, out eltop, out elbot, 0.01))
                {
                    // Only 3D views are handled here; HideSchemaOutsideRange shows and hides
                    // levels in plan views. The schema is shared by every primitive on the level,
                    // so hiding it hides the whole level in this view. With no section box it is
                    // set visible, and inside an active box its visibility is left as it was.
                    if (view is View3D)
                    {
                        View3D view3d = view as View3D;
                        AnalysisResultSchema resultSchema = sfm.GetResultSchema(schemaIndex);
                        if (view3d.IsSectionBoxActive)
                        {
                            if ((elevation > eltop || elevation < elbot) && view is View3D)
                            {
                                resultSchema.IsVisible = false;
                            }
                        }
                        else
                        {
                            resultSchema.IsVisible = true;
                        }
                        sfm.SetResultSchema(schemaIndex, resultSchema);
                    }
                }
            }
        }

        /// <summary>
        /// Projects each result point onto the face and builds the parallel uvPts and valList
        /// lists, one value list per projected point. Each value list's length and order must match
        /// the manager's measurement names. A value of -1 in any limit or threshold argument means
        /// it is not set.
        /// </summary>
        private static void CalculatePointsAndValues(Autodesk.Revit.DB.Face face, View view, IList<ResultPointBase> results,
            out IList<UV> uvPts, out IList<ValueAtPoint> valList, double minToDisplay = -1.0, double maxToDisplay = -1.0, double altValueForRoom = -1.0, double threshMin = -1.0, double threshMax = -1.0)
        {
            uvPts = new List<UV>();
            valList = new List<ValueAtPoint>();
            // A limit counts as set when it differs from -1 by more than 0.1. Example: a
            // maxToDisplay of 6000 or 19.99 sets checkMax, while -1 leaves it off.
            bool checkMin = Math.Abs(minToDisplay - (-1.0)) > 0.1;
            bool checkMax = Math.Abs(maxToDisplay - (-1.0)) > 0.1;
            // isIll is true for any cap of 101 or less, which covers Daylight Factor's 100, sDA's
            // 19.99 and solar access's -1. Daylighting points then get only their first value.
            // Custom and LEED runs with the default cap of 6000 get two or three values.
            bool isIll = (maxToDisplay <= 101.0) ? true : false;
            List<double> res = new List<double>();
            if (results.Count() > 0)
            {
                // The DisplayAVF properties are read from the runtime type of the first result and
                // then used for every aggregate sDA point, so the list is expected to hold one
                // point type. The order the properties come back in sets the order of values in
                // each point's list.
                var props = results[0].GetType().GetProperties()
                .Where(p => p.GetCustomAttributes(typeof(DisplayAVF), true).Any())
                .ToList();

                foreach (ResultPointBase pt in results)
                {
                    // Points that do not project onto the face add neither a UV nor a value, which
                    // keeps the two lists the same length.
                    IntersectionResult ir = face.Project(pt.Location);
                    if (ir != null)
                    {
                        if (ir.UVPoint != null)
                        {
                            uvPts.Add(ir.UVPoint);

                            if (pt is AggregateSDAResultPoint)
                            {
                                AggregateSDAResultPoint aPt = pt as AggregateSDAResultPoint;
                                // PassesBoth is written on the result object itself, so the room's
                                // state stays on the shared result points after display. An
                                // altValueForRoom of 0 forces it false; otherwise it copies
                                // PassesSDA.
                                if (altValueForRoom == 0.0)
                                {
                                    aPt.PassesBoth = false;
                                }
                                else
                                {
                                    aPt.PassesBoth = aPt.PassesSDA;
                                }

                                foreach (PropertyInfo prop in props)
                                {
                                    foreach (object attr in prop.GetCustomAttributes(true))
                                    {
                                        DisplayAVF avfDisplay = attr as DisplayAVF;
                                        if (avfDisplay != null)
                                        {
                                            // Because && binds tighter than ||, DisplayAll lets a
                                            // property through in any view, Display3d only in 3D
                                            // views, and DisplayPlanA only in plan views.
                                            if (((view is Autodesk.Revit.DB.View3D) && avfDisplay.Display3d) ||
                                                ((view is Autodesk.Revit.DB.ViewPlan) && avfDisplay.DisplayPlanA || avfDisplay.DisplayAll))
                                            {
                                                double value = Convert.ToDouble(prop.GetValue(aPt));
                                                if (prop.Name == "PassesASE")
                                                {
                                                    value--;
                                                }
                                                // Only PassingSDApct is raised to the minimum and
                                                // only FailingASEpct is lowered to the maximum;
                                                // other properties go through as read.
                                                if (prop.Name == "PassingSDApct")
                                                {
                                                    if (checkMin && value < minToDisplay)
                                                    {
                                                        value = minToDisplay;
                                                    }
                                                }
                                                if (prop.Name == "FailingASEpct")
                                                {
                                                    if (checkMax && value > maxToDisplay)
                                                    {
                                                        value = maxToDisplay;
                                                    }
                                                }
                                                res.Add(value);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (pt is AggregateResultPoint)
                            {
                                AggregateResultPoint aPt = pt as AggregateResultPoint;
                                // Solar access points give two values, their own hours above
                                // threshold and the room value passed in, matching the two solar
                                // access measure names. In floor mode the room value is -1.
                                res.Add(aPt.HoursAboveThreshold);
                                res.Add(altValueForRoom);
                            }
                            else if (pt is DaylightingResultPoint)
                            {
                                DaylightingResultPoint dPt = pt as DaylightingResultPoint;

                                // The maximum is applied before the minimum, so if a minimum above
                                // the maximum were passed, the minimum would win.
                                double val = dPt.Illuminance1;
                                if (checkMax && val > maxToDisplay)
                                {
                                    val = maxToDisplay;
                                }
                                if (checkMin && val < minToDisplay)
                                {
                                    val = minToDisplay;
                                }
                                res.Add(val);

                                if (!isIll)
                                {
                                    val = dPt.Illuminance2;
                                    if (checkMax && val > maxToDisplay)
                                    {
                                        val = maxToDisplay;
                                    }
                                    if (checkMin && val < minToDisplay)
                                    {
                                        val = minToDisplay;
                                    }
                                    res.Add(val);

                                    // The third, combined value is added only when both run
                                    // thresholds are set. If either illuminance is below threshMin
                                    // the lower one is used; otherwise, if either is above
                                    // threshMax, the higher one; otherwise their average. Example
                                    // with thresholds 300 and 3000: 250 and 800 give 250, 800 and
                                    // 3500 give 3500, and 800 and 1200 give 1000. 250 with 3500
                                    // gives 250 because the low test runs first.
                                    if (threshMin > -1.0 && threshMax > -1.0)
                                    {
                                        if (dPt.Illuminance1 < threshMin || dPt.Illuminance2 < threshMin)
                                        {
                                            val = dPt.Illuminance1 < dPt.Illuminance2 ? dPt.Illuminance1 : dPt.Illuminance2;
                                        }
                                        else if (dPt.Illuminance1 > threshMax || dPt.Illuminance2 > threshMax)
                                        {
                                            val = dPt.Illuminance1 > dPt.Illuminance2 ? dPt.Illuminance1 : dPt.Illuminance2;
                                        }
                                        else
                                        {
                                            val = (dPt.Illuminance1 + dPt.Illuminance2) / 2;
                                        }
                                        if (checkMax && val > maxToDisplay)
                                        {
                                            val = maxToDisplay;
                                        }
                                        if (checkMin && val < minToDisplay)
                                        {
                                            val = minToDisplay;
                                        }
                                        res.Add(val);
                                    }
                                }
                            }

                            // The same res list is used for every point, so it is emptied after
                            // each ValueAtPoint is built and the next point's list starts with no
                            // values.
                            ValueAtPoint valueAtPoint = new ValueAtPoint(res);
                            valList.Add(valueAtPoint);
                            res.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a pure translation that lifts a face's results to the analysis plane. The normal
        /// is taken at the centre of the face's UV bounding box and flipped to point upward, then
        /// (0, 0, planeHeight - 1) is added to it. For a horizontal face the unit normal and the -1
        /// cancel in Z. A plane height of 2.5 gives a lift of (0, 0, 2.5) for a floor top facing up
        /// or a room bottom facing down.
        /// </summary>
        private static Transform GetTransformForFace(Autodesk.Revit.DB.Face face, double planeHeight)
        {
            BoundingBoxUV BBox = face.GetBoundingBox();

            UV min = BBox.Min;
            UV max = BBox.Max;

            UV midSFC = new UV((max.U + min.U) / 2, (max.V + min.V) / 2);

            XYZ normalSFC = face.ComputeDerivatives(midSFC).BasisZ.Normalize();

            if (normalSFC.Z < 0)
                normalSFC = normalSFC.Negate();

            //results are taken one foot off of the end so they are shifted down a bit
            normalSFC = normalSFC.Add(new XYZ(0, 0, planeHeight - 1.0));
            return Transform.CreateTranslation(normalSFC);
        }

        private static List<string> GetCustomMeasureNames(Document revitDocument, AnalysisRunInfoLive runInfo)
        {
            List<string> holder = new List<string>();
            List<InsightRaaS.Environment> environments = runInfo.Environments;
            bool formatHours = !runInfo.UserDefinedTimes && (runInfo.AnalysisType == AnalysisType.LEED2009 || runInfo.AnalysisType == AnalysisType.LEEDv40);
            if (environments.Count == 2)
            {
                string skyType = environments[0].SkyModel.Type;
                string time1 = environments[0].Time;
                string time2 = environments[1].Time;
                time1 = ResultsDataUtil.GetDateTimeStringFormatted(time1, formatHours, skyType, true);
                time2 = ResultsDataUtil.GetDateTimeStringFormatted(time2, formatHours, skyType, true);
                holder.Add(time1);
                holder.Add(time2);
            }
            return holder;
        }

        /// <summary>
        /// Gives three measure names when the run has exactly two environments: each environment's
        /// time, formatted using the first environment's sky type, then the combined label. These
        /// line up with the up-to-three values CalculatePointsAndValues produces for daylighting
        /// points, and any other environment count returns an empty list. Hours are formatted only
        /// for LEED runs without user-defined times, so Custom runs, which also use this method,
        /// never get that formatting.
        /// </summary>
        private static List<string> GetLEEDMeasureNames(Document revitDocument, AnalysisRunInfoLive runInfo)
        {
            List<string> holder = new List<string>();
            List<InsightRaaS.Environment> environments = runInfo.Environments;
            bool formatHours = !runInfo.UserDefinedTimes && (runInfo.AnalysisType == AnalysisType.LEED2009 || runInfo.AnalysisType == AnalysisType.LEEDv40);
            if (environments.Count == 2)
            {
                string skyType = environments[0].SkyModel.Type;
                string time1 = ResultsDataUtil.GetDateTimeStringFormatted(environments[0].Time, formatHours, skyType, true);
                string time2 = ResultsDataUtil.GetDateTimeStringFormatted(environments[1].Time, formatHours, skyType, true);
                holder.Add(time1);
                holder.Add(time2);
                holder.Add(Properties.Resources.LEEDAnalysisConfigBoth);
            }
            return holder;
        }

        /// <summary>
        /// Gives one name for the single daylight factor value per point, again only when there are
        /// exactly two environments.
        /// </summary>
        private static List<string> GetDFMeasureNames(Document revitDocument, AnalysisRunInfoLive runInfo)
        {
            List<string> holder = new List<string>();
            List<InsightRaaS.Environment> environments = runInfo.Environments;
            if (environments.Count == 2)
            {
                holder.Add(Properties.Resources.DaylightFactor);
            }
            return holder;
        }

        /// <summary>
        /// Plan views of sDA runs get these three measures, and 3D views get the two from
        /// GetSdaAseViewMeasureNames. Because the counts differ, GetOrCreateSpatialFieldManager
        /// rebuilds a view's manager when the measure list it needs changes length.
        /// </summary>
        private static List<string> GetSdaAsePlanMeasureNames(Document revitDocument)
        {
            return new List<string> { Properties.Resources.SdaAseAVFAnalysisConfigSDAPass,
                                      Properties.Resources.SdaAseAVFAnalysisConfigASEPass,
                                      Properties.Resources.SdaAseAVFAnalysisConfigBothPass };
        }

        private static List<string> GetSdaAseViewMeasureNames(Document revitDocument)
        {
            return new List<string> { Properties.Resources.SdaAseAVFAnalysisConfigSDAQual,
                                      Properties.Resources.SdaAseAVFAnalysisConfigASEQual };
        }

        private static List<string> GetAllSdaAseViewMeasureNames(Document revitDocument)
        {
            return new List<string> { Properties.Resources.SdaAseAVFAnalysisConfigSDAQual,
                                      Properties.Resources.SdaAseAVFAnalysisConfigASEQual };
        }

        /// <summary>
        /// Gives two names, matching the two values produced for each solar access point.
        /// </summary>
        private static List<string> GetSolarAccessMeasureNames(Document revitDocument)
        {
            return new List<string> { Properties.Resources.SolarAccessAVFAnalysisConfigDirectSun,
                                      Properties.Resources.SolarAccessAVFAnalysisConfigRoomHours };
        }

        /// <summary>
        /// Gets the view's manager set up for the run. It picks measure names by analysis type,
        /// prefixes each with the AVF measure prefix, and passes them to
        /// GetOrCreateSpatialFieldManager. Every listed type starts on measurement 0, and analysis
        /// types not listed leave the name list empty.
        /// </summary>
        private static SpatialFieldManager GetSpatialFieldManager(Document revitDocument, View view, AnalysisRunInfoLive runInfo)
        {
            List<string> measures = new List<string>();
            int currentMeasurement = 0; //set to 0 for <Illuminance> and 1 for <Hours Above 2500>

            AnalysisType analysisType = runInfo.AnalysisType;
            switch (analysisType)
            {
                case AnalysisType.Custom:
                case AnalysisType.LEED2009:
                case AnalysisType.LEEDv40:
                    measures = GetLEEDMeasureNames(revitDocument, runInfo);
                    currentMeasurement = 0;
                    break;
                case AnalysisType.DaylightFactor:
                    measures = GetDFMeasureNames(revitDocument, runInfo);
                    currentMeasurement = 0;
                    break;
                case AnalysisType.SolarAccess:
                    measures = GetSolarAccessMeasureNames(revitDocument);
                    currentMeasurement = 0;
                    break;
                case AnalysisType.sDA:
                case AnalysisType.sDAinsight:
                    if (view is View3D) measures = GetSdaAseViewMeasureNames(revitDocument);
                    else measures = GetSdaAsePlanMeasureNames(revitDocument);
                    currentMeasurement = 0;
                    break;
            }
            List<string> measureNames = new List<string>();
            foreach (string measure in measures)
            {
                measureNames.Add(Properties.Resources.AVFMeasureNamePrefix + measure);
            }

            SpatialFieldManager spatialFieldManager = GetOrCreateSpatialFieldManager(view, measureNames, currentMeasurement);
            return spatialFieldManager;
        }

        /// <summary>
        /// An existing manager is reused only when its measurement count equals the number of
        /// names. Otherwise it is deleted, along with its primitives and registered schemas, and a
        /// new one is created with that count. Example: a 3D view showing a LEED run (three names)
        /// and then an sDA run (two names) gets a new manager, while two LEED runs share one. Names
        /// are made distinct and set on every call, and each measurement keeps its own colour range
        /// because UseRangeForAllMeasurements is false.
        /// </summary>
        private static SpatialFieldManager GetOrCreateSpatialFieldManager(View view, List<string> measures, int currentMeasurement)
        {
            int len = measures.Count;
            SpatialFieldManager sfm =
                SpatialFieldManager.GetSpatialFieldManager(view);
            if (sfm == null ||
                sfm.NumberOfMeasurements != len)
            {
                if (sfm != null)
                {
                    view.Document.Delete(sfm.Id);
                }
                sfm =
                    SpatialFieldManager.CreateSpatialFieldManager(
                      view,
                      len);
                sfm.UseRangeForAllMeasurements = false;
            }
            if (sfm != null)
            {
                EnsureUniqueNames(measures);
                sfm.SetMeasurementNames(measures);
                sfm.CurrentMeasurement = currentMeasurement;
            }

            return sfm;
        }

        /// <summary>
        /// Tells apart equal neighbouring names by appending a running number, changing the list in
        /// place. Only each name and the next one are compared, so duplicates are caught only when
        /// they are adjacent. Example: two environments whose times format the same give [T, T,
        /// label], which becomes [T, T (2), label]; a later adjacent pair would get (3).
        /// </summary>
        private static void EnsureUniqueNames(List<string> measures)
        {
            int counter = 2;
            for (int i = 0; i < measures.Count - 1; i++)
            {
                if (measures[i].CompareTo(measures[i + 1]) == 0)
                {
                    measures[i + 1] += String.Format(" ({0})", counter);
                    counter++;
                }
            }
        }

        /// <summary>
        /// Finds the index of the schema for this analysis type and level, registering one if no
        /// schema has the exact name yet. The name is prefix, colon, level name, underscore, then
        /// the elevation to two decimals; for example, a level called Level 1 at 10.5 ends in Level
        /// 1_10.50. AreResultsInView matches the prefix and HideSchemaOutsideRange parses the
        /// suffix. Two levels with the same name and elevation share one schema.
        /// </summary>
        private static int GetAVFResultsSchemaIndex(View view, SpatialFieldManager sfm, AnalysisType analysisType, Level level)
        {
            string schemaName;
            IList<string> units = new List<string>();
            IList<double> multipliers = new List<double>();
            switch (analysisType)
            {
                case AnalysisType.Custom:
                case AnalysisType.LEED2009:
                case AnalysisType.LEEDv40:
                    // Illuminance schemas offer lux with multiplier 1 and foot-candles, scaled by
                    // ResultsDataUtil.LuxConversion, as the second unit.
                    units.Add("LUX");
                    units.Add("fc");
                    multipliers.Add(1.0);
                    multipliers.Add(ResultsDataUtil.LuxConversion);
                    schemaName = string.Format("{0}: {1}_{2}", Properties.Resources.DaylightingResultsAVF,
                                                                      level.Name, level.Elevation.ToString("F2"));
                    break;
                case AnalysisType.DaylightFactor:
                    units.Add("Percent");
                    multipliers.Add(1.0);
                    schemaName = string.Format("{0}: {1}_{2}", Properties.Resources.DaylightFactorResultsAVF,
                                                                      level.Name, level.Elevation.ToString("F2"));
                    break;
                case AnalysisType.SolarAccess:
                    units.Add("Hours");
                    multipliers.Add(1.0);
                    schemaName = string.Format("{0}: {1}_{2}", Properties.Resources.SolarAccessResultsAVF,
                                                                        level.Name,
                                                                        level.Elevation.ToString("F2"));
                    break;
                case AnalysisType.sDA:
                case AnalysisType.sDAinsight:
                    // 3D sDA views show percentages, with a second hours unit scaled by
                    // PercentOf3650Conversion. Plan views show a single PassOrFail unit, in step
                    // with the different measure lists each view kind gets.
                    if (view is View3D)
                    {
                        units.Add("Percent");
                        units.Add("Hours");
                        multipliers.Add(1.0);
                        multipliers.Add(ResultsDataUtil.PercentOf3650Conversion);
                        schemaName = string.Format("{0}: {1}_{2}", Properties.Resources.SDAViewResultsAVF,
                                                                            level.Name,
                                                                            level.Elevation.ToString("F2"));
                    }
                    else
                    {
                        units.Add("PassOrFail");
                        multipliers.Add(1.0);
                        schemaName = string.Format("{0}: {1}_{2}", Properties.Resources.SDAPlanResultsAVF,
                                                                          level.Name,
                                                                          level.Elevation.ToString("F2"));
                    }
                    break;
                default:
                    units.Add("DEFAULT");
                    multipliers.Add(1.0);
                    schemaName = string.Format("{0}: {1}_{2}", Properties.Resources.DaylightingResultsAVF,
                                                                      level.Name, level.Elevation.ToString("F2"));
                    break;
            }

            // The schema object is built on every call but registered only when no match is found,
            // so an existing schema of the same name keeps its original units.
            AnalysisResultSchema schema = new AnalysisResultSchema(schemaName, Properties.Resources.DaylightingResultsAVFDescription);
            schema.SetUnits(units, multipliers);

            IList<int> registeredResults = sfm.GetRegisteredResults();

            int index = -1; // Not found index
            foreach (int i in registeredResults)
            {
                AnalysisResultSchema resultSchema = sfm.GetResultSchema(i);
                if (resultSchema.Name == schemaName)
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                index = sfm.RegisterResult(schema);
            }

            return index;
        }

        private static int GetIlluminanceResultsSchemaIndex(SpatialFieldManager sfm, Level level)
        {
            IList<string> units = new List<string>();
            units.Add("LUX");
            units.Add("fc");

            IList<double> multipliers = new List<double>();
            multipliers.Add(1.0);
            multipliers.Add(ResultsDataUtil.LuxConversion);

            string schemaName = string.Format("{0}-{1}_{2}", Properties.Resources.DaylightingResultsAVF,
                                                               level.Name,
                                                               level.Elevation.ToString("F2"));
            AnalysisResultSchema schema = new AnalysisResultSchema(schemaName, Properties.Resources.DaylightingResultsAVFDescription);
            schema.SetUnits(units, multipliers);

            IList<int> registeredResults = sfm.GetRegisteredResults();

            int index = -1; // Not found index
            foreach (int i in registeredResults)
            {
                AnalysisResultSchema resultSchema = sfm.GetResultSchema(i);
                if (resultSchema.Name == schemaName)
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                index = sfm.RegisterResult(schema);
            }

            return index;
        }

        private static int GetHourResultsSchemaIndex(SpatialFieldManager sfm, Level level)
        {
            IList<string> units = new List<string>();
            units.Add("Hours");

            IList<double> multipliers = new List<double>();
            multipliers.Add(1.0);

            string schemaName = string.Format("{0}-{1}_{2}", Properties.Resources.SolarAccessResultsAVF,
                                                               level.Name,
                                                               level.Elevation.ToString("F2"));
            AnalysisResultSchema schema = new AnalysisResultSchema(schemaName, Properties.Resources.SolarAccessResultsAVFDescription);
            schema.SetUnits(units, multipliers);

            IList<int> registeredResults = sfm.GetRegisteredResults();

            int index = -1; // Not found index
            foreach (int i in registeredResults)
            {
                AnalysisResultSchema resultSchema = sfm.GetResultSchema(i);
                if (resultSchema.Name == schemaName)
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                index = sfm.RegisterResult(schema);
            }

            return index;
        }

        /// <summary>
        /// Routes each listed analysis type to GetAVFResultsSchemaIndex; any other type gets -1 and
        /// no schema is registered.
        /// </summary>
        private static int GetResultsSchemaIndex(View view, SpatialFieldManager sfm, Level level, AnalysisType analysisType)
        {
            int resultsSchemaIndex = -1;

            switch (analysisType)
            {
                case AnalysisType.Custom:
                case AnalysisType.DaylightFactor:
                case AnalysisType.LEED2009:
                case AnalysisType.LEEDv40:
                case AnalysisType.SolarAccess:
                case AnalysisType.sDA:
                case AnalysisType.sDAinsight:
                    resultsSchemaIndex = GetAVFResultsSchemaIndex(view, sfm, analysisType, level);
                    break;
                default:
                    break;
            }
            return resultsSchemaIndex;
        }

        /// <summary>
        /// Creates every named display style inside one CreateAnalysisDisplayStyles transaction.
        /// Each creator first looks for a style of the same name and returns it unchanged if found.
        /// Running this again therefore adds only missing styles and does not refresh existing
        /// colours. It must run before SetAnalysisDisplayStyle can find a style to assign, and an
        /// exception leaves the transaction uncommitted so disposing it rolls back every style made
        /// in this call.
        /// </summary>
        public static void CreateAnalysisDisplayStyles(Autodesk.Revit.DB.Document revitDocument)
        {
            using (Transaction t = new Transaction(revitDocument))
            {
                t.Start(Properties.Resources.CreateAnalysisDisplayStyles);
                CreateLEED2009ResultsStyles(revitDocument);
                CreateLEEDv40o2ResultsStyles(revitDocument);
                CreateLEED2009IDLResultsStyles(revitDocument);
                CreateEcotect100Style(revitDocument);
                CreateRadiance100Style(revitDocument);
                CreateRendering100Style(revitDocument);
                CreateDefaultLightingStyle(revitDocument);
                CreateSolarAccess3DLightingStyle(revitDocument);
                CreateSolarAccessPlanLightingStyle(revitDocument);
                CreateLEEDv40o1ResultsStyles(revitDocument);
                CreateSDAPFResultsStyle(revitDocument);
                CreateSDAASEDetailStyle(revitDocument);
                CreateSDAASEValidationStyle(revitDocument);
                CreateASESAValidationStyle(revitDocument);
                CreateDaylightFactorResultsStyles(revitDocument);
                t.Commit();
            }
        }

        /// <summary>
        /// Assigns a view its display style by name. A view that already has a style keeps it
        /// unless its name marks another analysis, and a view with none gets the default for the
        /// analysis type. If the chosen name is not in the document, such as before
        /// CreateAnalysisDisplayStyles has run, the view's style is left as is.
        /// </summary>
        private static void SetAnalysisDisplayStyle(Autodesk.Revit.DB.Document revitDocument, View view, AnalysisType analysisType)
        {
            AnalysisDisplayStyle displayStyle = null;
            string displayStyleName = Properties.Resources.LightingAnalysisDefaultStyle;
            if (view.AnalysisDisplayStyleId != ElementId.InvalidElementId)
            {
                displayStyleName = GetDisplayStyleIfAnalysisTypeChanged(revitDocument, view, analysisType);
            }
            else
            {

                // sDA runs in 3D views default to the LEEDv40o1 style, the same style
                // UpdateSDAASEStyles recolours. Solar access and sDA each pick separate styles for
                // 3D and plan views.
                switch (analysisType)
                {
                    case AnalysisType.LEED2009:
                        displayStyleName = Properties.Resources.LEED2009AnalysisStyleAVF;
                        break;
                    case AnalysisType.LEEDv40:
                        displayStyleName = Properties.Resources.LEEDv40o2AnalysisStyleAVF;
                        break;
                    case AnalysisType.Custom:
                        displayStyleName = Properties.Resources.LightingAnalysisDefaultStyle;
                        break;
                    case AnalysisType.DaylightFactor:
                        displayStyleName = Properties.Resources.DaylightFactorAnalysisStyleAVF;
                        break;
                    case AnalysisType.SolarAccess:
                        if (view is View3D) displayStyleName = Properties.Resources.SolarAccessDefaultStyle3D;
                        else displayStyleName = Properties.Resources.SolarAccessDefaultStylePlan;
                        break;
                    case AnalysisType.sDA:
                    case AnalysisType.sDAinsight:
                        if (view is View3D) displayStyleName = Properties.Resources.LEEDv40o1AnalysisStyleAVF;
                        else displayStyleName = Properties.Resources.SDAPFDefaultStyle;
                        break;
                    default:
                        break;
                }
            }

            displayStyle = GetAnalysisDisplayStyle(revitDocument, displayStyleName);

            if (displayStyle != null)
            {
                view.AnalysisDisplayStyleId = displayStyle.Id;
            }
        }

        /// <summary>
        /// Returns the view's current style name unless that name marks it as belonging to another
        /// analysis type, in which case it returns a replacement for the new type. Replacements
        /// keep the point variant of the old style: names containing Anno map to the PtsAnno style,
        /// names containing Pts to the Pts style, and all others to the surface style. Every check
        /// is a case-sensitive substring test on the style name.
        /// </summary>
        private static string GetDisplayStyleIfAnalysisTypeChanged(Document revitDocument, View view, AnalysisType analysisType)
        {
            string displayStyleName = string.Empty;

            if (view.AnalysisDisplayStyleId != ElementId.InvalidElementId)
            {
                AnalysisDisplayStyle style = revitDocument.GetElement(view.AnalysisDisplayStyleId) as AnalysisDisplayStyle;
                displayStyleName = style.Name;

                switch (analysisType)
                {
                    case AnalysisType.Custom:
                        // For Custom runs, a style whose name carries any of the listed analysis
                        // markers is replaced by the LEED2009 IDL style.
                        if (style.Name.Contains("Solar Access") || style.Name.Contains("Solar Analysis") ||
                            style.Name.Contains("EQc7 opt1") || style.Name.Contains("SDA/ASE") ||
                            style.Name.Contains("Pass or Fail") || style.Name.Contains("LEED") ||
                            style.Name.Contains("Daylight Factor"))
                        {
                            if (view is Autodesk.Revit.DB.View3D)
                                displayStyleName = Properties.Resources.LEED2009AnalysisIDLStyleAVF;
                            else
                                displayStyleName = Properties.Resources.LEED2009AnalysisIDLStyleAVF;
                        }
                        break;
                    case AnalysisType.LEED2009:
                        // LEED2009 keeps only names that contain 2009 and contain neither IDL nor
                        // Daylight Factor. Example: a style whose name contains Daylight Factor
                        // and Pts becomes the LEED2009 Pts style.
                        if (!style.Name.Contains("2009") || style.Name.Contains("IDL") ||
                                style.Name.Contains("Daylight Factor"))
                        {
                            if (style.Name.Contains("Anno"))
                                displayStyleName = Properties.Resources.LEED2009AnalysisStyleAVFPtsAnno;
                            else if (style.Name.Contains("Pts"))
                                displayStyleName = Properties.Resources.LEED2009AnalysisStyleAVFPts;
                            else
                                displayStyleName = Properties.Resources.LEED2009AnalysisStyleAVF;
                        }
                        break;
                    case AnalysisType.LEEDv40:
                        // LEEDv40 keeps only names containing EQc7 opt2; any other name containing
                        // Anno becomes the LEEDv40o2 PtsAnno style.
                        if (!style.Name.Contains("EQc7 opt2"))
                        {
                            if (style.Name.Contains("Anno"))
                                displayStyleName = Properties.Resources.LEEDv40o2AnalysisStyleAVFPtsAnno;
                            else if (style.Name.Contains("Pts"))
                                displayStyleName = Properties.Resources.LEEDv40o2AnalysisStyleAVFPts;
                            else
                                displayStyleName = Properties.Resources.LEEDv40o2AnalysisStyleAVF;
                        }
                        break;
                    case AnalysisType.DaylightFactor:
                        // Daylight Factor keeps names containing either Daylight Factor or DF.
                        if (!style.Name.Contains("Daylight Factor") && !style.Name.Contains("DF"))
                        {
                            if (style.Name.Contains("Anno"))
                                displayStyleName = Properties.Resources.DaylightFactorAnalysisStyleAVFPtsAnno;
                            else if (style.Name.Contains("Pts"))
                                displayStyleName = Properties.Resources.DaylightFactorAnalysisStyleAVFPts;
                            else
                                displayStyleName = Properties.Resources.DaylightFactorAnalysisStyleAVF;
                        }
                        break;
                    case AnalysisType.SolarAccess:
                        // Solar access keeps any name containing Solar Access. Otherwise 3D and
                        // plan views get their own defaults, which have no point variants.
                        if (!style.Name.Contains("Solar Access"))
                        {
                            if (view is View3D) displayStyleName = Properties.Resources.SolarAccessDefaultStyle3D;
                            else displayStyleName = Properties.Resources.SolarAccessDefaultStylePlan;
                        }
                        break;
                    case AnalysisType.sDA:
                    case AnalysisType.sDAinsight:
                        // sDA keeps names containing SDA or EQc7 opt1. Otherwise 3D views get the
                        // LEEDv40o1 style in the matching variant. Plan views get the pass/fail
                        // style unless the name already contains Pass or Fail, in which case the
                        // name is kept.
                        if (!style.Name.Contains("SDA") && !style.Name.Contains("EQc7 opt1"))
                        {
                            if (view is View3D)
                            {
                                if (style.Name.Contains("Anno"))
                                    displayStyleName = Properties.Resources.LEEDv40o1AnalysisStyleAVFPtsAnno;
                                else if (style.Name.Contains("Pts"))
                                    displayStyleName = Properties.Resources.LEEDv40o1AnalysisStyleAVFPts;
                                else
                                    displayStyleName = Properties.Resources.LEEDv40o1AnalysisStyleAVF;
                            }
                            else if (!style.Name.Contains("Pass or Fail"))
                                displayStyleName = Properties.Resources.SDAPFDefaultStyle;
                        }
                        break;
                    default:
                        break;
                }
            }
            return displayStyleName;
        }

        /// <summary>
        /// Recolours the sDA/ASE detail style and the LEEDv40o1 style so their stops move to the
        /// given sDA percentage and ASE hours. It then sets updateThreshold so ResetSDAASEStyles
        /// knows the defaults need restoring. Each style update runs in its own ModelUtil change,
        /// and a style missing from the document is skipped.
        /// </summary>
        public static void UpdateSDAASEStyles(Autodesk.Revit.DB.Document revitDocument, double sdaPct, double aseHrs)
        {
            List<Color> colors = GetSDAASEDetColors();
            List<double> values = GetSDAASEDetValues(sdaPct, aseHrs);
            UpdateAnalysisDisplaySurfaceStyleColorsValues(revitDocument, Properties.Resources.SDAASEDetailStyle, true, colors, values, true);

            colors = GetSDAASEColors2();
            values = GetSDAASEValues2(sdaPct, aseHrs);
            UpdateAnalysisDisplaySurfaceStyleColorsValues(revitDocument, Properties.Resources.LEEDv40o1AnalysisStyleAVF, true, colors, values, true);

            updateThreshold = true;
        }
        /// <summary>
        /// Restores the fixed default stops on both styles, but only after UpdateSDAASEStyles has
        /// changed them; the flag is cleared either way.
        /// </summary>
        public static void ResetSDAASEStyles(Autodesk.Revit.DB.Document revitDocument)
        {
            if (updateThreshold == true)
            {
                List<Color> colors = GetSDAASEDetColors();
                List<double> values = GetSDAASEDetValues();
                UpdateAnalysisDisplaySurfaceStyleColorsValues(revitDocument, Properties.Resources.SDAASEDetailStyle, true, colors, values, true);

                colors = GetSDAASEColors2();
                values = GetSDAASEValues2();
                UpdateAnalysisDisplaySurfaceStyleColorsValues(revitDocument, Properties.Resources.LEEDv40o1AnalysisStyleAVF, true, colors, values, true);

            }
            updateThreshold = false;
        }

        /// <summary>
        /// Replaces the colour and legend settings of the first display style with the given name,
        /// in its own UpdateAVFThresholds change, and returns that style or null. Nothing changes
        /// when there are fewer colours than values or when no style has the name. ranges picks
        /// solid colour ranges or a gradient, as in GetDisplayColorSettings.
        /// </summary>
        private static AnalysisDisplayStyle UpdateAnalysisDisplaySurfaceStyleColorsValues(Document revitDocument,
            string name, bool ranges, List<Color> colors, List<double> values, bool showLegend = true)
        {
            AnalysisDisplayStyle ads = null;
            Transaction tr = ModelUtil.StartModify(revitDocument, "UpdateAVFThresholds");
            try
            {
                if (colors.Count >= values.Count)
                {
                    AnalysisDisplayColorSettings displayColorSettings = GetDisplayColorSettings(ranges, colors, values);
                    AnalysisDisplayLegendSettings legendSettings = GetLegendSettingsNEW(revitDocument, showLegend);

                    FilteredElementCollector collector = new FilteredElementCollector(revitDocument);
                    var elements = collector.OfClass(typeof(AnalysisDisplayStyle)).ToElements()
                        .Where(element => element.Name == name);
                    if (elements.Any())
                    {
                        ads = elements.Cast<AnalysisDisplayStyle>().ElementAt(0);
                        if (colors.Count >= values.Count)
                        {
                            ads.SetColorSettings(displayColorSettings);
                            ads.SetLegendSettings(legendSettings);
                        }
                        ads = elements.Cast<AnalysisDisplayStyle>().ElementAt(0);
                    }
                }
                ModelUtil.EndModify(revitDocument, tr, false);
            }
            catch
            {
                ModelUtil.EndModify(revitDocument, tr, true);
            }
            return ads;
        }

        private static AnalysisDisplayStyle UpdateAnalysisDisplayPointStyleColorsValues(Document revitDocument,
            string name, bool ranges, List<Color> colors, List<double> values, bool showLegend = false)
        {
            AnalysisDisplayStyle ads = null;
            if (colors.Count >= values.Count)
            {
                AnalysisDisplayColorSettings displayColorSettings = GetDisplayColorSettings(ranges, colors, values);
                AnalysisDisplayLegendSettings legendSettings = GetLegendSettingsNEW(revitDocument, showLegend);

                FilteredElementCollector collector = new FilteredElementCollector(revitDocument);
                var elements = collector.OfClass(typeof(AnalysisDisplayStyle)).ToElements()
                    .Where(element => element.Name == name);
                if (elements.Any())
                {
                    ads = elements.Cast<AnalysisDisplayStyle>().ElementAt(0);

                    if (updateThreshold)
                    {
                        ads.SetColorSettings(displayColorSettings);
                        ads.SetLegendSettings(legendSettings);
                    }
                }
            }
            return ads;
        }

        /// <summary>
        /// These 29 colours for the detail style are kept in the same order as the stops from both
        /// GetSDAASEDetValues overloads, which also return 29 values each.
        /// </summary>
        private static List<Color> GetSDAASEDetColors()
        {
            return new List<Color> { sdadet000, sdadet010, sdadet205, sdadet274, sdadet342, sdadet411, sdadet479, sdadet548, sdadet616,
                sdadet684, sdadet685, sdadet959, sdadet123, sdadet157, sdadet178, sdadet199, sdadet020, sdadet025, sdadet030, sdadet035, sdadet040,
                sdadet045, sdadet049, sdadet050, sdadet060, sdadet070, sdadet080, sdadet090, sdadet100 };
        }

        /// <summary>
        /// The default detail stops fall into four bands: ten stops up to 6.84, six from 6.85 to
        /// 19.99, seven from 20 to 49.99, and six from 50 to 100.
        /// </summary>
        private static List<double> GetSDAASEDetValues()
        {
            return new List<double> { 0.0, 0.01, 2.05, 2.74, 3.42, 4.11, 4.79, 5.48, 6.16, 6.84, 6.85, 9.59, 12.33, 15.07, 17.81, 19.99, 20, 25, 30, 35, 40,
                45, 49.99, 50, 60, 70, 80, 90, 100 };
        }

        /// <summary>
        /// Builds the 29 detail stops around custom thresholds, in the same four bands as the
        /// defaults. The bands are nine even steps up to just below the ASE percentage, five steps
        /// from it to 19.99, six steps from 20 to just below the sDA percentage, and five steps
        /// from it to 100.
        /// </summary>
        private static List<double> GetSDAASEDetValues(double sdaPct, double aseHrs)
        {
            // ASE hours become a percentage of 3650, and above 700 hours the ASE stop is fixed at
            // 6.85. Example: 250 hours gives about 6.849, so the stops on either side of the ASE
            // boundary are about 6.839 and 6.849.
            double aseHrsPct = aseHrs / 3650 * 100;
            aseHrsPct = aseHrs > 700 ? 6.85 : aseHrsPct;
            // An sDA value below 20 is raised to 20 so the sDA band never starts below the 20
            // stop. Example: an sdaPct of 50 gives upper stops of 20, about 25, 30, 35, 40 and 45,
            // then 49.99, 50, 60, 70, 80, 90 and 100, nearly the same as the defaults.
            sdaPct = sdaPct < 20 ? 20 : sdaPct;

            return new List<double> { 0.0, (aseHrsPct - 0.01) / 9 * 1, (aseHrsPct - 0.01) / 9 * 2, (aseHrsPct - 0.01) / 9 * 3, (aseHrsPct - 0.01) / 9 * 4, (aseHrsPct - 0.01) / 9 * 5, (aseHrsPct - 0.01) / 9 * 6,
                (aseHrsPct - 0.01) / 9 * 7, (aseHrsPct - 0.01) / 9 * 8, aseHrsPct - 0.01, aseHrsPct, aseHrsPct + (19.99 - aseHrsPct) / 5 * 1, aseHrsPct + (19.99 - aseHrsPct) / 5 * 2, aseHrsPct + (19.99 - aseHrsPct)/5 * 3, aseHrsPct + (19.99 - aseHrsPct)/5 * 4, 19.99,
                20, 20 + (sdaPct - 0.01 - 20) / 6 * 1, 20 + (sdaPct - 0.01 - 20) / 6 * 2, 20 + (sdaPct - 0.01 - 20) / 6 * 3, 20 + (sdaPct - 0.01 - 20) / 6 * 4,  20 + (sdaPct - 0.01 - 20) / 6 * 5, sdaPct - 0.01, sdaPct, sdaPct + (100 - sdaPct) / 5 * 1, sdaPct + (100 - sdaPct) / 5 * 2,
                        sdaPct + (100 - sdaPct) / 5 * 3, sdaPct + (100 - sdaPct) / 5 * 4, 100 };
        }

        private static List<Color> GetSDAASEValColors()
        {
            return new List<Color> { sdav000, sdav050, sdav100, sdav150, sdav200, sdav250, sdav299, pssv300, pssv400, pssv500, pssv600, pssv700, pssv800, pssv900, pssv999,
                asev1k0, asev1k2, asev1k4, asev1k6, asev1k8, asev2k0 };
        }

        /// <summary>
        /// The stops run from 0 to 2000 in three groups whose colour families change at 300 and
        /// 1000. 299.99 and 999.99 end each lower group just below the next group's first stop.
        /// </summary>
        private static List<double> GetSDAASEValValues()
        {
            return new List<double> { 0.00, 50.00, 100.00, 150.00, 200.00, 250.00, 299.99, 300, 400, 500, 600, 700, 800, 900, 999.99,
                1000, 1200, 1400, 1600, 1800, 2000};
        }

        private static List<Color> GetASESAValColors()
        {
            return new List<Color> { asevsmn, asev001, asev002, asev003, asev004, asev005, asev006, asev007, asev008, asev009, asev010, asev011, asev012, asev013,
                asev014, asev015, asev016, asev017, asev018, asev019, asev020, asevsmx };
        }

        /// <summary>
        /// There is one stop per whole number from 0 to 21, 22 in all, one for each colour of
        /// GetASESAValColors.
        /// </summary>
        private static List<double> GetASESAValValues()
        {
            return new List<double> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21 };
        }

        /// <summary>
        /// These eleven colours pair with the eleven LEED2009 stops, from 106 up to 5382.
        /// </summary>
        private static List<Color> Get2009BlueGreenColors()
        {
            return new List<Color> { ltRed, dkBlue, medBlue, blue3, blue4, cyan, cyan2, ltGreen, green3, brightGreen, yellow };
        }

        private static List<Color> GetDaylightFactorColors()
        {
            return new List<Color> { df00, df01, df02, df03, df04, df05, df06, df07, df08, df09, df10, df12, df14, df16, df18, df20 };
        }

        /// <summary>
        /// These twelve colours pair with the twelve LEEDv40o2 stops from 299 to 3001; the list is
        /// the 2009 list with yellowGreen added.
        /// </summary>
        private static List<Color> Getv4BlueGreenColors()
        {
            return new List<Color> { ltRed, dkBlue, medBlue, blue3, blue4, cyan, cyan2, ltGreen, green3, yellowGreen, brightGreen, yellow };
        }

        /// <summary>
        /// These eleven colours pair with the eleven Ecotect stops from 0 to 1076.
        /// </summary>
        private static List<Color> GetEcotectColors()
        {
            return new List<Color> { blue, dkBlue2, purple, violet, dkRed, red, brightRed, redOrange, medOrange, paleOrange, yellow };
        }

        /// <summary>
        /// These fifteen colours pair with the fifteen IDL stops. black covers both 0 and 106,
        /// idlStyle11 covers both 3229 and 5381, and red covers 5382.
        /// </summary>
        private static List<Color> GetLEED2009IDLStyleColors()
        {
            return new List<Color> { black, black, idlStyle1, idlStyle2, idlStyle3, idlStyle4, idlStyle5, idlStyle6, idlStyle7, idlStyle8, idlStyle9, idlStyle10, idlStyle11, idlStyle11, red };
        }

        /// <summary>
        /// These four colours pair with the stops 0, 363, 726 and 1076.
        /// </summary>
        private static List<Color> GetRenderingStyleColors()
        {
            return new List<Color> { blue, green, red, yellow };
        }

        /// <summary>
        /// These six colours pair with the stops 0, 161, 430, 700, 861 and 1076.
        /// </summary>
        private static List<Color> GetRadianceStyleColors()
        {
            return new List<Color> { blue, medBlue2, green, ltGreen2, medOrange2, red };
        }

        /// <summary>
        /// There are five colours but only two stops, 106 and 107. GetDisplayColorSettings pairs
        /// ltRed and dkBlue with those stops, adds cyan and brightGreen as entries with no value,
        /// and uses yellow only as the maximum colour.
        /// </summary>
        private static List<Color> GetDefaultColors()
        {
            return new List<Color> { ltRed, dkBlue, cyan, brightGreen, yellow };
        }

        /// <summary>
        /// These eight colours go with the seven solar access stops from 0 to 6. solmin covers both
        /// 0 and 1, and the eighth colour is used only as the style's maximum.
        /// </summary>
        private static List<Color> GetSolarAccessColors3D()
        {
            return new List<Color> { solmin, solmin, darkOlive, olive, lightOlive, greenYellow, darkYellow, lightYellow };
        }

        /// <summary>
        /// The plan palette has the same shape as the 3D one: solmin twice, then six colours for
        /// stops 2 to 6, with the last colour used only as the maximum.
        /// </summary>
        private static List<Color> GetSolarAccessColorsPlan()
        {
            return new List<Color> { solmin, solmin, red170, red200, olive, lightOlive, greenYellow, darkYellow };
        }

        private static List<double> GetSolarAccessValues()
        {
            return new List<double> { 0, 1, 2, 3, 4, 5, 6 };
        }

        private static List<Color> GetSDAColors()
        {
            return new List<Color> { sdamin, sda0049, sda0050, sdamax };
        }

        private static List<double> GetSDAValues()
        {
            return new List<double> { 0.0, 49.0, 50.0, 100.0 };
        }

        private static List<Color> GetASEColors()
        {
            return new List<Color> { asemin, ase0249, ase0250, ase0500, asemax };
        }

        private static List<double> GetASEValues()
        {
            return new List<double> { 0.0, 6.84, 6.85, 13.7, 100.0 };
        }

        private static List<Color> GetSDAPFColors()
        {
            return new List<Color> { aseFail, sdaFail, sdaPass };
        }

        /// <summary>
        /// Stops -1, 0 and 1 are the three pass/fail values produced for plan views. The style is
        /// created with ranges false, so it is drawn as a gradient between them.
        /// </summary>
        private static List<double> GetSDAPFValues()
        {
            return new List<double> { -1.0, 0.0, 1.0 };
        }

        private static List<Color> GetSDAASEColors()
        {
            return new List<Color> { sdaasemin, sdaase249, sdaase250, sdaase729, sdaase020, sdaase049, sdaase050, sdaase100 };
        }

        private static List<double> GetSDAASEValues()
        {
            return new List<double> { 0.00, 6.84, 6.85, 19.99, 20.00, 49.99, 50.00, 100.00 };
        }

        private static List<Color> GetSDAASEColors2()
        {
            return new List<Color> { sdaasemin, sdaase125, sdaase249, sdaase250, sdaase500, sdaase729, sdaase020too, sdaase030, sdaase040, sdaase049, sdaase050too, sdaase060, sdaase070, sdaase080, sdaase090, sdaase100too };
        }

        /// <summary>
        /// These sixteen default LEEDv40o1 stops are used when CreateLEEDv40o1ResultsStyles builds
        /// the styles and again when ResetSDAASEStyles restores them.
        /// </summary>
        private static List<double> GetSDAASEValues2()
        {
            return new List<double> { 0.00, 3.42, 6.84, 6.85, 13.70, 19.99, 20.01, 30.0, 40.0, 49.99, 50.00, 60.00, 70.00, 80.00, 90.00, 100.00 };
        }

        /// <summary>
        /// Builds sixteen stops around custom thresholds, in this order: three up to just below the
        /// ASE percentage, three from it to 19.99, then 20.0. After that come two intermediate
        /// stops, the stops just below and at the sDA percentage, and four steps to 100. ASE hours
        /// use the same 3650 conversion and 700-hour cap as the detail stops.
        /// </summary>
        private static List<double> GetSDAASEValues2(double sdaPct, double aseHrs)
        {
            double aseHrsPct = aseHrs / 3650 * 100;
            aseHrsPct = aseHrs > 700 ? 6.85 : aseHrsPct;
            // Here sDA is raised to at least 25. Example: 250 hours and an sdaPct of 50 give about
            // 0, 3.42, 6.84, 6.85, 13.42, 19.99, 20.0, 30.01 and 40.0, then 49.99, 50, and 60
            // through 100.
            sdaPct = sdaPct < 25 ? 25 : sdaPct;

            return new List<double> { 0.0, (aseHrsPct - 0.01) / 2, aseHrsPct - 0.01, aseHrsPct, aseHrsPct + (19.99 - aseHrsPct)/2, 19.99, 20.0, 20.01 + (sdaPct - 0.01 - 20)/3 * 1, 20.01 +(sdaPct - 0.01 - 20) / 3 * 2, sdaPct - 0.01, sdaPct, sdaPct + (100 - sdaPct) / 5 * 1, sdaPct + (100 - sdaPct) / 5 * 2,
                        sdaPct + (100 - sdaPct) / 5 * 3, sdaPct + (100 - sdaPct) / 5 * 4, 100 };
        }

        /// <summary>
        /// The pairs 106/107 and 5381/5382 put a sharp colour change near each end of the LEED2009
        /// scale.
        /// </summary>
        private static List<double> GetLEED2009Values()
        {
            return new List<double> { 106, 107, 250, 500, 750, 1000, 2000, 3000, 4000, 5381, 5382 };
        }

        private static List<double> GetDaylightFactorValues()
        {
            return new List<double> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 12, 14, 16, 18, 20 };
        }

        /// <summary>
        /// The pairs 299/300 and 3000/3001 put a sharp colour change near each end of the LEEDv40o2
        /// scale.
        /// </summary>
        private static List<double> GetLEEDv40o2Values()
        {
            return new List<double> { 299, 300, 400, 500, 600, 700, 800, 900, 1000, 2000, 3000, 3001 };
        }

        private static List<double> GetLEED2009IDLStyleValues()
        {
            return new List<double> { 0, 106, 107, 323, 646, 969, 1291, 1614, 1937, 2260, 2583, 2906, 3229, 5381, 5382 };
        }

        private static List<double> GetEcotect100Values()
        {
            return new List<double> { 0, 108, 216, 324, 432, 540, 648, 756, 864, 972, 1076 };
        }

        private static List<double> GetRadiance100Values()
        {
            return new List<double> { 0, 161, 430, 700, 861, 1076 };
        }

        private static List<double> GetRendering100Values()
        {
            return new List<double> { 0, 363, 726, 1076 };
        }

        private static List<double> GetDefaultValues()
        {
            return new List<double> { 106, 107 };
        }

        /// <summary>
        /// Creates three styles that share the 2009 colours and stops. The surface style uses solid
        /// ranges and contour lines. The Pts marker style uses small text with no labels, and the
        /// PtsAnno marker style shows labels in large text.
        /// </summary>
        private static void CreateLEED2009ResultsStyles(Autodesk.Revit.DB.Document revitDocument)
        {
            List<Color> colors = Get2009BlueGreenColors();
            List<double> values = GetLEED2009Values();
            CreateAnalysisDisplayColoredSurfaceStyle(revitDocument, Properties.Resources.LEED2009AnalysisStyleAVF, true, true, colors, values);
            CreateAnalysisDisplayMarkersTextStyle(revitDocument, Properties.Resources.LEED2009AnalysisStyleAVFPts, true, false, true, colors, values);
            CreateAnalysisDisplayMarkersTextStyle(revitDocument, Properties.Resources.LEED2009AnalysisStyleAVFPtsAnno, true, true, false, colors, values);
        }

        /// <summary>
        /// Builds the same three-style set as the LEED2009 styles, with the Daylight Factor colours
        /// and stops. These are the names GetDisplayStyleIfAnalysisTypeChanged switches between for
        /// Daylight Factor runs.
        /// </summary>
        private static void CreateDaylightFactorResultsStyles(Autodesk.Revit.DB.Document revitDocument)
        {
            List<Color> colors = GetDaylightFactorColors();
            List<double> values = GetDaylightFactorValues();
            CreateAnalysisDisplayColoredSurfaceStyle(revitDocument, Properties.Resources.DaylightFactorAnalysisStyleAVF, true, true, colors, values);
            CreateAnalysisDisplayMarkersTextStyle(revitDocument, Properties.Resources.DaylightFactorAnalysisStyleAVFPts, true, false, true, colors, values);
            CreateAnalysisDisplayMarkersTextStyle(revitDocument, Properties.Resources.DaylightFactorAnalysisStyleAVFPtsAnno, true, true, false, colors, values);
        }

        /// <summary>
        /// Builds the same three-style set for LEEDv40o2; the surface style is the default that
        /// SetAnalysisDisplayStyle gives LEEDv40 runs.
        /// </summary>
        private static void CreateLEEDv40o2ResultsStyles(Autodesk.Revit.DB.Document revitDocument)
        {
            List<Color> colors = Getv4BlueGreenColors();
            List<double> values = GetLEEDv40o2Values();
            CreateAnalysisDisplayColoredSurfaceStyle(revitDocument, Properties.Resources.LEEDv40o2AnalysisStyleAVF, true, true, colors, values);
            CreateAnalysisDisplayMarkersTextStyle(revitDocument, Properties.Resources.LEEDv40o2AnalysisStyleAVFPts, true, false, true, colors, values);
            CreateAnalysisDisplayMarkersTextStyle(revitDocument, Properties.Resources.LEEDv40o2AnalysisStyleAVFPtsAnno, true, true, false, colors, values);
        }

        private static void CreateLEED2009IDLResultsStyles(Autodesk.Revit.DB.Document revitDocument)
        {
            List<Color> colors = GetLEED2009IDLStyleColors();
            List<double> values = GetLEED2009IDLStyleValues();
            CreateAnalysisDisplayColoredSurfaceStyle(revitDocument, Properties.Resources.LEED2009AnalysisIDLStyleAVF, true, true, colors, values);
        }

        /// <summary>
        /// The Ecotect, Radiance and Rendering styles are gradients without contour lines.
        /// </summary>
        private static void CreateEcotect100Style(Autodesk.Revit.DB.Document revitDocument)
        {
            List<Color> colors = GetEcotectColors();
            List<double> values = GetEcotect100Values();
            CreateAnalysisDisplayColoredSurfaceStyle(revitDocument, Properties.Resources.EcotectStyle100fc, false, false, colors, values);
        }

        private static void CreateRadiance100Style(Autodesk.Revit.DB.Document revitDocument)
        {
            List<Color> colors = GetRadianceStyleColors();
            List<double> values = GetRadiance100Values();
            CreateAnalysisDisplayColoredSurfaceStyle(revitDocument, Properties.Resources.RadianceStyle100fc, false, false, colors, values);
        }

        private static void CreateRendering100Style(Autodesk.Revit.DB.Document revitDocument)
        {
            List<Color> colors = GetRenderingStyleColors();
            List<double> values = GetRendering100Values();
            CreateAnalysisDisplayColoredSurfaceStyle(revitDocument, Properties.Resources.RenderingStyle100fc, false, false, colors, values);
        }

        /// <summary>
        /// The default lighting style is the one given to Custom runs and the fallback name in
        /// SetAnalysisDisplayStyle. With five colours for two stops it relies on
        /// GetDisplayColorSettings accepting extra colours.
        /// </summary>
        private static void CreateDefaultLightingStyle(Autodesk.Revit.DB.Document revitDocument)
        {
            List<Color> colors = GetDefaultColors();
            List<double> values = GetDefaultValues();
            CreateAnalysisDisplayColoredSurfaceStyle(revitDocument, Properties.Resources.LightingAnalysisDefaultStyle, true, false, colors, values);
        }

        /// <summary>
        /// The two solar access styles share their stops but use different colours for 3D and plan
        /// views, and both use solid ranges without contour lines.
        /// </summary>
        private static void CreateSolarAccess3DLightingStyle(Autodesk.Revit.DB.Document revitDocument)
        {
            List<Color> colors = GetSolarAccessColors3D();
            List<double> values = GetSolarAccessValues();
            CreateAnalysisDisplayColoredSurfaceStyle(revitDocument, Properties.Resources.SolarAccessDefaultStyle3D, true, false, colors, values);
        }

        private static void CreateSolarAccessPlanLightingStyle(Autodesk.Revit.DB.Document revitDocument)
        {
            List<Color> colors = GetSolarAccessColorsPlan();
            List<double> values = GetSolarAccessValues();
            CreateAnalysisDisplayColoredSurfaceStyle(revitDocument, Properties.Resources.SolarAccessDefaultStylePlan, true, false, colors, values);
        }

        private static void CreateSDAResultsStyle(Autodesk.Revit.DB.Document revitDocument)
        {
            List<Color> colors = GetSDAColors();
            List<double> values = GetSDAValues();
            CreateAnalysisDisplayColoredSurfaceStyle(revitDocument, Properties.Resources.SDADefaultStyle, false, false, colors, values);
        }

        private static void CreateASEResultsStyle(Autodesk.Revit.DB.Document revitDocument)
        {
            List<Color> colors = GetASEColors();
            List<double> values = GetASEValues();
            CreateAnalysisDisplayColoredSurfaceStyle(revitDocument, Properties.Resources.ASEDefaultStyle, true, false, colors, values);
        }

        /// <summary>
        /// The pass/fail style is the plan-view default for sDA runs in SetAnalysisDisplayStyle.
        /// </summary>
        private static void CreateSDAPFResultsStyle(Autodesk.Revit.DB.Document revitDocument)
        {
            List<Color> colors = GetSDAPFColors();
            List<double> values = GetSDAPFValues();
            CreateAnalysisDisplayColoredSurfaceStyle(revitDocument, Properties.Resources.SDAPFDefaultStyle, false, false, colors, values);
        }

        /// <summary>
        /// The validation styles are gradients over fixed stops, and nothing in this class
        /// recolours them later.
        /// </summary>
        private static void CreateSDAASEValidationStyle(Autodesk.Revit.DB.Document revitDocument)
        {
            List<Color> colors = GetSDAASEValColors();
            List<double> values = GetSDAASEValValues();
            CreateAnalysisDisplayColoredSurfaceStyle(revitDocument, Properties.Resources.SDAASEValStyle, false, false, colors, values);
        }

        private static void CreateASESAValidationStyle(Autodesk.Revit.DB.Document revitDocument)
        {
            List<Color> colors = GetASESAValColors();
            List<double> values = GetASESAValValues();
            CreateAnalysisDisplayColoredSurfaceStyle(revitDocument, Properties.Resources.ASESAValStyle, false, false, colors, values);
        }

        /// <summary>
        /// The detail style starts with the default stops, which UpdateSDAASEStyles and
        /// ResetSDAASEStyles later rewrite by name.
        /// </summary>
        private static void CreateSDAASEDetailStyle(Autodesk.Revit.DB.Document revitDocument)
        {
            List<Color> colors = GetSDAASEDetColors();
            List<double> values = GetSDAASEDetValues();
            CreateAnalysisDisplayColoredSurfaceStyle(revitDocument, Properties.Resources.SDAASEDetailStyle, true, false, colors, values);
        }

        /// <summary>
        /// The LEEDv40o1 surface style and its two marker styles share the sixteen default stops.
        /// Only the surface style is recoloured by UpdateSDAASEStyles, so the Pts variants keep the
        /// default stops.
        /// </summary>
        private static void CreateLEEDv40o1ResultsStyles(Autodesk.Revit.DB.Document revitDocument)
        {
            List<Color> colors = GetSDAASEColors2();
            List<double> values = GetSDAASEValues2();
            CreateAnalysisDisplayColoredSurfaceStyle(revitDocument, Properties.Resources.LEEDv40o1AnalysisStyleAVF, true, true, colors, values);
            CreateAnalysisDisplayMarkersTextStyle(revitDocument, Properties.Resources.LEEDv40o1AnalysisStyleAVFPts, true, false, true, colors, values);
            CreateAnalysisDisplayMarkersTextStyle(revitDocument, Properties.Resources.LEEDv40o1AnalysisStyleAVFPtsAnno, true, true, false, colors, values);
        }

        /// <summary>
        /// Returns the first existing style with the given name unchanged, or creates one using
        /// solid-range or gradient colours, optional contour lines and the standard legend.
        /// Creation needs at least as many colours as stops; otherwise null is returned and no
        /// style exists under that name.
        /// </summary>
        private static AnalysisDisplayStyle CreateAnalysisDisplayColoredSurfaceStyle(Autodesk.Revit.DB.Document revitDocument,
            string name, bool ranges, bool showContours, List<Color> colors, List<double> values)
        {
            AnalysisDisplayStyle ads = null;
            var collector = new FilteredElementCollector(revitDocument);

            var elements = collector.OfClass(typeof(AnalysisDisplayStyle)).ToElements()
                .Where(element => element.Name == name);

            if (elements.Count() == 0)
            {
                if (colors.Count >= values.Count)
                {
                    AnalysisDisplayColoredSurfaceSettings colordSurfaceStyleSettings = new AnalysisDisplayColoredSurfaceSettings();
                    colordSurfaceStyleSettings.ShowContourLines = showContours;
                    AnalysisDisplayColorSettings displayColorSettings = GetDisplayColorSettings(ranges, colors, values);
                    AnalysisDisplayLegendSettings legendSettings = GetLegendSettingsNEW(revitDocument);

                    ads = AnalysisDisplayStyle.CreateAnalysisDisplayStyle(revitDocument,
                    name, colordSurfaceStyleSettings, displayColorSettings, legendSettings);
                }
            }
            else
            {
                ads = elements.Cast<AnalysisDisplayStyle>().ElementAt(0);
            }
            return ads;
        }

        /// <summary>
        /// Works like the surface version, but a marker style needs exactly as many colours as
        /// stops. It draws square markers with values rounded to 1 and either all text labels or
        /// none. smallText picks the smaller of two fixed text types, and the default text type is
        /// kept when no Arial type matches.
        /// </summary>
        private static AnalysisDisplayStyle CreateAnalysisDisplayMarkersTextStyle(
            Autodesk.Revit.DB.Document revitDocument, string name, bool ranges, bool showAll, bool smallText, List<Color> colors, List<double> values)
        {
            AnalysisDisplayStyle ads = null;
            var collector = new FilteredElementCollector(revitDocument);

            var elements = collector.OfClass(typeof(AnalysisDisplayStyle)).ToElements()
                .Where(element => element.Name == name);

            if (elements.Count() == 0)
            {
                if (colors.Count == values.Count)
                {
                    AnalysisDisplayMarkersAndTextSettings markersAndTextSettings = new AnalysisDisplayMarkersAndTextSettings();
                    markersAndTextSettings.MarkerType = AnalysisDisplayStyleMarkerType.Square;
                    markersAndTextSettings.MarkerSize = 0.005208333333333333;
                    markersAndTextSettings.Rounding = 1.00;
                    if (showAll)
                        markersAndTextSettings.TextLabelType = AnalysisDisplayStyleMarkerTextLabelType.ShowAll;
                    else
                        markersAndTextSettings.TextLabelType = AnalysisDisplayStyleMarkerTextLabelType.ShowNone;

                    ElementId textNoteType = GetTextNoteTypeOLD(revitDocument, !smallText);
                    if (textNoteType != ElementId.InvalidElementId)
                    {
                        markersAndTextSettings.TextTypeId = textNoteType;
                    }

                    AnalysisDisplayColorSettings displayColorSettings = GetDisplayColorSettings(ranges, colors, values);
                    AnalysisDisplayLegendSettings legendSettings = GetLegendSettingsNEW(revitDocument);

                    ads = AnalysisDisplayStyle.CreateAnalysisDisplayStyle(revitDocument,
                        name, markersAndTextSettings, displayColorSettings, legendSettings);
                }
            }
            else
            {
                ads = elements.Cast<AnalysisDisplayStyle>().ElementAt(0);
            }
            return ads;
        }
        /// <summary>
        /// ranges picks solid bands or a gradient. The first colour becomes the minimum and the
        /// last the maximum, and each stop is paired with the colour at its index. Surplus colours
        /// other than the last are added as entries with no value, and colors[i] is read for every
        /// stop, so callers check there are at least as many colours as stops. Example: five
        /// colours and two stops give two valued entries, two plain entries, and the last colour as
        /// the maximum.
        /// </summary>
        private static AnalysisDisplayColorSettings GetDisplayColorSettings(bool ranges, List<Color> colors, List<double> values)
        {
            AnalysisDisplayColorSettings adcs = new AnalysisDisplayColorSettings();

            if (ranges)
            {
                adcs.ColorSettingsType = AnalysisDisplayStyleColorSettingsType.SolidColorRanges;
            }
            else
            {
                adcs.ColorSettingsType = AnalysisDisplayStyleColorSettingsType.GradientColor;
            }

            adcs.MaxColor = colors[colors.Count - 1];
            adcs.MinColor = colors[0];

            IList<AnalysisDisplayColorEntry> analysisResultColorList = new List<AnalysisDisplayColorEntry>();
            AnalysisDisplayColorEntry colorEntry;
            for (int i = 0; i < values.Count; i++)
            {
                colorEntry = new AnalysisDisplayColorEntry(colors[i], values[i]);
                analysisResultColorList.Add(colorEntry);
            }
            if (colors.Count > values.Count)
            {
                for (int i = values.Count; i < colors.Count - 1; i++)
                {
                    colorEntry = new AnalysisDisplayColorEntry(colors[i]);
                    analysisResultColorList.Add(colorEntry);
                }
            }
            adcs.SetIntermediateColors(analysisResultColorList);

            return adcs;
        }

        /// <summary>
        /// Returns the first style whose name equals the given one exactly, or null.
        /// </summary>
        private static AnalysisDisplayStyle GetAnalysisDisplayStyle(Document revitDocument, string name)
        {
            AnalysisDisplayStyle ADS = null;

            FilteredElementCollector collector = new FilteredElementCollector(revitDocument);
            var elements = collector.OfClass(typeof(AnalysisDisplayStyle)).ToElements()
                .Where(element => element.Name == name);
            if (elements.Count() > 0)
            {
                ADS = elements.Cast<AnalysisDisplayStyle>().ElementAt(0);
            }

            return ADS;
        }

        private static AnalysisDisplayLegendSettings GetLegendSettingsOLD(Autodesk.Revit.DB.Document revitDocument, bool show = true)
        {
            AnalysisDisplayLegendSettings legendSettings = new AnalysisDisplayLegendSettings();
            legendSettings.Rounding = 1.00;
            legendSettings.ShowLegend = show;
            legendSettings.ShowUnits = true;
            legendSettings.ShowDataName = false;
            legendSettings.ShowDataDescription = false;
            legendSettings.ColorRangeHeight = 12;
            legendSettings.ColorRangeWidth = 2;
            ElementId elementId = GetTextNoteTypeOLD(revitDocument, 1.2);
            if (elementId != ElementId.InvalidElementId)
            {
                legendSettings.HeadingTextTypeId = elementId;
            }
            elementId = GetTextNoteTypeOLD(revitDocument, 0.8);
            if (elementId != ElementId.InvalidElementId)
            {
                legendSettings.TextTypeId = elementId;
            }
            return legendSettings;
        }

        private static ElementId GetTextNoteTypeOLD(Document revitDocument, double sizeInFeet)
        {
            ElementId elementId = ElementId.InvalidElementId;
            try
            {
                int scale = GetActiveViewScale(revitDocument);

                double sizeInPaper = sizeInFeet / scale;
                FilteredElementCollector collector = new FilteredElementCollector(revitDocument);
                IList<Element> textNoteTypes = collector.OfClass(typeof(TextNoteType)).ToElements();
                Dictionary<double, ElementId> textSizes = new Dictionary<double, ElementId>();
                foreach (TextNoteType textNoteType in textNoteTypes)
                {
                    Parameter param = textNoteType.get_Parameter(BuiltInParameter.TEXT_FONT);
                    if (param.AsString().Contains("Arial"))
                    {
                        param = textNoteType.get_Parameter(BuiltInParameter.TEXT_SIZE);
                        if (param != null)
                        {
                            textSizes[param.AsDouble()] = textNoteType.Id;
                        }
                    }
                }
                double closestTextSize = textSizes.Keys.OrderBy(s => Math.Abs(sizeInPaper - s)).First();
                elementId = textSizes[closestTextSize];
            }
            catch { }
            return elementId;
        }

        /// <summary>
        /// Looks for an Arial text type whose size is within 0.001 feet of one of two fixed
        /// targets, large or small. A different pair of targets is used when the size parameter is
        /// shown in millimetres. The first match wins, and with no match, or on any exception such
        /// as a type without a font parameter, InvalidElementId is returned.
        /// </summary>
        private static ElementId GetTextNoteTypeOLD(Document revitDocument, bool large)
        {
            ElementId elementId = ElementId.InvalidElementId;
            try
            {
                FilteredElementCollector collector = new FilteredElementCollector(revitDocument);
                IList<Element> textNoteTypes = collector.OfClass(typeof(TextNoteType)).ToElements();
                foreach (TextNoteType textNoteType in textNoteTypes)
                {
                    Parameter param = textNoteType.get_Parameter(BuiltInParameter.TEXT_FONT);
                    if (param.AsString().Contains("Arial"))
                    {
                        param = textNoteType.get_Parameter(BuiltInParameter.TEXT_SIZE);
                        if (param != null)
                        {
                            double sizeInFeet;
                            if (param.DisplayUnitType == DisplayUnitType.DUT_MILLIMETERS)
                            {
                                if (large)
                                    sizeInFeet = 0.0229659;
                                else
                                    sizeInFeet = 0.0114829400;
                            }
                            else
                            {
                                if (large)
                                    sizeInFeet = 0.25 / 12.0;
                                else
                                    sizeInFeet = 0.09375 / 12.0;
                            }
                            if (Math.Abs(param.AsDouble() - sizeInFeet) < 0.001)
                            {
                                elementId = textNoteType.Id;
                                break;
                            }
                        }
                    }
                }
            }
            catch { }
            return elementId;
        }
        /// <summary>
        /// Builds the legend settings used when styles are created or recoloured: values rounded to
        /// 1, units shown, data name and description hidden, and a fixed colour band size. Heading
        /// and body text types are picked from the Arial types by size, and the legend keeps its
        /// own defaults when none is found.
        /// </summary>
        private static AnalysisDisplayLegendSettings GetLegendSettingsNEW(Autodesk.Revit.DB.Document revitDocument, bool show = true)
        {
            AnalysisDisplayLegendSettings legendSettings = new AnalysisDisplayLegendSettings();
            legendSettings.Rounding = 1.00;
            legendSettings.ShowLegend = show;
            legendSettings.ShowUnits = true;
            legendSettings.ShowDataName = false;
            legendSettings.ShowDataDescription = false;
            legendSettings.ColorRangeHeight = 12;
            legendSettings.ColorRangeWidth = 2;
            // Heading and body sizes are divided by the active view scale. Example: at scale 48
            // the heading target is 1.2 / 48 = 0.025, and the body target is 0.8 / 48, about
            // 0.0167.
            ElementId elementId = GetTextNoteTypeNEW(revitDocument, 1.2);
            if (elementId != ElementId.InvalidElementId)
            {
                legendSettings.HeadingTextTypeId = elementId;
            }
            elementId = GetTextNoteTypeNEW(revitDocument, 0.8);
            if (elementId != ElementId.InvalidElementId)
            {
                legendSettings.TextTypeId = elementId;
            }
            return legendSettings;
        }

        /// <summary>
        /// Returns the Arial text type whose size is nearest to sizeInFeet divided by the active
        /// view scale. Sizes are dictionary keys, so when two types have the same size the later
        /// one is kept. With no Arial types First throws, and the catch returns InvalidElementId.
        /// </summary>
        private static ElementId GetTextNoteTypeNEW(Document revitDocument, double sizeInFeet)
        {
            ElementId elementId = ElementId.InvalidElementId;
            try
            {
                int scale = GetActiveViewScale(revitDocument);

                double sizeInPaper = sizeInFeet / scale;
                FilteredElementCollector collector = new FilteredElementCollector(revitDocument);
                IList<Element> textNoteTypes = collector.OfClass(typeof(TextNoteType)).ToElements();
                Dictionary<double, ElementId> textSizes = new Dictionary<double, ElementId>();
                foreach (TextNoteType textNoteType in textNoteTypes)
                {
                    Parameter param = textNoteType.get_Parameter(BuiltInParameter.TEXT_FONT);
                    if (param.AsString().Contains("Arial"))
                    {
                        param = textNoteType.get_Parameter(BuiltInParameter.TEXT_SIZE);
                        if (param != null)
                        {
                            textSizes[param.AsDouble()] = textNoteType.Id;
                        }
                    }
                }
                double closestTextSize = textSizes.Keys.OrderBy(s => Math.Abs(sizeInPaper - s)).First();
                elementId = textSizes[closestTextSize];
            }
            catch { }
            return elementId;
        }

        /// <summary>
        /// Returns the scale of the document's active view found through ModelUtil, or defaultscale
        /// when there is no active view. Legend and text sizes worked out while no view is active
        /// use 48.
        /// </summary>
        public static int GetActiveViewScale(Document doc, int defaultscale = 48)
        {
            int scale = defaultscale; // 1:4
            View activeView = ModelUtil.GetActiveView(doc, false);
            if (activeView != null)
            {
                scale = activeView.Scale;
            }
            return scale;
        }

        /// <summary>
        /// Returns the given view's scale, falling back to defaultscale when the view is null.
        /// </summary>
        public static int GetViewScale(Document doc, View view, int defaultscale = 48)
        {
            int scale = defaultscale; // 1:4
            if (view != null)
            {
                scale = view.Scale;
            }
            return scale;
        }
    }
}
