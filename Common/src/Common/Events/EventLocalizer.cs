/*
 * Turns stored event data into display text for one culture. Enum values saved as names in an
 * event's XML attributes are parsed and replaced by strings from an embedded resource table, date
 * attributes are reformatted, and byte counts are scaled into a size unit. EventLocalizer holds
 * one ResourceManager, opened in the constructor, and a CultureInfo that many lookups pass along
 * with a resource key. Each ToString overload builds or chooses that key for one enum type, and
 * ToString(Enum) reaches those overloads by reflection when only System.Enum is known. Localize
 * and FormatDateTime each work on a deep XML clone, so the caller's Event is never changed and the
 * two can be chained, since they rewrite different attribute lists. ResourceKeys holds the key
 * strings, which must equal the names of entries in the embedded resources.
 */
namespace Caltavex.Common.Events
{
	using System;
	using System.Globalization;
	using System.Reflection;
	using System.Resources;
	using System.Xml;

	using Caltavex.Common.Domain ;
	using Caltavex.Common.Policy;
    using Caltavex.Common.Policy.Inspector;
	using Caltavex.Common.Queries;
	using Caltavex.Utils;
    using Caltavex.Utils.Resources;

    /// <summary>
    /// Holds one resource table and one culture per instance, and the lookup methods read these
    /// fields at call time, so a culture change through the CultureInfo property affects every
    /// later call. Which ToString overload runs is settled at compile time by the static type of
    /// the argument: a value typed as a specific enum goes straight to its overload, while a value
    /// typed as System.Enum lands in ToString(Enum), which picks the overload at run time.
    /// Switch-based overloads return an empty string for values they have no case for, except
    /// ToString(Event.ContentInspectionResults), which falls back to the not-inspected text.
    /// </summary>
    public class EventLocalizer
    {
        /// <summary>
        /// Composite format for column-name keys: argument 0 is the data source type's enum name
        /// and argument 1 the column name, inserted as is. For example
        /// DataSource.Types.DeviceEvents with column "Port" gives
        /// "EventColumnName_DeviceEvents_Port".
        /// </summary>
        private const string EVENT_COL_KEY_FORMAT_ = "EventColumnName_{0}_{1}";

        /// <summary>
        /// Opened once in the constructor and never reassigned, so every key from ResourceKeys,
        /// every prefixed key and every generic GetString&lt;T&gt; lookup resolves against this
        /// same embedded table.
        /// </summary>
        private ResourceManager resourceManager_;
        /// <summary>
        /// Culture passed to the LocalizationUtils.GetString overloads that take one.
        /// GetLocalizedColumnName and the generic lookups for Event.Scopes, RawPorts,
        /// WifiEncryptTypes and HardwareTypes do not pass it, so changing this field does not
        /// change the arguments those calls receive.
        /// </summary>
        private CultureInfo cultureInfo_;

		/// <summary>
		/// The culture argument is stored as given; after construction it can be replaced only
		/// through the CultureInfo property, which rejects null.
		/// </summary>
		public EventLocalizer(CultureInfo cultureInfo)
		{
            // The resource base name comes from the full type name. For this class it is
            // "Caltavex.Common.Events.EventLocalizer.Strings", so the embedded .resources file must
            // keep that name.
            resourceManager_ = LocalizationUtils.OpenResource(typeof(EventLocalizer).FullName + ".Strings");
            cultureInfo_ = cultureInfo;
		}

        /// <summary>
        /// Localize a whole given Event object
        /// </summary>
        /// <returns>Localized Event</returns>
		public Event Localize(Event ev)
		{
			// XmlNode.Clone copies the element with all its children, so the rewrites below touch
			// only the copy. The caller's event keeps its raw enum names and can be localized
			// again later, for example with another culture.
			Event ret = new Event((XmlElement)ev.ToXml().Clone());
			// Every block below follows one rule: a missing or empty attribute is left alone;
			// otherwise its text must be a member name of the stated enum (Enum.Parse also accepts
			// a number or a comma-separated list of names). Any other text makes Enum.Parse throw
			// ArgumentException, which ends the whole call with no partly localized event
			// returned. For the same reason an event that already went through Localize cannot be
			// passed in again, because its attributes now hold display text instead of enum names.
			string valueString = null;
			
			valueString = ret[Event.Attributes.Id];
			if( valueString != null && valueString != "" )
			{
                // Example: an Id of "ClientBlocked" parses to Event.Ids.ClientBlocked and is
                // replaced by the string stored under "EventId_Blocked". An id that has no case in
                // ToString(Event.Ids) is written back as an empty string.
                ret[Event.Attributes.Id] = this.ToString((Event.Ids)Enum.Parse(typeof(Event.Ids), valueString));
			}

			valueString = ret[Event.Attributes.Type];
			if( valueString != null && valueString != "" )
			{
				// Only Log and Alert have text in ToString(Event.Types), so any other parsed type
				// is written back as an empty string.
				ret[Event.Attributes.Type] = this.ToString((Event.Types)Enum.Parse(typeof(Event.Types), valueString));
			}

			valueString = ret[Event.Attributes.Scope];
			if( valueString != null && valueString != "" )
			{
				// Scope text comes from the generic GetString<Event.Scopes> lookup, which receives
				// no culture argument from this class.
				ret[Event.Attributes.Scope] = this.ToString((Event.Scopes)Enum.Parse(typeof(Event.Scopes), valueString));
			}

			valueString = ret[Event.Attributes.HeaderAgentType];
			if( valueString != null && valueString != "" )
			{
				// Unlike the other blocks, the agent type is not looked up in the resources: the
				// parsed value's own enum name is written back. This still rejects unknown text
				// and turns a numeric string into the member name when one is defined, so "2"
				// becomes the name of the member whose value is 2.
				ret[Event.Attributes.HeaderAgentType] = ((AgentTypes)Enum.Parse(typeof(AgentTypes), valueString)).ToString();
			}

			valueString = ret[Event.Attributes.PolicyType];
			if( valueString != null && valueString != "" )
			{
				// ToString(PolicyTypes) tests bits in a fixed order, so a combined value such as
				// "User, Suspend", which Enum.Parse ORs into one value, is shown with the
				// suspended text.
				ret[Event.Attributes.PolicyType] = this.ToString((PolicyTypes)Enum.Parse(typeof(PolicyTypes), valueString));
			}

			valueString = ret[Event.Attributes.Port];
			if( valueString != null && valueString != "" )
			{
				RawPorts raw;
				// The port text is converted by PolicyMappings.GetPort instead of Enum.Parse, and
				// whatever RawPorts value it writes to raw is then localized through the generic
				// lookup with no culture argument.
				PolicyMappings.GetPort(valueString, out raw);
				ret[Event.Attributes.Port] = this.ToString(raw);
			}

			valueString = ret[Event.Attributes.BuiltinGroup];
			if( valueString != null && valueString != "" )
			{
				RawBuiltinDeviceGroups builtinGroup;
				// Same pattern as the port: PolicyMappings.GetBuiltinGroup converts the text, and
				// the RawBuiltinDeviceGroups value it writes out is looked up with this instance's
				// culture.
				PolicyMappings.GetBuiltinGroup(valueString, out builtinGroup);
				ret[Event.Attributes.BuiltinGroup] = this.ToString(builtinGroup);
			}

            valueString = ret[Event.Attributes.FileOperation];
			if( valueString != null && valueString != "" )
			{
				// Eight file operations have text; any other parsed value is written back as an
				// empty string.
				ret[Event.Attributes.FileOperation] = this.ToString((Event.FileOperations)Enum.Parse(typeof(Event.FileOperations), valueString));
			}

            valueString = ret[Event.Attributes.FileTypeName];
			if( valueString != null && valueString != "" )
			{
				// The FileTypeName attribute must hold a built-in group member name such as
				// "Images"; a free-form type name would make Enum.Parse throw. Of the groups, only
				// the fifteen handled in ToString(RawBuiltinFileTypeGroups) get text, others
				// become empty.
				ret[Event.Attributes.FileTypeName] = this.ToString((RawBuiltinFileTypeGroups)Enum.Parse(typeof(RawBuiltinFileTypeGroups), valueString));
			}

            valueString = ret[Event.Attributes.NetworkAuth];
			if( valueString != null && valueString != "" )
			{
				// The authentication type is looked up with this instance's culture, while the
				// encryption type in the next block goes through a generic lookup without one.
				ret[Event.Attributes.NetworkAuth] = this.ToString((WifiAuthTypes)Enum.Parse(typeof(WifiAuthTypes), valueString));
			}

            valueString = ret[Event.Attributes.NetworkEncrypt];
			if( valueString != null && valueString != "" )
			{
				ret[Event.Attributes.NetworkEncrypt] = this.ToString((WifiEncryptTypes)Enum.Parse(typeof(WifiEncryptTypes), valueString));
			}
            
            valueString = ret[Event.Attributes.DataControlChannel];
			if( valueString != null && valueString != "" )
			{
				// Channel and monitoring level keys are built from a prefix plus the enum name, so
				// a new member needs only a resource entry named like "Channel_" followed by that
				// name, with no code change.
				ret[Event.Attributes.DataControlChannel] = this.ToString((Channels)Enum.Parse(typeof(Channels), valueString));
			}

            valueString = ret[Event.Attributes.DataControlMonitoringLevel];
			if( valueString != null && valueString != "" )
			{
				ret[Event.Attributes.DataControlMonitoringLevel] = this.ToString((MonitoringLevels)Enum.Parse(typeof(MonitoringLevels), valueString));
			}

			valueString = ret[Event.Attributes.SubmitTypeFailed];
			if( valueString != null && valueString != "" )
			{
				// SubmitTypeFailed reuses the event type enum, so it gets the same Log and Alert
				// texts as the Type attribute and an empty string for anything else.
				ret[Event.Attributes.SubmitTypeFailed] = this.ToString((Event.Types)Enum.Parse(typeof(Event.Types), valueString));
			}
			
			// Attributes not named above, including all date attributes, keep their raw text;
			// FormatDateTime handles the dates separately.
			return ret;
		}

