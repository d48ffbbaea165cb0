/*
 * Keeps a snapshot number and a signature for each machine, or for each machine and user, together
 * with a table of live policy update sessions that callers poll to learn whether to abort. A
 * single lazily created instance loads the saved numbers and signatures from the data repository
 * on first access. Commit writes them all back as XML, and nothing is saved until Commit is
 * called. Every read and write of the three tables runs under one lock object, which SyncObject
 * exposes so callers can join the same critical section.
 */
using System;
using System.Collections.Generic;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Xml;
using Caltavex.Utils.DependencyInjection;
using System.Xml;

namespace Caltavex
{
    public class PolicyUpdaterSessionPool
    {
        /// <summary>
        /// Receives each key and value attribute pair found by EnumerateXmlValues_.
        /// </summary>
        private delegate void EnumXmlValuesDelegate(string key, string value);

        /// <summary>
        /// Names used in the saved XML. The root element holds a Snapshots element of Snapshot
        /// children and a Signatures element of Signature children, and each child carries key and
        /// value attributes.
        /// </summary>
        private static class Lexems
        {
            public const string Key = "key";
            public const string Value = "value";
            public const string Snapshot = "Snapshot";
            public const string Snapshots = "Snapshots";
            public const string Signature = "Signature";
            public const string Signatures = "Signatures";
        }

        /// <summary>
        /// Returned for keys with no entry: a null signature and snapshot 0.
        /// </summary>
        private const byte[] InitialSignature_ = null;
        private const int InitialSnapshot_ = 0;
        /// <summary>
        /// Serves both as the repository entry name and as the root element name of the XML.
        /// </summary>
        private const string DataRepositoryConfigName = "PolicyUpdaterSessionPool";

        private static PolicyUpdaterSessionPool singleton_ = null;

        /// <summary>
        /// Sessions keyed by id; used only by ShouldAbort and never saved by Commit.
        /// </summary>
        private Dictionary<string, PolicyUpdaterSessionContext> sessions_ = 
            new Dictionary<string, PolicyUpdaterSessionContext>();
        private IDictionary<string, int> snapshots_;
        private IDictionary<string, byte[]> signatures_;
        /// <summary>
        /// Guards sessions_, snapshots_ and signatures_ together, and is handed out through
        /// SyncObject.
        /// </summary>
        private object lockObj_;

        private IDataRepository dataRepository_;
        private Tracer tracer_;

        PolicyUpdaterSessionPool ()
        {
            snapshots_ = new Dictionary<string, int>();
            signatures_ = new Dictionary<string, byte[]>();
            lockObj_ = new object();

            dataRepository_ = DIUtils.GetComponent<IDataRepository>();
            tracer_ = TracerFactory.GetTracer(typeof(PolicyUpdaterSessionPool));
        }

        /// <summary>
        /// LoadConfig_ runs before the new instance is returned, so the first caller already sees
        /// the stored values when loading succeeds.
        /// </summary>
        public static PolicyUpdaterSessionPool Instance
        {
            get
            {
                if (singleton_ == null)
                {
                    singleton_ = new PolicyUpdaterSessionPool();
                    singleton_.LoadConfig_();
                }
                return singleton_;
            }
        }
        /// <summary>
        /// All four get and set methods share this key rule. A null or empty SID selects the
        /// machine-wide key, which is the machine name alone and ignores userName; otherwise
        /// GetUserKey_ joins all three values. A missing key yields 0.
        /// </summary>
        public int GetSnapshot(string machineName, 
            string userSID, 
            string userName)
        {
            string key;

            if (String.IsNullOrEmpty(userSID))
            {
                key = machineName;
            }
            else
            {
                key = GetUserKey_(machineName,userSID, userName);
            }

            int retValue;
            lock (lockObj_)
            {
                retValue = snapshots_.ContainsKey(key)? 
                    snapshots_[key] : InitialSnapshot_;
            }
            return retValue;
        }

        /// <summary>
        /// Overwrites any existing value. The change stays in memory until Commit.
        /// </summary>
        public void SetSnapshot(string machineName, 
            string userSID, 
            string userName,
            int snapshot)
        {
            string key;

            if (String.IsNullOrEmpty(userSID))
            {
                key = machineName;
            }
            else
            {
                key = GetUserKey_(machineName, userSID, userName);
            }
            lock (lockObj_)
            {
                snapshots_[key] = snapshot;
            }
        }

        /// <summary>
        /// Returns the stored array itself, or null when the key has no entry.
        /// </summary>
        public byte[] GetSignature(string machineName, 
            string userSID, 
            string userName)
        {
            string key;

            if (String.IsNullOrEmpty(userSID))
            {
                key = machineName;
            }
            else
            {
                key = GetUserKey_(machineName, userSID, userName);
            }

            byte[] retValue;
            lock (lockObj_)
            {
                retValue = signatures_.ContainsKey(key) ?
                    signatures_[key] : InitialSignature_;
            }
            return retValue;
        }

        public void SetSignature(string machineName, 
            string userSID, 
            string userName,
            byte[] signature)
        {
            string key;
            if (String.IsNullOrEmpty(userSID))
            {
                key = machineName;
            }
            else
            {
                key = GetUserKey_(machineName, userSID, userName);
            }
            lock (lockObj_)
            {
                signatures_[key] = signature;
            }
        }

