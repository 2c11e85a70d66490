/*
 * Reads, compares and copies Revit view settings for a room-results workflow: a view's phase, its
 * phase filter and the document's design options. It also tests whether an element shows in a view
 * and searches geometry for horizontal faces. GetOrCreatePlanViewsForLevels drives the main path:
 * inside one open transaction it finds or creates a named plan view for each level with results,
 * then passes each view through SetPhaseFilterForView, SetPhaseForView and SetDesignOptionsForView
 * with the 3D view as reference. The phase and phase-filter setters skip views that carry a view
 * template, make their writes between ModelUtil.StartModify and EndModify, and catch and log
 * exceptions. GetValidRoomPhase may show a dialog and throws when the user cancels it; the shared
 * state is a set of static names read from Resources, of which the default phase filter name
 * decides what counts as the default filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Phase = Autodesk.Revit.DB.Phase;

namespace ThresholdResults
{
    /// <summary>
    /// Holds only static members, so callers use it without an instance.
    /// </summary>
    public class ViewUtil
    {
        private static string defaultPhaseName = Resources.DefaultPhaseName;
        /// <summary>
        /// Exact name of the phase filter treated as the default. GetOrCreateDefaultPhaseFilter
        /// finds or creates a filter by this name, and the default checks require the view's filter
        /// to carry it, compared with CompareTo where zero means equal.
        /// </summary>
        private static string defaultPhaseFilterName = Resources.DefaultPhaseFilterName;
        private static string defaultDesignOptionName = Resources.DefaultDesignOptionName;

        /// <summary>
        /// One row per design option in the document, paired with the option set it belongs to.
        /// GetDocumentDesignOptions builds the rows, and callers use them to look up names, set ids
        /// and primary status by option id.
        /// </summary>
        public struct DocumentDesignOption
        {
            public string setName;
            public ElementId setId;
            public string optionName;
            public ElementId optionId;
            /// <summary>
            /// True when the set's primary option id equals this option's id, so each set has at
            /// most one row marked primary.
            /// </summary>
            public bool isPrimary;

            /// <summary>
            /// Arguments map in order to setName, setId, optionName, optionId and isPrimary.
            /// </summary>
            public DocumentDesignOption(string stNm, ElementId stId, string optNm, ElementId optId, bool primary)
            {
                setName = stNm;
                setId = stId;
                optionName = optNm;
                optionId = optId;
                isPrimary = primary;
            }
        }

        #region Phases

        /// <summary>
        /// Returns the raw VIEW_PHASE value, or InvalidElementId when the view has no such
        /// parameter. Unlike GetPhaseForView it neither resolves nor checks the element, so an
        /// invalid stored id passes through unchanged.
        /// </summary>
        public static ElementId GetPhaseIdForView(View view)
        {
            var phaseId = ElementId.InvalidElementId;
            Parameter phaseParam = view.get_Parameter(BuiltInParameter.VIEW_PHASE);
            if (phaseParam != null)
            {
                phaseId = phaseParam.AsElementId();
            }
            return phaseId;
        }

        /// <summary>
        /// Resolves the view's phase to a Phase element. The result is null when the view lacks
        /// VIEW_PHASE, when the stored id is -1 (InvalidElementId), or when the element found is
        /// not a Phase.
        /// </summary>
        public static Phase GetPhaseForView(View view)
        {
            Phase phase = null;
            var doc = view.Document;
            Parameter phaseParam = view.get_Parameter(BuiltInParameter.VIEW_PHASE);
            if (phaseParam != null)
            {
                ElementId phaseId = phaseParam.AsElementId();
                if (phaseId.IntegerValue != -1)
                {
                    phase = doc.GetElement(phaseId) as Phase;
                }
            }
            return phase;
        }

        /// <summary>
        /// Copies the phase of viewMatch onto view. When viewMatch has no VIEW_PHASE, the id is
        /// InvalidElementId and the other overload leaves view unchanged.
        /// </summary>
        public static void SetPhaseForView(View view, View viewMatch)
        {
            var phaseId = GetPhaseIdForView(viewMatch);
            SetPhaseForView(view, phaseId);
        }

        /// <summary>
        /// Writes setPhaseId into the view's VIEW_PHASE parameter only when four conditions hold:
        /// the view has no template, it has that parameter, it is not already on that phase
        /// (compared by IntegerValue through IsPhaseSame), and the target id is valid. Otherwise it
        /// returns without writing, logging the template and missing-parameter cases. Exceptions
        /// are caught and logged here, so callers get no sign of failure.
        /// </summary>
        public static void SetPhaseForView(View view, ElementId setPhaseId = null)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);

            try
            {
                // A view with a template applied is left untouched and only logged.
                if (view.ViewTemplateId == ElementId.InvalidElementId)
                {
                    Parameter phaseParam = view.get_Parameter(BuiltInParameter.VIEW_PHASE);
                    if (phaseParam != null)
                    {
                        ElementId phaseId = phaseParam.AsElementId();
                        if (!IsPhaseSame(view, setPhaseId))
                        {
                            if (!IsPhaseSame(view, setPhaseId))
                            {
                                // InvalidElementId means there is nothing to copy, for example
                                // when GetPhaseIdForView found no parameter on the reference view.
                                if (setPhaseId != ElementId.InvalidElementId)
                                {
                                    Transaction trans = ModelUtil.StartModify(view.Document, "SetViewPhase");
                                    // Becomes true when Set throws and is handed to
                                    // ModelUtil.EndModify as its doFailOnWarning argument; the
                                    // exception itself is not logged.
                                    var doFailOnWarning = false;
                                    try
                                    {
                                        // set view's phase to match
                                        phaseParam.Set(setPhaseId);
                                    }
                                    catch
                                    {
                                        doFailOnWarning = true;
                                    }

                                    ModelUtil.EndModify(view.Document, trans, doFailOnWarning);
                                }
                            }
                        }
                    }
                    else
                    {
                        RDALogger.LogMessage(RDALogger.MainLog,
                            "* VIEW_PHASE parameter null for view [" + view.Name + "]",
                            1);
                    }
                }
                else
                {
                    RDALogger.LogMessage(RDALogger.MainLog,
                        "* Can't set Phase: view [" + view.Name + "] has Template applied", 1);
                }
            }
            catch (Exception e)
            {
                RDALogger.LogMessage(RDALogger.MainLog,
                    "* Exception setting Phase for view [" + view.Name + "]",
                    1);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(Resources.ExceptionLogMessage, e.Message), 1);
            }
        }

        /// <summary>
        /// Reads the view's phase id through ModelUtil.GetParameterAsId and checks it against the
        /// document's room counts.
        /// </summary>
        public static bool DoesPhaseHaveRooms(View view)
        {
            var phaseId = ModelUtil.GetParameterAsId(view, BuiltInParameter.VIEW_PHASE);
            return DoesPhaseHaveRooms(view.Document, phaseId);
        }

        /// <summary>
        /// True only when GetPhaseRoomCount has an entry keyed by phaseId; the count stored under
        /// that key is not read. An empty map gives false.
        /// </summary>
        public static bool DoesPhaseHaveRooms(Document doc, ElementId phaseId)
        {
            // get map of Phases to count of Rooms
            Dictionary<ElementId, int> phaseRooms = ResultsDataUtil.GetPhaseRoomCount(doc);

            bool hasRooms = phaseRooms.Any();    // make sure there is at least one Room

            return hasRooms && phaseRooms.ContainsKey(phaseId);

        }

        /// <summary>
        /// Logs the name of the view's current phase, then delegates to the Document overload with
        /// that phase id.
        /// </summary>
        public static ElementId GetValidRoomPhase(View viewSpd, bool forceBestRoomPhase = false)
        {
            var doc = viewSpd.Document;

            // get IDs for phase SPD apply to
            ElementId viewPhaseId = ModelUtil.GetParameterAsId(viewSpd, BuiltInParameter.VIEW_PHASE);
            string viewPhaseName = viewSpd.Document.GetElement(viewPhaseId).Name;
            RDALogger.LogMessage(RDALogger.MainLog, "- Checking current view Phase [" + viewPhaseName + "]", 1);

            return GetValidRoomPhase(doc, viewPhaseId, forceBestRoomPhase);
        }

        /// <summary>
        /// Chooses the phase whose rooms the results should use. If the current phase has rooms and
        /// either forceBestRoomPhase is false or it already holds the most rooms, it is returned
        /// unchanged. Otherwise a Yes/No/Cancel dialog offers the phase with most rooms: Yes
        /// returns that phase, No keeps the current one, Cancel throws. InvalidElementId comes back
        /// when no phase has rooms or the best phase id is invalid. Example: counts {A: 5, B: 12},
        /// current A: without forcing, A is kept; with forcing, the dialog offers B (12) against A
        /// (5).
        /// </summary>
        public static ElementId GetValidRoomPhase(Document doc, ElementId currentPhaseId, bool forceBestRoomPhase = false)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);

            // result phase
            ElementId phaseForResultsId = ElementId.InvalidElementId;

            // The current phase name is read up front for the log lines, including the one written
            // for the No answer.
            string currentPhaseName = doc.GetElement(currentPhaseId).Name;

            // get map of Phases to count of Rooms
            Dictionary<ElementId, int> phaseRooms = ResultsDataUtil.GetPhaseRoomCount(doc);

            if (phaseRooms.Any())
            {
                // Being present as a key decides whether the current phase has rooms; this value
                // drives both the reset test and the log text below.
                var currentPhaseHasRooms = phaseRooms.ContainsKey(currentPhaseId);

                // The highest room count wins. On a tie, the first entry in the dictionary's
                // enumeration order is taken, since OrderByDescending keeps the source order of
                // equal keys.
                var phaseWithMostRooms = phaseRooms.OrderByDescending(kvp => kvp.Value).First().Key;
                // If the top entry is keyed by InvalidElementId, the runner-up is tried when the
                // map has more than one entry.
                if (phaseWithMostRooms == ElementId.InvalidElementId)
                {
                    // odd issue where Rooms exist but the collection is off, so try next Phase
                    if (phaseRooms.Count > 1)
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "* ElementId of the Phase with the most Rooms is Invalid, trying the second most", 1);

                        // Take(2).Last() is the second-highest entry; for example, counts
                        // {invalid: 20, B: 12, A: 5} give B. With a single entry this line is not
                        // reached and the invalid id stays, so any needed reset ends with
                        // InvalidElementId.
                        phaseWithMostRooms = phaseRooms.OrderByDescending(kvp => kvp.Value).Take(2).Last().Key;

                        if (phaseWithMostRooms == ElementId.InvalidElementId)
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "* ElementId of the Phase with the second most Rooms is Invalid", 1);
                        }
                    }
                }

                // check to see if Phase of the spatial is the Phase for the Rooms, if not, show options
                // or, always use the Phase with the most Rooms
                if (!currentPhaseHasRooms || ((currentPhaseId.IntegerValue != phaseWithMostRooms.IntegerValue) && forceBestRoomPhase))
                {
                    // Reached when the current phase has no rooms, or when forcing is on and the
                    // current phase is not the one with most rooms; the log text tells these two
                    // cases apart.
                    var logMsg = currentPhaseHasRooms ? "- View Phase does not have the most rooms, trying to reset" :
                        "- View Phase has no Rooms, trying to reset";
                    RDALogger.LogMessage(RDALogger.MainLog, logMsg, 1);
                    // Without a valid best phase nothing is chosen, and phaseForResultsId stays
                    // InvalidElementId.
                    if (phaseWithMostRooms != ElementId.InvalidElementId)
                    {

                        // if Phase with most Rooms is NOT current Phase, and there are multiple Phases w/ Rooms
                        // or we are requiring most rooms, or the current Phase has no Rooms
                        if ((currentPhaseId.IntegerValue != phaseWithMostRooms.IntegerValue && (phaseRooms.Count > 1 || forceBestRoomPhase))
                            || !currentPhaseHasRooms)
                        {

                            // build dialog
                            TaskDialog dlg = new TaskDialog(Resources.Title)
                            {
                                CommonButtons = TaskDialogCommonButtons.No | TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.Cancel,
                                DefaultButton = TaskDialogResult.Yes,
                                TitleAutoPrefix = false,
                                MainInstruction = Resources.WarnRoomPhaseMain
                            };

                            // count of Rooms in a Phase
                            int curPhaseRoomCount = phaseRooms.ContainsKey(currentPhaseId) ? phaseRooms[currentPhaseId] : 0;
                            // The indexer cannot miss here, because phaseWithMostRooms came from
                            // this map's keys.
                            int maxPhaseRoomCount = phaseRooms[phaseWithMostRooms];
                            var phaseNameWithMostRooms = doc.GetElement(phaseWithMostRooms).Name;

                            // The format arguments, in order, are: the room count of the current
                            // phase (0 when it has no entry), the name of the best phase, and the
                            // room count of the best phase.
                            dlg.MainContent = string.Format(Resources.WarnRoomPhaseContent, curPhaseRoomCount.ToString(),
                                phaseNameWithMostRooms, maxPhaseRoomCount.ToString());
                            dlg.ExpandedContent = Resources.WarnRoomPhaseDetails;

                            // Show blocks until the user picks a button; Yes is the default.
                            TaskDialogResult command = dlg.Show();
                            if (command == TaskDialogResult.Yes)
                            {
                                // use the Phase with most Rooms
                                RDALogger.LogMessage(RDALogger.MainLog, "- User chose to automatically reset Phase to [" + phaseNameWithMostRooms + "]", 1);
                                phaseForResultsId = phaseWithMostRooms;
                            }
                            else if (command == TaskDialogResult.No)
                            {
                                // use current Phase
                                RDALogger.LogMessage(RDALogger.MainLog, "- User chose to keep the current Phase with no Rooms [" + currentPhaseName + "]", 1);
                                phaseForResultsId = currentPhaseId;
                            }
                            else
                            {
                                // cancelled
                                RDALogger.LogMessage(RDALogger.MainLog, "- User cancelled dialog, escaping by throwing exception", 1);
                                // Cancel aborts the whole run by throwing a plain Exception, which
                                // callers must catch to stop cleanly; the final log line below is
                                // not written.
                                throw new Exception("User cancelled process");
                            }
                        }
                        else
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "* View is not using the best Room Phase, but only one Phase has Rooms, so not switching", 1);
                            phaseForResultsId = currentPhaseId;
                        }
                    }
                }
                else
                {
                    RDALogger.LogMessage(RDALogger.MainLog, string.Format("- View Phase [{0}] has Rooms", currentPhaseName),1);
                    phaseForResultsId = currentPhaseId;
                }
            }
            else
            {
                RDALogger.LogMessage(RDALogger.MainLog, "* There are no Rooms in any Phase", 1);
            }

            // The chosen id is resolved only for the log; when no element comes back, as for an
            // unset result, the name is logged as None.
            var phase = doc.GetElement(phaseForResultsId);
            var retName = phase == null ? "None" : phase.Name;
            RDALogger.LogMessage(RDALogger.MainLog, "- Returning Phase [" + retName + "]", 1);

            return phaseForResultsId;
        }

        /// <summary>
        /// Compares the two views' VIEW_PHASE ids by IntegerValue.
        /// </summary>
        public static bool IsPhaseSame(View view, View viewMatch)
        {
            var phaseId = ModelUtil.GetParameterAsId(view, BuiltInParameter.VIEW_PHASE).IntegerValue;
            return phaseId == ModelUtil.GetParameterAsId(viewMatch, BuiltInParameter.VIEW_PHASE).IntegerValue;
        }

        /// <summary>
        /// Compares by IntegerValue, so phaseMatchId must not be null.
        /// </summary>
        public static bool IsPhaseSame(View view, ElementId phaseMatchId)
        {
            return ModelUtil.GetParameterAsId(view, BuiltInParameter.VIEW_PHASE).IntegerValue == phaseMatchId.IntegerValue;
        }

        /// <summary>
        /// True when the room's ROOM_PHASE id equals the view's VIEW_PHASE id; the double negation
        /// is plain equality of the integer values.
        /// </summary>
        public static bool IsRoomValidInViewPhase(View view, Room room)
        {
            var vphaseId = ModelUtil.GetParameterAsId(view,BuiltInParameter.VIEW_PHASE).IntegerValue;
            var rphaseId = ModelUtil.GetParameterAsId(room, BuiltInParameter.ROOM_PHASE);
            return !(rphaseId.IntegerValue != vphaseId);
        }

        /// <summary>
        /// Same test as IsRoomValidInViewPhase, but against an explicit phase id.
        /// </summary>
        public static bool IsRoomValidInPhase(ElementId phaseId, Room room)
        {
            var rphaseId = ModelUtil.GetParameterAsId(room, BuiltInParameter.ROOM_PHASE);
            return !(rphaseId.IntegerValue != phaseId.IntegerValue);
        }


        #endregion Phases

        #region Phase Filters

        /// <summary>
        /// Besides the cases in the comments below, the result is also null when the stored id
        /// resolves to an element that is not a PhaseFilter.
        /// </summary>
        public static PhaseFilter GetPhaseFilterForView(View view)
        {
            PhaseFilter phaseFilter = null;

            Document revitDocument = view.Document;

            // Get the view's phase filter parameter.
            Parameter phaseFilterParam = view.get_Parameter(BuiltInParameter.VIEW_PHASE_FILTER);
            if (phaseFilterParam != null)
            {
                // Get the value.
                ElementId phaseFilterId = phaseFilterParam.AsElementId();

                // If the value isn't "<No Filters>", get the phase filter from the document.
                if (phaseFilterId.IntegerValue != -1)
                    phaseFilter = view.Document.GetElement(phaseFilterId) as PhaseFilter;
            }
            return phaseFilter;
        }

        /// <summary>
        /// Returns the first phase filter with the default name, or creates one by that name; a
        /// found filter keeps its presentations unchanged. Creating a filter changes the document,
        /// so a transaction must be open. SetPhaseFilterForView calls this between StartModify and
        /// EndModify.
        /// </summary>
        private static PhaseFilter GetOrCreateDefaultPhaseFilter(Document revitDocument)
        {
            PhaseFilter phaseFilter = null;
            ElementClassFilter phaseFilters = new ElementClassFilter(typeof(PhaseFilter));
            FilteredElementCollector collector = new FilteredElementCollector(revitDocument);
            // WherePasses narrows the collector in place; the next line enumerates the collector
            // again and keeps only elements with the exact default name.
            collector.WherePasses(phaseFilters).ToElements();
            IList<PhaseFilter> myPhaseFilters = collector.Where(element => element.Name == defaultPhaseFilterName).Cast<PhaseFilter>().ToList();
            if (myPhaseFilters.Count > 0)
                phaseFilter = myPhaseFilters.First();

            if (phaseFilter == null)
            {
                // doesn't exist, so create a new one
                phaseFilter = PhaseFilter.Create(revitDocument, defaultPhaseFilterName);
            }
            return phaseFilter;
        }

        /// <summary>
        /// Copies viewMatch's phase filter to view. The id passed on is never null, so the other
        /// overload skips its default-filter stage and only applies this id.
        /// </summary>
        public static void SetPhaseFilterForView(View view, View viewMatch)
        {
            var phaseFilter = GetPhaseFilterForView(viewMatch);
            // GetPhaseFilterForView returns null for "<No Filters>"; an invalid id then leaves the
            // view's phase filter as it is.
            SetPhaseFilterForView(view, phaseFilter != null ? phaseFilter.Id : ElementId.InvalidElementId);
        }

        /// <summary>
        /// Applies a phase filter in two stages. With phaseFilterId null and the view not already
        /// on the default setup, the view's filter is reset in place if it has the default name;
        /// otherwise the default-named filter is found or created and given the default
        /// presentations, and its id is carried forward. Stage two writes the id into
        /// VIEW_PHASE_FILTER unless the view's current filter already shows the same four
        /// presentations. A view already on the default gets no write. Templated views are only
        /// logged, and exceptions are logged rather than rethrown.
        /// </summary>
        public static void SetPhaseFilterForView(View view, ElementId phaseFilterId = null)
        {
            try
            {
                if (view.ViewTemplateId == ElementId.InvalidElementId)
                {
                    // check param values
                    if (phaseFilterId == null)
                    {
                        if (!IsPhaseFilterSettingDefault(view.Document, view))
                        {
                            PhaseFilter phaseFilter = GetPhaseFilterForView(view);

                            // The default filter is found, created or reset in its own
                            // modification, which closes before the id is applied in a second
                            // modification below.
                            Transaction trans = ModelUtil.StartModify(view.Document, "SetPhaseFilter");

                            var doFailOnWarning = false;
                            try
                            {
                                if (phaseFilter != null)
                                {
                                    // A filter that already has the default name is corrected in
                                    // place rather than replaced.
                                    if (phaseFilter.Name.CompareTo(defaultPhaseFilterName) == 0)
                                    {
                                        SetDefaultPhaseFilterStatusPresentations(phaseFilter);
                                    }
                                    else
                                    {
                                        // do not override existing phase filter
                                        // use the default one

                                        // create it if it doesn't exist
                                        phaseFilter = GetOrCreateDefaultPhaseFilter(view.Document);
                                        // set the new phase filter so its values are right
                                        SetDefaultPhaseFilterStatusPresentations(phaseFilter);
                                    }

                                }
                                else
                                {
                                    // The view has no filter (<No Filters>), so the default one is
                                    // found or created.
                                    phaseFilter = GetOrCreateDefaultPhaseFilter(view.Document);
                                    SetDefaultPhaseFilterStatusPresentations(phaseFilter);

                                }
                            }
                            catch (Exception e)
                            {
                                doFailOnWarning = true;

                                RDALogger.LogMessage(RDALogger.MainLog,
                                    "* Minor exception setting PhaseFilter for view [" +
                                    view.Name + "]", 1);
                                RDALogger.LogMessage(RDALogger.MainLog, string.Format(Resources.ExceptionLogMessage, e.Message), 1);
                            }

                            ModelUtil.EndModify(view.Document, trans, doFailOnWarning);

                            // reset the phaseFilterId variable so we can repeat logic on the
                            // new phase filter
                            phaseFilterId = phaseFilter.Id;
                        }
                    }

                    // set view's phase filter id to match
                    if (phaseFilterId != null)
                    {
                        // Get the view's phase filter parameter.
                        var phaseFilterParam = view.get_Parameter(BuiltInParameter.VIEW_PHASE_FILTER);
                        // An invalid id, as passed when the reference view has <No Filters>, skips
                        // the write.
                        if (phaseFilterParam != null && phaseFilterId != ElementId.InvalidElementId)
                        {

                            // Get the phase filter to apply
                            PhaseFilter phaseFilter = view.Document.GetElement(phaseFilterId) as PhaseFilter;

                            // Sameness is judged by the four status presentations, not by id or
                            // name. A different filter with identical settings therefore stays on
                            // the view, and the write is skipped.
                            if (!IsPhaseFilterSettingSame(view, phaseFilter))
                            {
                                Transaction trans = ModelUtil.StartModify(view.Document, "SetPhaseFilter");

                                var doFailOnWarning = false;
                                try
                                {
                                    phaseFilterParam.Set(phaseFilterId);
                                }
                                catch (Exception e)
                                {
                                    doFailOnWarning = true;

                                    RDALogger.LogMessage(RDALogger.MainLog,
                                        "* Minor exception setting PhaseFilter for view [" +
                                        view.Name + "]", 1);
                                    RDALogger.LogMessage(RDALogger.MainLog, string.Format(Resources.ExceptionLogMessage, e.Message), 1);
                                }

                                ModelUtil.EndModify(view.Document, trans, doFailOnWarning);
                            }
                        }
                    }
                }
                else
                {
                    RDALogger.LogMessage(RDALogger.MainLog,
                        "* Can't set PhaseFilter: view [" + view.Name + "] has a Template applied",1);
                }
            }
            catch (Exception e)
            {
                RDALogger.LogMessage(RDALogger.MainLog,
                    "* Exception setting PhaseFilter for view [" + view.Name + "]", 1);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(Resources.ExceptionLogMessage, e.Message),1);
            }
        }

        /// <summary>
        /// Defines the default presentations: New and Existing shown by category, Demolished and
        /// Temporary hidden. Future, Past and None are left as they are. The filter is modified, so
        /// a transaction must be open.
        /// </summary>
        private static void SetDefaultPhaseFilterStatusPresentations(PhaseFilter phaseFilter)
        {
            phaseFilter.SetPhaseStatusPresentation(ElementOnPhaseStatus.New, PhaseStatusPresentation.ShowByCategory);
            phaseFilter.SetPhaseStatusPresentation(ElementOnPhaseStatus.Existing, PhaseStatusPresentation.ShowByCategory);
            phaseFilter.SetPhaseStatusPresentation(ElementOnPhaseStatus.Demolished, PhaseStatusPresentation.DontShow);
            phaseFilter.SetPhaseStatusPresentation(ElementOnPhaseStatus.Temporary, PhaseStatusPresentation.DontShow);
        }

        /// <summary>
        /// Starts from visible and returns false only when three things hold: the element has
        /// phases, its status in its created phase is not hidden by the view's filter, and either
        /// its demolished phase id is null or its status there is hidden.
        /// </summary>
        private static bool GetPhaseFilterElementStatus(Element el, View view)
        {
            bool isVisible = true;

            PhaseFilter phaseFilter = GetPhaseFilterForView(view);

            // check for phases first
            if (el.HasPhases() && (phaseFilter.GetPhaseStatusPresentation(el.GetPhaseStatus(el.CreatedPhaseId)) !=
                                   PhaseStatusPresentation.DontShow))
            {
                if (el.DemolishedPhaseId == null || phaseFilter.GetPhaseStatusPresentation(el.GetPhaseStatus(el.DemolishedPhaseId)) ==
                    PhaseStatusPresentation.DontShow)
                {
                    isVisible = false;
                }
            }
            return isVisible;
        }

        /// <summary>
        /// True only when the view has a phase filter, that filter carries the default name, and
        /// its New, Existing, Demolished and Temporary presentations match those written by
        /// SetDefaultPhaseFilterStatusPresentations. &lt;No Filters&gt; counts as not default.
        /// </summary>
        public static bool IsPhaseFilterSettingDefault(Document revitDocument, View view)
        {
            bool isDefault = true;

            PhaseFilter phaseFilter = GetPhaseFilterForView(view);
            if (phaseFilter == null) // the value "<No Filters>" has no element; just make a new default one
            {
                isDefault = false;
            }
            else
            {
                // name
                if (phaseFilter.Name.CompareTo(defaultPhaseFilterName) != 0)
                {
                    isDefault = false;
                }
                else
                {
                    PhaseStatusPresentation resultNew = phaseFilter.GetPhaseStatusPresentation(ElementOnPhaseStatus.New);
                    PhaseStatusPresentation resultExisting = phaseFilter.GetPhaseStatusPresentation(ElementOnPhaseStatus.Existing);
                    PhaseStatusPresentation resultDemo = phaseFilter.GetPhaseStatusPresentation(ElementOnPhaseStatus.Demolished);
                    PhaseStatusPresentation resultTemp = phaseFilter.GetPhaseStatusPresentation(ElementOnPhaseStatus.Temporary);
                    phaseFilter.GetPhaseStatusPresentation(ElementOnPhaseStatus.Future);
                    phaseFilter.GetPhaseStatusPresentation(ElementOnPhaseStatus.Past);
                    phaseFilter.GetPhaseStatusPresentation(ElementOnPhaseStatus.None);
                    // Only these four statuses decide; the other three are not compared.
                    if ((resultNew != PhaseStatusPresentation.ShowByCategory) ||
                        (resultExisting != PhaseStatusPresentation.ShowByCategory) ||
                        (resultDemo != PhaseStatusPresentation.DontShow) ||
                        (resultTemp != PhaseStatusPresentation.DontShow))
                    {
                        isDefault = false;
                    }
                }
            }

            return isDefault;
        }

        /// <summary>
        /// Compares view's filter with viewMatch's filter, by presentations only.
        /// </summary>
        public static bool IsPhaseFilterSettingSame(View view, View viewMatch)
        {
            var phaseFilter = GetPhaseFilterForView(viewMatch);
            return IsPhaseFilterSettingSame(view, phaseFilter);
        }

        /// <summary>
        /// Two nulls (both views on &lt;No Filters&gt;) count as the same, while a null against a
        /// filter counts as different. Otherwise only the New, Existing, Demolished and Temporary
        /// presentations are compared; names and ids are ignored.
        /// </summary>
        public static bool IsPhaseFilterSettingSame(View view, PhaseFilter filterMatch)
        {
            bool isSame = true;
            PhaseFilter phaseFilter = GetPhaseFilterForView(view);
            if (phaseFilter == null && filterMatch != null ||
                phaseFilter != null && filterMatch == null)
            {
                isSame = false;
            }
            else if (phaseFilter != null)
            {
                PhaseStatusPresentation curNew = phaseFilter.GetPhaseStatusPresentation(ElementOnPhaseStatus.New);
                PhaseStatusPresentation curExisting = phaseFilter.GetPhaseStatusPresentation(ElementOnPhaseStatus.Existing);
                PhaseStatusPresentation curDemo = phaseFilter.GetPhaseStatusPresentation(ElementOnPhaseStatus.Demolished);
                PhaseStatusPresentation curTemp = phaseFilter.GetPhaseStatusPresentation(ElementOnPhaseStatus.Temporary);
                if (curNew != filterMatch.GetPhaseStatusPresentation(ElementOnPhaseStatus.New) ||
                    curExisting != filterMatch.GetPhaseStatusPresentation(ElementOnPhaseStatus.Existing) ||
                    curDemo != filterMatch.GetPhaseStatusPresentation(ElementOnPhaseStatus.Demolished) ||
                    curTemp != filterMatch.GetPhaseStatusPresentation(ElementOnPhaseStatus.Temporary))
                {
                    isSame = false;
                }
            }

            return isSame;
        }

        /// <summary>
        /// Applies the same three conditions as IsPhaseFilterSettingDefault and returns the
        /// opposite. It is true for &lt;No Filters&gt;, for another filter name, or when any of the
        /// four presentations differs from the default.
        /// </summary>
        public static bool DoesPhaseFilterSettingNeedToBeChanged(View view)
        {
            bool needToChange = false;
            PhaseFilter phaseFilter = GetPhaseFilterForView(view);
            if (phaseFilter == null)
            {
                needToChange = true;
            }
            else if (phaseFilter.Name.CompareTo(defaultPhaseFilterName) != 0)
            {
                // different name
                needToChange = true;
            }
            else
            {
                PhaseStatusPresentation curNew = phaseFilter.GetPhaseStatusPresentation(ElementOnPhaseStatus.New);
                PhaseStatusPresentation curExisting = phaseFilter.GetPhaseStatusPresentation(ElementOnPhaseStatus.Existing);
                PhaseStatusPresentation curDemo = phaseFilter.GetPhaseStatusPresentation(ElementOnPhaseStatus.Demolished);
                PhaseStatusPresentation curTemp = phaseFilter.GetPhaseStatusPresentation(ElementOnPhaseStatus.Temporary);
                if ((curNew != PhaseStatusPresentation.ShowByCategory) ||
                    (curExisting != PhaseStatusPresentation.ShowByCategory) ||
                    (curDemo != PhaseStatusPresentation.DontShow) ||
                    (curTemp != PhaseStatusPresentation.DontShow))
                {
                    needToChange = true;
                }
            }

            return needToChange;
        }
        #endregion Phase Filters

        #region DesignOptions
        /// <summary>
        /// Reads the design options of the view's whole document; the view itself only supplies the
        /// document. The active id comes from the document, the primary ids are the rows marked
        /// isPrimary, and the full row list is returned.
        /// </summary>
        public static List<DocumentDesignOption> GetDesignOptionsForView(View view, out ElementId activeDesignOptionId, out List<ElementId> primaryDesignOptionIds)
        {
            activeDesignOptionId = DesignOption.GetActiveDesignOptionId(view.Document);
            List<DocumentDesignOption> docDesignOptionsByAllPrimary = GetDocumentDesignOptions(view);

            // pull out a list of only the primary ids
            primaryDesignOptionIds = docDesignOptionsByAllPrimary.Where(o => o.isPrimary).Select(o => o.optionId).ToList();

            // pull out a list of all the option ids
            var allDesignOptionIds = docDesignOptionsByAllPrimary.Select(o => o.optionId).ToList();

            return docDesignOptionsByAllPrimary;
        }

        /// <summary>
        /// Collects the active and primary option ids of viewMatch's document and compares view's
        /// document against them. The list passed on is never null, so the Init branch of the other
        /// overload, which needs both arguments null, is not taken from here.
        /// </summary>
        public static ErrorHandler SetDesignOptionsForView(View view, View viewMatch, bool manage = false)
        {
            ElementId docActiveDesignOptionId = ElementId.InvalidElementId;
            List<ElementId> docPrimaryDesignOptionIds = new List<ElementId>();
            // The out values are filled from the reference view's document; the returned row list
            // is not needed here.
            GetDesignOptionsForView(viewMatch, out docActiveDesignOptionId, out docPrimaryDesignOptionIds);
            return SetDesignOptionsForView(view, docActiveDesignOptionId, docPrimaryDesignOptionIds);
        }

        /// <summary>
        /// Compares the design options of the view's document against reference ids and reports the
        /// outcome in an ErrorHandler; it writes nothing to the view or document. With both
        /// arguments null, it only sets ShowMessage when the document has secondary options or a
        /// secondary option is active. Otherwise it checks the reference active option, the
        /// document's active option and the primary lists. These checks clear GoodEnough, AllGood
        /// or both, and a summary line built from those two flags is appended to ErrorItems.
        /// </summary>
        public static ErrorHandler SetDesignOptionsForView(View view, ElementId matchActiveDesignOptionId = null,
            List<ElementId> matchPrimaryDesignOptionIds = null)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);

            ErrorHandler eh = new ErrorHandler("");

            // this is used to check for min primary optoins but some can be same
            bool isPcntMismatch = false;

            ElementId docActiveDesignOptionId = ElementId.InvalidElementId;
            List<ElementId> docPrimaryDesignOptionIds = new List<ElementId>();
            // The row list, active id and primary ids for the view being checked.
            var docDesignOptions = GetDesignOptionsForView(view, out docActiveDesignOptionId, out docPrimaryDesignOptionIds);
            // list of all the option ids
            var docDesignOptionIds = docDesignOptions.Select(o => o.optionId).ToList();

            // True when no option is active or the active option is one of the primaries; see
            // IsDesignOptionPrimary.
            var docOptsPrimary = IsDesignOptionPrimary(docActiveDesignOptionId, docPrimaryDesignOptionIds);

            // does the Document have more than the Primary + Active options
            var isDocHasSecondaryOpts = docDesignOptions.Count > docPrimaryDesignOptionIds.Count;
            // Init mode, with no reference ids. Example: one set with options A (primary) and B
            // gives 2 rows against 1 primary, so secondary options exist and ShowMessage is set.
            if (matchActiveDesignOptionId == null && matchPrimaryDesignOptionIds == null)
            {
                // locating Rooms so choose the best / most probabaly Active and/or Primary options 
                RDALogger.LogMessage(RDALogger.MainLog, String.Format("Checking view [{0}] on Init", view.Name), 1);
                if (isDocHasSecondaryOpts)
                {
                    eh.ShowMessage = true;
                }

                if (!docOptsPrimary)
                {
                    eh.ShowMessage = true;
                }

            }
            else
            {
                // define as empty for now
                matchActiveDesignOptionId = matchActiveDesignOptionId == null ? ElementId.InvalidElementId : matchActiveDesignOptionId;
                // From here both reference values are non-null, so the comparisons and Any() calls
                // below can run: an absent active id becomes InvalidElementId and absent primaries
                // an empty list.
                matchPrimaryDesignOptionIds = matchPrimaryDesignOptionIds == null ? new List<ElementId>() : matchPrimaryDesignOptionIds;
                if (matchPrimaryDesignOptionIds.Any())
                {
                    RDALogger.LogMessage(RDALogger.MainLog, String.Format("Checking view [{0}] against matching Design Option Ids: {1}", view.Name, string.Join(" ,", matchPrimaryDesignOptionIds)), 1);
                }
                if (matchActiveDesignOptionId != ElementId.InvalidElementId)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, String.Format("Checking view [{0}] against matching Action Design Option Id: {1}", view.Name, matchActiveDesignOptionId), 1);
                }
                //// match Active option
                if (matchActiveDesignOptionId != ElementId.InvalidElementId)
                {
                    // does the prev selected option still exist?
                    try
                    {
                        // A reference active option that is still present and equal to the current
                        // active passes. One that is present but now secondary and not active
                        // clears both flags. One gone from the document clears only AllGood. No
                        // check is made when the document has no active option.
                        if (docDesignOptionIds.Contains(matchActiveDesignOptionId))
                        {
                            // First() finds a row, because the Contains test above proved the id
                            // is present.
                            var matchDocOptName = docDesignOptions.Where(o => o.optionId == matchActiveDesignOptionId)
                                .First().optionName;
                            if (docActiveDesignOptionId != ElementId.InvalidElementId)
                            {
                                if (docActiveDesignOptionId.IntegerValue != matchActiveDesignOptionId.IntegerValue)
                                {
                                    if (IsDesignOptionPrimary(matchActiveDesignOptionId, docPrimaryDesignOptionIds))
                                    { 
                                        // the prev option is now a primary option
                                        RDALogger.LogMessage(RDALogger.MainLog, String.Format("- Match Active Design Option [{0}] is currently a Primary Option"
                                            , matchDocOptName), 1);
                                    }
                                    else
                                    {
                                        // the prev option is now a secondary option
                                        RDALogger.LogMessage(RDALogger.MainLog, String.Format("**Match Active Design Option [{0}] is currently a Secondary Option"
                                            , matchDocOptName), 1);
                                        eh.GoodEnough = false;
                                        eh.AllGood = false;
                                        eh.ErrorItems.Add(String.Format(Resources.WarnDesignOptionsItem_ActiveBadMatch, matchDocOptName));
                                    }
                                }
                                else
                                {
                                    RDALogger.LogMessage(RDALogger.MainLog, String.Format("- Match Active Design Option [{0}] is the same as current"
                                        , matchDocOptName), 1);
                                }
                            }
                        }
                        else
                        {
                            // the prev selec option no longer exists as an Option in Document
                            RDALogger.LogMessage(RDALogger.MainLog, "* Match Active Design Option no longer exists", 1);
                            eh.AllGood = false;
                            eh.ErrorItems.Add(Resources.WarnDesignOptionsItem_ActiveMissingDoc);
                        }
                    }
                    catch (Exception e)
                    {
                        RDALogger.LogMessage(RDALogger.MainLog,
                            "* Exception matching DesignOptions for view [" + view.Name + "]", 1);
                        RDALogger.LogMessage(RDALogger.MainLog, string.Format(Resources.ExceptionLogMessage, e.Message), 1);
                    }
                }

                //// does Document Active doc option == a match Active option
                if (docActiveDesignOptionId != ElementId.InvalidElementId)
                {
                    // Flags only a secondary document active option that is neither among the
                    // reference primaries nor the reference active option, and then clears
                    // GoodEnough alone. Nothing is flagged when the reference has no primaries.
                    try
                    {
                        var curDocOptName = docDesignOptions.Where(o => o.optionId == docActiveDesignOptionId).First().optionName;
                        // check if the doc active option is a primary or secondary active option
                        if (!IsDesignOptionPrimary(docActiveDesignOptionId, docPrimaryDesignOptionIds))
                        {
                            if (matchPrimaryDesignOptionIds.Any())
                            {
                                if (!IsDesignOptionPrimary(docActiveDesignOptionId, matchPrimaryDesignOptionIds))
                                {
                                    if (docActiveDesignOptionId.IntegerValue != matchActiveDesignOptionId.IntegerValue)
                                    {
                                        // the active doc option is neither a Match primary nor the Match active option
                                        RDALogger.LogMessage(RDALogger.MainLog,
                                            String.Format(
                                                "**Current Active Design Option [{0}] is not a Match Primary or Active Design Option",
                                                curDocOptName), 1);
                                        eh.GoodEnough = false;
                                        eh.ErrorItems.Add(String.Format(Resources.WarnDesignOptionsItem_ActiveBadDoc, curDocOptName));
                                    }
                                }
                                else
                                {
                                    // the primary Match option is a match with the current active Document option
                                    RDALogger.LogMessage(RDALogger.MainLog, String.Format(
                                        "- Current Active Design Option [{0}] is a Match Primary Design Option", curDocOptName), 1);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        RDALogger.LogMessage(RDALogger.MainLog,
                            "* Exception checking active DesignOptions for view [" + view.Name + "]", 1);
                        RDALogger.LogMessage(RDALogger.MainLog, string.Format(Resources.ExceptionLogMessage, e.Message), 1);
                    }
                }

                //// match Primary option
                // document primary options exist?
                try
                {
                    // With equal counts, each reference primary is checked one by one. Unequal
                    // counts, a document with no primaries, or a reference with no primaries
                    // against a document that has some, only clear AllGood without adding items.
                    if (matchPrimaryDesignOptionIds.Any())
                    {
                        // current view doc primary are mismatched
                        if (docPrimaryDesignOptionIds.Any())
                        {
                            // Example: reference primaries {P1, P2} against document primaries
                            // {P1, Q2}, so P2 is no longer primary. If P2 still exists and is not
                            // the active option, both flags are cleared; if it is the active
                            // option, it is only logged; if it was deleted, only AllGood is
                            // cleared.
                            if (matchPrimaryDesignOptionIds.Count == docPrimaryDesignOptionIds.Count)
                            {
                                // is the prev option a primary option now?
                                foreach (ElementId matchPrimaryDesignOptionId in matchPrimaryDesignOptionIds)
                                {
                                    // if the match option is NOT a ACTIVE it must be a PRIMARY
                                    // if it is an ACTIVE option NOT a PRIMARY than the PRIMARY check passes
                                    // with no errors since the secondar opt still exists in Doc
                                    if (!IsDesignOptionPrimary(matchPrimaryDesignOptionId, docPrimaryDesignOptionIds))
                                    {
                                        // the primary option is no longer a primary option
                                        if (docDesignOptionIds.Contains(matchPrimaryDesignOptionId))
                                        {
                                            var matchDocOptName =
                                                docDesignOptions.Where(o => o.optionId == matchPrimaryDesignOptionId)
                                                    .First()
                                                    .optionName;
                                            if (matchPrimaryDesignOptionId.IntegerValue != docActiveDesignOptionId.IntegerValue)
                                            {
                                                // the primary option is not the current active option
                                                RDALogger.LogMessage(RDALogger.MainLog, String.Format(
                                                    "**Match Primary Design Option [{0}] is not a current Active or Primary Design Option"
                                                    , matchDocOptName), 1);
                                                eh.GoodEnough = false;
                                                eh.AllGood = false;
                                                eh.ErrorItems.Add(String.Format(Resources.WarnDesignOptionsItem_PrimaryBadMatch, matchDocOptName));
                                            }
                                            else
                                            {
                                                RDALogger.LogMessage(RDALogger.MainLog, String.Format(
                                                    "- Match Primary Design Option [{0}] is the current Active Design Option and is not a current Primary Design Option", matchDocOptName), 1);
                                            }
                                        }
                                        else
                                        {
                                            // the primary option no longer exists in the doc
                                            RDALogger.LogMessage(RDALogger.MainLog, String.Format(
                                                "* Match Primary Design Option [{0}] no longer exists"
                                                , matchPrimaryDesignOptionId), 1);
                                            eh.AllGood = false;
                                            eh.ErrorItems.Add(Resources.WarnDesignOptionsItem_PrimaryMissingDoc);
                                        }
                                    }
                                }
                            }
                            else if (matchPrimaryDesignOptionIds.Count > docPrimaryDesignOptionIds.Count)
                            // different number of primary ids
                            {
                                // there are more Match Primary options than Document Primary options
                                RDALogger.LogMessage(RDALogger.MainLog, String.Format(
                                    "* There are more Match Primary Design Options [{0}] than current Primary Design Options [{1}]",
                                    matchPrimaryDesignOptionIds.Count, docPrimaryDesignOptionIds.Count), 1);
                                eh.AllGood = false;
                                isPcntMismatch = true;
                            }
                            else
                            {
                                // there are more Document Primary options than Match Primary options
                                RDALogger.LogMessage(RDALogger.MainLog, String.Format(
                                    "* There are more current Primary Design Options [{0}] than current Match Design Options [{1}]",
                                    docPrimaryDesignOptionIds.Count, matchPrimaryDesignOptionIds.Count), 1);
                                eh.AllGood = false;
                                isPcntMismatch = true;
                            }
                        }
                        else
                        {
                            // the Document has NO primary options, but the prev selections do
                            RDALogger.LogMessage(RDALogger.MainLog, String.Format(
                                "* There are [{0}] Match Primary Design Options but no current Primary Design Options"
                                , matchPrimaryDesignOptionIds.Count), 1);
                            eh.AllGood = false;
                            isPcntMismatch = true;
                        }
                    }
                    else if (docPrimaryDesignOptionIds.Any())
                    {
                        // there are Primary options in doc but the Match has none, so mismatched
                        eh.AllGood = false;
                        // check for any secondary doc options
                        if (docDesignOptionIds.Count <= docPrimaryDesignOptionIds.Count)
                        {
                            isPcntMismatch = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    RDALogger.LogMessage(RDALogger.MainLog,
                        "* Exception checking primary DesignOptions for view [" + view.Name + "]", 1);
                    RDALogger.LogMessage(RDALogger.MainLog, string.Format(Resources.ExceptionLogMessage, e.Message), 1);
                }

                // GoodEnough false reads as incompatible, GoodEnough true with AllGood false as
                // similar enough, and both true as the same. The message also goes into
                // ErrorItems, after any item messages.
                var msg = eh.GoodEnough
                    ? (eh.AllGood
                        ? "- Active and Match Design Options are the same"
                        : "* Active and Match Design Options are similar enough")
                    : "**Active and Match Design Options are incompatible";
                RDALogger.LogMessage(RDALogger.MainLog, msg, 1);
                eh.ErrorItems.Add(msg);

                // A template on the view is only reported; the option comparison above has already
                // run regardless.
                if (view.ViewTemplateId != ElementId.InvalidElementId)
                {
                    msg = "* Can't set DesignOptions: view [" + view.Name + "] has Template applied.";
                    RDALogger.LogMessage(RDALogger.MainLog, msg, 1);
                    eh.ErrorItems.Add(msg);
                }
            }

            return eh;
        }

        /// <summary>
        /// A null or InvalidElementId option id counts as primary; any other id is primary only if
        /// it is in the given list. Example: the id of secondary B against primaries {A} gives
        /// false.
        /// </summary>
        public static bool IsDesignOptionPrimary(ElementId activeDesignOptionId,
            List<ElementId> primaryDesignOptionIds)
        {
            bool isPrimary = true;
            if (activeDesignOptionId != null && activeDesignOptionId != ElementId.InvalidElementId)
            {
                // if the Document DOES NOT contain the Active ID in the Primary list
                // it is a secondary option
                isPrimary = primaryDesignOptionIds.Contains(activeDesignOptionId);
            }

            return isPrimary;
        }

        /// <summary>
        /// Returns the Floor instances (not types) in the given design option; the collector is
        /// filtered by class first, then by ElementDesignOptionFilter.
        /// </summary>
        public static List<Element> GetFloorsByDesignOption(Document doc, ElementId designOptionId)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector
                .OfClass(typeof(Floor))
                .WhereElementIsNotElementType();

            // DesignOptionId still invalid when there are no active design options
            ElementDesignOptionFilter filter = new ElementDesignOptionFilter(designOptionId);
            collector.WherePasses(filter);
            return collector.ToElements().ToList();
        }

        /// <summary>
        /// Returns ids of the elements in the document's active design option that are hidden in
        /// the given view (IsHidden true). The list is empty when no option is active.
        /// </summary>
        public static List<ElementId> GetElementsByActiveDesignOption(View view)
        {
            ElementId activeDesignOptionId = DesignOption.GetActiveDesignOptionId(view.Document);
            List<ElementId> elemIds = new List<ElementId>();
            if (activeDesignOptionId != null && activeDesignOptionId != ElementId.InvalidElementId)
            {
                ElementDesignOptionFilter filter = new ElementDesignOptionFilter(activeDesignOptionId);
                FilteredElementCollector collector = new FilteredElementCollector(view.Document);
                collector.WherePasses(filter);
                elemIds = collector.Where(x => x.IsHidden(view)).Select(x => x.Id).Cast<ElementId>().ToList();
            }

            return elemIds;
        }

        /// <summary>
        /// Builds one row per DesignOption element from four values: its name, its option set id,
        /// the set element's title, and the set's primary option id. Any exception is logged and
        /// the rows gathered up to that point are returned, so the list can be partial or empty.
        /// </summary>
        public static List<DocumentDesignOption> GetDocumentDesignOptions(View view)
        {
            Document doc = view.Document;

            List<DocumentDesignOption> docDesignOptions = new List<DocumentDesignOption>();
            try
            {
                foreach (DesignOption opt in new FilteredElementCollector(doc).OfClass(typeof(DesignOption)).Cast<DesignOption>())
                {
                    ElementId newId = opt.Id;
                    string optName = opt.get_Parameter(BuiltInParameter.OPTION_NAME).AsString();
                    var setId = opt.get_Parameter(BuiltInParameter.OPTION_SET_ID).AsElementId();
                    // The option set is an element of its own, not a DesignOption.
                    Element setEl = doc.GetElement(setId);
                    string set = setEl.get_Parameter(BuiltInParameter.OPTION_SET_TITLE).AsString();
                    // Compared by IntegerValue; every row's isPrimary comes from this test.
                    bool isPrimary = setEl.get_Parameter(BuiltInParameter.OPTION_SET_PRIMARY).AsElementId().IntegerValue == opt.Id.IntegerValue;
                    docDesignOptions.Add(new DocumentDesignOption(set, setId, optName, newId, isPrimary));
                }
            }
            catch (Exception e)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "* Exception getting DocumentDesignOptions for view [" + view.Name + "]", 1);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(Resources.ExceptionLogMessage, e.Message), 1);
            }

            return docDesignOptions;
        }

        /// <summary>
        /// A null element is not visible. The four tests run left to right and stop at the first
        /// false, so the phase test runs only when the others pass.
        /// </summary>
        public static bool IsElementVisibleInView(Element el, View view)
        {
            bool visible = false;
            if (el != null)
            {
                visible = !el.IsHidden(view) && IsElementVisibleInWorksharing(el, view) &&
                          IsElementVisibleInDesignOption(el, view) && IsElementVisibleInPhase(el, view);
            }

            return visible;
        }

        /// <summary>
        /// Same combination for floors. Anything that is not a Floor gives false, and
        /// useLinkedFloors reaches the worksharing test so floors in a linked document can be
        /// excluded.
        /// </summary>
        public static bool IsFloorVisibleInView(Element flr, View view, bool useLinkedFloors = true)
        {
            bool visible = false;
            var f = flr as Floor;
            if (f != null)
            {
                visible = !f.IsHidden(view) && IsElementVisibleInWorksharing(f, view, useLinkedFloors) &&
                          IsElementVisibleInDesignOption(f, view) && IsElementVisibleInPhase(f, view);
            }

            return visible;
        }

        /// <summary>
        /// False when the view hides the element's workset. For elements whose document is linked,
        /// rooms are always rejected and floors are rejected when useLinked is false; all other
        /// elements pass.
        /// </summary>
        public static bool IsElementVisibleInWorksharing(Element el, View view, bool useLinked = true)
        {
            if (!view.IsWorksetVisible(el.WorksetId))
            {
                return false;
            }

            // I think this is just when you are NOT in the main file
            if (el.Document.IsLinked)
            {
                if (el is Room)
                {
                    return false;
                }

                // we're in the linked Model so only allow links if specified
                if ((el is Floor) && !useLinked)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Visible when the view's phase lies from the element's created phase up to, but not
        /// including, its demolished phase, with positions taken from Document.Phases order.
        /// Example: phases [Existing, New, Future], created in New, demolished in Future. A view on
        /// Existing (0) comes before created (1) and hides it; New (1) shows it; Future (2) reaches
        /// demolished (2) and hides it. Elements without phases are visible, and an exception is
        /// logged and leaves the element visible.
        /// </summary>
        public static bool IsElementVisibleInPhase(Element el, View view)
        {
            bool visible = true;

            List<ElementId> allPhases = new List<ElementId>();

            try
            {
                if (el.HasPhases())
                {
                    foreach (Phase ph in view.Document.Phases)
                    {
                        allPhases.Add(ph.Id);
                    }

                    // Without a valid created phase, the element counts as existing from the first
                    // phase (index 0).
                    int createdIndex = 0;
                    if (el.IsPhaseCreatedValid(el.CreatedPhaseId))
                    {
                        createdIndex = allPhases.IndexOf(el.CreatedPhaseId);
                    }

                    // Without a valid demolished phase, the upper bound is int.MaxValue, so
                    // demolition never hides the element.
                    int destructIndex = int.MaxValue;
                    if (el.IsPhaseDemolishedValid(el.DemolishedPhaseId))
                    {
                        // IndexOf returns -1 when the demolished phase is missing from the list;
                        // the check below ignores -1, so such an element is not hidden by
                        // demolition.
                        destructIndex = allPhases.IndexOf(el.DemolishedPhaseId);
                    }

                    ElementId currentViewPhaseId = ModelUtil.GetParameterAsId(view, BuiltInParameter.VIEW_PHASE);
                    // IndexOf gives -1 when the view's phase is not in the list, which is below a
                    // created index of 0 or more, so the element is hidden.
                    int viewIndex = allPhases.IndexOf(currentViewPhaseId);

                    // if before created Phase, not visible
                    if (viewIndex < createdIndex)
                    {
                        visible = false;
                    }

                    // check if after destrcut Phase, not visible
                    if ((destructIndex != -1) && (viewIndex >= destructIndex))
                    {
                        visible = false;
                    }
                    // for instance if it is during then it should be visible
                }
            }
            catch (Exception e)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "* Exception checking IsElementVisibleInPhase for view [" + view.Name + "]", 1);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(Resources.ExceptionLogMessage, e.Message), 1);
            }

            return visible;
        }

        /// <summary>
        /// Elements outside any design option are visible. An element in the active secondary
        /// option is hidden if it is a Floor or Room. An element in a primary option is hidden when
        /// a different option in the same set is active, found by matching set ids in the
        /// GetDocumentDesignOptions rows. Example: a set with primary P and secondary S, with S
        /// active, hides P's elements and S's floors and rooms. Other cases give visible.
        /// </summary>
        public static bool IsElementVisibleInDesignOption(Element el, View view)
        {
            bool visible = true;

            ElementId activeDOId = DesignOption.GetActiveDesignOptionId(view.Document);

            if (el.DesignOption != null)
            {
                string name = el.DesignOption.Name;

                // not primary
                if (!el.DesignOption.IsPrimary)
                {
                    if ((el.DesignOption.Id.IntegerValue == activeDOId.IntegerValue) &&
                        ((el is Floor) || (el is Room)))
                    {
                        // secondary design option and active option, return false for floors and rooms
                        return false;
                    }
                }
                else
                {
                    // primary design option, should be visible
                    if ((activeDOId != ElementId.InvalidElementId) && (el.DesignOption.Id.IntegerValue != activeDOId.IntegerValue))
                    {
                        // get all primaries
                        try
                        {
                            // check each effective Design Option if primary(Design Set) matches
                            List<DocumentDesignOption> docDesignOpts = GetDocumentDesignOptions(view);
                            var allDesignOptionIds = docDesignOpts.Select(d => d.optionId).ToList();
                            var priDesignOptionSetIds = docDesignOpts.Where(o => o.isPrimary).Select(d => d.setId).ToList();
                            // First() throws when an option is missing from the rows; the empty
                            // catch then leaves the element visible.
                            var activeEffectiveOpt = docDesignOpts.Where(d => d.optionId == activeDOId).First();
                            var curEffOpt = docDesignOpts.Where(d => d.optionId == el.DesignOption.Id).First();
                            if ((el.DesignOption.Id.IntegerValue != activeDOId.IntegerValue) && (activeEffectiveOpt.setId == curEffOpt.setId))
                            {
                                return false;
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }

            return visible;
        }
        #endregion DesignOptions

        #region ConvenienceWrappers

        /// <summary>
        /// Returns the lowest horizontal planar face among the solids of ge, with its elevation in
        /// z. A face counts as horizontal when its normal's Z is within 0.01 of +1 or -1, so a
        /// normal Z of 0.995 qualifies. Only faces below the starting value 10000.0 can be chosen;
        /// when none qualifies, the result is null and z stays 10000.0.
        /// </summary>
        public static Face GetGeometryFace(GeometryElement ge, out double z, bool top = true)
        {
            Face lowestFace = null;
            z = 10000.0;
            foreach (GeometryObject geomObj in ge)
            {
                Solid sol = geomObj as Solid;
                if (sol != null)
                {
                    foreach (Face f in sol.Faces)
                    {
                        PlanarFace pf = f as PlanarFace;
                        if (pf != null)
                        {
                            // Both upward and downward normals are accepted, so the top and bottom
                            // of a slab compete and the lower elevation wins.
                            if ((Math.Abs(pf.FaceNormal.Z - 1.0) < 0.01) || (Math.Abs(pf.FaceNormal.Z - (-1.0)) < 0.01))
                            {
                                // Strict less-than keeps the first face found at a given
                                // elevation.
                                if (pf.Origin.Z < z)
                                {
                                    z = pf.Origin.Z;
                                    lowestFace = pf;
                                }
                            }
                        }
                    }
                }
            }

            return lowestFace;
        }

        /// <summary>
        /// Use the bottom as the baseline for height
        /// to avoid 2-level rooms using the top face
        /// </summary>
        /// <param name="room"></param>
        /// <returns></returns>
        public static Face GetBottomFaceOfRoom(Room room)
        {
            // Same search as GetGeometryFace, run over the room's closed shell: the lowest
            // horizontal planar face below 10000.0, or null when there is none.
            Face bottomFace = null;
            double z = 10000.0;
            foreach (GeometryObject geomObj in room.ClosedShell)
            {
                Solid sol = geomObj as Solid;
                if (sol != null)
                {
                    foreach (Face f in sol.Faces)
                    {
                        PlanarFace pf = f as PlanarFace;
                        if (pf != null)
                        {
                            if ((Math.Abs(pf.FaceNormal.Z - 1.0) < 0.01) || (Math.Abs(pf.FaceNormal.Z - (-1.0)) < 0.01))
                            {
                                if (pf.Origin.Z < z)
                                {
                                    z = pf.Origin.Z;
                                    bottomFace = pf;
                                }
                            }
                        }
                    }
                }
            }

            return bottomFace;
        }

        /// <summary>
        /// Scans the same horizontal planar faces as GetGeometryFace and reports their lowest and
        /// highest elevations. When none is found it returns false, leaving zmin at double.MaxValue
        /// and zmax at double.MinValue; a single face gives zmin equal to zmax.
        /// </summary>
        public static bool GetGeometryExtents(GeometryElement ge, out double zmin, out double zmax)
        {
            bool foundFace = false;
            zmin = double.MaxValue;
            zmax = double.MinValue;
            foreach (GeometryObject geomObj in ge)
            {
                Solid sol = geomObj as Solid;
                if (sol != null)
                {
                    foreach (Face f in sol.Faces)
                    {
                        PlanarFace pf = f as PlanarFace;
                        if (pf != null)
                        {
                            if ((Math.Abs(pf.FaceNormal.Z - 1.0) < 0.01) || (Math.Abs(pf.FaceNormal.Z - (-1.0)) < 0.01))
                            {
                                if (pf.Origin.Z < zmin)
                                {
                                    zmin = pf.Origin.Z;
                                }
                                if (pf.Origin.Z > zmax)
                                {
                                    zmax = pf.Origin.Z;
                                }

                                foundFace = true;
                            }
                        }
                    }
                }
            }

            return foundFace;
        }
        #endregion ConvenienceWrappers

        #region PlanViews

        /// <summary>
        /// Ensures each level that ResultsDataUtil reports as having results has a plan view named
        /// from Resources.ViewPlanNameNew, and aligns those views with viewSpd. Missing views are
        /// created on the level from the first floor-plan view type. Existing views are all
        /// updated, including several with the same name. Levels without results are skipped. All
        /// work happens in one transaction, committed when at least one view was created or updated
        /// and rolled back otherwise.
        /// </summary>
        public static bool GetOrCreatePlanViewsForLevels(Document revitDocument, ResultsDataUtil resultsUtil,
            View3D viewSpd)
        {
            bool fail = false;

            // get the existing levels
            FilteredElementCollector levelCollector = new FilteredElementCollector(revitDocument);
            ICollection<Element> levelColl = levelCollector.OfClass(typeof(Level)).ToElements();

            // get the existing plan views
            FilteredElementCollector tvfCollector = new FilteredElementCollector(revitDocument);
            // The plan views are gathered once before the loop, then filtered by name for each
            // level.
            tvfCollector.OfClass(typeof(ViewPlan));
            tvfCollector.ToElements();

            // The first ViewFamilyType of the FloorPlan family. First() throws when the document
            // has none, before the transaction below starts.
            ElementId planViewTypeId =
                new FilteredElementCollector(revitDocument)
                    .OfClass(typeof(ViewFamilyType))
                    .Select(elem => new {elem, type = elem as ViewFamilyType})
                    .Where(a => a.type.ViewFamily == ViewFamily.FloorPlan)
                    .Select(a => a.type)
                    .First()
                    .Id;

            #region Find existing or Create Plan Views

            // Disposed at the end, which rolls it back if a level fails before it is committed.
            using Transaction trans = new Transaction(revitDocument, Resources.CreatePlanViewsRDA);
            // The per-view setters below run their own ModelUtil modifications while this
            // transaction is open.
            trans.Start();
            int viewsCreated = 0;

            int viewsExisting = 0;
            int viewsMissing = 0;

            // get Levels with Rooms
            ICollection<ElementId> levelsWithRoomsIds = resultsUtil.GetLevelIdsWithResults(true);
            RDALogger.LogMessage(RDALogger.MainLog,
                MethodBase.GetCurrentMethod().Name + "for " + levelColl.Count + " Levels", 0);

            // for each level, find or create a plan - make sure the plan is found/created for third party analysis
            foreach (Level curLevel in levelColl)
            {
                // do not need to check levels to see if they have Rooms, Results code does
                bool levelNoRooms = false;
                // parameter setting needs to occure on new and existing ViewPlans, so fake an array we can check with
                bool viewExists = false;

                // check levels first
                string planViewName = String.Format(Resources.ViewPlanNameNew, Resources.ViewNamePrefix, curLevel.Name);

                // Exact name match against the views collected above; a count above zero means the
                // level already has its plan.
                List<ViewPlan> viewsByName = tvfCollector.Where(element => element.Name == planViewName).Cast<ViewPlan>().ToList();
                if (viewsByName.Count > 0)
                {
                    viewExists = true;
                }

                // check if level has rooms, otherwise no reason to continue with it
                if (levelsWithRoomsIds.Contains(curLevel.Id))
                {
                    #region Process Level with Rooms

                    if (!viewExists)
                    {
                        // not found, so create
                        ViewPlan vp = ViewPlan.Create(revitDocument, planViewTypeId, curLevel.Id);
                        vp.Name = planViewName;
                        // need this turned off for Schdule to ensure the params send down, otherwise the view will
                        // override the values from the View3D view
                        vp.ViewTemplateId = ElementId.InvalidElementId;

                        // The template is cleared first because SetPhaseFilterForView and
                        // SetPhaseForView leave templated views untouched. Both copy from viewSpd:
                        // the phase filter first, then the phase.
                        SetPhaseFilterForView(vp, viewSpd);
                        SetPhaseForView(vp, viewSpd);
                        
                        
                        // we don't actually care if they have the same options and it confused a user
                        var eh = SetDesignOptionsForView(vp, viewSpd);
                        // A design option mismatch is only logged; the view is kept and counted.
                        if (!eh.GoodEnough)
                        {
                            RDALogger.LogMessage(RDALogger.MainLog,
                                String.Format("* View [{0}] has possible mismatched Design Options", vp.Name), 1);
                        }

                        viewsCreated++;
                    }
                    else
                    {
                        // found multiple with same name, so update the rooms for each
                        foreach (ViewPlan vp in viewsByName)
                        {
                            // Existing views keep their template, so for a templated view these
                            // two calls only log.
                            SetPhaseFilterForView(vp, viewSpd);
                            SetPhaseForView(vp, viewSpd);

                            // we don't actually care if they have the same options and it confused a user
                            var eh = SetDesignOptionsForView(vp, viewSpd);
                            if (!eh.GoodEnough)
                            {
                                RDALogger.LogMessage(RDALogger.MainLog,
                                    String.Format("* View [{0}] has possible mismatched Design Options", vp.Name), 1);
                            }
                            viewsExisting++;
                        }
                    }
                    #endregion Process Level with Rooms
                }
                else
                {
                    // can't create the view since no rooms exist on the level
                    levelNoRooms = true;
                }
            }
            // Commits only when some view was created or updated; otherwise nothing changed, and
            // the transaction is rolled back.
            if (viewsCreated > 0 || viewsExisting > 0 || viewsMissing > 0)
            {
                trans.Commit();
            }
            else
            {
                trans.RollBack();
            }

            #endregion Find existing or Create Plan Views

            return fail;
        }

        #endregion PlanViews

        /// <summary>
        /// Migrates views from older naming. For each level, plan views named by ViewPlanNameNew0
        /// or ViewPlanNameNew1 are renamed to the current plan name, or deleted when a view with
        /// the current name exists. The 3D view named LARViewName0 is handled the same way against
        /// LARViewName. Old room and floor schedules are then removed through ScheduleUtilBase.
        /// Everything runs in a transaction group: a failure inside the renaming transaction rolls
        /// back only that transaction, while a failure elsewhere rolls back the group.
        /// </summary>
        public static void UpdateOldViews(Document doc)
        {
            using (var tg = new TransactionGroup(doc, Resources.UpdateOldViews))
            {
                try
                {
                    tg.Start();
                    using (var t = new Transaction(doc, Resources.UpdateOldViews))
                    {
                        try
                        {
                            #region Find existing or Create Plan Views

                            t.Start();

                            // get the existing levels
                            FilteredElementCollector levelCollector = new FilteredElementCollector(doc);
                            ICollection<Element> levelColl = levelCollector.OfClass(typeof(Level)).ToElements();

                            // get the existing plan views
                            FilteredElementCollector tvfCollector = new FilteredElementCollector(doc);
                            tvfCollector.OfClass(typeof(ViewPlan));
                            tvfCollector.ToElements();

                            // for each level, rename or remove the plan views with old names
                            foreach (Level curLevel in levelColl)
                            {
                                string newPlanViewName = String.Format(Resources.ViewPlanNameNew, Resources.ViewNamePrefix, curLevel.Name);

                                var oldNames = new List<string>();
                                #region Old Names
                                // The old formats are tried in this order. Example: for a level
                                // with no current view and one old view of each format, the
                                // first-format view is renamed and the second is deleted.
                                oldNames.Add(String.Format(Resources.ViewPlanNameNew0, curLevel.Name));
                                oldNames.Add(String.Format(Resources.ViewPlanNameNew1, curLevel.Name));
                                #endregion Old Names

                                // The new-name list is built once per level, before renaming; a
                                // view renamed in this loop is added to it, so further old views
                                // are deleted rather than given the same name.
                                var vpsNew = tvfCollector.Where(element => element.Name == newPlanViewName).Cast<ViewPlan>().ToList();
                                foreach(var oldViewName in oldNames)
                                {
                                    // Each old name is matched by exact name over the views
                                    // gathered before the loop.
                                    var vpsOld = tvfCollector.Where(element => element.Name == oldViewName).Cast<ViewPlan>().ToList();
                                    if (vpsOld.Count > 0)
                                    {
                                        foreach (ViewPlan vp in vpsOld)
                                        {
                                            // found multiple with same name, so update the rooms for each
                                            if (vpsNew.Any())
                                            {
                                                // there is a new plan view so delete the old one
                                                vp.Document.Delete(vp.Id);
                                            }
                                            else
                                            {
                                                vp.Name = newPlanViewName;
                                                vpsNew.Add(vp);
                                            }
                                        }
                                    }
                                }
                            }

                            // there is only one 3D view to check in the Document
                            var views3D = new FilteredElementCollector(doc).OfClass(typeof(View3D)).ToElements();
                            var new3DViewName = Resources.LARViewName;
                            var old3DViewName = Resources.LARViewName0;
                            var new3DViews = views3D.Where(element => element.Name == new3DViewName)
                                .Cast<View3D>().ToList();

                            foreach (View3D vp in
                                views3D.Where(element => element.Name == old3DViewName).Cast<View3D>().ToList())
                            {
                                // a new 3D view exists so delete the old one, otherwise rename it
                                if (new3DViews.Any())
                                {
                                    vp.Document.Delete(vp.Id);
                                }
                                else
                                {
                                    vp.Name = new3DViewName;
                                }
                            }

                            // Commit happens only after all renames and deletions; any exception
                            // goes to the catch below and undoes them all.
                            t.Commit();
                            #endregion Find existing or Create Plan Views
                        }
                        catch
                        {
                            // Only this transaction is undone; the group still goes on to the
                            // schedule cleanup below.
                            t.RollBack();
                        }
                    }

                    // delete the old schedules
                    ScheduleUtilBase.NukeOldRoomSchedules(doc, false);
                    ScheduleUtilBase.NukeOldFloorSchedules(doc, false);
                    // Merges the transactions committed inside the group into one.
                    tg.Assimilate();
                }
                catch
                {
                    // Any exception outside the renaming transaction, including one from the
                    // schedule cleanup, discards every change made in the group.
                    tg.RollBack();
                }
            }
        }
    }
}
