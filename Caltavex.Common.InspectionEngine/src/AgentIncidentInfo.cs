using System;
using System.Collections.Generic;
using System.Linq;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy;
using Caltavex.Common.Events;

namespace Caltavex
{
    /// <summary>
    ///  Holds the data of an incident inspected on the agent. The incident GUID is created only when it is first requested.
    /// </summary>
    public class AgentIncidentInfo : IncidentInfo, IDisposable
    {
        public AgentIncidentInfo(IInspectionStatus inspectionStatus, List<ItemData> incident, Context.IDGenerator idGenerator,bool disposeOnExit  ) : 
            base(inspectionStatus, incident)
        {
            MatchedClassificationRulesMetadata = new List<ClassificationRule.Metadata>();
            EvaluatedClassificationRulesMetadata = new List<ClassificationRule.Metadata>();
            EventData = new Caltavex.Common.Events.Event();
            // -1 marks that no job has been counted yet.
            JobCounter = -1;
            DisposeOnExit = disposeOnExit;
            IDGenerator = idGenerator;
        }
         
        #region Members
        public List<DataIterator> Iterators { get; set; }

        public List<RawInfo> ListRawInfo { get; set; }

        public bool DisposeOnExit { get; set; }

        public int JobCounter { get; set; }

        #region Classification related Members

        /// <summary>
        /// Object that contains the meaningful evaluated classification rules
        /// </summary>
        public ClassificationEvaluator Evaluator { get; set; } 

        /// <summary>
        /// A dictionary that maps a given classification rule into the merged rule that caused it to be "hit"    
        /// </summary>
        public Dictionary<ClassificationRule, AgentDataSecurityRule> ClassificationToMergedRule { get; set; }

        /// <summary>
        /// A dictionary that maps security action to a list of classification-rules that are linked to it 
        /// </summary>
        public Dictionary<SecurityActions, List<ClassificationRule>> SecurityActionToClassification { get; set; }

        #endregion

        #region Creating-Tracer related Members

        /// <summary>
        ///  An object that holds the data on the event (used by the Agent UI) 
        ///  </summary>
        public Event EventData { get; set; }

        /// <summary>
        ///  a list of the evaluated classification rule in run time and their metadata (used for the tracer) 
        ///  </summary>
        public List<ClassificationRule.Metadata> EvaluatedClassificationRulesMetadata { get; set; }

        /// <summary>
        ///  a list of the classification rule in run time that were found to be hit and their metadata (used for the tracer) 
        ///  </summary>
        public List<ClassificationRule.Metadata> MatchedClassificationRulesMetadata { get; set; }

        #endregion

        /// <summary>
        /// Since a data item may belong to multiple application groups, every application group is mapped to an array of the id of the groups.
        /// </summary>
        public string[] ApplicationGroups
        {
            // Reads only the first item's context, so it throws when Incident is empty and returns
            // null when ApplicationGroupId is absent.
            get
            {
                Context c = Incident[0].Context;
                if (!c.Contains("ApplicationGroupId"))
                    return null;
                return c["ApplicationGroupId"];

            }
        } 
        #endregion

        /// <summary>
        /// With force set, DisposeOnExit is switched on for good, so later Dispose calls also
        /// release resources.
        /// </summary>
        public void Dispose(bool force)
        {
            if (force)
            {
                DisposeOnExit = true;
            }
            Dispose();
        }

        public void Dispose()
        {
            if (!DisposeOnExit)
            {
                return;
            }

            // Every cleanup failure is swallowed so that one broken iterator or raw info cannot
            // keep the others from being released.
            if (Iterators != null)
            {
                foreach (DataIterator iterator in Iterators)
                {
                    if (iterator != null)
                    {
                        try
                        {
                            iterator.CleanData();
                        }
                        catch
                        {
                        }
                    }
                }

                Iterators.Clear();
                // Setting the lists to null makes a second Dispose call skip these loops.
                Iterators = null;
            }

            if (ListRawInfo != null)
            {
                foreach (RawInfo info in ListRawInfo)
                {
                    if (info != null)
                    {
                        try
                        {
                            info.Dispose();
                        }
                        catch
                        {
                        }
                    }
                }

                ListRawInfo.Clear();
                ListRawInfo = null;
            }

            // delete directories that were created for container items and has not been deleted yet.
            for (int i = Incident.Count - 1; i >= 0; i--)
            {
                ItemData item = Incident[i];
                if (item.IsFolderItem())
                {
                    if (item.Data != null)
                    {
                        item.RawInfo.Dispose();
                    }
                    else if (item.Context.Contains("DataLocation"))
                    {
                        // this is an empty container, i.e. no data object
                        string path = item.Context["DataLocation"][0];
                        if (System.IO.Directory.Exists(path))
                        {
                            try
                            {
                                // Directory.Delete without recursion removes only an empty folder;
                                // a folder that still has files stays and the error is ignored.
                                System.IO.Directory.Delete(path);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }

        }
        public Caltavex.Common.Policy.Inspector.Context.IDGenerator IDGenerator { get; private set; }

        Guid incidentGUID_;
        public Guid GUID
        {
            get
            {
                // Created lazily on first read and kept afterwards; this getter is not protected
                // against concurrent first calls.
                if (incidentGUID_ == Guid.Empty)
                {
                    incidentGUID_ = Guid.NewGuid();
                }
                return incidentGUID_;
            }
        }
    }
}
