using System;
using System.Collections.Generic;
using System.Linq;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Events;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Files;
using Caltavex.Utils.Trace;

namespace Caltavex.Tests
{
    /// <summary>The agent's policy store as the engine reads it: the policies, their rules and the dictionaries' items.</summary>
    internal class PolicyStore : IReadOnlyPolicyRepository
    {
        public readonly List<DlpPolicy> Policies = new List<DlpPolicy>();
        public readonly Dictionary<string, DefItem> Rules = new Dictionary<string, DefItem>();
        public readonly Dictionary<long, List<DefItem>> Dictionaries = new Dictionary<long, List<DefItem>>();

        public event EventHandler<PolicyRequestHandler.PolicyUpdatedEventArgs> PolicyUpdated;
        public event ActionHandler PostPolicyUpdated;

        public IList<DlpPolicy> GetPolicies(StorageType fromStorage, string principal, string securityFeature, bool loadBody)
        {
            return fromStorage == StorageType.Shared ? Policies : new List<DlpPolicy>();
        }

        public IList<DlpPolicy> GetPolicies(StorageType fromStorage, string principal, string securityFeature)
        {
            return GetPolicies(fromStorage, principal, securityFeature, true);
        }

        public IList<DefItem> GetDefItems(StorageType fromStorage, string principal, object defId, IList<object> itemIds)
        {
            return itemIds.Select(id => Rules[Convert.ToString(id)]).ToList();
        }

        public IList<DefItem> GetAllDictionaryItems(object defId, uint chunkNumber, ulong chunkSize, out bool moreItems)
        {
            moreItems = false;
            List<DefItem> items;
            return chunkNumber == 0 && Dictionaries.TryGetValue(Convert.ToInt64(defId), out items) ? items : new List<DefItem>();
        }

        public IList<PolicyDefinition> GetDefsMetadata(StorageType fromStorage, string principal, params object[] defIds)
        {
            return new List<PolicyDefinition>();
        }

        public IList<object> CheckValueExistsInDictionary(object defId, string value, CompareModes compareMod)
        {
            return new List<object>();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Takes the events the agent would send.</summary>
    internal class EventsSink : IEventsDispatcher
    {
        public readonly List<KeyValuePair<Event, EventActions>> Events = new List<KeyValuePair<Event, EventActions>>();

        public DispatchResult Dispatch(Dictionary<string, object> header, Event eve, ICollection<RawBytes> eventData, EventActions action, string userName, PolicyTypes policyType)
        {
            lock (Events)
            {
                Events.Add(new KeyValuePair<Event, EventActions>(eve, action));
            }
            return DispatchResult.Sent;
        }

        public DispatchResult Dispatch(Event eve, ICollection<RawBytes> eventData, EventActions action, string userName, PolicyTypes policyType)
        {
            return Dispatch(null, eve, eventData, action, userName, policyType);
        }

        public DispatchResult Dispatch(Event eve, ICollection<RawBytes> eventData, EventActions action, string userName)
        {
            return Dispatch(null, eve, eventData, action, userName, PolicyTypes.Machine);
        }

        public DispatchResult Dispatch(Event eve, ICollection<RawBytes> eventData, EventActions action)
        {
            return Dispatch(null, eve, eventData, action, null, PolicyTypes.Machine);
        }

        public DispatchResult Dispatch(Event eve)
        {
            return Dispatch(null, eve, null, EventActions.Log, null, PolicyTypes.Machine);
        }

        public IFileRepository ShadowRepository
        {
            get { return null; }
        }
    }

    /// <summary>A channel's pre-processor as the plugins' ones are: the channel context first, then the data items.</summary>
    internal class WebPreProcessor : BaseChannelPreProcessor
    {
        public WebPreProcessor()
            : base(SchedulerPriority.Normal)
        {
        }

        protected override bool ShouldProcess_(Channels channel, Context initialContext, IList<DataItemBag> initialItemsList)
        {
            return channel == Channels.Web;
        }

        protected override ItemData InternalProcess_(Context initialContext, Context.IDGenerator idGenerator, IRawBytesRepository rawBytesRepos, IList<DataItemBag> initialItemsList)
        {
            ItemData channelItem = new ItemData(initialContext.Id, initialContext.ParentId, null, initialContext);
            channelItem.ContextOnly = true;
            return channelItem;
        }
    }

    internal class WebEventDispatcher : BaseInspectionEventDispatcher
    {
        public WebEventDispatcher(IEventsDispatcher eventDispatcher)
            : base(eventDispatcher, TracerFactory.GetTracer(typeof(WebEventDispatcher)))
        {
        }

        protected override void AddToEvent_(AgentIncidentInfo incident, Event eve)
        {
        }

        protected override Event.Scopes GetEventScope_()
        {
            return Event.Scopes.Data;
        }
    }

    internal class DataStore : IDataRepository
    {
        private readonly Dictionary<string, string> data_ = new Dictionary<string, string>();

        public void StoreData(string key, string data, bool force)
        {
            data_[key] = data;
        }

        public string GetData(string key, bool validate)
        {
            string data;
            return data_.TryGetValue(key, out data) ? data : null;
        }

        public void DeleteData(string key)
        {
            data_.Remove(key);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>No application control: the jobs here come from other channels.</summary>
    internal class NoApplications : IApplicationManager
    {
        public string GetApplicationConfiguration(Context context)
        {
            throw new NotSupportedException();
        }

        public void HandleProcessExit(Context context)
        {
            throw new NotSupportedException();
        }

        public void HandleAppLaunchFileAccess(Context context, IEnumerable<ItemData> dataItems)
        {
            throw new NotSupportedException();
        }

        public bool UpdateApplicationContext(Context contextInfo, IList<ItemData> dataItems)
        {
            throw new NotSupportedException();
        }

        public void CleanUnusedProcessesInCache()
        {
        }
    }

    /// <summary>A verifier that a policy names by type and assembly: text of the configured length passes.</summary>
    internal class LengthVerifier : IPatternVerifier
    {
        private readonly int length_;

        public LengthVerifier(string length)
        {
            length_ = int.Parse(length);
        }

        public bool Verify(string str)
        {
            return str.Length == length_;
        }
    }
}
