using System;
using System.Globalization;
using log4net;

namespace Caltavex.Utils.Trace
{
    /// <summary>
    /// A named trace channel; formats its messages like string.Format and writes them to the log
    /// that TracerFactory.Configure set up.
    /// </summary>
    public class Tracer
    {
        private readonly ILog log_;

        internal Tracer(ILog log)
        {
            log_ = log;
        }

        public string Name
        {
            get { return log_.Logger.Name; }
        }

        public bool IsDebugEnabled
        {
            get { return log_.IsDebugEnabled; }
        }

        public Tracer Clone(Type type)
        {
            return TracerFactory.GetTracer(type);
        }

        public Tracer Clone(string name)
        {
            return TracerFactory.GetTracer(name);
        }

        /// <summary>A tracer named below this one, so a component's lines show whose part they are.</summary>
        public Tracer CloneForSubComponent(Type type)
        {
            return TracerFactory.GetTracer(Name + "." + type.Name);
        }

        public void Debug(string format, params object[] args)
        {
            if (log_.IsDebugEnabled) log_.Debug(Format_(format, args));
        }

        public void Debug(Exception ex, string format, params object[] args)
        {
            if (log_.IsDebugEnabled) log_.Debug(Format_(format, args), ex);
        }

        public void Info(string format, params object[] args)
        {
            if (log_.IsInfoEnabled) log_.Info(Format_(format, args));
        }

        public void Info(Exception ex, string format, params object[] args)
        {
            if (log_.IsInfoEnabled) log_.Info(Format_(format, args), ex);
        }

        public void Warning(string format, params object[] args)
        {
            if (log_.IsWarnEnabled) log_.Warn(Format_(format, args));
        }

        public void Warning(Exception ex)
        {
            log_.Warn(ex.Message, ex);
        }

        public void Warning(Exception ex, string format, params object[] args)
        {
            if (log_.IsWarnEnabled) log_.Warn(Format_(format, args), ex);
        }

        public void Error(string format, params object[] args)
        {
            log_.Error(Format_(format, args));
        }

        public void Error(Exception ex)
        {
            log_.Error(ex.Message, ex);
        }

        public void Error(Exception ex, string format, params object[] args)
        {
            log_.Error(Format_(format, args), ex);
        }

        public void Fatal(string format, params object[] args)
        {
            log_.Fatal(Format_(format, args));
        }

        public void Fatal(Exception ex)
        {
            log_.Fatal(ex.Message, ex);
        }

        public void Fatal(Exception ex, string format, params object[] args)
        {
            log_.Fatal(Format_(format, args), ex);
        }

        public void Flush()
        {
            TracerFactory.Flush();
        }

        private static string Format_(string format, object[] args)
        {
            if (format == null) return string.Empty;
            if (args == null || args.Length == 0) return format;
            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                return format + " " + string.Join(", ", Array.ConvertAll(args, a => Convert.ToString(a)));
            }
        }
    }
}
