/*
 * Writes the published User policy payload, then the Machine policy payload, into one new file.
 * The file name is a fresh GUID with no directory, so the file lands in the process's current
 * working directory. Unpublish and Dispose do nothing.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections.Generic;

using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Config;

namespace Caltavex.Common.Policy.Publishing
{
    public class FilePublishSink :  IPublishSink
    {
        public string Name { get { return GetType().Name; } }
        public bool IsMandatory { get { return true; } }

        public void Publish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies,
                            CultureInfo targetColture, IConfiguration persist)
        {
            PublishedPolicy policy;
            // FileMode.Create with a new GUID name yields a new file on each call; if neither
            // policy type is present, the file is left empty.
            using (FileStream fs = File.Open(Guid.NewGuid().ToString(), FileMode.Create))
            {
                if (policies.TryGetValue(PolicyTypes.User, out policy))
                {
                    fs.Write(policy.Payload, 0, policy.Payload.Length);
                }
                if (policies.TryGetValue(PolicyTypes.Machine, out policy))
                {
                    fs.Write(policy.Payload, 0, policy.Payload.Length);
                }
            }
        }

        public void Unpublish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies, IConfiguration persist)
        {
        }

        public void Dispose()
        {
        }
    }
}