        /// <summary>
        /// Rebuilds the whole XML from both dictionaries and stores it under the name LoadConfig_
        /// reads. Holding the lock stops the dictionaries from changing while they are written.
        /// Failures are traced, not thrown.
        /// </summary>
        public void Commit()
        {
            lock (lockObj_)
            {
                tracer_.Info("Saving policy update snapshots and signatures");
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.AppendChild(doc.CreateElement(DataRepositoryConfigName));

                    XmlElement elm = doc.CreateElement(Lexems.Snapshots);
                    doc.DocumentElement.AppendChild(elm);
                    foreach (KeyValuePair<string, int> kvp in snapshots_)
                    {
                        // Snapshot numbers are written with int.ToString and read back with
                        // int.Parse.
                        elm.AppendChild(CreateDictElement_(doc, Lexems.Snapshot, kvp.Key, kvp.Value.ToString()));
                    }

                    elm = doc.CreateElement(Lexems.Signatures);
                    doc.DocumentElement.AppendChild(elm);
                    foreach (KeyValuePair<string, byte[]> kvp in signatures_)
                    {
                        // A null signature makes Convert.ToBase64String throw, which ends Commit
                        // through the catch with nothing stored.
                        elm.AppendChild(CreateDictElement_(doc, Lexems.Signature, kvp.Key, Convert.ToBase64String(kvp.Value)));
                    }

                    dataRepository_.StoreData(DataRepositoryConfigName, doc.DocumentElement.OuterXml, true);
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "Failed saving policy update snapshots and/or signatures.");
                }
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException for an id already present, so an id can be added
        /// again only after it has been removed or cleared.
        /// </summary>
        public void AddSession(string sessionId, PolicyUpdaterSessionContext context)
        {
            tracer_.Info("Adding new policy update session");
            lock (lockObj_)
            {
                sessions_.Add(sessionId, context);
                tracer_.Info("New policy update session was added");
            }
        }


        public void RemoveSession(string sessionId)
        {
            lock (lockObj_)
            {
                sessions_.Remove(sessionId);
            }
        }

        /// <summary>
        /// After clearing, ShouldAbort returns true for every id, so sessions still running are
        /// told to stop.
        /// </summary>
        public void ClearSessions()
        {
            tracer_.Info("Clearing any existing policy update sessions");
            lock (lockObj_)
            {
                sessions_.Clear();
                tracer_.Info("Existing policy update sessions were cleared");
            }
        }


        /// <summary>
        /// An id that was never added, or has been removed, counts as aborted, as does a session
        /// whose state is Aborted.
        /// </summary>
        public bool ShouldAbort(string sessionId)
        {
            bool retValue;
            lock (lockObj_)
            {
                if (!sessions_.ContainsKey((sessionId)))
                {
                    retValue = true;
                }
                else
                {
                    retValue =
                        sessions_[sessionId].SessionState ==
                        PolicyUpdaterSessionContext.SessionStates.Aborted;
                }
            }
            return retValue;
        }

        public object SyncObject
        {
            get
            {
                return lockObj_;
            }
        }

        #region Helper Functions
        private string GetUserKey_(string machineName, string userSID, string userName)
        {
            return String.Format("{0}@@@{1}@@@{2}", machineName, userSID, userName);
        }

        /// <summary>
        /// Called once, from Instance. An empty or missing entry leaves both dictionaries empty.
        /// Entries are merged one by one, so a bad number or Base64 value stops loading at that
        /// point, keeps the earlier entries, and is only traced.
        /// </summary>
        private void LoadConfig_()
        {
            lock (lockObj_)
            {
                tracer_.Info("Loading policy update snapshots and signatures...");

                try
                {
                    string config = dataRepository_.GetData(DataRepositoryConfigName, false);
                    if (string.IsNullOrEmpty(config))
                    {
                        return; // nothing to load from config yet
                    }

                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(config);

                    XmlNode parent = doc.DocumentElement.SelectSingleNode(Lexems.Snapshots);
                    EnumerateXmlValues_(parent, delegate(string key, string value)
                    {
                        snapshots_[key] = int.Parse(value);
                    });

                    parent = doc.DocumentElement.SelectSingleNode(Lexems.Signatures);
                    EnumerateXmlValues_(parent, delegate(string key, string value)
                    {
                        signatures_[key] = Convert.FromBase64String(value);
                    });
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "Failed loading policy update snapshots and/or signatures.");
                }
            }
        }
        /// <summary>
        /// Children whose key or value attribute is missing or empty are skipped. Every other child
        /// goes to valueProcessor, so a later duplicate key overwrites an earlier one in the
        /// loaders above.
        /// </summary>
        private static void EnumerateXmlValues_(XmlNode parent, EnumXmlValuesDelegate valueProcessor)
        {
            XmlAttribute keyAttr;
            XmlAttribute valueAttr;
            foreach (XmlNode node in parent.ChildNodes)
            {
                keyAttr = node.Attributes[Lexems.Key];
                valueAttr = node.Attributes[Lexems.Value];
                if (keyAttr != null && !string.IsNullOrEmpty(keyAttr.Value)
                    && valueAttr != null && !string.IsNullOrEmpty(valueAttr.Value))
                {
                    valueProcessor(keyAttr.Value, valueAttr.Value);
                }
            }
        }

        /// <summary>
        /// Builds one element with key and value attributes, the form that EnumerateXmlValues_
        /// reads back.
        /// </summary>
        private static XmlElement CreateDictElement_(XmlDocument doc, string elementName, string key, string value)
        {
            XmlElement retValue = doc.CreateElement(elementName);
            XmlAttribute attr = doc.CreateAttribute(Lexems.Key);
            attr.Value = key;
            retValue.Attributes.Append(attr);
            attr = doc.CreateAttribute(Lexems.Value);
            attr.Value = value;
            retValue.Attributes.Append(attr);
            return retValue;
        }

        #endregion

    }
}
