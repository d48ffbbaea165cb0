using System;
using System.IO;
using System.Xml;
using log4net;
using log4net.Config;
using log4net.Repository;

namespace Caltavex.Utils.Trace
{
    /// <summary>
    /// Sets up the trace log from a configuration file and hands out tracers. The file holds a
    /// log4net element anywhere in it (the program's own config file can carry it beside its
    /// other sections): where to write, the layout and the level.
    /// </summary>
    public static class TracerFactory
    {
        private const string DEFAULT_TRACER = "Default";
        private static readonly ILoggerRepository REPOSITORY = LogManager.CreateRepository("Caltavex");

        /// <summary>Values that the log layout can show, as %property{Name}.</summary>
        public static log4net.Util.GlobalContextProperties GlobalContext
        {
            get { return log4net.GlobalContext.Properties; }
        }

        /// <summary>Reads the log settings from the file; with watch set, later edits of the file take effect.</summary>
        public static void Configure(string configPath, bool watch)
        {
            FileInfo file = new FileInfo(configPath);
            if (!file.Exists)
            {
                throw new FileNotFoundException("Trace configuration file not found", configPath);
            }
            if (watch)
            {
                XmlConfigurator.ConfigureAndWatch(REPOSITORY, file);
            }
            else
            {
                XmlConfigurator.Configure(REPOSITORY, file);
            }
        }

        public static Tracer GetTracer(Type type)
        {
            return new Tracer(LogManager.GetLogger(REPOSITORY.Name, type));
        }

        public static Tracer GetTracer(string name)
        {
            return new Tracer(LogManager.GetLogger(REPOSITORY.Name, name));
        }

        public static Tracer GetDefaultTracer()
        {
            return GetTracer(DEFAULT_TRACER);
        }

        internal static void Flush()
        {
            foreach (log4net.Appender.IAppender appender in REPOSITORY.GetAppenders())
            {
                log4net.Appender.IFlushable flushable = appender as log4net.Appender.IFlushable;
                if (flushable != null) flushable.Flush(5000);
            }
        }

        /// <summary>Closes the log; lines traced afterwards are dropped.</summary>
        public static void Shutdown()
        {
            REPOSITORY.Shutdown();
        }
    }
}
