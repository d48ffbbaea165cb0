/*
 * Turns an incident that is a policy inspector Context into indented XML text through the base
 * writer's hooks, and reports no files for it.
 */
using System.Xml;
using System.Collections.Generic;

using Caltavex.Utils;
using Caltavex.Utils.Xml;
using Caltavex.Utils.Trace;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
    public class ContextDataWriter : IncidentDataWriter
    {
        public ContextDataWriter(Tracer tracer) : base(tracer)
        {
        }

        protected override string ConvertIncidentDataToString_(object incident)
        {
            // The as-cast gives null for any other incident type.
            var aicontext = incident as Common.Policy.Inspector.Context;
            var doc = new XmlDocument();
            return XmlUtils.ToString(aicontext.ToXml(doc), true);
        }

        protected override Dictionary<int, string> RetrieveIncidentFileNames_(object incident)
        {
            // An empty map means this writer links no files to the incident.
            return new Dictionary<int, string>();
        }
    }
}
