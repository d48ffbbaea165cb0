/*
 * Reads a policy formatter once and builds lookup tables that turn ports, built-in device
 * categories, file-type categories, opt-out rule categories and tray-icon events into the indexes
 * the formatter uses. Init_ runs in the constructor and again on Refresh. It first resolves the
 * three target-driver configuration indexes, then maps ports to configurations, then finds each
 * port's policy index. The category, rule and file-type tables are built from those port tables,
 * so Init_'s order cannot change. Lookups return NO_SUCH_INDEX (-1) instead of throwing when
 * nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PolicyFormatterLib;

using Caltavex.Utils;
using Caltavex.Utils.Exceptions;


namespace Caltavex.Common.Policy.Publishing
{

	public class PolicyFormatterInfo
	{
		#region Constructors

		public PolicyFormatterInfo(IPolicyFormatter policyFormatter)
		{
			if (policyFormatter == null)
				throw new ArgumentNullException("policyFormatter");

			formatter_ = policyFormatter;
			Init_();
		}

		#endregion Constructors

		#region Public methods

		/// <summary>
		/// Rebuilds every table from the formatter's current content. Each dictionary is replaced
		/// by a new one.
		/// </summary>
		public void Refresh()
		{
			Init_();
		}

		#endregion Public methods

		#region Overrides

		/// <summary>
		/// Produces a debug listing. Each port that has a policy gets a line with its configuration
		/// and policy indexes, followed by one tab-indented line for each built-in category found
		/// on that port.
		/// </summary>
		public override string ToString()
		{
			StringBuilder debugStr = new StringBuilder(1000);

			IEnumerable<RawPorts> portsWithPolicies;
			portsWithPolicies = GetSecurityPortsWithPolicies(SECURITY_CONFIG_INDEX_BACKDOOR);
			foreach (RawPorts port in portsWithPolicies)
			{
				debugStr.Append(string.Format("{0}: security config index {1}, port policy index {2}\n",
					port, GetSecurityConfigIndexOfPort(port), GetSecurityPortPolicyIndex(port)));

				foreach (RawBuiltinDeviceGroups category in (RawBuiltinDeviceGroups[])Enum.GetValues(typeof(RawBuiltinDeviceGroups)))
				{
					int categoryIndex = GetSecurityBuiltinCategoryIndex(port, category);
					if (categoryIndex != NO_SUCH_INDEX)
					{
						debugStr.Append(string.Format("\t{0} at index {1}\n",
							category, categoryIndex));
					}
				}
			}

			return debugStr.ToString();
		}

		#endregion Overrides

		#region Security Getters

		public int DiegoSecurityConfigIndex { get { return diegoConfigIndex_; } }
		public int SidneySecurityConfigIndex { get { return sidneyConfigIndex_; } }
		public int SofySecurityConfigIndex { get { return sofyConfigIndex_; } }

		public int GetSecurityPortPolicyIndex(RawPorts port)
		{
			int res;
			if (!portsPolicyIndex_.TryGetValue(port, out res))
				return NO_SUCH_INDEX;

			return res;
		}

		public int GetSecurityConfigIndexOfPort(RawPorts port)
		{
			int res;
			if (!portsSecurityConfigIndex_.TryGetValue(port, out res))
				return NO_SUCH_INDEX;

			return res;
		}

		/// <summary>
		///  Retrieves all ports that has a policy defined on them
		///  Includes ports on which a blank policy was published.
		/// </summary>
		/// <param name="securityConfigIndex">Pass SECURITY_CONFIG_INDEX_BACKDOOR to retrieve all ports,
		/// or pass a configuration's index (retrieved by GetSecurityConfigurationIndex) to retreive only ports
		/// of the specific configuration</param>
		public IEnumerable<RawPorts> GetSecurityPortsWithPolicies(int securityConfigIndex)
		{
			List<RawPorts> result = new List<RawPorts>();

			// Walks every RawPorts value, so the result follows enum declaration order. The
			// backdoor value -2 skips the configuration filter, and it cannot collide with
			// NO_SUCH_INDEX or any real index.
			foreach (RawPorts port in (RawPorts[])Enum.GetValues(typeof(RawPorts)))
			{
				if ((securityConfigIndex == SECURITY_CONFIG_INDEX_BACKDOOR) ||
					(GetSecurityConfigIndexOfPort(port) == securityConfigIndex))
				{
					if (GetSecurityPortPolicyIndex(port) != NO_SUCH_INDEX)
						result.Add(port);
				}
			}
			return result;
		}

		public int GetSecurityBuiltinCategoryIndex(RawPorts port, RawBuiltinDeviceGroups category)
		{
			int res;
			string categoryKey = GetBuiltinCategoryIndexesKey_(port, category);
			if (!builtinCategoryIndexes_.TryGetValue(categoryKey, out res))
				return NO_SUCH_INDEX;

			return res;
		}

		/// <summary>
		/// Returns every enum value, including groups that have no category in the current policy.
		/// </summary>
		public RawBuiltinDeviceGroups[] GetSecurityBuiltinCategories()
		{
			return (RawBuiltinDeviceGroups[])Enum.GetValues(typeof(RawBuiltinDeviceGroups));
		}

		public int GetTrayIconNotificationEventIndex(
			ClientConstants.TrayIconSources source,
			ClientConstants.TrayIconTriggers trigger)
		{
			int res;
			string notificationEventKey = GetTrayIconNotificationEventIndexesKey_(source, trigger);
			if (!notificationEventIndexes_.TryGetValue(notificationEventKey, out res))
				return NO_SUCH_INDEX;

			return res;
		}

		public IPolicyFormatter Formatter { get { return formatter_; } }

		/// <summary>
		/// True only if an opt-out rule on this port names exactly this category. The string key is
		/// compared with the dictionary's default ordinal comparer, so case matters.
		/// </summary>
		public bool IsRuleDefined(RawPorts port, string categoryName)
		{
			string categoryKey = GetCategoryWithRulesKey_(port, categoryName);
			return categoriesWithRules_.ContainsKey(categoryKey);
		}

		public int GetSecurityBuiltinFileTypeCategoryIndex(bool isWrite, RawBuiltinFileTypeGroups fileTypeCategory)
		{
			int res;
			string categoryKey = GetBuiltinFileTypeCategoryIndexesKey_(isWrite, fileTypeCategory);
			if (!builtinFileTypeCategoryIndexes_.TryGetValue(categoryKey, out res))
				return NO_SUCH_INDEX;

			return res;
		}

		public RawBuiltinFileTypeGroups[] GetSecurityBuiltinFileTypeCategories()
		{
			return (RawBuiltinFileTypeGroups[])Enum.GetValues(typeof(RawBuiltinFileTypeGroups));
		}

		#endregion Security Getters

		#region Private methods

		/// <summary>
		/// Later steps read tables written by earlier ones: port policy indexes need the driver
		/// indexes, and the category and rule tables need both port tables.
		/// </summary>
		private void Init_()
		{
			InitTargetDriversSecurityConfigIndexes_();
			InitPortsSecurityConfigIndexes_();
			InitPortPoliciesIndexes_();
			InitBuiltinCategoryIndexes_();
			InitBuiltinFileTypeCategoryIndexes_();
			InitNamesOfCategoriesWithRules_();
			InitTrayIconNotificationEventIndexes_();
		}

		/// <summary>
		/// Each driver must have a configuration. A missing one throws InternalErrorException, and
		/// the remaining Init steps do not run.
		/// </summary>
		private void InitTargetDriversSecurityConfigIndexes_()
		{
			formatter_.GetSecurityConfigurationIndex((int)ClientConstants.TargetDrivers.Diego, out diegoConfigIndex_);
			if (diegoConfigIndex_ == NO_SUCH_INDEX)
				throw new InternalErrorException("Missing security configuration for {0}",
					ClientConstants.TargetDrivers.Diego);

			formatter_.GetSecurityConfigurationIndex((int)ClientConstants.TargetDrivers.Sidney, out sidneyConfigIndex_);
			if (sidneyConfigIndex_ == NO_SUCH_INDEX)
				throw new InternalErrorException("Missing security configuration for {0}",
					ClientConstants.TargetDrivers.Sidney);

			formatter_.GetSecurityConfigurationIndex((int)ClientConstants.TargetDrivers.Sofy, out sofyConfigIndex_);
			if (sofyConfigIndex_ == NO_SUCH_INDEX)
				throw new InternalErrorException("Missing security configuration for {0}",
					ClientConstants.TargetDrivers.Sofy);
		}

		private void InitPortsSecurityConfigIndexes_()
		{
			// A fixed assignment of each port to the driver configuration that governs it. WiFi
			// and WiredInternal go to the Sofy configuration. A port absent from this table gets
			// NO_SUCH_INDEX from GetSecurityConfigIndexOfPort.
			portsSecurityConfigIndex_ = new Dictionary<RawPorts, int>();

			portsSecurityConfigIndex_[RawPorts.Bluetooth] = diegoConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.FireWire] = diegoConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.IrDA] = diegoConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.Parallel] = diegoConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.PCMCIA] = diegoConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.Serial] = diegoConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.USB] = diegoConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.SD] = diegoConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.Modem] = diegoConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.Internal] = diegoConfigIndex_;

			portsSecurityConfigIndex_[RawPorts.DVD_CDROM_DRIVES_PORT] = sidneyConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.EXTERNAL_HARD_DRIVES] = sidneyConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.DISK_ON_KEYS] = sidneyConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.FLOPPY_PORT] = sidneyConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.TAPE_DRIVES_PORT] = sidneyConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.SMART_DISKS_PORT] = sidneyConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.INTERNAL_STORAGE] = sidneyConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.HARD_DISK_ENCRYPTION] = sidneyConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.APPLICATION_CONTROL_FILE_TYPE_WHITELIST] = sidneyConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.APPLICATION_CONTROL_PROCESS_WHITELIST] = sidneyConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.WiFi] = sofyConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.WiredInternal] = sofyConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.REDIRECTED_STORAGE] = sidneyConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.CloudStorageExecutables] = sidneyConfigIndex_;
			portsSecurityConfigIndex_[RawPorts.CloudStorageRepositories] = sidneyConfigIndex_;
		}

		private void InitPortPoliciesIndexes_()
		{
			portsPolicyIndex_ = new Dictionary<RawPorts, int>();

			InitPortPoliciesIndexesOfTargetDriver_(diegoConfigIndex_);
			InitPortPoliciesIndexesOfTargetDriver_(sidneyConfigIndex_);
			InitPortPoliciesIndexesOfTargetDriver_(sofyConfigIndex_);
		}

		/// <summary>
		/// A port's policy index is its position among the configuration's port definitions, so it
		/// is meaningful only together with that configuration index. Names that PolicyMappings
		/// cannot map are skipped. If several definitions map to the same port, the last one read
		/// wins, and configurations are read in Diego, Sidney, Sofy order.
		/// </summary>
		private void InitPortPoliciesIndexesOfTargetDriver_(int configIndex)
		{
			int portsCount = formatter_.GetSecurityPortDefinitionsCount(configIndex);

			for (int portPolicyIndex = 0; portPolicyIndex < portsCount; ++portPolicyIndex)
			{
				string portName;
				formatter_.GetSecurityPortName(configIndex, portPolicyIndex, out portName);
				RawPorts port;
				if (PolicyMappings.GetPort(portName, out port))
				{
					portsPolicyIndex_[port] = portPolicyIndex;
				}
			}
		}
		
		/// <summary>
		/// For each port with a policy, every category name that maps to a built-in group is stored
		/// under a port-and-group key, with the category's position as the value. When two names
		/// map to the same group, the later position wins.
		/// </summary>
		private void InitBuiltinCategoryIndexes_()
		{
			builtinCategoryIndexes_ = new Dictionary<string, int>();

			foreach (RawPorts port in GetSecurityPortsWithPolicies(SECURITY_CONFIG_INDEX_BACKDOOR))
			{
				int configIndex = GetSecurityConfigIndexOfPort(port);
				int portPolicyIndex = GetSecurityPortPolicyIndex(port);

				int categoriesCount = formatter_.GetSecurityCategoriesCount(configIndex, portPolicyIndex);
				for (int i = 0; i < categoriesCount; ++i)
				{
					string categoryName;
					formatter_.GetSecurityCategoryName(configIndex, portPolicyIndex, i, out categoryName);

					RawBuiltinDeviceGroups settingId;
					if (PolicyMappings.GetBuiltinGroup(categoryName, out settingId))
					{
						string categoryKey = GetBuiltinCategoryIndexesKey_(port, settingId);
						builtinCategoryIndexes_[categoryKey] = i;
					}
				}
			}
		}

		/// <summary>
		/// File-type categories are read only from the Sidney configuration's built-in file-control
		/// ports: one for write access and one for read access.
		/// </summary>
		private void InitBuiltinFileTypeCategoryIndexes_()
		{
			builtinFileTypeCategoryIndexes_ = new Dictionary<string, int>();

			// The Write port is stored with isWrite true and the Read port with false, as the
			// lookups ask for them.
			InitBuiltinFileTypeCategoryIndexesForSpecificPort_(
				formatter_.GetBuiltInFileControlPortId(SidneySecurityConfigIndex, (int)ClientConstants.AccessTypes.Write),
				true);
			InitBuiltinFileTypeCategoryIndexesForSpecificPort_(
				formatter_.GetBuiltInFileControlPortId(SidneySecurityConfigIndex, (int)ClientConstants.AccessTypes.Read),
				false);
		}

		/// <summary>
		/// The port index here comes from GetBuiltInFileControlPortId, not from the port policy
		/// table built earlier.
		/// </summary>
		private void InitBuiltinFileTypeCategoryIndexesForSpecificPort_(int portPolicyIndex, bool isWrite)
		{
			int categoriesCount = formatter_.GetSecurityCategoriesCount(SidneySecurityConfigIndex, portPolicyIndex);
			for (int i = 0; i < categoriesCount; ++i)
			{
				string categoryName;
				formatter_.GetSecurityCategoryName(SidneySecurityConfigIndex, portPolicyIndex, i, out categoryName);

				RawBuiltinFileTypeGroups builtinFileTypeGroupName;
				if (PolicyMappings.GetBuiltinFileTypeGroupName(categoryName, out builtinFileTypeGroupName))
				{
					string categoryKey = GetBuiltinFileTypeCategoryIndexesKey_(isWrite, builtinFileTypeGroupName);
					builtinFileTypeCategoryIndexes_[categoryKey] = i;
				}
			}
		}
		
		/// <summary>
		/// The dictionary serves only as a set of port-and-category keys, so every value stored is
		/// NO_SUCH_INDEX. Only opt-out rules add entries.
		/// </summary>
		private void InitNamesOfCategoriesWithRules_()
		{
			categoriesWithRules_ = new Dictionary<string, int>();

			foreach (RawPorts port in GetSecurityPortsWithPolicies(SECURITY_CONFIG_INDEX_BACKDOOR))
			{
				int configIndex = GetSecurityConfigIndexOfPort(port);
				int portPolicyIndex = GetSecurityPortPolicyIndex(port);

				int rulesCount = formatter_.GetSecurityRulesCount(configIndex, portPolicyIndex);
				for (int ruleIndex = 0; ruleIndex < rulesCount; ++ruleIndex)
				{
					int ruleType;
					int ruleAlertLevel;
					formatter_.GetSecurityRule(configIndex, portPolicyIndex, ruleIndex, out ruleType, out ruleAlertLevel);
					if (ruleType == (int)ClientConstants.RuleTypes.Optout)
					{
						int paramsCount = formatter_.GetSecurityRuleParamsCount(configIndex, portPolicyIndex, ruleIndex);
						// An opt-out rule must carry at least one parameter, because its first
						// parameter holds the category name. A rule without one aborts
						// initialization.
						if (paramsCount == 0)
							// The first parameter is the external category name in OptOut rules
							throw new InternalErrorException("Missing rule parameter ({0}, {1}, {2})",
								configIndex, portPolicyIndex, ruleIndex);

						int paramType;
						int paramLevel;
						string categoryName;
						formatter_.GetSecurityRuleParam(configIndex, portPolicyIndex, ruleIndex, 0,
							out paramType, out paramLevel, out categoryName);
						string categoryKey = GetCategoryWithRulesKey_(port, categoryName);

						// Save
						categoriesWithRules_[categoryKey] = NO_SUCH_INDEX;
					}
				}
			}
		}

		/// <summary>
		/// The raw integers are cast to the enums without checking, and a repeated
		/// source-and-trigger pair keeps the last event index.
		/// </summary>
		private void InitTrayIconNotificationEventIndexes_()
		{
			int count = formatter_.GetTrayIconNotificationEventsCount();

			notificationEventIndexes_ = new Dictionary<string, int>();

			for (int i = 0; i < count; ++i)
			{
				int source;
				int trigger;
				formatter_.GetTrayIconNotificationEvent(i, out source, out trigger);
				string key = GetTrayIconNotificationEventIndexesKey_(
					(ClientConstants.TrayIconSources)source,
					(ClientConstants.TrayIconTriggers)trigger);

				notificationEventIndexes_[key] = i;
			}
		}

		/// <summary>
		/// Doubled braces produce literal braces around each number, for example port 3 and
		/// category 7 give "{3}{7}". This keeps "{1}{23}" distinct from "{12}{3}".
		/// </summary>
		private static string GetBuiltinCategoryIndexesKey_(RawPorts port, RawBuiltinDeviceGroups category)
		{
			return string.Format("{{{0}}}{{{1}}}", (int)port, (int)category);
		}

		private static string GetBuiltinFileTypeCategoryIndexesKey_(bool isWrite, RawBuiltinFileTypeGroups fileTypeCategory)
		{
			// The bool is written in its text form, so a write lookup for group 2 uses the key
			// "{True}{2}".
			return string.Format("{{{0}}}{{{1}}}", isWrite, (int)fileTypeCategory);
		}

		private static string GetTrayIconNotificationEventIndexesKey_(
			ClientConstants.TrayIconSources source,
			ClientConstants.TrayIconTriggers trigger)
		{
			return string.Format("{{{0}}}{{{1}}}", (int)source, (int)trigger);
		}

		private static string GetCategoryWithRulesKey_(RawPorts port, string categoryName)
		{
			// The category name is placed in the key as given, so lookups must pass the same
			// spelling the rule parameter used.
			return string.Format("{{{0}}}{{{1}}}", (int)port, categoryName);
		}

		#endregion Private methods

		#region Static members

		/// <summary>
		/// Each count is computed once, when the type initializes, from the number of enum values.
		/// </summary>
		public static readonly int PORTS_COUNT = Enum.GetValues(typeof(RawPorts)).Length;
		public static readonly int BUILTIN_CATEGORIES_COUNT = Enum.GetValues(typeof(RawBuiltinDeviceGroups)).Length;
		public static readonly int BUILTIN_FILE_TYPES_COUNT = Enum.GetValues(typeof(RawBuiltinFileTypeGroups)).Length;
 
		#endregion

		#region constants

		public const int NO_SUCH_INDEX = -1;

		public const string LOW_CAPACITY_GROUP_NAME = "Low Capacity devices";
		public const string HIGH_CAPACITY_GROUP_NAME = "High Capacity devices";
		public const string FILE_READ_OPERATION_GROUP_NAME = "File Read Operation";
		public const string FILE_WRITE_OPERATION_GROUP_NAME = "File Write Operation";

		public const int ZERO_LOG_INTERVAL_EVENT_THRESHOLD = 2;

		#endregion

		#region Members

		/// <summary>
		/// Passed to GetSecurityPortsWithPolicies to return ports from all configurations.
		/// </summary>
		private const int SECURITY_CONFIG_INDEX_BACKDOOR = -2;
		private const int COM_TRUE = 1;
		private const int COM_FALSE = 0;

		private readonly IPolicyFormatter formatter_;
		private int diegoConfigIndex_;
		private int sidneyConfigIndex_;
		private int sofyConfigIndex_;
		private Dictionary<RawPorts, int> portsSecurityConfigIndex_;
		private Dictionary<RawPorts, int> portsPolicyIndex_;
		private Dictionary<string, int> builtinCategoryIndexes_;
		private Dictionary<string, int> builtinFileTypeCategoryIndexes_;
		private Dictionary<string, int> notificationEventIndexes_;
		private Dictionary<string, int> categoriesWithRules_;

		#endregion Members

	}
}