        /// <summary>
        /// Format the date/time attributes of a given Event object
        /// </summary>
        /// <returns>Formatted Event</returns>
		public Event FormatDateTime(Event ev)
		{
			// Works on a deep clone like Localize, so the input event is unchanged and the result
			// can be passed on to Localize or the other way round.
			Event ret = new Event((XmlElement)ev.ToXml().Clone());
			
			// Each call converts one attribute on its own; a value that cannot be converted does
			// not stop the others, because ConvertDateTimeFormat_ catches its own exceptions.
			// Twelve attributes are listed; any date attribute not in this list keeps its stored
			// text.
			ConvertDateTimeFormat_(ret, Event.Attributes.ContentInspectionTimeGMT);
			ConvertDateTimeFormat_(ret, Event.Attributes.ContentInspectionTimeLocal);
			ConvertDateTimeFormat_(ret, Event.Attributes.EventTimeGMT);
			ConvertDateTimeFormat_(ret, Event.Attributes.EventTimeLocal);
			ConvertDateTimeFormat_(ret, Event.Attributes.FileAccessGMT);
			ConvertDateTimeFormat_(ret, Event.Attributes.FileAccessLocal);
			ConvertDateTimeFormat_(ret, Event.Attributes.FileCreationGMT);
			ConvertDateTimeFormat_(ret, Event.Attributes.FileModificationGMT);
			ConvertDateTimeFormat_(ret, Event.Attributes.FileRemoteAccessGMT);
			ConvertDateTimeFormat_(ret, Event.Attributes.FileRemoteAccessLocal);
			ConvertDateTimeFormat_(ret, Event.Attributes.MissedEventsFirstGMT);
			ConvertDateTimeFormat_(ret, Event.Attributes.ProcessingTime);
			
			return ret;
		}

        #region Properties

        /// <summary>
        /// Culture used by the lookups that take one. The new value applies to every later call on
        /// this instance; strings already returned are not updated.
        /// </summary>
        public CultureInfo CultureInfo
        {
            get
            {
                return this.cultureInfo_;
            }
            set
            {
                if (null == value)
                {
                    // The exception names "CultureInfo" as the parameter even though the setter's
                    // own parameter is value.
                    throw new ArgumentNullException("CultureInfo");
                }
                this.cultureInfo_ = value;
            }
        }

        #endregion

        public string GetLocalizedColumnName(DataSource.Types dsType, string columnName)
        {
            // dsType.ToString() gives the member name, or the number for an undefined value, so an
            // undefined type builds a key such as "EventColumnName_42_Port".
            string key = string.Format(EVENT_COL_KEY_FORMAT_, dsType.ToString(), columnName);
            // This lookup passes no culture, unlike the ToString overloads that hand over
            // cultureInfo_.
            return LocalizationUtils.GetString(this.resourceManager_, key);
        }

        /// <summary>
        /// Localize a context string parameter (e.g. "location" or "file.path")
        /// </summary>
        /// <param name="parameter">parameter key</param>
        /// <returns>localized value</returns>
        public string LocalizeContextParameter(string parameter)
        {
            string ret = null;

            // The parameter text is appended unchanged, so "file.path" looks up
            // "ContextParameter_file.path"; dots and other punctuation stay in the key. A null
            // parameter concatenates as empty, which gives the bare prefix "ContextParameter_" as
            // the key.
            ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.ContextParameter_Prefix + parameter);

            return ret;
        }

        /// <summary>
        /// Localize Incident Item Type
        /// </summary>
        /// <param name="type">type</param>
        /// <returns>localized value</returns>
        public string ToString(Caltavex.Common.InspectorEntities.ItemTypes type)
        {
            string ret = null;

            // Key is the prefix plus the enum name; a value with no defined member formats as its
            // number, so the key becomes for example "IncidentItemType_7".
            ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.IncidentItemType_Prefix + type.ToString());

