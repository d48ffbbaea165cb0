#region Using

using System;
using System.Collections.Generic;
using System.Xml;
using Caltavex.Utils;

#endregion

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
    /// <summary>
    /// Runs its child tasks in order. Built either from the child elements of its XML element or by
    /// adding tasks through AddTask.
    /// </summary>
    public class Batch : Task
    {
        private readonly List<ITask> taskList_;

        public Batch(XmlElement configElement, XmlElement taskElement, TaskContext context)
                : base(taskElement, context)
        {
            taskList_ = new List<ITask>();
            foreach (XmlNode node in taskElement.ChildNodes)
            {
                try
                {
                    if (node.NodeType == XmlNodeType.Comment)
                    {
                        continue;
                    }

                    // Parameter elements sit next to child tasks in the same element and must not
                    // be turned into tasks.
                    if (IsParamElement_(node as XmlElement))
                    {
                        continue;
                    }

                    taskList_.Add(TaskFactory.Create(configElement, node as XmlElement, Context_));
                }
                catch (Exception e)
                {
                    // A child that fails to build is traced and dropped, so the batch runs with
                    // the remaining children.
                    tracer_.Error(e, String.Format("Failed to read the element '{0}'", node.OuterXml));
                }
            }
        }

        public Batch(TaskContext context)
            : base(context)
        {
            taskList_ = new List<ITask>();
        }

        public override int SubTasksCount
        {
            get { return taskList_.Count; }
        }

        public void AddTask(ITask task)
        {
            taskList_.Add(task);
        }

        protected override bool Execute_()
        {
            bool retVal = true;
            foreach (ITask task in taskList_)
            {
                // Non-short-circuit '&=' keeps running later tasks after one returns false. The
                // batch reports false if any child did.
                retVal &= task.Execute();
            }
            return retVal;
        }
    }
}
