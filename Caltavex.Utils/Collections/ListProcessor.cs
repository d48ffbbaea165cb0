using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Xml;

namespace Caltavex.Utils.Collections
{
    /// <summary>
    /// A chain of IListProcessor plug-ins loaded from XML and run in order over a list:
    /// &lt;anyName&gt;&lt;processor name="..." assembly="..." type="..."&gt;&lt;init .../&gt;&lt;/processor&gt;...&lt;/anyName&gt;.
    /// Each processor gets its init element (the processor element itself when it has none).
    /// </summary>
    public class ListProcessor
    {
        /// <summary>Told of a processor that failed while processing a list.</summary>
        public delegate void ProcessingErrorEventHandler(IListProcessor processor, Exception error);

        public static class XmlNames
        {
            public const string ATTR_NAME = "name";
            public const string ATTR_ASSEMBLY = "assembly";
            public const string ATTR_TYPE = "type";
            public const string TAG_INIT = "init";
        }

        private readonly Tracer tracer_;
        private readonly List<KeyValuePair<string, IListProcessor>> processors_ = new List<KeyValuePair<string, IListProcessor>>();
        private ProcessingErrorEventHandler errorEventHandler_;

        public ListProcessor(Tracer tracer)
        {
            if (tracer == null)
            {
                throw new ArgumentNullException("tracer");
            }
            tracer_ = tracer;
        }

        public ProcessingErrorEventHandler ErrorEventHandler
        {
            get { return errorEventHandler_; }
            set { errorEventHandler_ = value; }
        }

        /// <summary>Creates and initialises every processor the element lists, appending them to the chain.
        /// A processor that cannot be loaded is traced and skipped; the result is false when any failed.</summary>
        public bool Load(XmlElement processorsConfig, IDictionary<string, object> config)
        {
            bool ok = true;
            foreach (XmlNode node in processorsConfig.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                {
                    continue;
                }
                string name = null;
                try
                {
                    name = XmlUtils.GetAttributeValue(element, XmlNames.ATTR_NAME, true);
                    Assembly assembly = Assembly.Load(XmlUtils.GetAttributeValue(element, XmlNames.ATTR_ASSEMBLY, true));
                    Type type = assembly.GetType(XmlUtils.GetAttributeValue(element, XmlNames.ATTR_TYPE, true), true);
                    IListProcessor processor = (IListProcessor)Activator.CreateInstance(type);
                    XmlElement initElement = XmlUtils.GetChildElement(element, XmlNames.TAG_INIT, false) ?? element;
                    processor.Init(initElement, config);
                    lock (processors_)
                    {
                        processors_.Add(new KeyValuePair<string, IListProcessor>(name, processor));
                    }
                    tracer_.Info("Loaded list processor {0} ({1})", name, type.FullName);
                }
                catch (Exception ex)
                {
                    ok = false;
                    tracer_.Error(ex, "Failed to load list processor {0}", name ?? element.OuterXml);
                }
            }
            return ok;
        }

        /// <summary>The processor loaded under that name; null if there is none.</summary>
        public IListProcessor GetProcessor(string name)
        {
            lock (processors_)
            {
                foreach (KeyValuePair<string, IListProcessor> entry in processors_)
                {
                    if (entry.Key == name)
                    {
                        return entry.Value;
                    }
                }
            }
            return null;
        }

        /// <summary>Runs the processors in load order over the elements. A processor that returns false stops
        /// the chain; one that throws is traced, reported to ErrorEventHandler and the chain goes on.
        /// True when every processor ran and succeeded.</summary>
        public bool Process(IList elements, object info)
        {
            KeyValuePair<string, IListProcessor>[] processors;
            lock (processors_)
            {
                processors = processors_.ToArray();
            }
            bool ok = true;
            foreach (KeyValuePair<string, IListProcessor> entry in processors)
            {
                try
                {
                    if (!entry.Value.Process(elements, info))
                    {
                        tracer_.Debug("List processor {0} stopped the chain", entry.Key);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    ok = false;
                    tracer_.Error(ex, "List processor {0} failed", entry.Key);
                    ProcessingErrorEventHandler handler = errorEventHandler_;
                    if (handler != null)
                    {
                        handler(entry.Value, ex);
                    }
                }
            }
            return ok;
        }
    }
}
