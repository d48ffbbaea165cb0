/*
 * Holds one process's name, id, properties, monitored flag and group ids, and builds its unique
 * name once in the constructor from the name and id.
 */
using System.Collections.Generic;
using Caltavex.Utils.Trace;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.Events;

namespace Caltavex
{
    public class ApplicationInfo
    {
        private string processId_;
        private string processName_;
        private ApplicationProperties properties_;
        private bool isMonitored_;

        private IList<ulong> groupIds_;
        private string uniqueName_;

        public ApplicationInfo(string processName, string processId, ApplicationProperties properties)
        {
            this.processId_ = processId;
            this.processName_ = processName;
            this.properties_ = properties;
            // The group list starts empty and IsMonitored starts false. AddGroup appends to
            // whatever list GroupIds currently holds, and duplicates are kept.
            this.groupIds_ = new List<ulong>();
            isMonitored_ = false;

            // The name is fixed here, so later changes to the process name or id fields would not
            // reach it. GetUniqueName is static so callers can build the same key from a name and
            // id alone.
            uniqueName_ = GetUniqueName(processName_, processId_);
        }

        public string UniqueName
        {
            get { return uniqueName_; }
        }

        public bool IsMonitored
        {
            get { return isMonitored_; }
            set { isMonitored_ = value; }
        }

        public IList<ulong> GroupIds
        {
            get { return groupIds_; }
            set { groupIds_ = value; }
        }

        public ApplicationProperties Properties
        {
            get { return properties_; }
        }

        public string ProcessId
        {
            get { return processId_; }
        }

        /// <summary>
        /// For example, "app" and "42" give "app_42". string.Format writes a null argument as empty
        /// text, so a null id gives "app_".
        /// </summary>
        public static string GetUniqueName(string processName, string processId)
        {
            return string.Format("{0}_{1}", processName, processId);
        }
            
        public void AddGroup(ulong groupId)
        {
            groupIds_.Add(groupId);
        }
    }
}
