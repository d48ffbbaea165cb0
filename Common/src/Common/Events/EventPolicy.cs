/*
 * Maps event identifiers to event actions, and answers with a fallback action for any event the
 * policy does not list. The mapping is an in-memory configuration that Reset builds from XML,
 * replacing it whole. SetAction edits single entries, and ToXml or ToString write the mapping back
 * out. The lock-holding methods share one private lock object.
 */
using System;
using System.Collections;
using System.Xml;
using Caltavex.Common.Policy;
using Caltavex.Utils.Config;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Events
{
	[Serializable]
	public class EventPolicy
	{
		private object _lock;

		private EventActions _fallbackAction;
		private IConfiguration _policy;

		/// <summary>
		/// Leaves the mapping null, so Reset must run before GetAction, SetAction, Events or ToXml
		/// are used.
		/// </summary>
		public EventPolicy(EventActions fallbackAction)
		{
			_lock = new Object();
			_fallbackAction = fallbackAction;
		}

		public EventPolicy(EventActions fallbackAction, XmlElement policy)
			: this(fallbackAction)
		{
			Reset(policy);
		}

		public EventPolicy(EventActions fallbackAction, string policyXmlFragment)
			: this(fallbackAction, XmlUtils.LoadXml(policyXmlFragment, false).DocumentElement)
		{
		}

		/// <summary>
		/// Each item name in the policy must be an Event.Ids member name, or Enum.Parse throws; the
		/// order follows the configuration's item enumeration.
		/// </summary>
		public Event.Ids[] Events
		{
			get
			{
				Event.Ids[] events = new Event.Ids[_policy.ItemCount];
				int i = 0;
				foreach (string name in _policy.ItemNames)
				{
					events[i++] = (Event.Ids)Enum.Parse(typeof (Event.Ids), name);
				}
				return events;
			}
		}

		public void SetAction(Event.Ids eventId, EventActions action)
		{
			lock (_lock)
			{
				_policy.AcquireModificationLock();
				_policy[eventId.ToString()] = action;
				_policy.ReleaseModificationLock();
			}
		}

		/// <summary>
		/// An event missing from the policy gets the fallback action given to the constructor.
		/// </summary>
		public EventActions GetAction(Event.Ids eventId)
		{
			lock (_lock)
			{
				string eventName = eventId.ToString();
				return _policy.HasItem(eventName) ? (EventActions)_policy[eventName] : _fallbackAction;
			}
		}

		public XmlDocument ToXml()
		{
			lock (_lock)
			{
				return ConfigurationUtils.ToXml(_policy);
			}
		}

		public void Reset(XmlElement policy)
		{
			lock (_lock)
			{
				IDictionary items = new Hashtable();
				ConfigurationUtils.FillItemsFromXml(items, policy);
				_policy = new ReadWriteMemoryConfiguration(items);
			}
		}

		/// <summary>
		/// ToXml takes the same lock again; a C# lock is re-entrant on one thread, so the nested
		/// call does not block.
		/// </summary>
		public override string ToString()
		{
			lock (_lock)
			{
				return XmlUtils.ToString(ToXml().DocumentElement, true);
			}
		}
	}
}
