/*
 * Holds the task kinds and fixed names used by the troubleshooting tool, including the default
 * config file name, and turns a command word into a task kind.
 */
using System;

namespace Caltavex.Tools.Troubleshooting.SDT
{
    static class SDTConsts
    {
        public enum TaskType { CollectorTask, BatchTask};
        
        public const string CmdLineConf = "cmdlineconf.xml";
        public const string CmdLineHelp = "help";
        public const string CmdLineSetMode = "setmode";
        public const string CmdLineModeDebug = "debug";
        public const string CmdLineModeCollect = "collect";
        public const string CmdLineModeDisable = "disableAT";
        public const string CmdLineModeProd = "prod";
        public const string CmdLineComponent = "component";
        public const string CmdLineTasks = "tasks";
        public const string DefaultConfigName = "SDTConfig.xml";

        public const string ConsoleErrorFormat = "Error! {0}";

        public static TaskType StrToTaskType(string commandString)
        {
            // Case-insensitive, so "collectortask" works; Enum.Parse also accepts numeric text
            // such as "1", and throws ArgumentException for unknown names.
            return (TaskType)Enum.Parse(typeof(TaskType), commandString, true);
        }
    }
}
