/*
 * Exposes application-control entry points that each take a message string, parse it with
 * IncidentXmlParser and hand the result to the application manager supplied at construction. Each
 * entry point catches and traces any exception, so failures never reach the caller. On failure
 * StartAppMgrIdentifyChannels returns an empty string, and the other two always return 0.
 * HandleAppLaunchFileAccess also converts the parsed item bags into ItemData through
 * CreateItemDataList_ before passing them on.
 */
using System;
using System.Collections.Generic;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.DataInspector;
using Caltavex.Common.InspectorEntities;
using Caltavex.Utils;
using Caltavex.Utils.Trace;

namespace Caltavex
{
	public class ApplicationControlPlugin : IPlugin
	{
		Tracer tracer_;
		IApplicationManager appManager_;
		IRawBytesRepository rawBytesRepository_;

		public ApplicationControlPlugin(Tracer tracer, IApplicationManager appManager)
		{
			tracer_ = tracer;
			appManager_ = appManager;
			// One repository is created per plugin instance and reused by every
			// HandleAppLaunchFileAccess call.
			rawBytesRepository_ = AgentUtils.CreateRawBytesRepository();
		}

		#region IPlugin Members

		public string Name
		{
			get
			{
				return "ApplicationControlPlugin";
			}
		}

		[Executable]
		public string StartAppMgrIdentifyChannels(string message)
		{
			try
			{
                // The incoming message is traced here only when the debug flag is set, while the
                // other two entry points trace it on every call.
                if (AgentUtils.IsDebugSDPAgentSet())
                {
                    tracer_.Info("StartAppMgrIdentifyChannels called with " + message);
                }

				return appManager_.GetApplicationConfiguration(IncidentXmlParser.ParseContext(message, tracer_));
			}
			catch(Exception e)
			{
                tracer_.Error(e, "Failed to parse input from plugin");
			}
			return String.Empty;
		}

		[Executable]
		public Int32 ProcessExit(String message)
		{
			try
			{
				tracer_.Info("ProcessExit that will call ParseCrseContext: called with " + message);

				appManager_.HandleProcessExit(IncidentXmlParser.ParseContext(message, tracer_));				
			}
			catch (Exception e)
			{
				tracer_.Error(e);
			}
			return 0;
		}

		[Executable]
		public Int32 HandleAppLaunchFileAccess(String message)
		{
			try
			{
				tracer_.Info("HandleAppLaunchFileAccess will call ParseMessage with: " + message);

				// ParseMessage fills this empty parent context and draws child context IDs from
				// the fresh generator, so each call starts from new state.
				Context crseParentContext = new Context();

				Context.IDGenerator crseChildContextIDGenerator = new Context.IDGenerator();
				List<DataItemBag> itemBags = IncidentXmlParser.ParseMessage(message, crseParentContext, crseChildContextIDGenerator, rawBytesRepository_, tracer_);

				IEnumerable<ItemData> itemDataList = CreateItemDataList_(itemBags);

				appManager_.HandleAppLaunchFileAccess(crseParentContext, itemDataList);
			}
			catch (Exception e)
			{
				tracer_.Error(e);
			}
			return 0;
		}

		#endregion

		/// <summary>
		/// Builds one ItemData per bag, in bag order, keyed by the bag's context Id and ParentId,
		/// with the bag's bytes, text and context wrapped in a RawInfo. An empty input gives an
		/// empty list.
		/// </summary>
		private IEnumerable<ItemData> CreateItemDataList_(IEnumerable<DataItemBag> itemBags)
		{
			List<ItemData> itemDataList = new List<ItemData>();
			RawInfo rawInfoItemData;
			foreach (DataItemBag itemBag in itemBags)
			{
				rawInfoItemData = new RawInfo(itemBag.Bytes, itemBag.Text, itemBag.Context);
				itemDataList.Add(new ItemData(itemBag.Context.Id, itemBag.Context.ParentId, rawInfoItemData));
			}
			return itemDataList;
		}
	}
}
