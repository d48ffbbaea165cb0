/*
 * Console entry point that loads SDTConfig.xml from the program's own folder, builds a task
 * context from it, picks either one collector task or a set of batch tasks from the command line,
 * and runs the resulting root task. The context's start and completion callbacks feed the progress
 * printer, which uses a static stack of ExecutionInfo entries to indent and number nested tasks.
 * That stack stays correct only if every started task is later completed, innermost first. Invalid
 * input ends the process through Environment.Exit rather than returning.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.IO;
using System.Text;
using System.Reflection;
using System.Xml;
using Caltavex.Utils.Resources;
using Caltavex.Tools.Troubleshooting.SDT;
using Caltavex.Tools.Troubleshooting.SDT.Core;
using Caltavex.Tools.Troubleshooting.SDT.Core.Tasks;
using Caltavex.Utils.Xml;
using Caltavex.Utils.Trace;

namespace Caltavex.Tools.Troubleshooting.SDT.App
{
    class SDTApp
    {
        /// <summary>
        /// Set in Main from the context; the unhandled-exception handler and the collector lookup
        /// write errors through it.
        /// </summary>
        static Tracer tracer_ = null;
        /// <summary>
        /// One entry per running task that has subtasks; its depth gives the indentation of
        /// progress lines.
        /// </summary>
        static readonly Stack<ExecutionInfo> PROGRESS_STACK = new Stack<ExecutionInfo>(10);

        static SDTApp()
        {
            // Runs before Main, so branding is tied to this assembly before Main starts.
            BrandingUtils.BrandAssembly = Assembly.GetExecutingAssembly();
        }

        public static void Main(string[] args)
        {
            //add general handler for unhandles exceptions during runtime - print to console and log to trace..
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler_); 
            
            Console.WriteLine("\n");
            Console.Write("Initializing...\r");
            
            XmlElement config;
            // The config root is kept for the XPath lookups below, which start at /Config.
            TaskContext taskContext = CreateTaskContextFromConfig_(out config);
            taskContext.TaskCompleted = new Task.TaskCompletedHandler(OnTaskCompleted);
            taskContext.TaskStarted = new Task.TaskStartedHandler(OnTaskStarted);
            tracer_ = taskContext.RuntimeTracer;

            ITask rootTask = null;


            // HandleHelp_ exits the process, so the args[0] and args[1] reads below are reached
            // only with exactly two arguments.
            if (args.Length != 2)
            {
                Console.WriteLine("Worng number of arguments");
                HandleHelp_();
            }

            // Matching is case-insensitive, so "batchtask" also selects BatchTask; an unknown word
            // makes Enum.Parse throw, which raises the unhandled-exception handler.
            SDTConsts.TaskType batchType = SDTConsts.StrToTaskType(args[0]);

            switch (batchType)
            {
                case SDTConsts.TaskType.CollectorTask:
                    // In collector mode the second argument serves both as the mode checked for
                    // "debug" and as the collector name.
                    PrepareContextAccordingToMode_(taskContext, args[1]);
                    XmlElement collectorTaskElement = GetRootCollectorElement_(config, args[1]);
                    rootTask = TaskFactory.Create(config, collectorTaskElement, taskContext);
                    break;

                case SDTConsts.TaskType.BatchTask:
                    PrepareContextAsBatchTask_(taskContext);
                    XmlNodeList matchingBatchList = GetBatchListXmlElements_(config, args[1]);
                    rootTask = TaskFactory.Create(config, matchingBatchList, taskContext);
                    break;

                default:
                    tracer_.Error("Unknown command [{0}] failed", batchType);
                    Console.WriteLine("Please use one of the options collector task or batch tasks");
                    HandleHelp_();
                    Environment.Exit(1);
                    break;
            }
            
            Console.WriteLine("Initialization completed.\n");

            // Runs the whole tree; progress printing happens through the TaskStarted and
            // TaskCompleted callbacks set above.
            rootTask.Execute();

            Console.WriteLine("\n");
            Console.WriteLine("Finished!\n");
        }

        private static void HandleHelp_()
        {
            Console.WriteLine(" ");
            Console.WriteLine("SDT.exe CollectorTask <collector name>");
            Console.WriteLine(" ");
            Console.WriteLine("SDT.exe BatchTask <Comma seperated tasks names>");
            Console.WriteLine(" ");
            
            // Exit code 0 is used even when help is shown for a wrong argument count.
            Environment.Exit(0);
        }

        static void UnhandledExceptionHandler_(object sender, UnhandledExceptionEventArgs e)
        {
            tracer_.Error("Application failed due to unhandles exception", e.ExceptionObject.ToString());
            Console.WriteLine(e.ExceptionObject.ToString());
        }

        private static void PrepareContextAsBatchTask_(TaskContext context)
        {
            context.UseNewUniqueFolders();
        }

        private static void PrepareContextAccordingToMode_(TaskContext context, string mode)
        {
            // Case-insensitive compare: "Debug" or "DEBUG" picks new unique folders, any other
            // value reuses the last ones.
            bool isDebugMode = (string.Compare("debug", mode, true) == 0);

            if (isDebugMode)
            {
                context.UseNewUniqueFolders();
            }
            else
            {
                context.UseLastUniqueFolders();
            }
        }

        private static TaskContext CreateTaskContextFromConfig_(out XmlElement configElement)
        {
            string sdtdir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string configFilePath = Path.Combine(sdtdir, SDTConsts.DefaultConfigName);

            XmlDocument configuration = XmlUtils.Load(configFilePath, false);
            configElement = configuration.DocumentElement;
            XmlElement contextElement = XmlUtils.GetChildElement(configElement, "Context", false);

            return TaskContext.Create(contextElement);
        }

        private static XmlNodeList GetBatchListXmlElements_(XmlElement configElement, string taskList)
        {
            string xpath = string.Empty;

            // For "a,b" the filter selects BatchTask elements named a or b; names are inserted as
            // given, without trimming spaces after commas.
            string[] batchNameList = taskList.Split(',');
            StringBuilder nameXpath = new StringBuilder(string.Format("@Name='{0}'", batchNameList[0]));

            for (int currName = 1; currName < batchNameList.Length; currName++)
            {
                nameXpath.AppendLine(string.Format("or @Name='{0}'", batchNameList[currName]));
            }

            xpath = string.Format("/Config/BatchTask[{0}]", nameXpath.ToString());
            XmlNodeList matchingBatchList = configElement.SelectNodes(xpath);

            return CheckBatchList_(matchingBatchList);
        }

        private static XmlNodeList CheckBatchList_(XmlNodeList nodeList)
        {
            // Succeeds when at least one element matched, even if some requested names had no
            // match; zero matches throws.
            if (nodeList.Count >= 1)
                return nodeList;
            else
                throw new InvalidOperationException("Didn't found matching node(s), probably one or more parameters are invalid!");
        }
        
        
        private static XmlElement GetRootCollectorElement_(XmlElement configElement, string collectorName)
        {
            string xpath = string.Format("/Config/CollectorTask[@Name='{0}']", collectorName);
            XmlNodeList matchingCollectorList = configElement.SelectNodes(xpath);

            return ListToCollectorElement_(matchingCollectorList);
        }

        private static XmlElement ListToCollectorElement_(XmlNodeList nodeList)
        {
            // Exactly one match is required; zero or duplicate collector names end the process
            // with exit code 1.
            if (nodeList.Count == 1)
            {
                return nodeList[0] as XmlElement;
            }

            string error = string.Format("Found {0} matching collector nodes instead of one!", nodeList.Count);
            tracer_.Error(error);
            Console.WriteLine( "Error! {0}", error);
            Environment.Exit(1);

            return null;
        }

        /// <summary>
        /// Writes to console the current task progress info according to current stack depth of info.
        /// The stack is kept synchronized with the console by this method and OnTaskCompleted.
        /// </summary>
        /// <param name="task">The starting task to report progress on</param>
        public static void OnTaskStarted(Task task)
        {
            ExecutionInfo executionInfo;
            int totalTasksCount;
            int taskCount;

            // An empty stack means a root task, shown as [1/1] with no indentation.
            if (PROGRESS_STACK.Count == 0)
            {
                totalTasksCount = 1;
                taskCount = 1;
            }
            else
            {
                executionInfo = PROGRESS_STACK.Peek();
                // Post-increment: the counter starts at 1, so a parent with three subtasks numbers
                // them [1/3], [2/3], [3/3] one tab deeper.
                taskCount = executionInfo.SubTasksExecutionCount++;
                totalTasksCount = executionInfo.Task.SubTasksCount;
            }

            string tabs = new string('\t', PROGRESS_STACK.Count);
            Console.Write("{0}[{1}/{2}] '{3}'", tabs, taskCount, totalTasksCount, task.Name);

            // Only parents push an entry and end the line; a leaf's line stays open so
            // OnTaskCompleted can append its comment and the line break.
            if (task.SubTasksCount > 0)
            {
                executionInfo = new ExecutionInfo(task);
                PROGRESS_STACK.Push(executionInfo);
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Writes to console final task info according to current stack depth of info.
        /// The stack is kept synchronized with the console by this method and OnTaskStarted.
        /// </summary>
        /// <param name="task">The completed task to report progress on</param>
        public static void OnTaskCompleted(Task task, bool succeeded)
        {
            // Parents pop the entry they pushed at start; leaves instead finish their still-open
            // progress line.
            if (task.SubTasksCount > 0)
            {
                PROGRESS_STACK.Pop();
            }
            else
            {
                ConsoleColor orgColor = Console.ForegroundColor;

                if (!string.IsNullOrEmpty(task.Comment))
                {
                    Console.ForegroundColor = ConsoleColor.White;
                    Console.Write("({0})", task.Comment);
                }

                // Restores the color saved before the comment so later output is unaffected.
                Console.ForegroundColor = orgColor;
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Per-parent progress record: the task gives the total subtask count, the counter gives
        /// the number of the next subtask to start.
        /// </summary>
        private class ExecutionInfo
        {
            public Task Task { get; private set; }
            public int SubTasksExecutionCount { get; set; }

            public ExecutionInfo(Task task)
            {
                Task = task;
                SubTasksExecutionCount = 1;
            }
        }
    }
}
