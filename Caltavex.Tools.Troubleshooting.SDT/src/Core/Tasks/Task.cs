using System;
using System.Reflection;
using Caltavex.Utils.Trace;
using System.Xml;
using System.IO;

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
    /// <summary>
    /// base class of every task, execution notifies the context when the task is started and when it is completed
    /// </summary>
    public abstract class Task : ITask
    {
        #region delegates
        /// <summary>
        /// The custom code are invokes at the given point
        /// </summary>
        /// <param name="task">the current task</param>
        public delegate void TaskStartedHandler(Task task);
        /// <summary>
        /// The custom code are invokes at the given point
        /// </summary>
        /// <param name="task">the current task</param>
        /// <param name="succeeded">if the task was succesful</param>
        public delegate void TaskCompletedHandler(Task task, bool succeeded);
        #endregion delegates

        /// <summary>Name of an XML attribute of an XML element of <see cref="ITask"/>.</summary>
        private const string ATTRIBUTE_NAME = "Name";
        /// <summary>Name of an XML parameter element of <see cref="ITask"/>.</summary>
        private const string PARAM_NODE_NAME = "Param";
        /// <summary>Name of <see cref="ITask"/> execution condition </summary>
        private const string CONDITION_PARAM_KEY = "Condition";
        /// <summary>Name of <see cref="ITask"/> comment </summary>
        private const string COMMENT_PARAM_KEY = "Comment";
        /// <summary>
        /// tracer instance for each task
        /// </summary>
        protected readonly Tracer tracer_;
       
        /// <summary>
        ///  Implemented by each class, where the task should be executed as part of SDT runtime process.
        /// </summary>
        protected abstract bool Execute_();

        /// <summary>
        /// construct instance of task base on XML <see cref="XmlElement">element</see> that describe it, and <see cref="TaskContext">context</see> that includes task workspace, that can be text file or DB
        /// </summary>
        /// <param name="taskElement"><see cref="XmlElement">XML element</see> that describe task</param>
        /// <param name="context">additional information about the task, like Tracer, parameters and so on</param>
        protected Task(XmlElement taskElement, TaskContext context)
        {
            // The Name attribute is required: a missing attribute makes this indexer return null
            // and the constructor throw before any parameter is registered.
            Name = taskElement.Attributes[ATTRIBUTE_NAME].Value;
            Context_ = context;
            // Each task gets its own tracer clone typed to the concrete subclass, so trace lines
            // show which task kind wrote them.
            tracer_ = context.RuntimeTracer.Clone(GetType());
            tracer_.Info("Constructing {0}",Name);
            // Parameters are registered under the task name plus a dot, so two tasks with the same
            // Name share one parameter space and the later one overwrites the earlier values.
            Context_.AddParamsNodes(taskElement.ChildNodes, Name + ".", PARAM_NODE_NAME);
        }

        /// <summary>
        /// construct instance of task base on <see cref="XmlElement">element</see>.
        /// for internall usage only !
        /// </summary>
        /// <param name="context">additional information about the task, like Tracer, parameters and so on</param>
        protected Task(TaskContext context)
        {
            // This constructor skips Name and parameter registration, so Name stays null and every
            // GetParam call depends on what the context holds for an unnamed task.
            Context_ = context;
            tracer_ = context.RuntimeTracer.Clone(GetType());
            tracer_.Info("Constructing empty {0}", GetType().Name);
        }

        /// <summary>
        /// Gets or sets the task name.
        /// </summary>
        /// <value>The name of the task.</value>
        public string Name { get; set; }
       
        /// <summary>
        /// Gets the number of tasks to perform (1, unless this is a step)
        /// </summary>
        /// <value>If this is a pipeline, return the number of pipelined tasks</value>
        public virtual int SubTasksCount
        {
            get
            {
                // A plain task reports zero subtasks; only overrides report a count.
                return 0;
            }
        }

        /// <summary>
        /// Gets task comment, which is first define by user in the <see cref="XmlElement">task element</see>, and than it can be updated during the task execution, and is not used internally by SDT.
        /// </summary>
        public string Comment {
            get 
            {
                // An absent Comment yields an empty string rather than throwing, because the
                // lookup is optional.
                return GetParam(COMMENT_PARAM_KEY, true);
            }
        }

        /// <summary>
        /// execute task, after checking its condition (if one is defined, otherwise skip this check).
        /// once task is completed call defined event handler for this purpose <see cref="Task.TaskCompletedHandler"/>
        /// </summary>
        /// <returns>indicate if task has been executed successfully</returns>
        public bool Execute()
        {
            bool ret = false;
            // TaskStarted is always paired with TaskCompleted below, even when Execute_ or the
            // condition check throws, because the catch swallows every exception.
            Context_.TaskStarted(this);
            try
            {
                // Reading ConditionComplies can throw on an unparsable condition; that is caught
                // here and reported as a failed task, not a skipped one.
                if (ConditionComplies)
                {
                    ret = Execute_();
                }
                else
                {
                    tracer_.Debug("The condition does not comply, {0} wont be executed", Name);
                    // A task skipped by its condition counts as successful, so a false condition
                    // never stops the run.
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and turned into a false result; callers never see them,
                // only the return value.
                tracer_.Error(ex, "Task '{0}' failed", Name);
            }
            Context_.TaskCompleted(this, ret);
            return ret;
        }

        /// <summary>
        /// return task parameter if it's exist, this parameter is <see cref="XmlElement">element</see> child under defined task in runtime XML file
        /// </summary>
        /// <param name="key">parameter name</param>
        /// <returns>parameter value defined in XML file</returns>
        public string GetParam(string key)
        {
            return GetParam(key, false);
        }

        /// <summary>
        /// define or update task parameter
        /// </summary>
        /// <param name="key">parameter key</param>
        /// <param name="value">parameter value</param>
        public void SetParam(string key, string value)
        {
            Context_.SetParam(this, key, value);
        }

        /// <summary>
        /// return task parameter in XML file defined under task element
        /// </summary>
        /// <param name="key">parameter name</param>
        /// <param name="isOptional">indicate if this parameter can be ignored</param>
        /// <returns>parameter value, empty string if not exist and is optional</returns>
        public string GetParam(string key, bool isOptional)
        {
            // Only optional keys are checked first; a required key that is missing goes straight
            // to the context lookup, which decides how absence is reported.
            if (isOptional && !IsParamExists(key))
            {
                return string.Empty;
            }
            // The stored value is passed through ExpandParam on every read, so each access
            // re-expands it and later parameter changes show through.
            return Context_.ExpandParam(Context_.GetParam(this, key));
        }

        /// <summary>
        /// find out if SDT XML file contain specific parameter
        /// </summary>
        /// <param name="key">parameter key</param>
        /// <returns>true if parameter param is defind address under task in XML</returns>
        public bool IsParamExists(string key)
        {
            return Context_.IsParamDefined(this, key);
        }
        /// <summary>
        /// get or set task execution condition
        /// </summary>
        public string Condition
        {
            get
            {
                return GetParam(CONDITION_PARAM_KEY, true);
            }
            set
            {
                SetParam(CONDITION_PARAM_KEY, value);
            }
        }

        /// <summary>
        /// find out, based on <see cref="Condition"/>, if task should be executed else tellme if task has been executed successfuly in any other case
        /// </summary>
        public bool ConditionComplies
        {
            get
            {
                // An absent or empty Condition means the task always runs.
                if (string.IsNullOrEmpty(Condition))
                {
                    return true;
                }
                try
                {
                    // The condition is either a literal such as "true" or "false", or the name of
                    // another parameter whose value must itself parse as a boolean.
                    if (!Context_.IsParamDefined(Condition))
                    {
                        return bool.Parse(Condition);
                    }
                    // bool.Parse accepts "True" or "false" in any case with surrounding spaces,
                    // but not "1", "yes" or an empty value; those throw and are rethrown after
                    // tracing.
                    return bool.Parse(Context_.GetParam(Condition));                    
                }
                catch(Exception)
                {
                    tracer_.Error("The condition '{0}' is invalid in the task: '{1}'", Condition, Name);
                    // The exception is rethrown so Execute reports the task as failed instead of
                    // silently running or skipping it.
                    throw;
                }
            }
        }       

        /// <summary>
        /// given task name, search in assembly for class that implement this task (interface) <see cref="ITask"/>
        /// </summary>
        /// <param name="taskShortName">full name of the class</param>
        /// <param name="assembly">assembly that we search for class name we want</param>
        /// <returns>type that implement the requested interface</returns>
        internal static Type GetType(string taskShortName, Assembly assembly)
        {
            // get collection of the all tasks supported
            Type[] tasks = Array.FindAll(assembly.GetTypes(), t => t.FullName.EndsWith(taskShortName));
            // The match is by suffix of the full type name, so "Copy" would also match "DirCopy"
            // and "FileCopy"; exactly one match is required, otherwise the name is treated as
            // missing or ambiguous.
            if (tasks.Length == 1)
            {
                // The interface is looked up by its simple name, so any interface named ITask in
                // another namespace also passes this check.
                if (tasks[0].GetInterface(typeof(ITask).Name) == null)
                {
                    throw new InvalidOperationException(
                        string.Format(
                            "The requested type {0} is not an implementation of ITask"
                            , taskShortName
                            ) 
                        ); 
                }
                return tasks[0];
            }
            else
            {
                throw new InvalidDataException(
                    string.Format(
                     "Found {0} instead of one task types, the type {1} is missing or ambigiuous!"
                     , tasks.Length
                     , taskShortName
                     )
                 );
            }
        }

        /// <summary>
        /// general task context that describe task current perspective
        /// </summary>
        protected TaskContext Context_ { get; private set; }

        /// <summary>
        /// check if given <see cref="XmlElement">xml element</see> are child for task and defined as paramater (used to avoid confusion with additional elements, that are internaly used by task)
        /// </summary>
        /// <param name="element">element to check</param>
        /// <returns>indicate if element are task parameter (design for XML)</returns>
        protected bool IsParamElement_(XmlElement element)
        {
            // Only elements named Param are parameters; other child elements of the task element
            // are left to the task itself.
            return element.Name == PARAM_NODE_NAME;
        }
    }


}
