/*
 * Reads and writes analysis-run data for a Revit document through extensible storage on its
 * ProjectInformation element. One top-level entity holds three things: a document-wide string map,
 * a list of run entities, and a map of per-level result points keyed by ElementId. Each run is
 * found by the TimeStamp key in its own string map, and SetTimeStamp has to create a run before
 * the per-run setters can update it. Every setter rereads the top-level entity, changes one part,
 * writes the list or map back and calls SetEntity, so each setter changes the document on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using CCManager;

namespace ThresholdResults
{
    /// <summary>
    /// Has only static methods and no fields, so all state lives in the document's storage and each
    /// call starts from a fresh read of it. Getters fall back to fixed defaults when a run or key
    /// is missing, such as -1, 0, 32.0, "1", high or Processing. Most of them swallow parse and
    /// storage exceptions rather than passing them on.
    /// </summary>
    public class LARDataAccess
    {
        #region private methods
        // ---------------------------------------------------
        private static Entity GetOrCreateLARDataEntity(Document revitDoc)
        {
            // Returns the top-level entity already attached to ProjectInformation, or a new empty
            // one built from the same schema when none is attached. The new entity is not stored
            // until a caller passes it to SetEntity. The result is null only when the schema
            // lookup yields null, and every caller tests for that together with IsValid.
            Entity entity = null;
            Schema larDataSchema = LARData.GetorCreateSchema();
            if (larDataSchema != null)
            {
                entity = revitDoc.ProjectInformation.GetEntity(larDataSchema);
                // Either test sends the case where nothing is stored yet to a fresh entity, so
                // callers get one object to read from and write to in both cases.
                if (entity == null || entity.Schema == null)
                {
                    entity = new Entity(LARData.GetorCreateSchema());
                }
            }
            return entity;
        }

        // ---------------------------------------------------
        private static void SetLARExtStorageValue(Document revitDoc, string fieldName, string fieldValue)
        {
            // Upserts one key in the document-wide string map of the top-level entity rather than
            // in a run, so the value is shared by all runs and replaced on every call. The whole
            // map is read, changed and written back, then the entity is stored. On the very first
            // write this also attaches the top-level entity to the document.
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);
            IDictionary<string, string> nameValuePairs = null;
            Entity larDataEntity = GetOrCreateLARDataEntity(revitDoc);
            if (larDataEntity != null && larDataEntity.IsValid())
            {
                // get the map and add the key value pair again
                nameValuePairs = larDataEntity.Get<IDictionary<string, string>>(LARData.DataField);
                // A missing map means no document-wide value was ever written; the else branch
                // then starts a map holding just this one pair.
                if (nameValuePairs != null)
                {
                    // replace the value if the key is already in the map
                    if (nameValuePairs.ContainsKey(fieldName))
                    {
                        nameValuePairs[fieldName] = fieldValue;
                    }
                    else
                    {
                        nameValuePairs.Add(fieldName, fieldValue);
                    }
                    // Setting the map back puts the change on the local entity; it reaches the
                    // document only through the SetEntity call below.
                    larDataEntity.Set<IDictionary<string, string>>(LARData.DataField, nameValuePairs);
                }
                else
                {
                    // create a new one!
                    nameValuePairs = new Dictionary<string, string>();
                    nameValuePairs.Add(fieldName, fieldValue);
                    larDataEntity.Set<IDictionary<string, string>>(LARData.DataField, nameValuePairs);
                }

                // SetEntity is the step that changes the document, so it needs an open Revit
                // transaction, as every Revit model change does.
                revitDoc.ProjectInformation.SetEntity(larDataEntity);
            }
        }

        /// <summary>
        /// Reads one key from the document-wide map. A missing entity, map or key all give an empty
        /// string, so a caller cannot tell an unset key from one stored as empty. Nothing is
        /// written, even when GetOrCreateLARDataEntity had to build a fresh entity.
        /// </summary>
        private static string GetLARExtStorageValue(Document revitDoc, string fieldName)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name + " for [" + fieldName + "]", 1);
            string fieldValue = string.Empty;
            IDictionary<string, string> nameValuePairs = null;
            Entity larDataEntity = GetOrCreateLARDataEntity(revitDoc);
            if (larDataEntity != null && larDataEntity.IsValid())
            {
                // get the map and retrieve the value
                nameValuePairs = larDataEntity.Get<IDictionary<string, string>>(LARData.DataField);
                if (nameValuePairs != null && nameValuePairs.ContainsKey(fieldName))
                {
                    fieldValue = nameValuePairs[fieldName];
                }
            }
            return fieldValue;
        }
        #endregion

        #region General Helper Functions
        // ---------------------------------------------------
        // This method gets the Document info stored in the extensible storage
        // if none is found, a new one is returned that is not saved
        private static bool GetLARAnalysisInfoEntity(Document revitDoc, bool isPending, out Entity larDataEntity, out Entity analysisInfoEntity)
        {
            bool retVal = false;
            analysisInfoEntity = null;
            larDataEntity = GetOrCreateLARDataEntity(revitDoc);
            if (larDataEntity != null && larDataEntity.IsValid())
            {
                if (isPending)
                {
                    analysisInfoEntity = larDataEntity.Get<Entity>(LARData.AnalysisInfoPending);
                    if (analysisInfoEntity == null || !analysisInfoEntity.IsValid())
                    {
                        analysisInfoEntity = new Entity(AnalysisInfo.GetSchema());
                    }
                }
                else
                {
                    // The empty list made here is replaced at once by the stored list, which is
                    // null when no run was ever stored.
                    IList<Entity> analysisInfoArray = new List<Entity>();
                    analysisInfoArray = larDataEntity.Get<IList<Entity>>(LARData.AnalyisInfo);
                    if (analysisInfoArray == null || analysisInfoArray.Count == 0)
                    {
                        analysisInfoEntity = new Entity(AnalysisInfo.GetSchema());
                    }
                    else
                    {
                        // SetTimeStamp appends each new run, so the last one is the latest.
                        analysisInfoEntity = analysisInfoArray[analysisInfoArray.Count - 1];
                    }
                }
                // larDataEntity is handed back as well, so a caller can write a changed run back
                // into the same top-level entity it came from.
                if (analysisInfoEntity != null && analysisInfoEntity.IsValid())
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Finds the run whose stored TimeStamp equals timestamp. With create set and no match, a
        /// new run holding only that TimeStamp is appended to the list, and the top-level entity is
        /// stored at once, so the run is already in the document on return. With create unset and
        /// no match, analysisInfoEntity stays null and the result is false. That makes every setter
        /// that passes false do nothing for an unknown timestamp.
        /// </summary>
        private static bool GetLARAnalysisInfoEntity(Document revitDoc, string timestamp, 
            out Entity larDataEntity, out Entity analysisInfoEntity, bool create=false)
        {
            bool retVal = false;
            analysisInfoEntity = null;

            larDataEntity = GetOrCreateLARDataEntity(revitDoc);
            if (larDataEntity != null && larDataEntity.IsValid())
            {
                IList<Entity> analysisInfoArray = new List<Entity>();
                analysisInfoArray = larDataEntity.Get<IList<Entity>>(LARData.AnalyisInfo);
                // An empty list without create falls to the else branch, where the search finds
                // nothing and the method returns false.
                if ((analysisInfoArray == null || analysisInfoArray.Count == 0) && create)
                {
                    // make new analysis
                    analysisInfoEntity = new Entity(AnalysisInfo.GetSchema());
                    IDictionary<string, string> nameValuePairs = new Dictionary<string, string>();
                    // The new run's map starts with only the TimeStamp key, so
                    // GetAnalysisInfoIndexForTimeStamp can find it on later calls.
                    nameValuePairs.Add(AnalysisInfo.TimeStamp, timestamp);
                    analysisInfoEntity.Set<IDictionary<string, string>>(AnalysisInfo.DataField, nameValuePairs);
                    analysisInfoArray.Add(analysisInfoEntity);
                    larDataEntity.Set<IList<Entity>>(LARData.AnalyisInfo, analysisInfoArray);
                    revitDoc.ProjectInformation.SetEntity(larDataEntity);
                }
                else
                {
                    // get the analysis for the specific time stamp
                    int index = GetAnalysisInfoIndexForTimeStamp(analysisInfoArray, timestamp);
                    // Example: with runs stamped T1 and T2, timestamp T2 gives index 1 and that
                    // stored entity is returned. Timestamp T3 gives -1, which adds a third run
                    // only when create is set.
                    if (index >= 0)
                    {
                        analysisInfoEntity = analysisInfoArray[index];
                    }
                    else if (create)
                    {
                        // Same steps as the empty-list branch, except the new run is appended
                        // after the existing runs.
                        analysisInfoEntity = new Entity(AnalysisInfo.GetSchema());
                        IDictionary<string, string> nameValuePairs = new Dictionary<string, string>();
                        nameValuePairs.Add(AnalysisInfo.TimeStamp, timestamp);
                        analysisInfoEntity.Set<IDictionary<string, string>>(AnalysisInfo.DataField, nameValuePairs);
                        analysisInfoArray.Add(analysisInfoEntity);
                        larDataEntity.Set<IList<Entity>>(LARData.AnalyisInfo, analysisInfoArray);
                        revitDoc.ProjectInformation.SetEntity(larDataEntity);
                    }
                }
                if (analysisInfoEntity != null && analysisInfoEntity.IsValid())
                {
                    retVal = true;
                }
            }
            return retVal;

        }

        /// <summary>
        /// Linear search that returns the index of the first run whose TimeStamp matches, or -1.
        /// Runs without a map or without a TimeStamp key are skipped rather than failing. If two
        /// runs carry the same stamp, only the first is ever found, so updates and removals by
        /// timestamp reach only that one. The list passed in must not be null.
        /// </summary>
        private static int GetAnalysisInfoIndexForTimeStamp(IList<Entity> analysisInfoArray, string timestamp)
        {
            int index = -1;
            for (int i=0; i<analysisInfoArray.Count; i++)
            {
                IDictionary<string, string> nameValuePairs = analysisInfoArray[i].Get<IDictionary<string, string>>(AnalysisInfo.DataField);
                if (nameValuePairs != null)
                {
                    if (nameValuePairs.ContainsKey(AnalysisInfo.TimeStamp))
                    {
                        // string.CompareTo compares under the current culture, and a result of 0
                        // counts as a match. A stamp must therefore be looked up with the same
                        // text it was stored with.
                        if (timestamp.CompareTo(nameValuePairs[AnalysisInfo.TimeStamp]) == 0)
                        {
                            index = i;
                            break;
                        }
                    }
                }
            }

            return index;
        }

        // ---------------------------------------------------
        private static bool GetLARAnalysisInfoEntities(Document revitDoc, out Entity larDataEntity, 
            out IList<Entity> analysisInfoArray)
        {
            // Hands back the raw stored run list and reports whether it exists. When the field was
            // never set, the out list ends up null rather than the empty list made first, and the
            // result is false.
            bool retVal = false;
            analysisInfoArray = new List<Entity>();

            larDataEntity = GetOrCreateLARDataEntity(revitDoc);
            if (larDataEntity != null && larDataEntity.IsValid())
            {
                analysisInfoArray = larDataEntity.Get<IList<Entity>>(LARData.AnalyisInfo);
                if (analysisInfoArray != null)
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        // ------------------------------------------------------
        private static void SaveAnalysisEntity(Document revitDoc, Entity analysisInfoEntity, 
            Entity larDataEntity, string timestamp)
        {
            // Writes analysisInfoEntity over the stored run with the same timestamp, then stores
            // the top-level entity. Nothing happens when the list is missing or empty, or has no
            // run with that stamp. This method therefore never adds a run; only
            // GetLARAnalysisInfoEntity with create does.
            IList<Entity> analysisInfoArray = new List<Entity>();
            analysisInfoArray = larDataEntity.Get<IList<Entity>>(LARData.AnalyisInfo);
            if (analysisInfoArray != null && analysisInfoArray.Count > 0)
            {
                int index = GetAnalysisInfoIndexForTimeStamp(analysisInfoArray, timestamp);
                if (index >= 0)
                {
                    // The slot is reassigned and the whole list set back, because a run is kept
                    // only as an entry of the list field on the top-level entity.
                    analysisInfoArray[index] = analysisInfoEntity;
                    larDataEntity.Set<IList<Entity>>(LARData.AnalyisInfo, analysisInfoArray);
                    revitDoc.ProjectInformation.SetEntity(larDataEntity);
                }
            }

        }

        /// <summary>
        /// Puts a run at the front of the list. With replace it overwrites entry 0, or adds it when
        /// the list is empty; without replace it inserts it before all existing runs. Example: runs
        /// [A, B] become [N, B] with replace and [N, A, B] without. The stored list is used without
        /// a null check, so the run field must already be set.
        /// </summary>
        private static void SaveNewAnalysisEntity(Document revitDoc, Entity analysisInfoEntity,
            Entity larDataEntity, bool replace=true)
        {
            IList<Entity> analysisInfoArray = new List<Entity>();
            analysisInfoArray = larDataEntity.Get<IList<Entity>>(LARData.AnalyisInfo);
            if (replace)
            {
                if (analysisInfoArray.Count == 0)
                {
                    analysisInfoArray.Add(analysisInfoEntity);
                }
                else
                {
                    analysisInfoArray[0] = analysisInfoEntity;
                }
            }
            else
            {
                analysisInfoArray.Insert(0, analysisInfoEntity);
            }
            larDataEntity.Set<IList<Entity>>(LARData.AnalyisInfo, analysisInfoArray);
            revitDoc.ProjectInformation.SetEntity(larDataEntity);
        }

        /// <summary>
        /// Copies the value for key into value, or an empty string when the key is absent. Getters
        /// use it after GetAnalysisInfoValues, which leaves out keys that the run does not store.
        /// </summary>
        private static void SetStringValueFromDictionaryForKey(Dictionary<string, string> nameValuePairs,
            string key, out string value)
        {
            value = String.Empty;
            if (nameValuePairs.ContainsKey(key))
            {
                value = nameValuePairs[key];
            }
        }

        /// <summary>
        /// A missing key gives 0.0, and so does text that does not parse, because TryParse sets its
        /// output to zero on failure. Example: "12.5" gives 12.5 and "n/a" gives 0.0. Values are
        /// written with double.ToString and read here under the current culture, so both sides
        /// share one format only while the culture is unchanged.
        /// </summary>
        private static void SetDoubleValueFromDictionaryForKey(Dictionary<string, string> nameValuePairs,
            string key, out double value)
        {
            value = 0.0;
            if (nameValuePairs.ContainsKey(key))
            {
                double.TryParse(nameValuePairs[key], out value);
            }
        }

        #endregion

        #region Analysis Info Data
        // --------------------------------------------------
        public static List<string> GetListOfStoredAnalysisRunTimeStamps(Document revitDoc)
        {
            // Returns the TimeStamp of each stored run in list order. A run whose map lacks a
            // TimeStamp is given the current time and the change is stored, so this getter can
            // change the document and then needs an open transaction. A run that throws while
            // being read is left out of the result.
            List<string> timeStamps = new List<string>();
            IList<Entity> analysisInfoArray = new List<Entity>();
            Entity larDataEntity;
            if (GetLARAnalysisInfoEntities(revitDoc, out larDataEntity, out analysisInfoArray))
            {
                if (analysisInfoArray != null)
                {
                    foreach (Entity analInfoEntity in analysisInfoArray)
                    {
                        IDictionary<string, string> nameValuePairs = null;
                        try
                        {
                            // A run with no map gives null here and is skipped without adding a
                            // stamp.
                            nameValuePairs = analInfoEntity.Get<IDictionary<string, string>>(AnalysisInfo.DataField);
                            if (nameValuePairs != null)
                            {
                                if (nameValuePairs.ContainsKey(AnalysisInfo.TimeStamp))
                                {
                                    timeStamps.Add(nameValuePairs[AnalysisInfo.TimeStamp]);
                                }
                                else
                                {
                                    // fix it
                                    nameValuePairs.Add(AnalysisInfo.TimeStamp, DateTime.Now.ToString(@"MM\/dd\/yyyy HH:mm:ss"));
                                    // The escaped slashes keep literal slashes whatever the
                                    // culture's date separator is, and later lookups must pass
                                    // this exact text. Two runs repaired within the same second
                                    // get the same stamp, and lookups by that stamp then reach
                                    // only the first of them.
                                    analInfoEntity.Set<IDictionary<string, string>>(AnalysisInfo.DataField, nameValuePairs);
                                    // The whole list is set back because the repaired run is one
                                    // of its entries, and each repaired run stores the list again.
                                    larDataEntity.Set<IList<Entity>>(LARData.AnalyisInfo, analysisInfoArray);
                                    revitDoc.ProjectInformation.SetEntity(larDataEntity);
                                    
                                    timeStamps.Add(nameValuePairs[AnalysisInfo.TimeStamp]);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // there is no name value pair added to the entity, do nothing at this point
                        }

                    }
                }
            }
            return timeStamps;
        } // GetListOfStoredAnalysisRunTimeStamps()

        // methods for getting and setting stored values of different sorts
        #region FloorJobInfo
        // --------------------------------------------------
        public static bool SetFloorJobInfo(Document revitDoc, IList<FloorJobInfo> jobsInfo, string timestamp, int version=-1)
        {
            // Replaces the job list of the run matching timestamp with entities built from
            // jobsInfo. The version argument is not written into storage; GetFloorJobInfo later
            // takes the version from its own runVer argument. When no run has this timestamp,
            // nothing is stored and the result is still true. The result is false only after an
            // exception, which is logged to both logs.
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 2);
            RDALogger.LogMessage(RDALogger.ProcLog, MethodBase.GetCurrentMethod().Name, 2);
            bool bRetVal = true;
            try
            {
                // get or create schema
                Schema jobInfoSchema = AnalaysisJobInfo.GetJobSchema();
                // A null schema skips all work and still returns true.
                if (jobInfoSchema != null)
                {
                    // populate all job infos into a new list
                    IList<Entity> jobInfoEntities = new List<Entity>();
                    for (int i = 0; i < jobsInfo.Count; i++)
                    {
                        FloorJobInfo fjob = jobsInfo[i];
                        fjob.Version = version;
                        {
                            // Each job becomes its own entity with four typed fields. The list is
                            // built in full before the run is touched, so an exception here leaves
                            // the stored data unchanged.
                            Entity jobInfoEntity = new Entity(jobInfoSchema);
                            jobInfoEntity.Set<ElementId>(AnalaysisJobInfo.FloorId, fjob.FloorId);
                            jobInfoEntity.Set<string>(AnalaysisJobInfo.JobId, fjob.JobId);
                            jobInfoEntity.Set<string>(AnalaysisJobInfo.SDFPath, fjob.JobPathInfo);
                            jobInfoEntity.Set<bool>(AnalaysisJobInfo.PathProcessed, fjob.PathProcessed);
                            jobInfoEntities.Add(jobInfoEntity);
                        }
                    }
                    // will replace the existing entry for a particular time stamp
                    Entity larDataEntity;
                    Entity analysisInfoEntity;
                    // create is not passed, so the run must already exist, which SetTimeStamp
                    // arranges.
                    if (GetLARAnalysisInfoEntity(revitDoc, timestamp, out larDataEntity, out analysisInfoEntity))
                    {
                        // The new list replaces the old one entirely, so jobs missing from
                        // jobsInfo are dropped from the run.
                        analysisInfoEntity.Set<IList<Entity>>(AnalysisInfo.JobInfo, jobInfoEntities);
                        SaveAnalysisEntity(revitDoc, analysisInfoEntity, larDataEntity, timestamp);
                    }
                }
            }
            catch
            {
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 2);
                RDALogger.LogMessage(RDALogger.ProcLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 2);
                bRetVal = false;
            }

            return bRetVal;
        }
        #region GetFloorJobsInfo
        // ----------------------------------------------------
        public static IList<FloorJobInfo> GetFloorJobsInfos(Document revitDoc, string timestamp, int runVer)
        {
            // Looks up the run by timestamp and converts its job entities. An unknown timestamp or
            // any exception gives an empty list, and an exception is logged with its message.
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);
            // new list of floor job info
            IList<FloorJobInfo> jobsInfo = new List<FloorJobInfo>();

            try
            {
                Entity larDataEntity;
                Entity analysisInfoEntity;
                if (GetLARAnalysisInfoEntity(revitDoc, timestamp, out larDataEntity, out analysisInfoEntity))
                {
                    // list of entities that contain job Info data
                    jobsInfo = GetFloorJobInfo(revitDoc, analysisInfoEntity, runVer);
                }
            }
            catch (Exception e)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 0);
                RDALogger.LogMessage(RDALogger.MainLog, String.Format(Resources.ExceptionLogMessage, e.Message), 0);
            }

            return jobsInfo;
        } // GetFloorJobsInfos()
        #endregion

        /// <summary>
        /// Rebuilds one FloorJobInfo per stored job entity, in stored order, from a run entity the
        /// caller already holds. It catches no exceptions itself; GetFloorJobsInfos wraps it in a
        /// try block.
        /// </summary>
        public static IList<FloorJobInfo> GetFloorJobInfo(Document revitDoc, Entity analInfoEntity, int runVer)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);
            IList<FloorJobInfo> jobsInfo = new List<FloorJobInfo>();

            IList<Entity> jobInfoEntities = new List<Entity>();
            jobInfoEntities = analInfoEntity.Get<IList<Entity>>(AnalysisInfo.JobInfo);
            for (int i = 0; i < jobInfoEntities.Count; i++)
            {
                Entity jobInfoEntity = jobInfoEntities[i];
                ElementId floorId = jobInfoEntity.Get<ElementId>(AnalaysisJobInfo.FloorId);
                string jobId = jobInfoEntity.Get<string>(AnalaysisJobInfo.JobId);
                string sdfPath = jobInfoEntity.Get<string>(AnalaysisJobInfo.SDFPath);
                bool pathProcessed = jobInfoEntity.Get<bool>(AnalaysisJobInfo.PathProcessed);

                // The version is taken from runVer, not from storage. The scene json is filled only
                // when runVer is above 1. Example: runVer 1 gives an empty SceneJson, runVer 2
                // gives the stored SDF path.
                int version = runVer;
                string sceneJson = runVer > 1 ? sdfPath : "";

                FloorJobInfo fjob = new FloorJobInfo(jobId, floorId, version, sceneJson, sdfPath, pathProcessed);
                jobsInfo.Add(fjob);
            }

            return jobsInfo;
        }
        #endregion LevelResults
        /// <summary>
        /// Replaces the whole per-level results map on the top-level entity and stores it, so
        /// callers must pass the complete map rather than just the changed level.
        /// </summary>
        private static void SaveLevelResultsMap(Document revitDoc, IDictionary<ElementId, Entity> levelResults, Entity larDataEntity)
        {
            larDataEntity.Set<IDictionary<ElementId, Entity>>(LARData.ResultsField, levelResults);
            revitDoc.ProjectInformation.SetEntity(larDataEntity);
        }

        // --------------------------------------------------
        // old methods created for analysis info schema map
        private static void SetAnalysisInfoValue(Document revitDoc, string fieldName,
            string fieldValue, string timestamp, bool create=false)
        {
            // get existing analysis info
            Entity larDataEntity;
            // Upserts one key in the string map of the run stamped timestamp and saves that run
            // back in its slot. create is accepted, but the lookup runs with false, so an unknown
            // timestamp writes nothing and reports nothing. Most per-run setters here go through
            // this method, and each call reads and stores the whole top-level entity once.
            Entity analysisInfoEntity;
            if (GetLARAnalysisInfoEntity(revitDoc, timestamp, out larDataEntity, out analysisInfoEntity, false))
            {
                // get the map and add the key value pair again
                IDictionary<string, string> nameValuePairs = null;
                nameValuePairs = analysisInfoEntity.Get<IDictionary<string, string>>(AnalysisInfo.DataField);
                // Runs made by create already hold a map with TimeStamp; the else branch serves
                // runs stored without any map.
                if (nameValuePairs != null)
                {
                    // replace the value if the key is already in the map
                    if (nameValuePairs.ContainsKey(fieldName))
                    {
                        nameValuePairs[fieldName] = fieldValue;
                    }
                    else
                    {
                        nameValuePairs.Add(fieldName, fieldValue);
                    }
                    analysisInfoEntity.Set<IDictionary<string, string>>(AnalysisInfo.DataField, nameValuePairs);
                }
                else
                {
                    // create a new one!
                    nameValuePairs = new Dictionary<string, string>();
                    nameValuePairs.Add(fieldName, fieldValue);
                    analysisInfoEntity.Set<IDictionary<string, string>>(AnalysisInfo.DataField, nameValuePairs);
                }

                // This write-back is needed because the run lives inside the list; without it the
                // change stays on the local run entity.
                SaveAnalysisEntity(revitDoc, analysisInfoEntity, larDataEntity, timestamp);
            }
        }

        // --------------------------------------------------
        private static void SetAnalysisInfoValues(Document revitDoc, Dictionary<string, string> nameValuePairs, string timestamp, bool create=false)
        {
            // get existing analysis info
            Entity larDataEntity;
            Entity analysisInfoEntity;
            // Merges several pairs into the run's map with one read and one save, where
            // SetAnalysisInfoValue needs one save per key. Existing keys not in nameValuePairs are
            // kept, and keys present in both take the new value. Example: stored {A:1, B:2} merged
            // with {B:5, C:7} gives {A:1, B:5, C:7}. An unknown timestamp writes nothing.
            if (GetLARAnalysisInfoEntity(revitDoc, timestamp, out larDataEntity, out analysisInfoEntity, false))
            {
                // get the map and update all key/value pairs
                IDictionary<string, string> existingNameValuePairs = null;
                existingNameValuePairs = analysisInfoEntity.Get<IDictionary<string, string>>(AnalysisInfo.DataField);
                if (existingNameValuePairs != null)
                {
                    // replace the value if the key is already in the map
                    foreach (KeyValuePair<string, string> kvp in nameValuePairs)
                    {
                        if (existingNameValuePairs.ContainsKey(kvp.Key))
                        {
                            existingNameValuePairs[kvp.Key] = kvp.Value;
                        }
                        else
                        {
                            existingNameValuePairs.Add(kvp.Key, kvp.Value);
                        }
                    }
                    analysisInfoEntity.Set<IDictionary<string, string>>(AnalysisInfo.DataField, existingNameValuePairs);
                }
                else
                {
                    // create a new one!
                    existingNameValuePairs = new Dictionary<string, string>();
                    foreach (KeyValuePair<string, string> kvp in nameValuePairs)
                    {
                        existingNameValuePairs.Add(kvp.Key, kvp.Value);
                    }
                    analysisInfoEntity.Set<IDictionary<string, string>>(AnalysisInfo.DataField, existingNameValuePairs);
                }

                SaveAnalysisEntity(revitDoc, analysisInfoEntity, larDataEntity, timestamp);
            }
        }

        // --------------------------------------------------
        private static bool GetAnalysisInfoValue(Document revitDoc, string fieldName, bool pending,
            out string value)
        {
            // Reads one key from the pending run or, without pending, from the last run in the
            // list. The result is true only when the key is present; otherwise value is empty and
            // the result false, including when reading the map throws.
            bool bRetVal = false;
            value = "";
            Entity larDataEntity;
            Entity analysisInfoEntity;
            if (GetLARAnalysisInfoEntity(revitDoc, pending, out larDataEntity, out analysisInfoEntity))
            {
                // get the map and retrieve the value
                IDictionary<string, string> nameValuePairs = null;
                try
                {
                    nameValuePairs = analysisInfoEntity.Get<IDictionary<string, string>>(AnalysisInfo.DataField);
                    if (nameValuePairs != null && nameValuePairs.ContainsKey(fieldName))
                    {
                        value = nameValuePairs[fieldName];
                        bRetVal = true;
                    }
                }
                catch (Exception)
                {
                }
            }
            return bRetVal;
        } // GetAnalysisInfoValue

        /// <summary>
        /// Same lookup against the run stamped timestamp. No run, no map, no key or an exception
        /// all give false with an empty value. The getters below test either the result or the
        /// emptiness of value to decide whether to keep their defaults.
        /// </summary>
        private static bool GetAnalysisInfoValue(Document revitDoc, string fieldName, 
            string timestamp, out string value)
        {
            bool bRetVal = false;
            value = "";

            Entity larDataEntity;
            Entity analysisInfoEntity;
            if (GetLARAnalysisInfoEntity(revitDoc, timestamp, out larDataEntity, out analysisInfoEntity))
            {
                // get the map and retrieve the value
                IDictionary<string, string> nameValuePairs = null;
                try
                {
                    nameValuePairs = analysisInfoEntity.Get<IDictionary<string, string>>(AnalysisInfo.DataField);
                    if (nameValuePairs != null && nameValuePairs.ContainsKey(fieldName))
                    {
                        value = nameValuePairs[fieldName];
                        bRetVal = true;
                    }
                }
                catch (Exception)
                {
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Collects, in one read, the requested keys that the run stores; absent keys are left out
        /// rather than mapped to empty strings. A name listed twice makes Add throw on the second
        /// copy, and the catch then returns only the pairs gathered before it. An unknown timestamp
        /// gives an empty dictionary, so callers keep their defaults.
        /// </summary>
        private static Dictionary<string, string> GetAnalysisInfoValues(Document revitDoc, List<string> fieldNames, string timestamp)
        {
            Dictionary<string, string> retVal = new Dictionary<string, string>();

            Entity larDataEntity;
            Entity analysisInfoEntity;
            if (GetLARAnalysisInfoEntity(revitDoc, timestamp, out larDataEntity, out analysisInfoEntity, false))
            {
                // get the map and retrieve the values
                IDictionary<string, string> nameValuePairs = null;
                try
                {
                    nameValuePairs = analysisInfoEntity.Get<IDictionary<string, string>>(AnalysisInfo.DataField);
                    if (nameValuePairs != null)
                    {
                        foreach (string name in fieldNames)
                        {
                            if (nameValuePairs.ContainsKey(name))
                            {
                                retVal.Add(name, nameValuePairs[name]);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return retVal;
        }

        #endregion

        #region Environment Data
        // --------------------------------------------------
        #region Create, save and retrieve methods
        private static Entity CreateEnvironment(string dateAndTime, double dhi, double dni, double ghi)
        {
            // Builds an unsaved environment entity whose map holds the date text and the three
            // solar values as double.ToString text. If setting the map throws, the entity is still
            // returned, just without its map, rather than as null.
            Entity environment = new Entity(EnvironmentInfo.GetSchema());
            try
            {
                // populate all values
                IDictionary<string, string> nameValuePairs = new Dictionary<string, string>();
                nameValuePairs.Add(EnvironmentInfo.DateAndTime, dateAndTime);
                nameValuePairs.Add(EnvironmentInfo.GHI, ghi.ToString());
                nameValuePairs.Add(EnvironmentInfo.DHI, dhi.ToString());
                nameValuePairs.Add(EnvironmentInfo.DNI, dni.ToString());
                environment.Set<IDictionary<string, string>>(EnvironmentInfo.DataField, nameValuePairs);
            }
            catch (Exception) 
            {
            }
            return environment;
        }

        private static Entity CreateEnvironmentWithoutSolarValues(string dateAndTime)
        {
            // Same as CreateEnvironment but stores only the date text. The solar keys are absent,
            // so GetEnvironments leaves those sky values unset.
            Entity environment = new Entity(EnvironmentInfo.GetSchema());
            try
            {
                // populate all values
                IDictionary<string, string> nameValuePairs = new Dictionary<string, string>();
                nameValuePairs.Add(EnvironmentInfo.DateAndTime, dateAndTime);
                environment.Set<IDictionary<string, string>>(EnvironmentInfo.DataField, nameValuePairs);
            }
            catch (Exception)
            {
            }
            return environment;
        }

        private static string GetDateAndTimeFromEnvironment(Entity environmentEntity)
        {
            string dateTime = String.Empty;
            return dateTime;
        }
        #endregion

        #endregion

        #region SPD and DO data
        public static void SetSpdViewPhaseDOSettings(Document revitDoc, string timestamp, int spdPhaseFilterId, string spdPhaseFilterName, int spdPhaseId, string spdPhaseName,
           int spdDesignOptionActiveId, string spdDesignOptionActiveName, List<int> spdDesignOptionPrimaryIds, List<string> spdDesignOptionPrimaryNames)
        {
            // Stores phase and design-option settings of the run as separate keys, each through
            // its own SetAnalysisInfoValue call. A run that lacks the timestamp receives none of
            // them, and each call stores the document once. Ids are kept as decimal text and the
            // two lists as comma-joined text, which GetSpdViewPhaseDOSettings parses back.
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 2);

            // 1 - spdViewPhaseFilterId
            RDALogger.LogMessage(RDALogger.MainLog, "- SpdPhaseFilterId: " + spdPhaseFilterId, 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdPhaseFilterId, spdPhaseFilterId.ToString(), timestamp);
            RDALogger.LogMessage(RDALogger.MainLog, "- SpdPhaseFilterName: " + spdPhaseFilterName, 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdPhaseFilterName, spdPhaseFilterName, timestamp);
            // 2 - spdViewPhaseId
            RDALogger.LogMessage(RDALogger.MainLog, "- SpdPhaseId: " + spdPhaseId, 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdPhaseId, spdPhaseId.ToString(), timestamp);
            RDALogger.LogMessage(RDALogger.MainLog, "- SpdPhaseName: " + spdPhaseName, 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdPhaseName, spdPhaseName, timestamp);
            // 3 - spdViewDesignOptionActiveId
            RDALogger.LogMessage(RDALogger.MainLog, "- spdDesignOptionActiveId: " + spdDesignOptionActiveId, 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdDesignOptionActiveId, spdDesignOptionActiveId.ToString(), timestamp);
            RDALogger.LogMessage(RDALogger.MainLog, "- spdDesignOptionActiveName: " + spdDesignOptionActiveName, 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdDesignOptionActiveName, spdDesignOptionActiveName, timestamp);
            // 4 - spdViewDesignOptionPrimaryIds
            string ids = string.Join<int>(",", spdDesignOptionPrimaryIds);
            RDALogger.LogMessage(RDALogger.MainLog, "- SpdPrimaryDesignOptionIds: " + ids, 3);
            // Example: ids [3, 17] are stored as "3,17". An empty list is stored as an empty
            // string and reads back as an empty list.
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdDesignOptionPrimaryIds, ids, timestamp);
            // 5 - spdViewDesignOptionPrimaryNames
            string names = string.Join(",", spdDesignOptionPrimaryNames);
            RDALogger.LogMessage(RDALogger.MainLog, "- SpdPrimaryDesignOptionNames: " + names, 3);
            // The names are joined without escaping, so a name that contains a comma reads back as
            // two entries.
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdDesignOptionPrimaryNames, names, timestamp);
        }

        public static void GetSpdViewPhaseDOSettings(Document revitDoc, out int spdPhaseFilterId, out string spdPhaseFilterName,
                out int spdPhaseId, out string spdPhaseName,
                out int spdDesignOptionActiveId, out string spdDesignOptionActiveName, out List<int> spdDesignOptionPrimaryIds,
                out List<string> spdDesignOptionPrimaryNames, string timestamp)
        {
            // Every output starts at its not-stored value: -1 for ids, empty text for names and
            // empty lists. Each is overwritten only when its key holds non-empty text. A stored id
            // that does not parse ends as 0, not -1, because TryParse zeroes its output on
            // failure; for example "abc" for SpdPhaseId gives 0.
            spdPhaseFilterId = -1;
            spdPhaseFilterName = "";
            spdPhaseId = -1;
            spdPhaseName = "";
            spdDesignOptionActiveId = -1;
            spdDesignOptionActiveName = "";
            spdDesignOptionPrimaryIds = new List<int>();
            spdDesignOptionPrimaryNames = new List<string>();

            // value is reused across lookups, and each GetAnalysisInfoValue call resets it to
            // empty first, so a missing key never carries over the previous key's text.
            string value = "";
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdPhaseFilterId, timestamp, out value);
            if (!String.IsNullOrEmpty(value))
            {
                try
                {
                    int.TryParse(value, out spdPhaseFilterId);
                }
                catch (Exception)
                {
                }
            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdPhaseFilterName, timestamp, out value);
            if (!String.IsNullOrEmpty(value))
            {
                spdPhaseFilterName = value;
            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdPhaseId, timestamp, out value);
            if (!String.IsNullOrEmpty(value))
            {
                try
                {
                    int.TryParse(value, out spdPhaseId);
                }
                catch (Exception)
                {
                }
            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdPhaseName, timestamp, out value);
            if (!String.IsNullOrEmpty(value))
            {
                spdPhaseName = value;
            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdDesignOptionActiveId, timestamp, out value);
            if (!String.IsNullOrEmpty(value))
            {
                try
                {
                    int.TryParse(value, out spdDesignOptionActiveId);
                }
                catch (Exception)
                {
                }
            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdDesignOptionActiveName, timestamp, out value);
            if (!String.IsNullOrEmpty(value))
            {
                spdDesignOptionActiveName = value;
            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdDesignOptionPrimaryIds, timestamp, out value);
            if (!String.IsNullOrEmpty(value))
            {
                // Entries that are not integers are dropped one by one. Example: "3,x,5" gives [3,
                // 5], and "3,,5" also gives [3, 5].
                var idsAsStrings = value.Split(',').ToList();
                foreach (string idStr in idsAsStrings)
                {
                    int id;
                    if (int.TryParse(idStr, out id))
                    {
                        spdDesignOptionPrimaryIds.Add(id);
                    }
                }
            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdDesignOptionPrimaryNames, timestamp, out value);
            if (!String.IsNullOrEmpty(value))
            {
                // Unlike the ids, names are kept exactly as split, so empty entries stay; "a,,b"
                // gives three names with an empty middle one.
                spdDesignOptionPrimaryNames = value.Split(',').ToList();
            }
        }
        #endregion

        #region Thresholds and Results


        // --------------------------------------------------
        public static void SetSDAASEThresholds(Document revitDoc, string timestamp, int sDAIllumThresh=300, int sDAPctHrThresh=50,
              int sDA2PntsThresh = 55, int sDA3PntsThresh= 75, int aSEIllumThresh=1000,
            int aSENumHrThresh=250, int aSEArPctThresh=20)
        {
            // persist these values into the database
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SDAIllumThresh, sDAIllumThresh.ToString(), timestamp);
            // Stores the seven sDA and ASE thresholds of the run as decimal text, with one
            // SetAnalysisInfoValue call each. That means seven reads and seven stores of the
            // top-level entity. aSEArPctThresh is kept under the ASEFailAThresh key, which
            // GetSDAASEThresholds reads back into the same parameter. An unknown timestamp stores
            // none of them.
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SDAPctHrThresh, sDAPctHrThresh.ToString(), timestamp);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SDA2PntsThresh, sDA2PntsThresh.ToString(), timestamp);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SDA3PntsThresh, sDA3PntsThresh.ToString(), timestamp);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.ASEIllumThresh, aSEIllumThresh.ToString(), timestamp);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.ASENumHrThresh, aSENumHrThresh.ToString(), timestamp);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.ASEFailAThresh, aSEArPctThresh.ToString(), timestamp);
        } // SetSDAASEThresholds()

        /// <summary>
        /// Each threshold keeps its default when its key is missing or empty. 300, 50, 55, 75, 1000
        /// and 250 match the setter's defaults, while aSEArPctThresh falls back to -1 rather than
        /// the setter's 20. Stored text that does not parse yields 0, as TryParse zeroes its
        /// output.
        /// </summary>
        public static void GetSDAASEThresholds(Document revitDoc, out int sDAIllumThresh, out int sDAPctHrThresh,
            out int sDA2PntsThresh, out int sDA3PntsThresh, out int aSEIllumThresh, out int aSENumHrThresh, 
            out int aSEArPctThresh, string timestamp)
        {
            sDAIllumThresh = 300;
            sDAPctHrThresh = 50;
            sDA2PntsThresh = 55;
            sDA3PntsThresh = 75;
            aSEIllumThresh = 1000;
            aSENumHrThresh = 250;
            aSEArPctThresh = -1;
            // fieldValue is reset to empty by each lookup, so every threshold is judged only by
            // its own key.
            string fieldValue = "";
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SDAIllumThresh, timestamp, out fieldValue);
            if (!String.IsNullOrEmpty(fieldValue))
            {
                try
                {
                    int.TryParse(fieldValue, out sDAIllumThresh);
                }
                catch (Exception)
                {
                }
            }
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SDAPctHrThresh, timestamp, out fieldValue);
            if (!String.IsNullOrEmpty(fieldValue))
            {
                try
                {
                    int.TryParse(fieldValue, out sDAPctHrThresh);
                }
                catch (Exception)
                {
                }
            }
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SDA2PntsThresh, timestamp, out fieldValue);
            if (!String.IsNullOrEmpty(fieldValue))
            {
                try
                {
                    int.TryParse(fieldValue, out sDA2PntsThresh);
                }
                catch (Exception)
                {
                }
            }
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SDA3PntsThresh, timestamp, out fieldValue);
            if (!String.IsNullOrEmpty(fieldValue))
            {
                try
                {
                    int.TryParse(fieldValue, out sDA3PntsThresh);
                }
                catch (Exception)
                {
                }
            }
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.ASEIllumThresh, timestamp, out fieldValue);
            if (!String.IsNullOrEmpty(fieldValue))
            {
                try
                {
                    int.TryParse(fieldValue, out aSEIllumThresh);
                }
                catch (Exception)
                {
                }
            }
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.ASENumHrThresh, timestamp, out fieldValue);
            if (!String.IsNullOrEmpty(fieldValue))
            {
                try
                {
                    int.TryParse(fieldValue, out aSENumHrThresh);
                }
                catch (Exception)
                {
                }
            }
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.ASEFailAThresh, timestamp, out fieldValue);
            if (!String.IsNullOrEmpty(fieldValue))
            {
                try
                {
                    int.TryParse(fieldValue, out aSEArPctThresh);
                }
                catch (Exception)
                {
                }
            }
        } // GetSDAASEThresholds()

        /// <summary>
        /// Stores the two solar access thresholds of the run as decimal text, with one save each;
        /// nothing is stored for an unknown timestamp.
        /// </summary>
        public static void SetSolarAccessThresholds(Document revitDoc, int saHoursThresh, 
            int saIllumThresh, string timestamp)
        {
            // persist these values into the database
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SAMinHoursThresh, saHoursThresh.ToString(), timestamp);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SADirIllumThresh, saIllumThresh.ToString(), timestamp);
        }

        /// <summary>
        /// Both outputs default to 0, which is also what unparsable stored text gives, so a 0
        /// result cannot tell a missing key from a bad one.
        /// </summary>
        public static void GetSolarAccessThresholds(Document revitDoc, out int saMinHoursThresh, out int saDirIllumThresh, 
            string timestamp)
        {
            saMinHoursThresh = 0;
            saDirIllumThresh = 0;
            string fieldValue = "";
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SAMinHoursThresh, timestamp, out fieldValue);
            if (!String.IsNullOrEmpty(fieldValue))
            {
                try
                {
                    int.TryParse(fieldValue, out saMinHoursThresh);
                }
                catch (Exception)
                {
                }
            }
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SADirIllumThresh, timestamp, out fieldValue);
            if (!String.IsNullOrEmpty(fieldValue))
            {
                try
                {
                    int.TryParse(fieldValue, out saDirIllumThresh);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Writes the eleven whole-building illuminance figures of the run in a single merge and
        /// save through SetAnalysisInfoValues. Each double is stored as current-culture ToString
        /// text. GetWholeBuildingResultsIlluminance parses them back and gives 0.0 for any value it
        /// cannot read.
        /// </summary>
        public static void SetWholeBuildingResultsIlluminance(Document revitDoc, string timestamp,
           double percentBelowTime1, double percentWithinTime1, double percentAboveTime1,
           double percentBelowTime2, double percentWithinTime2, double percentAboveTime2,
           double percentBelowTimes, double percentWithinTimes, double percentAboveTimes,
           double averageTime1, double averageTime2
           )
        {
            Dictionary<string, string> nameValuePairs = new Dictionary<string, string>();
            nameValuePairs.Add(AnalysisInfo.IllumPercentBelowTime1, percentBelowTime1.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumPercentWithinTime1, percentWithinTime1.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumPercentAboveTime1, percentAboveTime1.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumPercentBelowTime2, percentBelowTime2.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumPercentWithinTime2, percentWithinTime2.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumPercentAboveTime2, percentAboveTime2.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumPercentBelowTimes, percentBelowTimes.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumPercentWithinTimes, percentWithinTimes.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumPercentAboveTimes, percentAboveTimes.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumAverageTime1, averageTime1.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumAverageTime2, averageTime2.ToString());

            SetAnalysisInfoValues(revitDoc, nameValuePairs, timestamp);
        }

        /// <summary>
        /// Requests all eleven keys in one read, then fills each output from the returned
        /// dictionary, giving 0.0 for any key the run lacks. The keys listed here must match the
        /// setter's keys for the values to round-trip.
        /// </summary>
        public static void GetWholeBuildingResultsIlluminance(Document revitDoc, string timestamp,
            out double percentBelowTime1, out double percentWithinTime1, out double percentAboveTime1,
            out double percentBelowTime2, out double percentWithinTime2, out double percentAboveTime2,
            out double percentBelowTimes, out double percentWithinTimes, out double percentAboveTimes,
            out double averageTime1, out double averageTime2
            )
        {
            List<string> fieldNames = new List<string>();
            fieldNames.Add(AnalysisInfo.IllumPercentBelowTime1);
            fieldNames.Add(AnalysisInfo.IllumPercentWithinTime1);
            fieldNames.Add(AnalysisInfo.IllumPercentAboveTime1);
            fieldNames.Add(AnalysisInfo.IllumPercentBelowTime2);
            fieldNames.Add(AnalysisInfo.IllumPercentWithinTime2);
            fieldNames.Add(AnalysisInfo.IllumPercentAboveTime2);
            fieldNames.Add(AnalysisInfo.IllumPercentBelowTimes);
            fieldNames.Add(AnalysisInfo.IllumPercentWithinTimes);
            fieldNames.Add(AnalysisInfo.IllumPercentAboveTimes);
            fieldNames.Add(AnalysisInfo.IllumAverageTime1);
            fieldNames.Add(AnalysisInfo.IllumAverageTime2);
            Dictionary<string, string> nameValuePairs = GetAnalysisInfoValues(revitDoc, fieldNames, timestamp);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumPercentBelowTime1, out percentBelowTime1);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumPercentWithinTime1, out percentWithinTime1);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumPercentAboveTime1, out percentAboveTime1);

            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumPercentBelowTime2, out percentBelowTime2);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumPercentWithinTime2, out percentWithinTime2);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumPercentAboveTime2, out percentAboveTime2);

            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumPercentBelowTimes, out percentBelowTimes);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumPercentWithinTimes, out percentWithinTimes);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumPercentAboveTimes, out percentAboveTimes);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumAverageTime1, out averageTime1);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumAverageTime2, out averageTime2);
        }

        /// <summary>
        /// Stores the two solar access percentages of the run in one merge and save.
        /// </summary>
        public static void SetWholeBuildingResultsSolarAccess(Document revitDoc, string timestamp,
           double percentPassing, double percentAtZero)
        {
            Dictionary<string, string> nameValuePairs = new Dictionary<string, string>();
            nameValuePairs.Add(AnalysisInfo.SolarAccessPercentPassing, percentPassing.ToString());
            nameValuePairs.Add(AnalysisInfo.SolarAccessPercentAtZero, percentAtZero.ToString());

            SetAnalysisInfoValues(revitDoc, nameValuePairs, timestamp);
        }

        /// <summary>
        /// Reads both percentages in one lookup; a missing or unparsable value gives 0.0.
        /// </summary>
        public static void GetWholeBuildingResultsSolarAccess(Document revitDoc, string timestamp,
            out double percentPassing, out double percentAtZero)
        {
            List<string> fieldNames = new List<string>();
            fieldNames.Add(AnalysisInfo.SolarAccessPercentPassing);
            fieldNames.Add(AnalysisInfo.SolarAccessPercentAtZero);
            Dictionary<string, string> nameValuePairs = GetAnalysisInfoValues(revitDoc, fieldNames, timestamp);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.SolarAccessPercentPassing, out percentPassing);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.SolarAccessPercentAtZero, out percentAtZero);
        }

        /// <summary>
        /// Stores seven sDA area percentages of the run in one merge and save, each as
        /// current-culture text.
        /// </summary>
        public static void SetWholeBuildingResultsSDA(Document revitDoc, string timestamp,
            double percentRoomAreaSDA2, double percentRoomAreaSDA3, double percentRoomAreaFailingASE,
            double percentBuildingPassingBoth, double percentBuildingPassingSDA, double percentBuildingFailingASE,
            double percentBldgAreaFailingAsePassingSda)
        {
            Dictionary<string, string> nameValuePairs = new Dictionary<string, string>();
            nameValuePairs.Add(AnalysisInfo.DAPercentAreaRoomsSDA2, percentRoomAreaSDA2.ToString());
            nameValuePairs.Add(AnalysisInfo.DAPercentAreaRoomsSDA3, percentRoomAreaSDA3.ToString());
            nameValuePairs.Add(AnalysisInfo.DAPercentAreaRoomsFailingASE, percentRoomAreaFailingASE.ToString());
            nameValuePairs.Add(AnalysisInfo.DAPercentBuildingAreaPassingBoth, percentBuildingPassingBoth.ToString());
            nameValuePairs.Add(AnalysisInfo.DAPercentBuildingAreaPassingSDA, percentBuildingPassingSDA.ToString());
            nameValuePairs.Add(AnalysisInfo.DAPercentBuildingAreaFailingASE, percentBuildingFailingASE.ToString());
            nameValuePairs.Add(AnalysisInfo.DAPercentBldgAreaFailingAsePassingSda, percentBldgAreaFailingAsePassingSda.ToString());

            SetAnalysisInfoValues(revitDoc, nameValuePairs, timestamp);
        }

        /// <summary>
        /// Reads the seven sDA area percentages together, each defaulting to 0.0 when absent. The
        /// field list and the outputs follow the setter's keys one for one.
        /// </summary>
        public static void GetWholeBuildingResultsSDA(Document revitDoc, string timestamp,
            out double percentRoomAreaSDA2, out double percentRoomAreaSDA3, out double percentRoomAreaFailingASE,
            out double percentBuildingPassingBoth, out double percentBuildingPassingSDA, out double percentBuildingFailingASE,
            out double percentBldgAreaFailingAsePassingSda)
        {
            List<string> fieldNames = new List<string>();
            fieldNames.Add(AnalysisInfo.DAPercentAreaRoomsSDA2);
            fieldNames.Add(AnalysisInfo.DAPercentAreaRoomsSDA3);
            fieldNames.Add(AnalysisInfo.DAPercentAreaRoomsFailingASE);
            fieldNames.Add(AnalysisInfo.DAPercentBuildingAreaPassingBoth);
            fieldNames.Add(AnalysisInfo.DAPercentBuildingAreaPassingSDA);
            fieldNames.Add(AnalysisInfo.DAPercentBuildingAreaFailingASE);
            fieldNames.Add(AnalysisInfo.DAPercentBldgAreaFailingAsePassingSda);
            Dictionary<string, string> nameValuePairs = GetAnalysisInfoValues(revitDoc, fieldNames, timestamp);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.DAPercentAreaRoomsSDA2, out percentRoomAreaSDA2);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.DAPercentAreaRoomsSDA3, out percentRoomAreaSDA3);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.DAPercentAreaRoomsFailingASE, out percentRoomAreaFailingASE);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.DAPercentBuildingAreaPassingBoth, out percentBuildingPassingBoth);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.DAPercentBuildingAreaPassingSDA, out percentBuildingPassingSDA);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.DAPercentBuildingAreaFailingASE, out percentBuildingFailingASE);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.DAPercentBldgAreaFailingAsePassingSda, out percentBldgAreaFailingAsePassingSda);
        }

        // results in memory
        public static void SetRunResultsInMemory(Document revitDoc, string results)
        {
            // Stores results text in the document-wide map rather than in a run. There is one
            // value for the whole document, and each call replaces the previous one whichever run
            // produced it.
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 3);
            SetLARExtStorageValue(revitDoc, LARData.RunResultsInMemory, results);
        }

        /// <summary>
        /// Returns the stored text, or an empty string when none was ever stored.
        /// </summary>
        public static string GetRunResultsInMemory(Document revitDoc)
        {
            string data = GetLARExtStorageValue(revitDoc, LARData.RunResultsInMemory);
            return data;
        }

        /// <summary>
        /// Stores the threshold with full double.ToString precision; only the log line rounds to
        /// one decimal, so 12.345 is logged as 12.3 but kept whole.
        /// </summary>
        public static void SetMinThreshold(Document revitDoc, double threshold, string timestamp)
        {
            // persist this value into the database
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name + ": " + threshold.ToString("F1"), 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.MinThreshold, threshold.ToString(), timestamp);
        }

        /// <summary>
        /// Returns 0 when the key is missing, empty or unparsable.
        /// </summary>
        public static double GetMinThreshold(Document revitDoc, string timestamp)
        {
            double minThresh = 0;
            string fieldValue;
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.MinThreshold, timestamp, out fieldValue);
            if (!String.IsNullOrEmpty(fieldValue))
            {
                try
                {
                    double.TryParse(fieldValue, out minThresh);
                }
                catch (Exception)
                {
                }
            }
            return minThresh;
        }

        /// <summary>
        /// Same as SetMinThreshold for the upper bound; the stored text is not rounded.
        /// </summary>
        public static void SetMaxThreshold(Document revitDoc, double threshold, string timestamp)
        {
            // persist this value into the database
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name + ": " + threshold.ToString("F1"), 3);

            SetAnalysisInfoValue(revitDoc, AnalysisInfo.MaxThreshold, threshold.ToString(), timestamp);
        }

        /// <summary>
        /// Returns 0 when the key is missing, empty or unparsable, so a stored 0 and no value look
        /// alike.
        /// </summary>
        public static double GetMaxThreshold(Document revitDoc, string timestamp)
        {
            double maxThresh = 0;
            string fieldValue;
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.MaxThreshold, timestamp, out fieldValue);
            if (!String.IsNullOrEmpty(fieldValue))
            {
                try
                {
                    double.TryParse(fieldValue, out maxThresh);
                }
                catch (Exception)
                {
                }
            }
            return maxThresh;
        }

        /// <summary>
        /// Stores the flag as bool.ToString text, "True" or "False".
        /// </summary>
        public static void SetResultsInvalid(Document revitDoc, bool invalid, string timestamp)
        {
            // persist this value into the database
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name + ":  " + invalid, 1);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.ResultsInvalid, invalid.ToString(), timestamp);
        }

        /// <summary>
        /// bool.TryParse accepts "True" or "False" in any letter case; a missing key or any other
        /// text gives false.
        /// </summary>
        public static bool GetResultsInvalid(Document revitDoc, string timestamp)
        {
            bool invalid = false;
            string fieldValue;
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.ResultsInvalid, timestamp, out fieldValue);
            if (!String.IsNullOrEmpty(fieldValue))
            {
                try
                {
                    bool.TryParse(fieldValue, out invalid);
                }
                catch (Exception)
                {
                }
            }
            return invalid;
        }

        /// <summary>
        /// Stores the outdated flag of the run as "True" or "False"; nothing is stored for an
        /// unknown timestamp.
        /// </summary>
        public static void SetScheduleOutdated(Document revitDoc, bool outdated, string timestamp)
        {
            // persist this value into the database
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name + " " + outdated, 1);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.ScheduleOutdated, outdated.ToString (), timestamp);
        }

        /// <summary>
        /// Returns false unless the run stores text that bool.TryParse reads as true.
        /// </summary>
        public static bool GetScheduleOutdated(Document revitDoc, string timestamp)
        {
            bool outdated = false;
            string fieldValue;
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.ScheduleOutdated, timestamp, out fieldValue);
            if (!String.IsNullOrEmpty(fieldValue))
            {
                try
                {
                    bool.TryParse(fieldValue, out outdated);
                }
                catch (Exception)
                {
                }
            }
            return outdated;
        }

        /// <summary>
        /// Stores the hide flag as text in the run; the log line leaves out the value.
        /// </summary>
        public static void SetHideInList(Document revitDoc, bool hide, string timestamp)
        {
            // persist this value into the database
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.HideInList, hide.ToString(), timestamp);
        }

        /// <summary>
        /// Returns false when the key is missing or unparsable, so a run that was never flagged
        /// reads as not hidden.
        /// </summary>
        public static bool GetHideInList(Document revitDoc, string timestamp)
        {
            bool hideinList = false;
            string fieldValue;
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.HideInList, timestamp, out fieldValue);
            if (!String.IsNullOrEmpty(fieldValue))
            {
                try
                {
                    bool.TryParse(fieldValue, out hideinList);
                }
                catch (Exception)
                {
                }
            }
            return hideinList;
        }
        #endregion

        #region Environments
        // --------------------------------------------------
        public static void SetEnvironments(Document revitDoc, List<InsightRaaS.Environment> environs, string timestamp)
        {
            // Converts each environment's time and three sky values into an environment entity,
            // then replaces the run's whole Environments list with them. With no run for timestamp
            // nothing is stored, yet the closing log line still reports how many were built. An
            // empty input list stores an empty list, clearing the run's earlier environments.
            IList<Entity> environments = new List<Entity>();
            foreach (InsightRaaS.Environment environ in environs)
            {
                Entity environment = CreateEnvironment(environ.Time, environ.SkyModel.DHI, environ.SkyModel.DNI, environ.SkyModel.GHI);
                if (environment != null)
                {
                    environments.Add(environment);
                }
            }
            // get existing analysis info
            Entity larDataEntity;
            Entity analysisInfoEntity;
            // create is false, so the run must already exist from SetTimeStamp.
            if (GetLARAnalysisInfoEntity(revitDoc, timestamp, out larDataEntity, out analysisInfoEntity, false))
            {
                analysisInfoEntity.Set<IList<Entity>>(AnalysisInfo.Environments, environments);
                SaveAnalysisEntity(revitDoc, analysisInfoEntity, larDataEntity, timestamp);
            }

            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name + ":  " + environments.Count + " environments", 1);
        }

        /// <summary>
        /// Rebuilds environments in stored order. Entries without a date key are skipped. A solar
        /// value that is missing or does not parse is left as the new SkyModel has it; for example
        /// stored DHI "abc" with DNI "500" sets only DNI.
        /// </summary>
        public static List<InsightRaaS.Environment> GetEnvironments(Document revitDoc, string timestamp)
        {
            List<InsightRaaS.Environment> environments = new List<InsightRaaS.Environment>();
            Entity larDataEntity;
            Entity analysisInfoEntity;
            if (GetLARAnalysisInfoEntity(revitDoc, timestamp, out larDataEntity, out analysisInfoEntity, false))
            {
                IList<Entity> environmentInfoEntities = new List<Entity>();
                environmentInfoEntities = analysisInfoEntity.Get<IList<Entity>>(AnalysisInfo.Environments);
                foreach (Entity environmentInfoEntity in environmentInfoEntities)
                {
                    IDictionary<string, string> nameValuePairs = environmentInfoEntity.Get<IDictionary<string, string>>(EnvironmentInfo.DataField);
                    if (nameValuePairs.ContainsKey(EnvironmentInfo.DateAndTime))
                    {
                        string timeString = nameValuePairs[EnvironmentInfo.DateAndTime];

                        InsightRaaS.Environment environment = new InsightRaaS.Environment();
                        environment.Time = timeString;
                        
                        environment.SkyModel = new InsightRaaS.SkyModel();
                        // value is shared by the three parses, and it is assigned to the model
                        // only after a successful parse, so a failed parse leaves nothing behind.
                        double value;
                        if (nameValuePairs.ContainsKey(EnvironmentInfo.DHI) && double.TryParse(nameValuePairs[EnvironmentInfo.DHI], out value))
                        {
                            environment.SkyModel.DHI = value;
                        }
                        if (nameValuePairs.ContainsKey(EnvironmentInfo.DNI) && double.TryParse(nameValuePairs[EnvironmentInfo.DNI], out value))
                        {
                            environment.SkyModel.DNI = value;
                        }
                        if (nameValuePairs.ContainsKey(EnvironmentInfo.GHI) && double.TryParse(nameValuePairs[EnvironmentInfo.GHI], out value))
                        {
                            environment.SkyModel.GHI = value;
                        }

                        environments.Add(environment);
                    }
                }
            }
            return environments;
        }

        /// <summary>
        /// Stores the analysis id text in the run's map; nothing is stored for an unknown
        /// timestamp.
        /// </summary>
        public static void SetAnalysisId(Document revitDoc, string analysisId, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name, 1);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.AnalysisId, analysisId.ToString(), timestamp);
        }

        /// <summary>
        /// Stores six submit-time facts of the run in one merge: three texts as given, plus
        /// latitude, longitude and time zone as current-culture double text.
        /// </summary>
        public static void SetRunInfoForInsight(Document revitDoc, string timestamp,
            string documentNameOnSubmit, string weatherStationOnSubmit, string placeNameOnSubmit, 
            double latitudeOnSubmit, double longitudeOnSubmit, double timezoneOnSubmit)
        {
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name, 1);
            // persist all values
            Dictionary<string, string> nameValuePairs = new Dictionary<string, string>();
            nameValuePairs.Add(AnalysisInfo.DocumentNameOnSubmit, documentNameOnSubmit);
            nameValuePairs.Add(AnalysisInfo.WeatherStationOnSubmit, weatherStationOnSubmit);
            nameValuePairs.Add(AnalysisInfo.SubmitLocationName, placeNameOnSubmit);
            nameValuePairs.Add(AnalysisInfo.LatitudeOnSubmit, latitudeOnSubmit.ToString());
            nameValuePairs.Add(AnalysisInfo.LongitudeOnSubmit, longitudeOnSubmit.ToString());
            nameValuePairs.Add(AnalysisInfo.TimezoneOnSubmit, timezoneOnSubmit.ToString());
            
            SetAnalysisInfoValues(revitDoc, nameValuePairs, timestamp);
        }

        /// <summary>
        /// Reads the six values together. Missing texts become empty strings and missing or
        /// unparsable numbers become 0.0, so a latitude of 0 cannot be told from an absent one.
        /// </summary>
        public static void GetRunInfoForInsight(Document revitDoc, string timestamp,
            out string documentNameOnSubmit, out string weatherStationOnSubmit, out string placeNameOnSubmit,
            out double latitudeOnSubmit, out double longitudeOnSubmit, out double timezoneOnSubmit)
        {
            // get all values
            List<string> fieldNames = new List<string>();
            fieldNames.Add(AnalysisInfo.DocumentNameOnSubmit);
            fieldNames.Add(AnalysisInfo.WeatherStationOnSubmit);
            fieldNames.Add(AnalysisInfo.SubmitLocationName);
            fieldNames.Add(AnalysisInfo.LatitudeOnSubmit);
            fieldNames.Add(AnalysisInfo.LongitudeOnSubmit);
            fieldNames.Add(AnalysisInfo.TimezoneOnSubmit);
            Dictionary<string, string> nameValuePairs = GetAnalysisInfoValues(revitDoc, fieldNames, timestamp);

            SetStringValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.DocumentNameOnSubmit, out documentNameOnSubmit);
            SetStringValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.WeatherStationOnSubmit, out weatherStationOnSubmit);
            SetStringValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.SubmitLocationName, out placeNameOnSubmit);

            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.LatitudeOnSubmit, out latitudeOnSubmit);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.LongitudeOnSubmit, out longitudeOnSubmit);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.TimezoneOnSubmit, out timezoneOnSubmit);
        }


        /// <summary>
        /// Stores the type text as given; GetLARAnalysisType recognises only texts equal to an
        /// AnalysisType member name.
        /// </summary>
        public static void SetLARAnalysisType(Document revitDoc, string analysisType, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name + ":  " + analysisType, 1);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.AnalysisType, analysisType.ToString(), timestamp);
        }

        /// <summary>
        /// Returns LEED2009 when the run holds no type key, but None when it holds text matching no
        /// known name. Example: no key gives LEED2009, "sDA" gives sDA, and "Other" gives None.
        /// </summary>
        public static AnalysisType GetLARAnalysisType(Document revitDoc, string timestamp)
        {
            AnalysisType analysisType = AnalysisType.LEED2009;
            string fieldValue;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.AnalysisType, timestamp, out fieldValue))
            {
                analysisType = GetAnalysisTypeFromString(fieldValue);
            }
            return analysisType;
        }
        #endregion

        #region Quality - low or high

        /// <summary>
        /// Stores the quality text as given; GetQualityFromString maps it back to the enum.
        /// </summary>
        public static void SetQualityFlag(Document revitDoc, string quality, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name + ":  " + quality, 1);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.AnalysisQualityFlag, quality, timestamp);
        }

        /// <summary>
        /// Returns high when no flag is stored. The lookup overwrites the initial "high" in
        /// fieldValue, so that literal never reaches GetQualityFromString.
        /// </summary>
        public static CCManager.AnalysisQuality GetQualityFlag(Document revitDoc, string timestamp)
        {
            CCManager.AnalysisQuality quality = CCManager.AnalysisQuality.high;
            string fieldValue = "high";
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.AnalysisQualityFlag, timestamp, out fieldValue))
            {
                quality = GetQualityFromString(fieldValue);
            }
            return quality;
        }

        #endregion
        #region Analysis Plane Height
        // -------------------------------------------------
        public static void SetAnalysisPlaneHeight(Document revitDoc, double height, string timestamp)
        {
            // Stores the height with full precision; only the log shows it rounded to two
            // decimals.
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name + " " + height.ToString("F2"), 1);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.AnalysisPlaneHeight, height.ToString(), timestamp);
        }

        /// <summary>
        /// Reads the plane height from the pending run or, without pending, from the last run in
        /// the list. Returns 32.0 when the key is missing or when Double.Parse throws on its text;
        /// the 32.0f literal widens to exactly 32.0.
        /// </summary>
        public static double GetAnalysisPlaneHeightValue(Document revitDoc, bool pending)
        {
            double planeHeight = 32.0f;
            string fieldValue;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.AnalysisPlaneHeight, pending, out fieldValue))
            {
                try
                {
                    planeHeight = Double.Parse(fieldValue);
                }
                catch
                {
                }
            }
            return planeHeight;
        }

        /// <summary>
        /// Same as the pending form but for the run stamped timestamp; missing or unparsable text
        /// gives 32.0.
        /// </summary>
        public static double GetAnalysisPlaneHeightValue(Document revitDoc, string timestamp)
        {
            double planeHeight = 32.0f;
            string fieldValue;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.AnalysisPlaneHeight, timestamp, out fieldValue))
            {
                try
                {
                    planeHeight = Double.Parse(fieldValue);
                }
                catch
                {
                }
            }
            return planeHeight;
        }
        #endregion

        #region Annual vs User Defined times
        // -------------------------------------------------
        public static void SetUserDefinedTimes(Document revitDoc, bool userDefined, string timestamp)
        {
            // Stores the flag as "True" or "False" in the run.
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name + " " + userDefined, 1);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.UserDefinedTimes, userDefined.ToString (), timestamp);
        }

        /// <summary>
        /// bool.Parse throws on any text other than true or false in some letter case, and the
        /// catch then keeps the default false.
        /// </summary>
        public static bool GetUserDefinedTimes(Document revitDoc, string timestamp)
        {
            bool userDefined = false;
            string fieldValue;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.UserDefinedTimes, timestamp, out fieldValue))
            {
                try
                {
                    userDefined = bool.Parse(fieldValue);
                }
                catch
                {
                }
            }
            return userDefined;
        }
        #endregion

        #region Sky Model
        // -------------------------------------------------
        public static void SetSkyModel(Document revitDoc, string skyModel, string timestamp)
        {
            // Stores the sky model text as given, with no check against known models.
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SkyModel, skyModel, timestamp);
        }

        /// <summary>
        /// Returns the resource default when the run has no sky model key. A stored empty string is
        /// returned as empty, since only the lookup's result is tested.
        /// </summary>
        public static string GetSkyModel(Document revitDoc, string timestamp)
        {
            string skyModel = Resources.SkyModelDefault;
            string fieldValue;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.SkyModel, timestamp, out fieldValue))
            {
                try
                {
                    skyModel = fieldValue;
                }
                catch
                {
                }
            }
            return skyModel;
        }
        #endregion

        #region JsonString
        /// <summary>
        /// Stores the JSON text unparsed as one value in the run's string map.
        /// </summary>
        public static void SetJsonString(Document revitDoc, string json, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name, 1);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.JSONString, json, timestamp);
        }

        /// <summary>
        /// Reads the JSON text from the pending run or the last run in the list; an empty string
        /// means none is stored there.
        /// </summary>
        public static string GetJsonString(Document revitDoc, bool pending)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);

            string jsonString = string.Empty;
            string fieldValue;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.JSONString, pending, out fieldValue))
            {
                try
                {
                    jsonString = fieldValue;
                }
                catch
                {
                }
            }
            return jsonString;
        }

        /// <summary>
        /// Returns the JSON text stored for the run stamped timestamp, or an empty string.
        /// </summary>
        public static string GetJsonString(Document revitDoc, string timestamp)
        {
            string jsonString = string.Empty;
            string fieldValue;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.JSONString, timestamp, out fieldValue))
            {
                try
                {
                    jsonString = fieldValue;
                }
                catch
                {
                }
            }
            return jsonString;
        }
        #endregion

        #region TimeStamp
        /// <summary>
        /// Creates the run for timeStamp when none exists, appending it and storing the document,
        /// then writes it back over itself. This is the only public path here that adds a run, so
        /// it must come before the per-run setters, which skip unknown timestamps without notice.
        /// Calling it twice with the same stamp finds the existing run and adds no duplicate.
        /// </summary>
        public static void SetTimeStamp(Document revitDoc, string timeStamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name, 1);

            // get existing analysis info or make a new one
            Entity larDataEntity;
            Entity analysisInfoEntity;
            GetLARAnalysisInfoEntity(revitDoc, timeStamp, out larDataEntity, out analysisInfoEntity, true);
            // For a run that already existed this rewrites it unchanged; for a new run the lookup
            // has already stored it, and this repeats the same write.
            SaveAnalysisEntity(revitDoc, analysisInfoEntity, larDataEntity, timeStamp);
        }
        #endregion

        #region Results Version

        /// <summary>
        /// Stores the version text of the run as given.
        /// </summary>
        public static void SetResultVersion(Document revitDoc, string version, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name + ": " + version, 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.ResultsVersion, version, timestamp);
        }

        /// <summary>
        /// Returns "1" when no version is stored; any stored text, even an empty one, is returned
        /// as is.
        /// </summary>
        public static string GetResultsVersion(Document revitDoc, string timestamp)
        {
            string version = "1";
            string fieldValue;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.ResultsVersion, timestamp, out fieldValue))
            {
                try
                {
                    version = fieldValue;
                }
                catch
                {
                }
            }
            return version;
        }
        #endregion

        #region User Specified Job Name
        /// <summary>
        /// Stores the user's run name text in the run.
        /// </summary>
        public static void SetUserRunName(Document revitDoc, string jobName, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name + ": " + jobName, 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.UserJobName, jobName, timestamp);
        }

        /// <summary>
        /// Returns an empty string when no name is stored.
        /// </summary>
        public static string GetUserRunName(Document revitDoc, string timestamp)
        {
            string userRunName = string.Empty;
            string fieldValue;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.UserJobName, timestamp, out fieldValue))
            {
                try
                {
                    userRunName = fieldValue;
                }
                catch
                {
                }
            }
            return userRunName;
        }
        #endregion

        #region RunStatus
        /// <summary>
        /// Stores the status as its enum member name, which GetRunStatusFromString matches back.
        /// </summary>
        public static void SetRunStatus(Document revitDoc, AnalysisRunStatus status, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name + ":  " + status.ToString(), 1);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.RunStatus, status.ToString(), timestamp);
        }

        /// <summary>
        /// Returns Processing when no status is stored; stored text is mapped by
        /// GetRunStatusFromString, where unknown text gives NotStarted.
        /// </summary>
        public static AnalysisRunStatus GetRunStatus(Document revitDoc, string timestamp)
        {
            AnalysisRunStatus runStatus = AnalysisRunStatus.Processing;
            string fieldValue;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.RunStatus, timestamp, out fieldValue))
            {
                runStatus = GetRunStatusFromString(fieldValue);
            }
            return runStatus;
        }

        #endregion

        #region SolarAccess
        /// <summary>
        /// For SolarAccess, sDA and sDAinsight, empties the per-level results map for all levels,
        /// stores the empty map and returns true. Any other type returns false with nothing
        /// changed, and an exception also returns false. It has to run before
        /// SetAggregateLevelResult stores a level again, since that method only adds levels.
        /// </summary>
        public static bool ClearAggregateResults(Document revitDoc, AnalysisType analysisType)
        {
            bool bRetVal = false;
            if (analysisType == AnalysisType.SolarAccess || analysisType == AnalysisType.sDA
                || analysisType == AnalysisType.sDAinsight)
            {
                try
                {
                    RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 2);
                    // retrieve the extensible storage entity if it is available
                    Entity larDataEntity = GetOrCreateLARDataEntity(revitDoc);
                    if (larDataEntity != null && larDataEntity.IsValid())
                    {
                        IDictionary<ElementId, Entity> levelResults = GetLARLevelResultsEntityList(larDataEntity);
                        if (levelResults != null)
                        {
                            // Clear empties the map this call holds, and SaveLevelResultsMap then
                            // stores it so the change reaches the document.
                            levelResults.Clear();
                        }
                        SaveLevelResultsMap(revitDoc, levelResults, larDataEntity);
                        bRetVal = true;
                    }
                }
                catch (Exception)
                {
                    bRetVal = false;
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Stores one level's result points under resultsLevelId in the per-level results map.
        /// SolarAccess points keep their passing hours as one string, sDA and sDAinsight points
        /// keep three hour counts, and other types store points with an empty map. If the level
        /// already has results, Add throws, the catch returns false and nothing is stored.
        /// Otherwise the result is true, including when the top-level entity is unusable.
        /// </summary>
        public static bool SetAggregateLevelResult
        (
            Document revitDoc,
            ElementId resultsLevelId,
            AnalysisType analysisType,
            IList<ResultPointBase> resultSet
        )
        {
            bool bRetVal = true;
            try
            {
                RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 2);
                // retrieve the extensible storage entity if it is available
                Entity larDataEntity = GetOrCreateLARDataEntity(revitDoc);
                if (larDataEntity != null && larDataEntity.IsValid())
                {
                    // map of results per levelId
                    IDictionary<ElementId, Entity> levelResults = GetLARLevelResultsEntityList(larDataEntity);
                    if (levelResults == null)
                    {
                        levelResults = new Dictionary<ElementId, Entity>();
                    }

                    // save results for this level if the map is not null
                    if (levelResults != null)
                    {
                        // create a new level results entity
                        Entity resultsInLevelEntity = new Entity(LevelResults.GetSchema());
                        // The level id is stored on the level entity as well as being its key in
                        // the map.
                        resultsInLevelEntity.Set<ElementId>(LevelResults.LevelId, resultsLevelId);

                        // save each result point
                        IList<Entity> resultPointsEntityList = new List<Entity>();
                        for (int i = 0; i < resultSet.Count; i++)
                        {
                            ResultPointBase resultPoint = resultSet[i];
                            // Null entries in resultSet are skipped, so the stored list can be
                            // shorter than the input.
                            if (resultPoint != null)
                            {
                                // save the results in the storage
                                Entity resultPointEntity = new Entity(ResultPoint.GetSchema());
                                // location is in internal units AND xyz already has x = u, y = v, z = d
                                resultPointEntity.Set<XYZ>(ResultPoint.Location, resultPoint.Location, DisplayUnitType.DUT_DECIMAL_FEET);
                                // need a map to set this!
                                IDictionary<string, string> nameValuePairs = new Dictionary<string, string>();
                                // The as cast gives null when a point is not of the subtype the
                                // analysis type calls for. Reading from it then throws, and the
                                // whole level is not stored.
                                if (analysisType == AnalysisType.SolarAccess)
                                {
                                    AggregateResultPoint pt = resultPoint as AggregateResultPoint;
                                    nameValuePairs.Add(ResultPoint.DirectSunHours, AggregateResultPoint.GetStringFromBitArray(pt.PassingHours));
                                }
                                else if (analysisType == AnalysisType.sDA || analysisType == AnalysisType.sDAinsight)
                                {
                                    AggregateSDAResultPoint pt = resultPoint as AggregateSDAResultPoint;
                                    // The three counts are stored as decimal text and read back
                                    // with int.TryParse in GetAggregateLevelResults.
                                    nameValuePairs.Add(ResultPoint.sDAHours, pt.HoursAboveSDAThreshold.ToString());
                                    nameValuePairs.Add(ResultPoint.ASEHours, pt.HoursAboveASEThreshold.ToString());
                                    nameValuePairs.Add(ResultPoint.TotalHours, pt.HoursSimulated.ToString());
                                }
                                resultPointEntity.Set<IDictionary<string, string>>(ResultPoint.DataField, nameValuePairs);
                                // add another one to the list
                                resultPointsEntityList.Add(resultPointEntity);
                            }
                        }
                        // save all
                        resultsInLevelEntity.Set<IList<Entity>>(LevelResults.Results, resultPointsEntityList);
                        // add a new level entity to the map
                        levelResults.Add(resultsLevelId, resultsInLevelEntity);
                    }
                    // Stores the complete map, so earlier levels are written again along with the
                    // new one.
                    SaveLevelResultsMap(revitDoc, levelResults, larDataEntity);
                }
            }
            catch
            {
                bRetVal = false;
            }
            return bRetVal;
        }

        /// <summary>
        /// Rebuilds one level's result points in stored order, creating the point type that
        /// analysisType calls for. Other types, an unknown level or an unusable top-level entity
        /// give an empty list. An exception is logged and ends the loop, and the points built
        /// before it are returned.
        /// </summary>
        public static IList<ResultPointBase> GetAggregateLevelResults
        (
            Document revitDoc,
            ElementId resultsLevelId,
            AnalysisType analysisType
        )
        {
            IList<ResultPointBase> resultSet = new List<ResultPointBase>();
            try
            {
                RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 2);
                // retrieve the extensible storage entity if it is available
                Entity larDataEntity = GetOrCreateLARDataEntity(revitDoc);
                if (larDataEntity != null && larDataEntity.IsValid())
                {
                    // retrieve the results set whenever they are available
                    IDictionary<ElementId, Entity> levelResults = GetLARLevelResultsEntityList(larDataEntity);
                    // if the results have been saved for this level
                    if (levelResults != null && levelResults.ContainsKey(resultsLevelId))
                    {
                        // The ContainsKey test above keeps this lookup from throwing for a level
                        // that was never stored.
                        IList<Entity> resultPointsEntityList =
                                levelResults[resultsLevelId].Get<IList<Entity>>(LevelResults.Results);

                        for (int i = 0; i < resultPointsEntityList.Count; i++)
                        {
                            Entity resultPointEntity = resultPointsEntityList[i];
                            // Location is read with the same decimal-feet unit it was stored with,
                            // so coordinates come back the way they were written.
                            XYZ point = resultPointEntity.Get<XYZ>(ResultPoint.Location, DisplayUnitType.DUT_DECIMAL_FEET);
                            // read value from Map
                            IDictionary<string, string> nameValuePairs =
                                    resultPointEntity.Get<IDictionary<string, string>>(ResultPoint.DataField);
                            // for solar access
                            if (analysisType == AnalysisType.SolarAccess)
                            {
                                AggregateResultPoint pt = new AggregateResultPoint(point);
                                if (nameValuePairs.ContainsKey(ResultPoint.DirectSunHours))
                                {
                                    string passingHours = nameValuePairs[ResultPoint.DirectSunHours];
                                    pt.SetPassingHours(AggregateResultPoint.GetBitArrayFromString(passingHours));
                                    // Total hours equal the stored string's length; a
                                    // five-character string gives 5.
                                    pt.SetTotalHours(passingHours.Length);
                                }
                                resultSet.Add(pt);
                            }
                            // for sDA aggregate results!
                            else if (analysisType == AnalysisType.sDA || analysisType == AnalysisType.sDAinsight)
                            {
                                AggregateSDAResultPoint pt = new AggregateSDAResultPoint(point);
                                if (nameValuePairs.ContainsKey(ResultPoint.sDAHours))
                                {
                                    // Each count is set only when its key is present and parses;
                                    // otherwise the point keeps the value its constructor gave it.
                                    int number = 0;
                                    if (int.TryParse(nameValuePairs[ResultPoint.sDAHours], out number))
                                    {
                                        pt.HoursAboveSDAThreshold = number;
                                    }
                                }
                                if (nameValuePairs.ContainsKey(ResultPoint.ASEHours))
                                {
                                    int number = 0;
                                    if (int.TryParse(nameValuePairs[ResultPoint.ASEHours], out number))
                                    {
                                        pt.HoursAboveASEThreshold = number;
                                    }
                                }
                                if (nameValuePairs.ContainsKey(ResultPoint.TotalHours))
                                {
                                    int number = 0;
                                    if (int.TryParse(nameValuePairs[ResultPoint.TotalHours], out number))
                                    {
                                        pt.HoursSimulated = number;
                                    }
                                }

                                resultSet.Add(pt);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 0);
                RDALogger.LogMessage(RDALogger.MainLog, String.Format(Resources.ExceptionLogMessage, e.Message), 0);
            }

            return resultSet;
        }
        #endregion
        #region Control the whole process


        // --------------------------------------------------
        public static void RemoveAnalysisRun(Document revitDoc, string timestamp)
        {
            // Deletes the first run whose TimeStamp matches and stores the shortened list. An
            // unknown stamp, or no runs at all, leaves the document untouched. Per-level results
            // are not part of a run and stay in place.
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);
            Entity larDataEntity = GetOrCreateLARDataEntity(revitDoc);
            if (larDataEntity != null && larDataEntity.IsValid())
            {
                IList<Entity> analysisInfoArray = new List<Entity>();
                analysisInfoArray = larDataEntity.Get<IList<Entity>>(LARData.AnalyisInfo);
                if (analysisInfoArray != null && analysisInfoArray.Count > 0)
                {
                    int index = GetAnalysisInfoIndexForTimeStamp(analysisInfoArray, timestamp);
                    if (index >= 0)
                    {
                        analysisInfoArray.RemoveAt(index);
                        larDataEntity.Set<IList<Entity>>(LARData.AnalyisInfo, analysisInfoArray);
                        revitDoc.ProjectInformation.SetEntity(larDataEntity);
                    }
                }
            }
        }


        // -------------------------------------------------
        public static void ClearEnvironments()
        {
        }

        #endregion

        #region LevelResults
        /// <summary>
        /// Returns the stored per-level map, or a new empty one when the field is unset, so the
        /// result is never null. A new map is not stored until a caller passes it to
        /// SaveLevelResultsMap.
        /// </summary>
        private static IDictionary<Autodesk.Revit.DB.ElementId, Autodesk.Revit.DB.ExtensibleStorage.Entity>
               GetLARLevelResultsEntityList(Autodesk.Revit.DB.ExtensibleStorage.Entity larDataEntity)
        {
            IDictionary<Autodesk.Revit.DB.ElementId, Autodesk.Revit.DB.ExtensibleStorage.Entity> levelResults = null;
            levelResults = larDataEntity.Get<IDictionary<Autodesk.Revit.DB.ElementId, Autodesk.Revit.DB.ExtensibleStorage.Entity>>(ThresholdResults.LARData.ResultsField);
            if (levelResults == null)
            {
                levelResults = new Dictionary<Autodesk.Revit.DB.ElementId, Autodesk.Revit.DB.ExtensibleStorage.Entity>();
            }
            return levelResults;
        }

        #endregion
        #region Static Helper methods
        // --------------------------------------------------
        public static AnalysisRunStatus GetRunStatusFromString(string status)
        {
            // Maps status text back to its enum member by exact comparison with each member's
            // name. Unknown text gives NotStarted, while null text throws inside the try and
            // leaves the initial Processing. Example: "Complete" gives Complete, and "complete"
            // gives NotStarted.
            AnalysisRunStatus runStatus = AnalysisRunStatus.Processing;
            try
            {
                if (status.CompareTo(AnalysisRunStatus.Complete.ToString()) == 0)
                {
                    runStatus = AnalysisRunStatus.Complete;
                }
                else if (status.CompareTo(AnalysisRunStatus.CompleteWithErrors.ToString()) == 0)
                {
                    runStatus = AnalysisRunStatus.CompleteWithErrors;
                }
                else if (status.CompareTo(AnalysisRunStatus.CompleteFailed.ToString()) == 0)
                {
                    runStatus = AnalysisRunStatus.CompleteFailed;
                }
                else if (status.CompareTo(AnalysisRunStatus.Processing.ToString()) == 0)
                {
                    runStatus = AnalysisRunStatus.Processing;
                }
                else if (status.CompareTo(AnalysisRunStatus.Paid.ToString()) == 0)
                {
                    runStatus = AnalysisRunStatus.Paid;
                }
                else if (status.CompareTo(AnalysisRunStatus.NonOwner.ToString()) == 0)
                {
                    runStatus = AnalysisRunStatus.NonOwner;
                }
                else
                {
                    runStatus = AnalysisRunStatus.NotStarted;
                }
            }
            catch
            {
            }
            return runStatus;
        }

        // --------------------------------------------------
        private static AnalysisType GetAnalysisTypeFromString(string analysisTypeString)
        {
            // Exact name match against seven AnalysisType members; text matching none of them,
            // including one differing only in letter case, gives None.
            AnalysisType analysisType = AnalysisType.None;

            if (analysisTypeString.CompareTo(AnalysisType.LEED2009.ToString()) == 0)
            {
                analysisType = AnalysisType.LEED2009;
            }
            else if (analysisTypeString.CompareTo(AnalysisType.LEEDv40.ToString()) == 0)
            {
                analysisType = AnalysisType.LEEDv40;
            }
            else if (analysisTypeString.CompareTo(AnalysisType.Custom.ToString()) == 0)
            {
                analysisType = AnalysisType.Custom;
            }
            else if (analysisTypeString.CompareTo(AnalysisType.DaylightFactor.ToString()) == 0)
            {
                analysisType = AnalysisType.DaylightFactor;
            }
            else if (analysisTypeString.CompareTo(AnalysisType.SolarAccess.ToString()) == 0)
            {
                analysisType = AnalysisType.SolarAccess;
            }
            else if (analysisTypeString.CompareTo(AnalysisType.sDAinsight.ToString()) == 0)
            {
                analysisType = AnalysisType.sDAinsight;
            }
            else if (analysisTypeString.CompareTo(AnalysisType.sDA.ToString()) == 0)
            {
                analysisType = AnalysisType.sDA;
            }
            return analysisType;
        }

        // --------------------------------------------------
        private static CCManager.AnalysisQuality GetQualityFromString(string value)
        {
            // Empty text and text matching none of the five names both give high, the same as the
            // default in GetQualityFlag. Example: "low" gives low, and "LOW" gives high.
            AnalysisQuality quality = AnalysisQuality.high;
            if (value.Length > 0)
            {
                if (value.CompareTo("low") == 0)
                {
                    quality = AnalysisQuality.low;
                }
                else if (value.CompareTo("high") == 0)
                {
                    quality = AnalysisQuality.high;
                }
                else if (value.CompareTo("SolarAccess") == 0)
                {
                    quality = AnalysisQuality.SolarAccess;
                }
                else if (value.CompareTo("sDA") == 0)
                {
                    quality = AnalysisQuality.sDA;
                }
                else if (value.CompareTo("sDAinsight") == 0)
                {
                    quality = AnalysisQuality.sDAinsight;
                }
            }
            return quality;
        }
        #endregion

    }
}