            return ret;
        }

        /// <summary>
        /// Localize data source type
        /// </summary>
        /// <param name="type">type</param>
        /// <returns>localized value</returns>
		public string ToString(DataSource.Types type)
		{
			// Stays empty when no case matches, so an unlisted or undefined data source type
			// returns "" instead of throwing.
			string ret = "";
			// Seven data source types have fixed keys; a new member of DataSource.Types needs both
			// a case here and a constant in ResourceKeys.
			switch (type)
			{
				case DataSource.Types.Unknown:
					ret = LocalizationUtils.GetString (this.resourceManager_, cultureInfo_, ResourceKeys.DataSource_Unknown);
					break;

                case DataSource.Types.ServerEvents:
                    ret = LocalizationUtils.GetString (this.resourceManager_, cultureInfo_, ResourceKeys.DataSource_ServerEvents);
                    break;

                case DataSource.Types.AdminEvents:
					ret = LocalizationUtils.GetString (this.resourceManager_, cultureInfo_, ResourceKeys.DataSource_AdminEvents);
					break;

                case DataSource.Types.DataEvents:
					ret = LocalizationUtils.GetString (this.resourceManager_, cultureInfo_, ResourceKeys.DataSource_DataEvents);
					break;

                case DataSource.Types.DeviceEvents:
					ret = LocalizationUtils.GetString (this.resourceManager_, cultureInfo_, ResourceKeys.DataSource_DeviceEvents);
					break;

                case DataSource.Types.HDEEvents:
					ret = LocalizationUtils.GetString (this.resourceManager_, cultureInfo_, ResourceKeys.DataSource_HDEEvents);
					break;

                case DataSource.Types.AllClientEvents:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.DataSource_AllClientEvents);
					break;
			}
			return ret;
		}

        /// <summary>
        /// Localize OS name type
        /// </summary>
        /// <param name="type">type</param>
        /// <returns>localized value</returns>
        public string ToString(OSNames osName)
        {
			// OSNamesFormat is "OSNames_{0}", so a member named X looks up "OSNames_X"; an
			// undefined value puts its number in the key.
			return LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, 
                String.Format(ResourceKeys.OSNamesFormat, osName.ToString()));
		}
		
		/// <summary>
		/// Localize file type control 
		/// </summary>
		/// <param name="fileTypeControlActions">The file control type.</param>
		/// <returns>localized value</returns>
		public string ToString(FileTypeControlActions fileTypeControlActions)
		{
			string ret = "";
			// The switch matches whole values, not single bits: only None, Read, Write and the
			// exact combination Read|Write have text, and any other combination returns "".
			switch (fileTypeControlActions)
			{
				case FileTypeControlActions.None:
					ret = LocalizationUtils.GetString (this.resourceManager_, cultureInfo_, ResourceKeys.FileTypeControlActions_None);
					break;
				case FileTypeControlActions.Read:
					ret = LocalizationUtils.GetString (this.resourceManager_, cultureInfo_, ResourceKeys.FileTypeControlActions_Read);
					break;
				case FileTypeControlActions.Write:
					ret = LocalizationUtils.GetString (this.resourceManager_, cultureInfo_, ResourceKeys.FileTypeControlActions_Write);
					break;
				// Read|Write is a constant expression, so it works as a case label for the
				// combined value; it must not equal Read or Write on its own, or the switch would
				// not compile with duplicate labels.
				case FileTypeControlActions.Read|FileTypeControlActions.Write:
					ret = LocalizationUtils.GetString (this.resourceManager_, cultureInfo_, ResourceKeys.FileTypeControlActions_ReadWrite);
					break;
			}
			return ret;
		}
		
		/// <summary>
		/// Localize event action
		/// </summary>
		/// <param name="eventAction">The event action.</param>
		/// <returns>localized value</returns>
		public string ToString(EventActions eventActions)
		{
			string ret = "";
			// Three actions have text; any other value returns an empty string.
			switch (eventActions)
			{
				case EventActions.Alert:
					ret = LocalizationUtils.GetString (this.resourceManager_, cultureInfo_, ResourceKeys.EventActions_Alert);
					break;
				case EventActions.Ignore:
					ret = LocalizationUtils.GetString (this.resourceManager_, cultureInfo_, ResourceKeys.EventActions_Ignore);
					break;
				case EventActions.Log:
					ret = LocalizationUtils.GetString (this.resourceManager_, cultureInfo_, ResourceKeys.EventActions_Log);
					break;
			}
			return ret;
		}

        /// <summary>
        /// Localize policy action
        /// </summary>
        /// <param name="securityActions">RawPolicy action</param>
        /// <returns>localized value</returns>
		public string ToString(SecurityActions securityActions)
		{
			string ret = "";
			// Seven security actions have text here; every other value, including combinations if
			// the enum is used as flags, returns an empty string.
			switch (securityActions)
			{
				case SecurityActions.Allow:
					ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.SecurityActions_Allow);
					break;
                case SecurityActions.AllowAndShadow:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.SecurityActions_AllowAndShadow);
                    break;
				case SecurityActions.Block:
					ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.SecurityActions_Block);
					break;
				case SecurityActions.Restrict:
					ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.SecurityActions_Restrict);
					break;
				case SecurityActions.ReadOnly:
					ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.SecurityActions_ReadOnly);
					break;
				case SecurityActions.Encrypt:
					ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.SecurityActions_Encrypt);
					break;
				case SecurityActions.Inspect:
					ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.SecurityActions_Inspect);
					break;
			}
			return ret;
		}

		/// <summary>
		/// Localize scope
		/// </summary>
		/// <param name="scope">scope</param>
		/// <returns>localized value</returns>
		public string ToString(Event.Scopes scope)
		{
			// Generic lookup keyed by the enum type and value; no culture is passed from this
			// class.
			return LocalizationUtils.GetString<Event.Scopes>(this.resourceManager_, scope);
		}

		/// <summary>
		/// Localize port
		/// </summary>
		/// <param name="port">port</param>
		/// <returns>localized value</returns>
		public string ToString(RawPorts port)
		{
			// Same generic lookup as for scopes, again without the culture; Localize reaches this
			// overload for the Port attribute.
			return LocalizationUtils.GetString<RawPorts>(this.resourceManager_, port);
		}

        public string ToString(Ports port)
        {
            string ret = "";
            // Eleven port values have fixed keys; any other value returns "". This overload takes
            // Ports, which is a different type from the RawPorts used by Localize.
            switch (port)
            {
                case Ports.USB:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.Port_USB);
                    break;
                case Ports.FireWire:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.Port_FireWire);
                    break;
                case Ports.PCMCIA:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.Port_PCMCIA);
                    break;
                case Ports.SD:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.Port_SD);
                    break;
                case Ports.Serial:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.Port_Serial);
                    break;
                case Ports.Parallel:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.Port_Parallel);
                    break;
                case Ports.WiFi:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.Port_WiFi);
                    break;
                case Ports.IrDA:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.Port_IrDA);
                    break;
                case Ports.Bluetooth:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.Port_Bluetooth);
                    break;
                case Ports.Modem:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.Port_Modem);
                    break;
                case Ports.Internal:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.Port_Internal);
                    break;
            }
            return ret;
        }

		/// <summary>
		/// Localize builtin group
		/// </summary>
		/// <param name="builtinGroup">builtin group</param>
		/// <returns>localized value</returns>
		public string ToString(RawBuiltinDeviceGroups deviceType)
		{
			// Generic lookup with the culture passed; the two overloads below reuse it by
			// converting their own enums to this type.
			return LocalizationUtils.GetString<RawBuiltinDeviceGroups>(this.resourceManager_, this.cultureInfo_, deviceType);
		}

        public string ToString(BuiltinStorageDeviceGroups deviceType)
        {
            // The cast keeps the numeric value, so each BuiltinStorageDeviceGroups member resolves
            // to the RawBuiltinDeviceGroups member with the same number and shares its resource
            // text. A storage group whose number has no matching raw member is looked up as that
            // bare number.
            return LocalizationUtils.GetString<RawBuiltinDeviceGroups>(this.resourceManager_, this.cultureInfo_, (RawBuiltinDeviceGroups)deviceType);
        }

        public string ToString(BuiltinPnpDeviceGroups deviceType)
        {
            // Same numeric cast as for storage groups: plug-and-play groups share the raw group
            // texts by value.
            return LocalizationUtils.GetString<RawBuiltinDeviceGroups>(this.resourceManager_, this.cultureInfo_, (RawBuiltinDeviceGroups)deviceType);
        }

		/// <summary>
		/// Localize event type
		/// </summary>
		/// <param name="type">event type</param>
		/// <returns>localized value</returns>
		public string ToString(Event.Types type)
		{
			string ret = "";
			// Only Log and Alert have text; any other value returns an empty string, which
			// Localize then writes into the attribute.
			switch (type)
			{
				case Event.Types.Log:
					ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventTypes_Log);
					break;
				case Event.Types.Alert:
					ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventTypes_Alert);
					break;
			}
			return ret;
		}

        public string ToString(Event.Ids id)
        {
            string ret = "";
            // Each id maps to one fixed key. Key names do not always echo the id name
            // (ClientAllowed uses EventId_AllowedConnected, ClientBadAdminPwd uses
            // EventId_WrongPassword), so a new id needs its own case and constant. An id with no
            // case returns "".
            switch (id)
            {
                case Event.Ids.ClientAllowed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_AllowedConnected);
                    break;
                case Event.Ids.ClientAllowedEncrypted:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_AllowedEncrypted);
                    break;
                case Event.Ids.ClientReadOnly:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ReadOnly);
                    break;
                case Event.Ids.ClientRestricted:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_Restricted);
                    break;
                case Event.Ids.ClientBlocked:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_Blocked);
                    break;
                case Event.Ids.ClientRemoved:
                    // A removed client shares the "allowed, disconnected" key, pairing with
                    // ClientAllowed's "allowed, connected" key.
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_AllowedDisconnected);
                    break;
                case Event.Ids.ClientSetEncryptionPassword:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_SetEncryptionPassword);
                    break;
                case Event.Ids.ClientStartedLogging:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_StartedLogging);
                    break;
                case Event.Ids.ClientSentEvents:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_SentEvents);
                    break;
                case Event.Ids.ClientFailedToSendEvents:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_FailedToSendEvents);
                    break;
                case Event.Ids.ClientPolicyUpdated:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_PolicyUpdated);
                    break;
                case Event.Ids.ClientPolicyUpdateFailed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_PolicyUpdateFailed);
                    break;
                case Event.Ids.ClientInternalError:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_InternalError);
                    break;
                case Event.Ids.ClientFileLimitExceeded:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_FileLimitExceeded);
                    break;
                case Event.Ids.ClientDiskSizeExceeded:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_DiskSizeExceeded);
                    break;
                case Event.Ids.ClientSuspended:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_Suspended);
                    break;
                case Event.Ids.ClientAdminSuspended:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_AdministrativeSuspension);
                    break;
                case Event.Ids.ClientSuspensionFailure:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_SuspensionFailed);
                    break;
                case Event.Ids.ClientResumed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_Resumed);
                    break;
                case Event.Ids.ClientInstalled:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_Installed);
                    break;
                case Event.Ids.ClientUninstalled:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_Uninstalled);
                    break;
                case Event.Ids.ClientUninstallFailure:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_UninstallFailed);
                    break;
                case Event.Ids.ClientStatus:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_Status);
                    break;
                case Event.Ids.ClientBadAdminPwd:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_WrongPassword);
                    break;
                case Event.Ids.ClientHostNameChanged:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_HostNameChanged);
                    break;
                case Event.Ids.ClientEncryptionInitialized:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_EncryptionInitialized);
                    break;
                case Event.Ids.ClientEncryptionTerminated:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_EncryptionTerminated);
                    break;
                case Event.Ids.ClientTampering:
                    // Tampering events use the TamperingAttempt key, not a key named after the id.
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_TamperingAttempt);
                    break;
                case Event.Ids.ClientContentInspectionWarning:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ContentInspectionWarning);
                    break;
                case Event.Ids.ClientFileCacheSizeExceeded:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_FileCacheSizeExceeded);
                    break;
                case Event.Ids.ClientFileCacheResumed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_FileCacheResumed);
                    break;
                case Event.Ids.ClientIHDEEncryptionStarted:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientIHDEEncryptionStarted);
                    break;
                case Event.Ids.ClientIHDEEncryptionFinished:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientIHDEEncryptionFinished);
                    break;
                case Event.Ids.ClientIHDEDecryptionStarted:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientIHDEDecryptionStarted);
                    break;
                case Event.Ids.ClientIHDEDecryptionFinished:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientIHDEDecryptionFinished);
                    break;
                case Event.Ids.ClientIHDEAccessPwdChanged:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientIHDEAccessPwdChanged);
                    break;
                case Event.Ids.ClientIHDEBadAccessPwd:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientIHDEBadAccessPwd);
                    break;
                case Event.Ids.ClientIHDENotAuthenticatedAccess:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientIHDENotAuthenticatedAccess);
                    break;
                case Event.Ids.ClientIHDEAccessOtpUsed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientIHDEAccessOtpUsed);
                    break;
                case Event.Ids.ClientIHDEOSNotSupported:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientIHDEOSNotSupported);
                    break;
                case Event.Ids.ClientIHDETechnicianUserAccess:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientIHDETechnicianUserAccess);
                    break;
                case Event.Ids.ClientIHDEUserAuthenticationFailed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientIHDEUserAuthenticationFailed);
                    break;
                case Event.Ids.ClientIHDEUserEnrolled:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientIHDEUserEnrolled);
                    break;
                case Event.Ids.ServerAdminLogin:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_AdminLogin);
                    break;
                case Event.Ids.ServerAdminLogout:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_AdminLogout);
                    break;
                case Event.Ids.ServerPolicySaved:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_PolicySaved);
                    break;
                case Event.Ids.ServerPolicyPublished:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_PolicyPublished);
                    break;
                case Event.Ids.ServerPolicyDeleted:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_PolicyDeleted);
                    break;
                case Event.Ids.ServerConfigChanged:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ConfigChanged);
                    break;
                case Event.Ids.ServerPolicyConfigChanged:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_PolicyConfigChanged);
                    break;
                case Event.Ids.ServerLicensing:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_Licensing);
                    break;
                case Event.Ids.ServerGeneratedSuspendPwd:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_GeneratedPassword);
                    break;
                case Event.Ids.ServerManualLogsBackupPerformed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ManualLogsBackupPerformed);
                    break;
                case Event.Ids.ServerManualLogsBackupFailed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ManualLogsBackupFailed);
                    break;
                case Event.Ids.ServerManualConfigBackupPerformed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ManualConfigBackupPerformed);
                    break;
                case Event.Ids.ServerManualConfigBackupFailed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ManualConfigBackupFailed);
                    break;
                case Event.Ids.ServerScheduledLogsBackupPerformed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ScheduledLogsBackupPerformed);
                    break;
                case Event.Ids.ServerScheduledLogsBackupFailed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ScheduledLogsBackupFailed);
                    break;
                case Event.Ids.ServerScheduledConfigBackupPerformed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ScheduledConfigBackupPerformed);
                    break;
                case Event.Ids.ServerScheduledConfigBackupFailed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ScheduledConfigBackupFailed);
                    break;
                case Event.Ids.ServerEmergencyPurgingPerformed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_EmergencyPurgingPerformed);
                    break;
                case Event.Ids.ServerFileShadowsDownloaded:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ServerFileShadowsDownloaded);
                    break;
                case Event.Ids.ServerRepositoryPurgingPerformed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ServerRepositoryPurgingPerformed);
                    break;
                case Event.Ids.ServerMissingEvents:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_MissingEvents);
                    break;
                case Event.Ids.ServerCorruptedEventBuffer:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_CorruptedEventBuffer);
                    break;
                case Event.Ids.ClientProcessKilled:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ProcessKilled);
                    break;
                case Event.Ids.ClientFileNotVerified:
                   // Unverified files map to the InvalidFiles key, so their text matches that
                   // key's resource entry.
                   ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_InvalidFiles);
                    break;
                case Event.Ids.ClientInvalidPolicy:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_InvalidPolicy);
                    break;
                case Event.Ids.ClientContentInspectionMissingFiles:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ContentInspectionMissingFiles);
                    break;
                case Event.Ids.ServerIHDEAccessOtpGranted:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ServerIHDEAccessOtpGranted);
                    break;
                case Event.Ids.ServerIHDEDataRecoveryKeyGranted:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ServerIHDEDataRecoveryKeyGranted);
                    break;
                case Event.Ids.ServerScheduledReportFailed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ServerScheduledReportFailed);
                    break;
                case Event.Ids.ServerDeleteNotInDomainClientsPerformed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ServerDeleteNotInDomainClientsPerformed);
                    break;
                case Event.Ids.DomainSyncDone:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_DomainSyncDone);
                    break;
                case Event.Ids.ServerAuthenticationStatusReset:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ServerAuthenticationStatusReset);
                    break;
                case Event.Ids.ServerAuthenticationUserFailure:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ServerAuthenticationUserFailure);
                    break;
                case Event.Ids.ServerAuthenticationMachineFailure:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ServerAuthenticationMachineFailure);
                    break; 
                case Event.Ids.ClientIHDEPartiallyEncrypted:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientIHDEPartiallyEncrypted);
                    break; 
                case Event.Ids.ClientIHDENotEncrypted:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientIHDENotEncrypted);
                    break;
                case Event.Ids.ServerDeviceAccessKeyGranted:
	                ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ServerDeviceAccessKeyGranted);
                    break;
                case Event.Ids.ClientDataShadowError:
	                ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientDataShadowError);
                    break;
                case Event.Ids.ClientCertificateStoreTampered:
	                ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientCertificateStoreTampered);
                    break;
                case Event.Ids.ClientAskUserProceed:
					ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientAskUserProceed);
					break;
                case Event.Ids.ClientAskUserAbort:
					ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientAskUserAbort);
					break;
                case Event.Ids.ClientClassifyProceed:
					ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientClassifyProceed);
					break;
                case Event.Ids.ClientClassifyAbort:
					ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientClassifyAbort);
					break;
                case Event.Ids.ClientEncryptFileProceed:
					ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientEncryptFileProceed);
					break;
                case Event.Ids.ClientEncryptFileAbort:
					ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventId_ClientEncryptFileAbort);
					break;
                case Event.Ids.ClientDiscoveryScanStart:
                    // From here the discovery and application keys are spelled with "EventID_"
                    // rather than "EventId_"; the lookup uses the constant's string value, so the
                    // resource entries must carry that exact spelling.
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventID_ClientDiscoveryStart);
                    break;
                case Event.Ids.ClientDiscoveryScanEnd:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventID_ClientDiscoveryEnd);
                    break;
                case Event.Ids.ClientDiscoveryScanStopped:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventID_ClientDiscoveryStopped);
                    break;
                case Event.Ids.ClientDiscoveryScanData:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventID_ClientDiscoveryData);
                    break;
                case Event.Ids.ClientScannedApplication:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventID_ClientScannedApplication);
                    break;
                case Event.Ids.ClientApplicationHits:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventID_ClientApplicationHits);
                    break;
                case Event.Ids.ClientProtectedApplicationPluginTampered:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventID_ClientProtectedApplicationPluginTampered);
                    break;
                case Event.Ids.MobileDeviceAuthenticated:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventID_MobileDeviceAuthenticated);
                    break;
                case Event.Ids.MobileDeviceAuthenticationFailed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventID_MobileDeviceAuthenticationFailed);
                    break;
                case Event.Ids.MobileDeviceLocked:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventID_MobileDeviceLocked);
                    break;
                case Event.Ids.MobileDevicePending:
	                ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventID_MobileDevicePending);
                    break;
                case Event.Ids.MobileDeviceApproved:
	                ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventID_MobileDeviceApproved);
                    break;
                case Event.Ids.MobileDeviceNotAuthentication:
	                // The id MobileDeviceNotAuthentication maps to the key ending in
	                // NotAuthenticated.
	                ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventID_MobileDeviceNotAuthenticated);
                    break;
                case Event.Ids.MobileDeviceDeleted:
	                ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.EventID_MobileDeviceDeleted);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Localize wifi auth type
        /// </summary>
        /// <param name="type">wifi auth type</param>
        /// <returns>localized value</returns>
        public string ToString(WifiAuthTypes type)
        {
            // Generic lookup with the culture passed, used by Localize for the NetworkAuth
            // attribute.
            return LocalizationUtils.GetString<WifiAuthTypes>(this.resourceManager_, this.cultureInfo_, type);
        }

        /// <summary>
        /// Localize wifi encrypt type
        /// </summary>
        /// <param name="type">wifi encrypt type</param>
        /// <returns>localized value</returns>
        public string ToString(WifiEncryptTypes type)
        {
            // Generic lookup without the culture, used by Localize for the NetworkEncrypt
            // attribute.
            return LocalizationUtils.GetString<WifiEncryptTypes>(this.resourceManager_, type);
        }

        /// <summary>
        /// Localize wifi link
        /// </summary>
        /// <param name="port">wifi link</param>
        /// <returns>localized value</returns>
        public string ToString(BuiltinWifiLinks link)
        {
            string ret = "";
            // Two link kinds have text; any other value returns an empty string.
            switch (link)
            {
                case BuiltinWifiLinks.PeerToPeer:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.WiFiLink_PeerToPeer);
                    break;
                case BuiltinWifiLinks.AccessPoint:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.WiFiLink_AccessPoint);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Localize FileOperations
        /// </summary>
        /// <param name="operation">FileOperations</param>
        /// <returns>localized value</returns>
        public string ToString(Event.FileOperations operation)
        {
            string ret = "";
            // Eight operations have text; other values, including any "none" value the enum may
            // have, return an empty string.
            switch (operation)
            {
                case Event.FileOperations.Read:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileOperation_Read);
                    break;
                case Event.FileOperations.Write:
                    ret = LocalizationUtils.GetString(this.resourceManager_, this.cultureInfo_, ResourceKeys.FileOperation_Write);
                    break;
                case Event.FileOperations.ReadEncrypted:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileOperation_ReadEncrypted);
                    break;
                case Event.FileOperations.WriteEncrypted:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileOperation_WriteEncrypted);
                    break;
                case Event.FileOperations.ReadEncryptedRemote:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileOperation_ReadEncryptedRemote);
                    break;
                case Event.FileOperations.WriteEncryptedRemote:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileOperation_WriteEncryptedRemote);
                    break;
                case Event.FileOperations.Burning:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileOperation_Burning);
                    break;
                case Event.FileOperations.BurningUnencrypted:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileOperation_BurningUnencrypted);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Localize FileType
        /// </summary>
        /// <param name="fileType">FileType</param>
        /// <returns>localized value</returns>
        public string ToString(RawBuiltinFileTypeGroups fileType)
        {
            string ret = string.Empty;
            // Fifteen built-in groups have text; any other value returns string.Empty.
            switch (fileType)
            {
				case RawBuiltinFileTypeGroups.PublishedDocuments:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileType_PublishedDocuments);
                    break;
                case RawBuiltinFileTypeGroups.Images:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileType_Images);
                    break;
                case RawBuiltinFileTypeGroups.WebPages:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileType_WebPages);
                    break;
                case RawBuiltinFileTypeGroups.MicrosoftOffice:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileType_MicrosoftOffice);
                    break;
                case RawBuiltinFileTypeGroups.TextProgramCode:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileType_TextProgramCode);
                    break;
                case RawBuiltinFileTypeGroups.Multimedia:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileType_Multimedia);
                    break;
                case RawBuiltinFileTypeGroups.Compressed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileType_Compressed);
                    break;
                case RawBuiltinFileTypeGroups.CdDvdImageFiles:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileType_CdDvdImageFiles);
                    break;
                case RawBuiltinFileTypeGroups.Executables:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileType_Executables);
                    break;
                case RawBuiltinFileTypeGroups.PgpEncrypted:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileType_PgpEncrypted);
                    break;
                case RawBuiltinFileTypeGroups.CAD:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileType_CAD);
                    break;
                case RawBuiltinFileTypeGroups.MicrosoftOutlook:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileType_MicrosoftOutlook);
                    break;
                case RawBuiltinFileTypeGroups.Databases:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileType_Databases);
                    break;
                case RawBuiltinFileTypeGroups.FrameMaker:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileType_FrameMaker);
                    break;
                case RawBuiltinFileTypeGroups.AllOthers:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileType_AllOthers);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Localize ContentInspectionResult
        /// </summary>
        /// <param name="result">ContentInspectionResult</param>
        /// <returns>localized value</returns>
        public string ToString(Event.ContentInspectionResults result)
        {
            string ret = "";
            // Unlike the other switches, this one has a default, so an unlisted or undefined
            // result never yields an empty string.
            switch (result)
            {
                case Event.ContentInspectionResults.SensitiveData:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_,
			            ResourceKeys.ContentInspectionResult_SensitiveData);
                    break;
                case Event.ContentInspectionResults.NonSensitiveData:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_,
			            ResourceKeys.ContentInspectionResult_NonSensitiveData);
                    break;
                case Event.ContentInspectionResults.ParsingFailed:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_,
			            ResourceKeys.ContentInspectionResult_ParsingFailed);
                    break;
                case Event.ContentInspectionResults.NotInspected:
                // NotInspected shares its branch with default, so any value outside the three
                // named results, including an undefined number, shows the not-inspected text.
                default:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_,
			            ResourceKeys.ContentInspectionResult_NotInspected);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Localize channel
        /// </summary>
        /// <param name="channel">channel</param>
        /// <returns>localized value</returns>
        public string ToString(Channels channel)
        {
            string ret = "";
            // Key is "Channel_" plus the member name, or plus the number for an undefined value;
            // the lookup itself decides what comes back for a key with no resource entry.
            ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.Channel_Prefix + channel.ToString());
            return ret;
        }

        /// <summary>
        /// Localize user dismissal action
        /// </summary>
        /// <param name="action">action</param>
        /// <returns>localized value</returns>
        public string ToString(UserDismisallActions action)
        {
            string ret = "";
            // Same prefix pattern as channels, with "UserDismisall_" as the prefix spelled exactly
            // as in ResourceKeys.
            ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.UserDismisall_Prefix + action.ToString());
            return ret;
        }

        /// <summary>
        /// Localize monitoring level
        /// </summary>
        /// <param name="level">monitoring level</param>
        /// <returns>localized value</returns>
        public string ToString(MonitoringLevels level)
        {
            string ret = "";
            // Same prefix pattern with "MonitoringLevel_"; Localize uses this for the
            // DataControlMonitoringLevel attribute.
            ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.MonitoringLevel_Prefix + level.ToString());
            return ret;
        }

        /// <summary>
        /// Localize policy type
        /// </summary>
        /// <param name="type">policy tyep</param>
        /// <returns>localized value</returns>
        public string ToString(PolicyTypes type)
        {
            string ret = "";

            // Bits are tested in a fixed order, Suspend first, then User, then Machine, so the
            // first bit found decides the text. Example: a value holding both User and Suspend
            // bits gives the suspended text, and one holding User and Machine gives the user text.
            if ((type & PolicyTypes.Suspend) != 0)
            {
                ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.PolicyType_Suspended);
            }
            else if ((type & PolicyTypes.User) != 0)
            {
                ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.PolicyType_User);
            }
            else if ((type & PolicyTypes.Machine) != 0)
            {
                ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.PolicyType_Machine);
            }
            else
            {
                // Reached when none of the three bits is set, including for zero.
                ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.PolicyType_Unknown);
            }

            return ret;
        }

        /// <summary>
        /// Localize StorageSizeUnits
        /// </summary>
        /// <param name="units">StorageSizeUnits</param>
        /// <returns>localized value</returns>
        public string ToString(StorageSizeUnits units)
        {
            string ret = "";
            // Seven units have text; FormatStorageSize relies on this to append the unit name, and
            // an unlisted unit gives an empty suffix.
            switch (units)
            {
                case StorageSizeUnits.Byte:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileSizeUnits_Byte);
                    break;
                case StorageSizeUnits.KiloByte:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileSizeUnits_KiloByte);
                    break;
                case StorageSizeUnits.MegaByte:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileSizeUnits_MegaByte);
                    break;
                case StorageSizeUnits.GigaByte:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileSizeUnits_GigaByte);
                    break;
                case StorageSizeUnits.TeraByte:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileSizeUnits_TeraByte);
                    break;
                case StorageSizeUnits.PetaByte:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileSizeUnits_PetaByte);
                    break;
                case StorageSizeUnits.ExaByte:
                    ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, ResourceKeys.FileSizeUnits_ExaByte);
                    break;
            }
            return ret;
        }

		/// <summary>
		/// Localize AvLogResult type
		/// </summary>
		/// <param name="scanResult">AvLogResult type</param>
		/// <returns>localized value</returns>
		public string ToString(Event.AvLogResult scanResult)
		{
			string ret = string.Empty;
			// Four scan results have text; any other value returns string.Empty.
			switch (scanResult)
			{
				case Event.AvLogResult.ScanFailed:
					ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, 
			            ResourceKeys.AvScanLogResult_ScanFailed);
					break;
				case Event.AvLogResult.ScanSucceeded:
					ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, 
			            ResourceKeys.AvScanLogResult_ScanSucceeded);
					break;
				case Event.AvLogResult.NotInstalled:
					ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, 
			            ResourceKeys.AvScanLogResult_NotInstalled);
					break;
				case Event.AvLogResult.NotReintroduced:
					ret = LocalizationUtils.GetString(this.resourceManager_, cultureInfo_, 
						ResourceKeys.AvScanLogResult_NotReintroduced);
					break;
			}
			return ret;
		}

		/// <summary>
		/// Localize Enum 
		/// </summary>
		/// <param name="val">value</param>
		/// <returns>localized value</returns>
        public string ToString(Enum val)
        {
			// Looks up a public instance ToString on the runtime type of this object whose single
			// parameter type is exactly val's runtime enum type. ExactBinding keeps this overload,
			// whose parameter is System.Enum, from matching itself. A null val throws
			// NullReferenceException at val.GetType() before any lookup.
			MethodInfo me = this.GetType().GetMethod("ToString", 
										BindingFlags.Instance | 
										BindingFlags.Public |
										BindingFlags.ExactBinding,
										null, new Type[] {val.GetType()}, new ParameterModifier[]{});
			if (me == null)
			{
				// Reached for an enum type with no overload; the message reads like
				// "EventLocalizer.ToString(Namespace.TypeName)", with the class name taken from
				// this object's runtime type.
				throw new NotImplementedException(string.Format("{0}.{1}({2})", this.GetType().Name, "ToString", val.GetType()));
			}

			// MethodInfo.Invoke wraps any exception from the chosen overload in
			// TargetInvocationException, so callers see that type instead of the inner one.
			return (string)me.Invoke(this, new object[] {val});
        }

        /// <summary>
        /// FormatStorageSize
        /// </summary>
        /// <param name="storageSize">In bytes</param>
        /// <returns>Formatted string</returns>
        public string FormatStorageSize(UInt64 storageSize)
        {
            // initialized the unit variables
            string format = "#0.00";
            // Bytes are printed with no decimals ("#0"); every larger unit uses two decimals
            // ("#0.00").
            StorageSizeUnits unitPrefix = StorageSizeUnits.Byte;

            // The thresholds are powers of 1024: 1024, 1024^2 = 1048576, up to 1024^6 =
            // 1152921504606846976. Since UInt64 tops out near 1.8e19, the ExaByte branch covers
            // everything above 1024^6 and every input falls in one branch.
            if (storageSize < 1024)
            {
                unitPrefix = StorageSizeUnits.Byte;
                format = "#0";
            }
            else if (storageSize >= 1024 && storageSize < 1048576)
            {
                unitPrefix = StorageSizeUnits.KiloByte;
            }
            else if (storageSize >= 1048576 && storageSize < 1073741824)
            {
                unitPrefix = StorageSizeUnits.MegaByte;
            }
            else if (storageSize >= 1073741824 && storageSize < 1099511627776)
            {
                unitPrefix = StorageSizeUnits.GigaByte;
            }
            else if (storageSize >= 1099511627776 && storageSize < 1125899906842624)
            {
                unitPrefix = StorageSizeUnits.TeraByte;
            }
            else if (storageSize >= 1125899906842624 && storageSize < 1152921504606846976)
            {
                unitPrefix = StorageSizeUnits.PetaByte;
            }
            else if (storageSize >= 1152921504606846976)
            {
                unitPrefix = StorageSizeUnits.ExaByte;
            }

            double displayedServerStorageSize = Convert.ToDouble(storageSize) / (ulong)unitPrefix;

            // double.ToString(format) uses the thread's current culture for the decimal separator,
            // not cultureInfo_; only the unit name comes from the resource lookup.
            return String.Format("{0} {1}", displayedServerStorageSize.ToString(format), this.ToString(unitPrefix));
        }

        public string FormatStorageSize(UInt64 storageSize, StorageSizeUnits units)
        {
            // No scaling happens here: the number is printed as given next to the caller's unit,
            // so 5 with MegaByte gives "5" plus the megabyte text, not 5 bytes converted.
            return String.Format("{0} {1}", storageSize.ToString(), this.ToString(units));
        }

        public string ToString(HardwareTypes type)
        {
            // Generic lookup without a culture argument, like scopes and raw ports.
            return LocalizationUtils.GetString<HardwareTypes>(this.resourceManager_, type);
        }

		#region Helper functions

		private void ConvertDateTimeFormat_(Event ev, string attribute)
		{
			// The empty catch swallows any exception from reading, converting or writing the
			// attribute, so a value that cannot be converted keeps its original text and the
			// caller gets no signal.
			try
			{
				string StringDateTime = ev[attribute];
				// Null or empty values are skipped before conversion, so missing date attributes
				// never reach ToDateTime.
				if (!String.IsNullOrEmpty(StringDateTime))
				{
					// DateTime.ToString() with no format uses the thread's current culture, not
					// this instance's cultureInfo_, so the date layout follows the calling thread.
					ev[attribute] = ev.ToDateTime(StringDateTime).ToString();
				}
			}
			catch
			{
			}
		}

		#endregion
		
        /// <summary>
        /// Abstract only so it cannot be instantiated; it holds nothing but string constants. Each
        /// value is the exact name of an entry in the embedded resources, so renaming a constant's
        /// value without renaming the entry breaks that lookup, while renaming only the constant's
        /// identifier does not.
        /// </summary>
        public abstract class ResourceKeys
        {
            /// <summary>
            /// FileTypeControlActions keys, one per case in ToString(FileTypeControlActions), with
            /// ReadWrite for the Read|Write combination.
            /// </summary>
            public const string FileTypeControlActions_None = "FileTypeControlActions_None";
			public const string FileTypeControlActions_Read = "FileTypeControlActions_Read";
			public const string FileTypeControlActions_Write = "FileTypeControlActions_Write";
			public const string FileTypeControlActions_ReadWrite = "FileTypeControlActions_ReadWrite";
			public const string EventActions_Ignore = "EventActions_Ignore";
			public const string EventActions_Log = "EventActions_Log";
			public const string EventActions_Alert = "EventActions_Alert";
            /// <summary>
            /// SecurityActions keys; ToString(SecurityActions) selects among them by exact enum
            /// value.
            /// </summary>
            public const string SecurityActions_Allow = "SecurityActions_Allow";
            public const string SecurityActions_Block = "SecurityActions_Block";
            public const string SecurityActions_Restrict = "SecurityActions_Restrict";
            public const string SecurityActions_ReadOnly = "SecurityActions_ReadOnly";
            public const string SecurityActions_AllowSmart = "SecurityActions_AllowSmart";
            public const string SecurityActions_Encrypt = "SecurityActions_Encrypt";
            public const string SecurityActions_CdDvdAllowEncrypted = "SecurityActions_CdDvdAllowEncrypted";
            public const string SecurityActions_Inspect = "SecurityActions_Inspect";
            public const string SecurityActions_AllowAndShadow = "SecurityActions_AllowAndShadow";
            /// <summary>
            /// EventId keys used by ToString(Event.Ids); the order here does not follow the order
            /// of the switch, so look keys up by name.
            /// </summary>
            public const string EventId_Restricted = "EventId_Restricted";
            public const string EventId_AllowedConnected = "EventId_AllowedConnected";
            public const string EventId_AllowedDisconnected = "EventId_AllowedDisconnected";
            public const string EventId_ReadOnly = "EventId_ReadOnly";
            public const string EventId_Blocked = "EventId_Blocked";
            public const string EventId_Installed = "EventId_Installed";
            public const string EventId_Uninstalled = "EventId_Uninstalled";
            public const string EventId_UninstallFailed = "EventId_UninstallFailed";
            public const string EventId_HostNameChanged = "EventId_HostNameChanged";
            public const string EventId_WrongPassword = "EventId_WrongPassword";
            public const string EventId_PolicyUpdated = "EventId_PolicyUpdated";
            public const string EventId_PolicyUpdateFailed = "EventId_PolicyUpdateFailed";
            public const string EventId_GeneratedPassword = "EventId_GeneratedPassword";
            public const string EventId_Suspended = "EventId_Suspended";
            public const string EventId_AdministrativeSuspension = "EventId_AdministrativeSuspension";
            public const string EventId_SuspensionFailed = "EventId_SuspensionFailed";
            public const string EventId_Resumed = "EventId_Resumed";
            public const string EventId_DiskSizeExceeded = "EventId_DiskSizeExceeded";
            public const string EventId_FileLimitExceeded = "EventId_FileLimitExceeded";
            public const string EventId_InternalError = "EventId_InternalError";
            public const string EventId_AdminLogin = "EventId_AdminLogin";
            public const string EventId_AdminLogout = "EventId_AdminLogout";
            public const string EventId_PolicySaved = "EventId_PolicySaved";
            public const string EventId_PolicyPublished = "EventId_PolicyPublished";
            public const string EventId_PolicyDeleted = "EventId_PolicyDeleted";
            public const string EventId_ConfigChanged = "EventId_ConfigChanged";
            public const string EventId_PolicyConfigChanged = "EventId_PolicyConfigChanged";
            public const string EventId_StartedLogging = "EventId_StartedLogging";
            public const string EventId_SentEvents = "EventId_SentEvents";
            public const string EventId_FailedToSendEvents = "EventId_FailedToSendEvents";
            public const string EventId_Status = "EventId_Status";
            public const string EventId_MissingEvents = "EventId_MissingEvents";
            public const string EventId_CorruptedEventBuffer = "EventId_CorruptedEventBuffer";
            public const string EventId_Licensing = "EventId_Licensing";
            public const string EventId_TamperingAttempt = "EventId_TamperingAttempt";
            public const string EventId_ProcessKilled = "EventId_ProcessKilled";
            public const string EventId_InvalidFiles = "EventId_InvalidFiles";
            public const string EventId_InvalidPolicy = "EventId_InvalidPolicy";
            public const string EventId_AllowedEncrypted = "EventId_AllowedEncrypted";
            public const string EventId_SetEncryptionPassword = "EventId_SetEncryptionPassword";
            public const string EventId_ManualLogsBackupPerformed = "EventId_ManualLogsBackupPerformed";
            public const string EventId_ManualLogsBackupFailed = "EventId_ManualLogsBackupFailed";
            public const string EventId_ManualConfigBackupPerformed = "EventId_ManualConfigBackupPerformed";
            public const string EventId_ManualConfigBackupFailed = "EventId_ManualConfigBackupFailed";
            public const string EventId_ScheduledLogsBackupPerformed = "EventId_ScheduledLogsBackupPerformed";
            public const string EventId_ScheduledLogsBackupFailed = "EventId_ScheduledLogsBackupFailed";
            public const string EventId_ScheduledConfigBackupPerformed = "EventId_ScheduledConfigBackupPerformed";
            public const string EventId_ScheduledConfigBackupFailed = "EventId_ScheduledConfigBackupFailed";
            public const string EventId_EmergencyPurgingPerformed = "EventId_EmergencyPurgingPerformed";
            public const string EventId_EncryptionInitialized = "EventId_EncryptionInitialized";
            public const string EventId_EncryptionTerminated = "EventId_EncryptionTerminated";
            public const string EventId_ContentInspectionWarning = "EventId_ContentInspectionWarning";
            public const string EventId_FileCacheSizeExceeded = "EventId_FileCacheSizeExceeded";
            public const string EventId_FileCacheResumed = "EventId_FileCacheResumed";
            public const string EventId_ServerFileShadowsDownloaded = "EventId_ServerFileShadowsDownloaded";
            public const string EventId_ServerRepositoryPurgingPerformed = "EventId_ServerRepositoryPurgingPerformed";
            public const string EventId_ContentInspectionMissingFiles = "EventId_ContentInspectionMissingFiles";
            public const string EventId_ClientIHDEEncryptionStarted = "EventId_ClientIHDEEncryptionStarted";
            public const string EventId_ClientIHDEEncryptionFinished = "EventId_ClientIHDEEncryptionFinished";
            public const string EventId_ClientIHDEDecryptionStarted = "EventId_ClientIHDEDecryptionStarted";
            public const string EventId_ClientIHDEDecryptionFinished = "EventId_ClientIHDEDecryptionFinished";
            public const string EventId_ClientIHDEAccessPwdChanged = "EventId_ClientIHDEAccessPwdChanged";
            public const string EventId_ClientIHDEBadAccessPwd = "EventId_ClientIHDEBadAccessPwd";
            public const string EventId_ClientIHDENotAuthenticatedAccess = "EventId_ClientIHDENotAuthenticatedAccess";
            public const string EventId_ClientIHDEAccessOtpUsed = "EventId_ClientIHDEAccessOtpUsed";
            public const string EventId_ServerIHDEAccessOtpGranted = "EventId_ServerIHDEAccessOtpGranted";
            public const string EventId_ServerIHDEDataRecoveryKeyGranted = "EventId_ServerIHDEDataRecoveryKeyGranted";
            public const string EventId_ServerScheduledReportFailed = "EventId_ServerScheduledReportFailed";
            public const string EventId_ServerAuthenticationStatusReset = "EventId_ServerAuthenticationStatusReset";
            public const string EventId_ServerAuthenticationUserFailure = "EventId_ServerAuthenticationUserFailure";
            public const string EventId_ServerAuthenticationMachineFailure = "EventId_ServerAuthenticationMachineFailure";
            public const string EventId_ServerDeleteNotInDomainClientsPerformed = "EventId_ServerDeleteNotInDomainClientsPerformed";
            public const string EventId_DomainSyncDone = "EventId_DomainSyncDone";
            public const string EventId_ClientIHDEPartiallyEncrypted = "EventId_ClientIHDEPartiallyEncrypted";
            public const string EventId_ClientIHDENotEncrypted = "EventId_ClientIHDENotEncrypted";
            public const string EventId_ClientIHDEOSNotSupported = "EventId_ClientIHDEOSNotSupported";
            public const string EventId_ClientIHDETechnicianUserAccess = "EventId_ClientIHDETechnicianUserAccess";
            public const string EventId_ClientIHDEUserAuthenticationFailed = "EventId_ClientIHDEUserAuthenticationFailed";
            public const string EventId_ClientIHDEUserEnrolled = "EventId_ClientIHDEUserEnrolled";
            public const string EventId_ClientDataShadowError = "EventId_ClientDataShadowError";
            public const string EventId_ClientCertificateStoreTampered = "EventId_ClientCertificateStoreTampered";
            public const string EventId_ClientAskUserProceed = "EventId_ClientAskUserProceed";
            public const string EventId_ClientAskUserAbort = "EventId_ClientAskUserAbort";
            public const string EventId_ClientClassifyProceed = "EventId_ClientClassifyProceed";
            public const string EventId_ClientClassifyAbort = "EventId_ClientClassifyAbort";
            public const string EventId_ClientEncryptFileProceed = "EventId_ClientEncryptFileProceed";
			public const string EventId_ClientEncryptFileAbort = "EventId_ClientEncryptFileAbort";
			/// <summary>
			/// Keys from here through the application events use the "EventID_" spelling; this
			/// casing is part of the resource name.
			/// </summary>
			public const string EventID_ClientDiscoveryStart = "EventID_ClientDiscoveryStart";
			public const string EventID_ClientDiscoveryEnd = "EventID_ClientDiscoveryEnd";
			public const string EventID_ClientDiscoveryStopped = "EventID_ClientDiscoveryStopped";
			public const string EventID_ClientDiscoveryData = "EventID_ClientDiscoveryData";
			public const string EventID_ClientScannedApplication = "EventID_ClientScannedApplication";
			public const string EventID_ClientApplicationHits = "EventID_ClientApplicationHits";
			public const string EventID_ClientProtectedApplicationPluginTampered = "EventID_ClientProtectedApplicationPluginTampered";
            public const string EventId_ServerDeviceAccessKeyGranted = "EventId_ServerDeviceAccessKeyGranted";
            public const string EventID_MobileDeviceAuthenticated = "EventID_MobileDeviceAuthenticated";
            public const string EventID_MobileDeviceAuthenticationFailed = "EventID_MobileDeviceAuthenticationFailed";
            public const string EventID_MobileDeviceLocked = "EventID_MobileDeviceLocked";
            public const string EventID_MobileDeviceUnlocked = "EventID_MobileDeviceUnlocked";
            public const string EventID_MobileDevicePending = "EventID_MobileDevicePending";
            public const string EventID_MobileDeviceApproved = "EventID_MobileDeviceApproved";
            public const string EventID_MobileDeviceNotAuthenticated = "EventID_MobileDeviceNotAuthenticated";
            public const string EventID_MobileDeviceDeleted = "EventID_MobileDeviceDeleted";
            /// <summary>
            /// Port keys for ToString(Ports), one per case in that switch.
            /// </summary>
            public const string Port_USB = "Port_USB";
            public const string Port_FireWire = "Port_FireWire";
            public const string Port_PCMCIA = "Port_PCMCIA";
            public const string Port_SD = "Port_SD";
            public const string Port_Serial = "Port_Serial";
            public const string Port_Parallel = "Port_Parallel";
            public const string Port_WiFi = "Port_WiFi";
            public const string Port_IrDA = "Port_IrDA";
            public const string Port_Bluetooth = "Port_Bluetooth";
            public const string Port_Modem = "Port_Modem";
            public const string Port_Internal = "Port_Internal";
            public const string Port_Unknown = "Port_Unknown";
            public const string StorageType_Removable = "StorageType_Removable";
            public const string StorageType_Smart = "StorageType_Smart";
            public const string StorageType_CdDvd = "StorageType_CdDvd";
            public const string StorageType_Floppy = "StorageType_Floppy";
            public const string StorageType_Tape = "StorageType_Tape";
            public const string Tampering_MissingLogs = "Tampering_MissingLogs";
            public const string Tampering_ProcessKilled = "Tampering_ProcessKilled";
            public const string Tampering_InvalidFiles = "Tampering_InvalidFiles";
            public const string Tampering_InvalidPolicy = "Tampering_InvalidPolicy";
            public const string Tampering_ContentInspectionMissingFiles = "Tampering_ContentInspectionMissingFiles";
            /// <summary>
            /// EventTypes keys shared by the Type and SubmitTypeFailed attributes through
            /// ToString(Event.Types).
            /// </summary>
            public const string EventTypes_Log = "EventTypes_Log";
            public const string EventTypes_Alert = "EventTypes_Alert";
            /// <summary>
            /// FileOperation keys for ToString(Event.FileOperations).
            /// </summary>
            public const string FileOperation_Read = "FileOperation_Read";
            public const string FileOperation_Write = "FileOperation_Write";
            public const string FileOperation_ReadEncrypted = "FileOperation_ReadEncrypted";
            public const string FileOperation_WriteEncrypted = "FileOperation_WriteEncrypted";
            public const string FileOperation_ReadEncryptedRemote = "FileOperation_ReadEncryptedRemote";
            public const string FileOperation_WriteEncryptedRemote = "FileOperation_WriteEncryptedRemote";
            public const string FileOperation_Burning = "FileOperation_Burning";
            public const string FileOperation_BurningUnencrypted = "FileOperation_BurningUnencrypted";
            public const string FileOperation_None = "FileOperation_None";
            /// <summary>
            /// File type group keys for ToString(RawBuiltinFileTypeGroups).
            /// </summary>
            public const string FileType_AllOthers = "FileType_AllOthers";
            public const string FileType_PublishedDocuments = "FileType_PublishedDocuments";
            public const string FileType_Images = "FileType_Images";
            public const string FileType_WebPages = "FileType_WebPages";
            public const string FileType_MicrosoftOffice = "FileType_MicrosoftOffice";
            public const string FileType_TextProgramCode = "FileType_TextProgramCode";
            public const string FileType_Multimedia = "FileType_Multimedia";
            public const string FileType_Compressed = "FileType_Compressed";
            public const string FileType_CdDvdImageFiles = "FileType_CdDvdImageFiles";
            public const string FileType_Executables = "FileType_Executables";
            public const string FileType_PgpEncrypted = "FileType_PgpEncrypted";
            public const string FileType_CAD = "FileType_CAD";
            public const string FileType_MicrosoftOutlook = "FileType_MicrosoftOutlook";
            public const string FileType_Databases = "FileType_Databases";
            public const string FileType_FrameMaker = "FileType_FrameMaker";
            /// <summary>
            /// ContentInspectionResult keys; NotInspected also serves as the fallback for unlisted
            /// results.
            /// </summary>
            public const string ContentInspectionResult_NotInspected = "ContentInspectionResult_NotInspected";
            public const string ContentInspectionResult_SensitiveData = "ContentInspectionResult_SensitiveData";
            public const string ContentInspectionResult_NonSensitiveData = "ContentInspectionResult_NonSensitiveData";
            public const string ContentInspectionResult_ParsingFailed = "ContentInspectionResult_ParsingFailed";
            /// <summary>
            /// Prefixes, not full keys: callers append an enum name or free text, as in "Channel_"
            /// plus a channel name.
            /// </summary>
            public const string MonitoringLevel_Prefix = "MonitoringLevel_";
            public const string Channel_Prefix = "Channel_";
            public const string ContextParameter_Prefix = "ContextParameter_";
            public const string IncidentItemType_Prefix = "IncidentItemType_";
            public const string UserDismisall_Prefix = "UserDismisall_";
            /// <summary>
            /// PolicyType keys chosen by the bit tests in ToString(PolicyTypes); Unknown is used
            /// when no tested bit is set.
            /// </summary>
            public const string PolicyType_Machine = "PolicyType_Machine";
            public const string PolicyType_User = "PolicyType_User";
            public const string PolicyType_Suspended = "PolicyType_Suspended";
            public const string PolicyType_Unknown = "PolicyType_Unknown";
            /// <summary>
            /// Unit keys for ToString(StorageSizeUnits), which FormatStorageSize appends after the
            /// number.
            /// </summary>
            public const string FileSizeUnits_Byte = "FileSizeUnits_Byte";
            public const string FileSizeUnits_KiloByte = "FileSizeUnits_KiloByte";
            public const string FileSizeUnits_MegaByte = "FileSizeUnits_MegaByte";
            public const string FileSizeUnits_GigaByte = "FileSizeUnits_GigaByte";
            public const string FileSizeUnits_TeraByte = "FileSizeUnits_TeraByte";
            public const string FileSizeUnits_PetaByte = "FileSizeUnits_PetaByte";
            public const string FileSizeUnits_ExaByte = "FileSizeUnits_ExaByte";
            /// <summary>
            /// DataSource keys for ToString(DataSource.Types).
            /// </summary>
            public const string DataSource_DeviceEvents = "DataSource_DeviceEvents";
            public const string DataSource_DataEvents = "DataSource_DataEvents";
            public const string DataSource_AdminEvents = "DataSource_AdminEvents";
            public const string DataSource_HDEEvents = "DataSource_HDEEvents";
            public const string DataSource_Unknown = "DataSource_Unknown";
            public const string DataSource_ServerEvents = "DataSource_ServerEvents";
            public const string DataSource_AllClientEvents = "DataSource_AllClientEvents";
            /// <summary>
            /// Wi-Fi link keys for ToString(BuiltinWifiLinks).
            /// </summary>
            public const string WiFiLink_AccessPoint = "WiFiLink_AccessPoint";
            public const string WiFiLink_PeerToPeer = "WiFiLink_PeerToPeer";
            /// <summary>
            /// Format string, not a key: String.Format puts the OS name into {0}, so braces here
            /// must stay a valid placeholder.
            /// </summary>
            public const string OSNamesFormat = "OSNames_{0}";
			/// <summary>
			/// AvScanLogResult keys for ToString(Event.AvLogResult).
			/// </summary>
			public const string AvScanLogResult_ScanFailed = "AvScanLogResult_ScanFailed";
			public const string AvScanLogResult_ScanSucceeded = "AvScanLogResult_ScanSucceeded";
			public const string AvScanLogResult_NotInstalled = "AvScanLogResult_NotInstalled";
			public const string AvScanLogResult_NotReintroduced = "AvScanLogResult_NotReintroduced";
        }
    }
}
