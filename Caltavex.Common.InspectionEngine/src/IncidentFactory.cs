/*
 * Builds inspection contexts from descriptors. GetContext makes a base context for an incident.
 * GetIncidentDataItems gives each data item a clone of the initial context, extends it with the
 * item's own parameters, and wraps it with the item's raw bytes.
 */
using System.Collections.Generic;
using Caltavex.Common.Policy.Inspector;
using System;

namespace Caltavex
{
    public static class IncidentFactory
    {
        public static Context GetContext(ContextDescriptor incidentContext)
        {
            Context ret = new Context();

            AddToContext_(ret, incidentContext);

            return ret;
        }
        
        /// <summary>
        /// Each descriptor gets its own clone, so items never share parameters. The clone's id is
        /// written back into the descriptor, which changes objects in the caller's list.
        /// </summary>
        public static List<DataItemBag> GetIncidentDataItems(
                    Context initialContext,
                    Context.IDGenerator idGenerator,
                    List<DataItemDescriptor> itemDescriptors)
        {
            List<DataItemBag> ret = new List<DataItemBag>();

            foreach (DataItemDescriptor desc in itemDescriptors)
            {
                Context tmpContext = initialContext.Clone(idGenerator);

                desc.Identifer = tmpContext.Id;

                AddToContext_(tmpContext, desc.Context);

                ret.Add(new DataItemBag(desc.RawByte, tmpContext));
            }

            return ret;
        }

        private static void AddToContext_(Context context, ContextDescriptor data)
        {
            foreach (string key in data.StoredParameters)
            {
                foreach (string value in data[key])
                {
                    // A stored value may hold several comma-separated entries. For example 'a,
                    // b,,c' adds a, b and c separately under the same key, and blank pieces are
                    // dropped.
                    foreach (string val in value.Split(','))
                    {
                        string trimmedVal = val.Trim();
                        if (!string.IsNullOrEmpty(trimmedVal))
                        {
                            context.AddInfo(key, trimmedVal, false);
                        }
                    }
                }
            }
        }

    }
}
