/*
 * Holds the settings of one event query as a set of filter values kept in a single Hashtable keyed
 * by the nested Properties enum. Each typed property reads or writes one entry: the setter boxes
 * the value under its enum key and the getter unboxes it with a cast. That table is the only
 * instance state, so the typed properties, the string indexer and the exposed PropertyBag all work
 * on the same data. The constructor must create the table before InitializeBody runs, because that
 * method fills it through the setters with a starting value for every filter and converts the
 * recent and range times to UTC. Copy builds a second instance over a shallow clone of the table.
 */
using System;
using System.Collections;

using Caltavex.Common.Policy;

namespace Caltavex.Common.Events
{
    /// <summary>
    /// Runtime serialization writes the single instance field, the Hashtable, with all its keys and
    /// values. Anything placed in the bag, including values added through the string indexer or
    /// PropertyBag, must itself be serializable or serializing the whole query fails.
    /// </summary>
    [Serializable()]
    public class QueryBodyV30
    {
        #region Fields

        /// <summary>
        /// Used as the default upper bound for both storage device size and file size. Those
        /// properties are ulong, so the stored value is 9223372036854775807, half of ulong's range,
        /// not ulong.MaxValue. Being a const, its value is copied into any code that reads it when
        /// that code is compiled.
        /// </summary>
        public const long UNLIMITED_STORAGE_SIZE = long.MaxValue;

        /// <summary>
        /// Sole store for every filter value, created in the constructor and never replaced except
        /// on the fresh instance inside Copy. Keys written by the typed properties are boxed
        /// Properties values; the string indexer adds string keys alongside them.
        /// </summary>
        private Hashtable _propertyBag;

        #region Enums
        /// <summary>
        /// Each member is the Hashtable key for the typed property of the same name, and its
        /// numeric value is its position in this list (TimeRangeFilter is 0, RecentValue is 1, and
        /// so on). Serialized bags record the keys by that number, so inserting or reordering
        /// members shifts the key of every later entry and an older stored bag would map its values
        /// onto different properties. Adding a filter means adding a member here, a typed property
        /// that uses it, and a starting value in InitializeBody so the getter does not unbox a
        /// missing entry.
        /// </summary>
        public enum Properties
        {
            ////--General filters--//
            //*Time Filter

            TimeRangeFilter,
            /// <summary>
            /// RecentValue is stored as an int and RecentValueUnits as a TimeUnits, so the pair
            /// describes a count of units. The starting pair is 12 and Month.
            /// </summary>
            RecentValue,
            RecentValueUnits,
            /// <summary>
            /// The four time keys after this hold DateTime values that InitializeBody stores in
            /// UTC.
            /// </summary>
            UseRecentBetweenSection,
            RecentFromTime,
            RecentToTime,
            RangeFromTime,
            UseRangeToSection,
            RangeToTime,
            //*Log Type Filter
            LogTypes,
            //*Scope & Event ID Filter
            ScopesFilterEnabled,
            Scopes,
            GeneralEventsFilterEnabled,
            GeneralEvents,
            //*Port Type Filter
            PortTypesFilterEnabled,
            PortTypes,
            //*Policy Filters

            PolicyNameFilterEnabled,
            PolicyNameFilter,
            /// <summary>
            /// PolicyIdSelect and PolicyNameContains are held as strings and start as null, while
            /// PolicyNameFilter holds a FieldFilters choice.
            /// </summary>
            PolicyIdSelect,
            PolicyNameContains,
            //*Policy Type filter
            PolicyTypes,

            ////--Device filter and identification--//
            //*USB Device Type Filter

            DeviceTypesFilterEnabled,
            DeviceTypes,
            //*Device Group Name filter

            DeviceGroupFilterEnabled,
            DeviceGroupFilter,
            //*Select Device Group Name:
            DeviceGroupNameSelect,
            DeviceGroupNameContains,
            //*Device Name filter

            DeviceFilterEnabled,
            DeviceFilter,
            DeviceFilterText,
            //* Device Identification
            //*<by>
            DeviceIdentificationType, //NEW UI: for all.
            /// <summary>
            /// These three string entries start as null; DeviceIdentificationType holds a
            /// DeviceIdentificationTypes value.
            /// </summary>
            DeviceVendor,
            DeviceModel,
            DeviceDistinctId,

            ////--Storage filters --//
            //*Storage Type filter

            StorageTypesFilterEnabled,
            StorageTypes,
            //*Device Group Name filter

            StorageDeviceGroupFilterEnabled,
            StorageDeviceGroupFilter,
            //*Select Device Group Name:
            StorageDeviceGroupNameSelect,
            StorageDeviceGroupNameContains,
            //*Device Name filter

            StorageDeviceFilterEnabled,
            StorageDeviceFilter,
            StorageDeviceFilterText,
            //* Device Identification

            //* <by>
            StorageDeviceIdentificationType, //NEW UI(storage only): Vendor/Model/DistinctID
            StorageDeviceVendor,
            StorageDeviceModel,
            StorageDeviceDistinctId,
            //**Device Size*

            StorageDeviceSizeFilterEnabled,
            /// <summary>
            /// The min and max entries are stored as ulong and the units entry as DataSizeUnits. No
            /// check here or in the setters keeps the min at or below the max.
            /// </summary>
            StorageDeviceMinSize,
            StorageDeviceMaxSize,
            StorageDeviceSizeUnits,

            ////--Client status filters--//
            //*Wi-Fi Status filters

            WifiGroupFilterEnabled,
            WifiGroupFilter,
            //*Select Device Group Name:
            WifiGroupNameSelect,
            WifiGroupNameContains,
            //*Device SSID filter

            WifiNetworkFilterEnabled,
            WifiNetworkFilter,
            //*Select Device Group Name:
            WifiNetworkNameSelect,
            WifiNetworkNameContains,
            //*Advanced Wi-Fi filtering

            //**MAC Address

            WifiMacAddress,
            //**Authentication Mode

            WifiAuthenticationFilterEnabled,
            WifiAuthentication,
            //**Data encryption 

            WifiDataEncryptionFilterEnabled,
            WifiDataEncryption,

            ////--Client event filters--//
            //*Tampering attempts filter

            TamperingEventsFilterEnabled,
            TamperingEvents,
            //*Client access filter

            ClientAdminEventsFilterEnabled,
            ClientAdminEvents,
            //*Policy update filter

            PolicyUpdateEventsFilterEnabled,
            PolicyUpdateEvents,
            //*Protection suspension filter

            ProtectionSuspensionEventsFilterEnabled,
            ProtectionSuspensionEvents,
            //*Other client errors filter

            OtherClientErrorsFilterEnabled,
            OtherClientErrors,
            //--Additional filters--//
            //*Free text search

            SearchText,
            //*Event source filter

            UserEventsFilterEnabled,
            UserEvents,
            SystemEventsFilterEnabled,
            SystemEvents,
            //*Search by user name filter

            ByUserFilterEnabled,
            ByUserFilterText,
            //*Search by host name filter

            ByHostFilterEnabled,
            ByHostFilterText,
            //*Search in additional data filter

            ByAdditionalDataFilterEnabled,
            ByAdditionalDataFilterText,
            //--File operations filters--//
            //*File event type filter

            FileEventsFilterEnabled,
            FileEvents,
            //*File name filter

            ByFileNameFilterEnabled,
            ByFileNameFilterText,
            //*File type filter

            ByFileTypeFilterEnabled,
            ByFileTypeFilterText,
            //File properties filters

            FilePropertiesFilterEnabled,
            //file size filter

            FileSizeFilterEnabled,
            /// <summary>
            /// Held as ulong and DataSizeUnits, with the same starting values as the storage size
            /// entries: 0, UNLIMITED_STORAGE_SIZE and MB.
            /// </summary>
            FileSizeFilterMin,
            FileSizeFilterMax,
            FileSizeFilterUnits,

            //File creation\modification time filter

            FileCreationTimeFilterEnabled,
            /// <summary>
            /// These time entries hold DateTime values that InitializeBody leaves as local-kind
            /// times.
            /// </summary>
            FileCreationTimeFilterFrom,
            FileCreationTimeFilterTo,

            FileModificationTimeFilterEnabled,
            FileModificationTimeFilterFrom,
            FileModificationTimeFilterTo
        }

        /// <summary>
        /// Selects how a name filter is matched, with the values 0, 1 and 2 in declaration order.
        /// InitializeBody starts the group, policy and Wi-Fi name filters at Select and the two
        /// device name filters at Contains.
        /// </summary>
        public enum FieldFilters
        {
            Select,
            Contains,
            ById
        }
        /// <summary>
        /// Chooses between the Range pair of times and the Recent settings. Range is 0 and Recent
        /// is 1; InitializeBody stores Recent.
        /// </summary>
        public enum TimeRangeFilters
        {
            Range,
            Recent
        }
        /// <summary>
        /// Unit for RecentValue, numbered 0 to 3 from Hour to Month. InitializeBody starts with
        /// Month and a count of 12.
        /// </summary>
        public enum TimeUnits
        {
            Hour,
            Day,
            Week,
            Month
        }
        /// <summary>
        /// Stored separately for the device section and the storage section; InitializeBody starts
        /// both at ByModel.
        /// </summary>
        public enum DeviceIdentificationTypes
        {
            ByVendor,
            ByModel,
            ByDistinctId
        }
        /// <summary>
        /// Each member's value is the number of bytes in one unit. For example, 5 in MB units
        /// corresponds to 5 * 1048576 = 5242880 bytes. GB is 1073741824, which still fits the
        /// default int base type (maximum 2147483647). A member for 1024 to the fourth power would
        /// not fit, and its constant expression would fail to compile unless the enum were given a
        /// wider base type.
        /// </summary>
        public enum DataSizeUnits
        {
            B  = 1, //   value = bytes
            KB = 1024, //   value = (Kbytes)
            MB = 1024 * 1024, // value = (M-bytes)
            GB = 1024 * 1024 * 1024, // value = (G-bytes)
        } 
        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Produces an instance in which every key already has a value, so any typed getter can be
        /// read straight after construction.
        /// </summary>
        public QueryBodyV30()
        {
            // Must come before InitializeBody, because every setter that method calls indexes into
            // this table and would throw a NullReferenceException on a null field.
            _propertyBag = new Hashtable();
            InitializeBody();
        }

        #endregion

        #region

        /// <summary>
        /// Every typed property follows this pattern. The setter stores the value boxed under its
        /// enum key. The getter casts the stored object back, which succeeds only if the entry
        /// holds exactly that type. A missing entry reads as null, so a value-type getter throws a
        /// NullReferenceException while a string getter returns null. An entry replaced through
        /// PropertyBag with another type throws an InvalidCastException; for example, storing 12L
        /// under RecentValue makes the int getter fail.
        /// </summary>
        public Events.QueryBodyV30.TimeRangeFilters TimeRangeFilter
        {
            get
            {
                return (TimeRangeFilters)this._propertyBag[Properties.TimeRangeFilter];
            }
            set
            {
                this._propertyBag[Properties.TimeRangeFilter] = value;
            }
        }

        /// <summary>
        /// Accepts any int with no range check; InitializeBody stores 12.
        /// </summary>
        public int RecentValue
        {
            get
            {
                return (int)this._propertyBag[Properties.RecentValue];
            }
            set
            {
                this._propertyBag[Properties.RecentValue] = value;
            }
        }

        /// <summary>
        /// Paired with RecentValue; the stored default is Month.
        /// </summary>
        public Events.QueryBodyV30.TimeUnits RecentValueUnits
        {
            get
            {
                return (TimeUnits)this._propertyBag[Properties.RecentValueUnits];
            }
            set
            {
                this._propertyBag[Properties.RecentValueUnits] = value;
            }
        }

        /// <summary>
        /// Starts false in InitializeBody; it is stored apart from the RecentFromTime and
        /// RecentToTime values, which are filled whether or not this is set.
        /// </summary>
        public bool UseRecentBetweenSection
        {
            get
            {
                return (bool)this._propertyBag[Properties.UseRecentBetweenSection];
            }
            set
            {
                this._propertyBag[Properties.UseRecentBetweenSection] = value;
            }
        }

        /// <summary>
        /// Starts at the beginning of yesterday in local time, converted to UTC. For example, at
        /// 14:30 on the 10th in a UTC+2 zone the stored value is 22:00 on the 8th UTC.
        /// </summary>
        public DateTime RecentFromTime
        {
            get
            {
                return (DateTime)this._propertyBag[Properties.RecentFromTime];
            }
            set
            {
                this._propertyBag[Properties.RecentFromTime] = value;
            }
        }

        /// <summary>
        /// Starts at 23:59:59 local time today, converted to UTC, so together with RecentFromTime
        /// the default spans yesterday and today.
        /// </summary>
        public DateTime RecentToTime
        {
            get
            {
                return (DateTime)this._propertyBag[Properties.RecentToTime];
            }
            set
            {
                this._propertyBag[Properties.RecentToTime] = value;
            }
        }

        /// <summary>
        /// Starts exactly one day before the moment of construction, converted to UTC, unlike
        /// RecentFromTime which starts from midnight.
        /// </summary>
        public DateTime RangeFromTime
        {
            get
            {
                return (DateTime)this._propertyBag[Properties.RangeFromTime];
            }
            set
            {
                this._propertyBag[Properties.RangeFromTime] = value;
            }
        }

        /// <summary>
        /// Starts false; RangeToTime is still filled whatever this holds.
        /// </summary>
        public bool UseRangeToSection
        {
            get
            {
                return (bool)this._propertyBag[Properties.UseRangeToSection];
            }
            set
            {
                this._propertyBag[Properties.UseRangeToSection] = value;
            }
        }

        /// <summary>
        /// Starts at the moment of construction in UTC. It is taken from a separate DateTime.Now
        /// call from RangeFromTime, so the default gap can be slightly more than one day.
        /// </summary>
        public DateTime RangeToTime
        {
            get
            {
                return (DateTime)this._propertyBag[Properties.RangeToTime];
            }
            set
            {
                this._propertyBag[Properties.RangeToTime] = value;
            }
        }

        /// <summary>
        /// Holds a combination of Event.Types values; the starting value has both the Log and Alert
        /// bits set through bitwise OR.
        /// </summary>
        public Events.Event.Types LogTypes
        {
            get
            {
                return (Events.Event.Types)this._propertyBag[Properties.LogTypes];
            }
            set
            {
                this._propertyBag[Properties.LogTypes] = value;
            }
        }

        public bool ScopesFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.ScopesFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.ScopesFilterEnabled] = value;
            }
        }

        /// <summary>
        /// Combined with bitwise OR like LogTypes; the starting value joins nine scopes, and
        /// ScopesFilterEnabled starts true, unlike the other enable flags set in InitializeBody.
        /// </summary>
        public Events.Event.Scopes Scopes
        {
            get
            {
                return (Events.Event.Scopes)this._propertyBag[Properties.Scopes];
            }
            set
            {
                this._propertyBag[Properties.Scopes] = value;
            }
        }

        public bool GeneralEventsFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.GeneralEventsFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.GeneralEventsFilterEnabled] = value;
            }
        }

        /// <summary>
        /// Starts as 0, which has no Event.Ids bits set, while GeneralEventsFilterEnabled starts
        /// false.
        /// </summary>
        public Events.Event.Ids GeneralEvents
        {
            get
            {
                return (Events.Event.Ids)this._propertyBag[Properties.GeneralEvents];
            }
            set
            {
                this._propertyBag[Properties.GeneralEvents] = value;
            }
        }

        public bool PortTypesFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.PortTypesFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.PortTypesFilterEnabled] = value;
            }
        }

        /// <summary>
        /// Starts at RawPorts.None with its enable flag off.
        /// </summary>
        public Policy.RawPorts PortTypes
        {
            get
            {
                return (Policy.RawPorts)this._propertyBag[Properties.PortTypes];
            }
            set
            {
                this._propertyBag[Properties.PortTypes] = value;
            }
        }

        public bool PolicyNameFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.PolicyNameFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.PolicyNameFilterEnabled] = value;
            }
        }

        /// <summary>
        /// Starts at Select; PolicyIdSelect and PolicyNameContains are kept as separate entries, so
        /// switching this value does not clear the other text.
        /// </summary>
        public Events.QueryBodyV30.FieldFilters PolicyNameFilter
        {
            get
            {
                return (FieldFilters)this._propertyBag[Properties.PolicyNameFilter];
            }
            set
            {
                this._propertyBag[Properties.PolicyNameFilter] = value;
            }
        }

        /// <summary>
        /// Held as a string, not a numeric id, and starts as null; a null value still occupies its
        /// key in the bag.
        /// </summary>
        public string PolicyIdSelect
        {
            get
            {
                return (string)this._propertyBag[Properties.PolicyIdSelect];
            }
            set
            {
                this._propertyBag[Properties.PolicyIdSelect] = value;
            }
        }

        public string PolicyNameContains
        {
            get
            {
                return (string)this._propertyBag[Properties.PolicyNameContains];
            }
            set
            {
                this._propertyBag[Properties.PolicyNameContains] = value;
            }
        }

        /// <summary>
        /// Starts with both the User and Machine bits set through bitwise OR.
        /// </summary>
        public Policy.PolicyTypes PolicyTypes
        {
            get
            {
                return (Policy.PolicyTypes)this._propertyBag[Properties.PolicyTypes];
            }
            set
            {
                this._propertyBag[Properties.PolicyTypes] = value;
            }
        }

        public bool DeviceTypesFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.DeviceTypesFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.DeviceTypesFilterEnabled] = value;
            }
        }

        /// <summary>
        /// Starts at RawBuiltinDeviceGroups.None with DeviceTypesFilterEnabled off.
        /// </summary>
        public Policy.RawBuiltinDeviceGroups DeviceTypes
        {
            get
            {
                return (Policy.RawBuiltinDeviceGroups)this._propertyBag[Properties.DeviceTypes];
            }
            set
            {
                this._propertyBag[Properties.DeviceTypes] = value;
            }
        }

        public bool DeviceGroupFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.DeviceGroupFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.DeviceGroupFilterEnabled] = value;
            }
        }

        /// <summary>
        /// Starts at Select, unlike DeviceFilter below, which starts at Contains.
        /// </summary>
        public Events.QueryBodyV30.FieldFilters DeviceGroupFilter
        {
            get
            {
                return (FieldFilters)this._propertyBag[Properties.DeviceGroupFilter];
            }
            set
            {
                this._propertyBag[Properties.DeviceGroupFilter] = value;
            }
        }

        public string DeviceGroupNameSelect
        {
            get
            {
                return (string)this._propertyBag[Properties.DeviceGroupNameSelect];
            }
            set
            {
                this._propertyBag[Properties.DeviceGroupNameSelect] = value;
            }
        }

        public string DeviceGroupNameContains
        {
            get
            {
                return (string)this._propertyBag[Properties.DeviceGroupNameContains];
            }
            set
            {
                this._propertyBag[Properties.DeviceGroupNameContains] = value;
            }
        }

        public bool DeviceFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.DeviceFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.DeviceFilterEnabled] = value;
            }
        }

        /// <summary>
        /// Starts at Contains; DeviceFilterText starts as null.
        /// </summary>
        public QueryBodyV30.FieldFilters DeviceFilter
        {
            get
            {
                return (FieldFilters)this._propertyBag[Properties.DeviceFilter];
            }
            set
            {
                this._propertyBag[Properties.DeviceFilter] = value;
            }
        }

        public string  DeviceFilterText
        {
            get
            {
                return (string)this._propertyBag[Properties.DeviceFilterText];
            }
            set
            {
                this._propertyBag[Properties.DeviceFilterText] = value;
            }
        }

        /// <summary>
        /// Starts at ByModel, with the vendor, model and distinct id strings all null.
        /// </summary>
        public QueryBodyV30.DeviceIdentificationTypes DeviceIdentificationType
        {
            get
            {
                return (DeviceIdentificationTypes)this._propertyBag[Properties.DeviceIdentificationType];
            }
            set
            {
                this._propertyBag[Properties.DeviceIdentificationType] = value;
            }
        }

        public string DeviceVendor
        {
            get
            {
                return (string)this._propertyBag[Properties.DeviceVendor];
            }
            set
            {
                this._propertyBag[Properties.DeviceVendor] = value;
            }
        }

        public string DeviceModel
        {
            get
            {
                return (string)this._propertyBag[Properties.DeviceModel];
            }
            set
            {
                this._propertyBag[Properties.DeviceModel] = value;
            }
        }

        public string DeviceDistinctId
        {
            get
            {
                return (string)this._propertyBag[Properties.DeviceDistinctId];
            }
            set
            {
                this._propertyBag[Properties.DeviceDistinctId] = value;
            }
        }

        public bool StorageTypesFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.StorageTypesFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.StorageTypesFilterEnabled] = value;
            }
        }

        /// <summary>
        /// Uses the same enum type as DeviceTypes but its own key, so the storage and device
        /// sections never share a value.
        /// </summary>
        public Policy.RawBuiltinDeviceGroups StorageTypes
        {
            get
            {
                return (Policy.RawBuiltinDeviceGroups)this._propertyBag[Properties.StorageTypes];
            }
            set
            {
                this._propertyBag[Properties.StorageTypes] = value;
            }
        }

        public bool StorageDeviceGroupFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.StorageDeviceGroupFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.StorageDeviceGroupFilterEnabled] = value;
            }
        }

        public Events.QueryBodyV30.FieldFilters StorageDeviceGroupFilter
        {
            get
            {
                return (FieldFilters)this._propertyBag[Properties.StorageDeviceGroupFilter];
            }
            set
            {
                this._propertyBag[Properties.StorageDeviceGroupFilter] = value;
            }
        }

        public string StorageDeviceGroupNameSelect
        {
            get
            {
                return (string)this._propertyBag[Properties.StorageDeviceGroupNameSelect];
            }
            set
            {
                this._propertyBag[Properties.StorageDeviceGroupNameSelect] = value;
            }
        }

        public string StorageDeviceGroupNameContains
        {
            get
            {
                return (string)this._propertyBag[Properties.StorageDeviceGroupNameContains];
            }
            set
            {
                this._propertyBag[Properties.StorageDeviceGroupNameContains] = value;
            }
        }

        public bool StorageDeviceFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.StorageDeviceFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.StorageDeviceFilterEnabled] = value;
            }
        }

        public QueryBodyV30.FieldFilters StorageDeviceFilter
        {
            get
            {
                return (FieldFilters)this._propertyBag[Properties.StorageDeviceFilter];
            }
            set
            {
                this._propertyBag[Properties.StorageDeviceFilter] = value;
            }
        }

        public string StorageDeviceFilterText
        {
            get
            {
                return (string)this._propertyBag[Properties.StorageDeviceFilterText];
            }
            set
            {
                this._propertyBag[Properties.StorageDeviceFilterText] = value;
            }
        }
        
        /// <summary>
        /// Starts at ByModel like the device section, but is stored under its own key.
        /// </summary>
        public DeviceIdentificationTypes StorageDeviceIdentificationType
        {
            get
            {
                return (DeviceIdentificationTypes)this._propertyBag[Properties.StorageDeviceIdentificationType];
            }
            set
            {
                this._propertyBag[Properties.StorageDeviceIdentificationType] = value;
            }
        }

        public string StorageDeviceVendor
        {
            get
            {
                return (string)this._propertyBag[Properties.StorageDeviceVendor];
            }
            set
            {
                this._propertyBag[Properties.StorageDeviceVendor] = value;
            }
        }

        public string StorageDeviceModel
        {
            get
            {
                return (string)this._propertyBag[Properties.StorageDeviceModel];
            }
            set
            {
                this._propertyBag[Properties.StorageDeviceModel] = value;
            }
        }

        public string StorageDeviceDistinctId
        {
            get
            {
                return (string)this._propertyBag[Properties.StorageDeviceDistinctId];
            }
            set
            {
                this._propertyBag[Properties.StorageDeviceDistinctId] = value;
            }
        }

        public bool StorageDeviceSizeFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.StorageDeviceSizeFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.StorageDeviceSizeFilterEnabled] = value;
            }
        }

        /// <summary>
        /// Stored as ulong, so negative sizes cannot be represented; starts at 0.
        /// </summary>
        public ulong StorageDeviceMinSize
        {
            get
            {
                return (ulong)this._propertyBag[Properties.StorageDeviceMinSize];
            }
            set
            {
                this._propertyBag[Properties.StorageDeviceMinSize] = value;
            }
        }

        /// <summary>
        /// Starts at UNLIMITED_STORAGE_SIZE, converted from that long constant to
        /// 9223372036854775807 as a ulong.
        /// </summary>
        public ulong StorageDeviceMaxSize
        {
            get
            {
                return (ulong)this._propertyBag[Properties.StorageDeviceMaxSize];
            }
            set
            {
                this._propertyBag[Properties.StorageDeviceMaxSize] = value;
            }
        }

        /// <summary>
        /// Starts at MB; the min and max values are held as separate numbers next to this unit
        /// rather than as byte counts.
        /// </summary>
        public DataSizeUnits StorageDeviceSizeUnits
        {
            get
            {
                return (DataSizeUnits)this._propertyBag[Properties.StorageDeviceSizeUnits];
            }
            set
            {
                this._propertyBag[Properties.StorageDeviceSizeUnits] = value;
            }
        }

        public bool WifiGroupFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.WifiGroupFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.WifiGroupFilterEnabled] = value;
            }
        }

        /// <summary>
        /// Starts at Select with both name strings null, matching the other group filters.
        /// </summary>
        public Events.QueryBodyV30.FieldFilters WifiGroupFilter
        {
            get
            {
                return (FieldFilters)this._propertyBag[Properties.WifiGroupFilter];
            }
            set
            {
                this._propertyBag[Properties.WifiGroupFilter] = value;
            }
        }

        public string WifiGroupNameSelect
        {
            get
            {
                return (string)this._propertyBag[Properties.WifiGroupNameSelect];
            }
            set
            {
                this._propertyBag[Properties.WifiGroupNameSelect] = value;
            }
        }

        public string WifiGroupNameContains
        {
            get
            {
                return (string)this._propertyBag[Properties.WifiGroupNameContains];
            }
            set
            {
                this._propertyBag[Properties.WifiGroupNameContains] = value;
            }
        }

        public bool WifiNetworkFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.WifiNetworkFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.WifiNetworkFilterEnabled] = value;
            }
        }

        public Events.QueryBodyV30.FieldFilters WifiNetworkFilter
        {
            get
            {
                return (FieldFilters)this._propertyBag[Properties.WifiNetworkFilter];
            }
            set
            {
                this._propertyBag[Properties.WifiNetworkFilter] = value;
            }
        }

        public string WifiNetworkNameSelect
        {
            get
            {
                return (string)this._propertyBag[Properties.WifiNetworkNameSelect];
            }
            set
            {
                this._propertyBag[Properties.WifiNetworkNameSelect] = value;
            }
        }

        public string WifiNetworkNameContains
        {
            get
            {
                return (string)this._propertyBag[Properties.WifiNetworkNameContains];
            }
            set
            {
                this._propertyBag[Properties.WifiNetworkNameContains] = value;
            }
        }

        /// <summary>
        /// Has no enable flag of its own and starts as null.
        /// </summary>
        public string WifiMacAddress
        {
            get
            {
                return (string)this._propertyBag[Properties.WifiMacAddress];
            }
            set
            {
                this._propertyBag[Properties.WifiMacAddress] = value;
            }
        }

        public bool WifiAuthenticationFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.WifiAuthenticationFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.WifiAuthenticationFilterEnabled] = value;
            }
        }

        /// <summary>
        /// Starts at WifiAuthTypes.Unknown with its enable flag off.
        /// </summary>
        public Policy.WifiAuthTypes WifiAuthentication
        {
            get
            {
                return (Policy.WifiAuthTypes)this._propertyBag[Properties.WifiAuthentication];
            }
            set
            {
                this._propertyBag[Properties.WifiAuthentication] = value;
            }
        }

        public bool WifiDataEncryptionFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.WifiDataEncryptionFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.WifiDataEncryptionFilterEnabled] = value;
            }
        }

        /// <summary>
        /// Starts at WifiEncryptTypes.Unknown with its enable flag off.
        /// </summary>
        public Policy.WifiEncryptTypes WifiDataEncryption
        {
            get
            {
                return (Policy.WifiEncryptTypes)this._propertyBag[Properties.WifiDataEncryption];
            }
            set
            {
                this._propertyBag[Properties.WifiDataEncryption] = value;
            }
        }

        public bool TamperingEventsFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.TamperingEventsFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.TamperingEventsFilterEnabled] = value;
            }
        }

        /// <summary>
        /// Each client-event property from here through OtherClientErrors holds an Event.Ids value
        /// under its own key and starts as 0 with its flag off, so these properties never share a
        /// value.
        /// </summary>
        public Events.Event.Ids TamperingEvents
        {
            get
            {
                return (Events.Event.Ids)this._propertyBag[Properties.TamperingEvents];
            }
            set
            {
                this._propertyBag[Properties.TamperingEvents] = value;
            }
        }

        public bool ClientAdminEventsFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.ClientAdminEventsFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.ClientAdminEventsFilterEnabled] = value;
            }
        }

        public Events.Event.Ids ClientAdminEvents
        {
            get
            {
                return (Events.Event.Ids)this._propertyBag[Properties.ClientAdminEvents];
            }
            set
            {
                this._propertyBag[Properties.ClientAdminEvents] = value;
            }
        }

        public bool PolicyUpdateEventsFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.PolicyUpdateEventsFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.PolicyUpdateEventsFilterEnabled] = value;
            }
        }

        public Events.Event.Ids PolicyUpdateEvents
        {
            get
            {
                return (Events.Event.Ids)this._propertyBag[Properties.PolicyUpdateEvents];
            }
            set
            {
                this._propertyBag[Properties.PolicyUpdateEvents] = value;
            }
        }

        public bool ProtectionSuspensionEventsFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.ProtectionSuspensionEventsFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.ProtectionSuspensionEventsFilterEnabled] = value;
            }
        }

        public Events.Event.Ids ProtectionSuspensionEvents
        {
            get
            {
                return (Events.Event.Ids)this._propertyBag[Properties.ProtectionSuspensionEvents];
            }
            set
            {
                this._propertyBag[Properties.ProtectionSuspensionEvents] = value;
            }
        }

        public bool OtherClientErrorsFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.OtherClientErrorsFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.OtherClientErrorsFilterEnabled] = value;
            }
        }

        public Events.Event.Ids OtherClientErrors
        {
            get
            {
                return (Events.Event.Ids)this._propertyBag[Properties.OtherClientErrors];
            }
            set
            {
                this._propertyBag[Properties.OtherClientErrors] = value;
            }
        }

        /// <summary>
        /// Has no enable flag and starts as null.
        /// </summary>
        public string SearchText
        {
            get
            {
                return (string)this._propertyBag[Properties.SearchText];
            }
            set
            {
                this._propertyBag[Properties.SearchText] = value;
            }
        }

        public bool UserEventsFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.UserEventsFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.UserEventsFilterEnabled] = value;
            }
        }

        /// <summary>
        /// Starts as Event.Ids cast from 0; SystemEvents below uses the same type under a separate
        /// key.
        /// </summary>
        public Events.Event.Ids UserEvents
        {
            get
            {
                return (Events.Event.Ids)this._propertyBag[Properties.UserEvents];
            }
            set
            {
                this._propertyBag[Properties.UserEvents] = value;
            }
        }

        public bool SystemEventsFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.SystemEventsFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.SystemEventsFilterEnabled] = value;
            }
        }

        public Events.Event.Ids SystemEvents
        {
            get
            {
                return (Events.Event.Ids)this._propertyBag[Properties.SystemEvents];
            }
            set
            {
                this._propertyBag[Properties.SystemEvents] = value;
            }
        }

        public bool ByUserFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.ByUserFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.ByUserFilterEnabled] = value;
            }
        }

        /// <summary>
        /// Each text filter in this group starts as null, with its matching enable flag off.
        /// </summary>
        public string ByUserFilterText
        {
            get
            {
                return (string)this._propertyBag[Properties.ByUserFilterText];
            }
            set
            {
                this._propertyBag[Properties.ByUserFilterText] = value;
            }
        }

        public bool ByHostFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.ByHostFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.ByHostFilterEnabled] = value;
            }
        }

        public string ByHostFilterText
        {
            get
            {
                return (string)this._propertyBag[Properties.ByHostFilterText];
            }
            set
            {
                this._propertyBag[Properties.ByHostFilterText] = value;
            }
        }

        public bool ByAdditionalDataFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.ByAdditionalDataFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.ByAdditionalDataFilterEnabled] = value;
            }
        }

        public string ByAdditionalDataFilterText
        {
            get
            {
                return (string)this._propertyBag[Properties.ByAdditionalDataFilterText];
            }
            set
            {
                this._propertyBag[Properties.ByAdditionalDataFilterText] = value;
            }
        }

        public bool FileEventsFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.FileEventsFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.FileEventsFilterEnabled] = value;
            }
        }

        /// <summary>
        /// Starts at Event.FileOperations.Read even though FileEventsFilterEnabled starts false.
        /// </summary>
        public Events.Event.FileOperations FileEvents
        {
            get
            {
                return (Events.Event.FileOperations)this._propertyBag[Properties.FileEvents];
            }
            set
            {
                this._propertyBag[Properties.FileEvents] = value;
            }
        }

        public bool ByFileNameFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.ByFileNameFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.ByFileNameFilterEnabled] = value;
            }
        }

        public string ByFileNameFilterText
        {
            get
            {
                return (string)this._propertyBag[Properties.ByFileNameFilterText];
            }
            set
            {
                this._propertyBag[Properties.ByFileNameFilterText] = value;
            }
        }

        public bool ByFileTypeFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.ByFileTypeFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.ByFileTypeFilterEnabled] = value;
            }
        }

        public string ByFileTypeFilterText
        {
            get
            {
                return (string)this._propertyBag[Properties.ByFileTypeFilterText];
            }
            set
            {
                this._propertyBag[Properties.ByFileTypeFilterText] = value;
            }
        }

        /// <summary>
        /// Kept separately from the size and time flags below; all of them start false.
        /// </summary>
        public bool FilePropertiesFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.FilePropertiesFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.FilePropertiesFilterEnabled] = value;
            }
        }

        public bool FileSizeFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.FileSizeFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.FileSizeFilterEnabled] = value;
            }
        }

        /// <summary>
        /// Stored as ulong and starts at 0; no check keeps it at or below FileSizeFilterMax.
        /// </summary>
        public ulong FileSizeFilterMin
        {
            get
            {
                return (ulong)this._propertyBag[Properties.FileSizeFilterMin];
            }
            set
            {
                this._propertyBag[Properties.FileSizeFilterMin] = value;
            }
        }

        public ulong FileSizeFilterMax
        {
            get
            {
                return (ulong)this._propertyBag[Properties.FileSizeFilterMax];
            }
            set
            {
                this._propertyBag[Properties.FileSizeFilterMax] = value;
            }
        }

        /// <summary>
        /// Starts at MB, the same default unit as the storage size filter.
        /// </summary>
        public DataSizeUnits FileSizeFilterUnits
        {
            get
            {
                return (DataSizeUnits)this._propertyBag[Properties.FileSizeFilterUnits];
            }
            set
            {
                this._propertyBag[Properties.FileSizeFilterUnits] = value;
            }
        }

        public bool FileCreationTimeFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.FileCreationTimeFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.FileCreationTimeFilterEnabled] = value;
            }
        }

        /// <summary>
        /// Starts at local midnight today and, unlike RecentFromTime, is not converted to UTC, so
        /// its Kind stays Local.
        /// </summary>
        public DateTime FileCreationTimeFilterFrom
        {
            get
            {
                return (DateTime)this._propertyBag[Properties.FileCreationTimeFilterFrom];
            }
            set
            {
                this._propertyBag[Properties.FileCreationTimeFilterFrom] = value;
            }
        }

        /// <summary>
        /// Starts at 23:59:59 today in local time.
        /// </summary>
        public DateTime FileCreationTimeFilterTo
        {
            get
            {
                return (DateTime)this._propertyBag[Properties.FileCreationTimeFilterTo];
            }
            set
            {
                this._propertyBag[Properties.FileCreationTimeFilterTo] = value;
            }
        }

        public bool FileModificationTimeFilterEnabled
        {
            get
            {
                return (bool)this._propertyBag[Properties.FileModificationTimeFilterEnabled];
            }
            set
            {
                this._propertyBag[Properties.FileModificationTimeFilterEnabled] = value;
            }
        }

        /// <summary>
        /// Starts at local midnight today and is left as a local time, like the creation time
        /// values.
        /// </summary>
        public DateTime FileModificationTimeFilterFrom
        {
            get
            {
                return (DateTime)this._propertyBag[Properties.FileModificationTimeFilterFrom];
            }
            set
            {
                this._propertyBag[Properties.FileModificationTimeFilterFrom] = value;
            }
        }

        public DateTime FileModificationTimeFilterTo
        {
            get
            {
                return (DateTime)this._propertyBag[Properties.FileModificationTimeFilterTo];
            }
            set
            {
                this._propertyBag[Properties.FileModificationTimeFilterTo] = value;
            }
        }

        /// <summary>
        /// Reads or writes the bag with a string key. A string key is a different key from the
        /// boxed Properties value used by the typed properties, so this["RecentValue"] neither
        /// reads nor replaces what RecentValue stores.
        /// </summary>
        public object this[string property]
        {
            // Returns null for a key that is absent, without throwing.
            get { return this._propertyBag[property]; }
            // Adds the key if it is absent and replaces the value if present, storing any object
            // with no type check.
            set { this._propertyBag[property] = value; }
        }
        /// <summary>
        /// Exposes the live table, not a copy. Changes made through it show through the typed
        /// getters, and a removed or retyped entry makes the matching getter throw when unboxing.
        /// </summary>
        public Hashtable PropertyBag
        {
            get { return this._propertyBag; }
        }
        #endregion

        #region Helper functions

        /// <summary>
        /// Returns an instance whose table holds the same keys and values as this one, including
        /// any string-keyed entries, so later stores into either instance do not reach the other.
        /// </summary>
        public QueryBodyV30    Copy() 
        {
            // The constructor still runs InitializeBody here, but the defaults it computes are
            // discarded on the next line, so the copy keeps the source's time values rather than
            // fresh ones.
            QueryBodyV30 Clone = new QueryBodyV30();
            // Hashtable.Clone is shallow: it duplicates the key and value references. Boxed values
            // and strings cannot be changed in place, so replacing an entry in one table leaves
            // the other unaffected.
            Clone._propertyBag = (Hashtable)this._propertyBag.Clone();

            return Clone;
        }

        /// <summary>
        /// Despite the name, the keys are mostly boxed Properties values, with strings only for
        /// entries added through the indexer.
        /// </summary>
        public System.Collections.ICollection GetPropertyNames() 
        {
            // This is the Hashtable's own key collection, a live view rather than a snapshot, in
            // no defined order. Changing the bag while enumerating it throws an
            // InvalidOperationException.
            return (this._propertyBag.Keys);
        }

        #endregion

        #region Private Functions
        
        /// <summary>
        /// Writes a starting value under every Properties key through the typed setters, so each
        /// getter can unbox a present value. A new Properties member needs a line here as well, or
        /// its value-type getter throws on a fresh instance.
        /// </summary>
        private void InitializeBody()
        {
            //General:
            this.TimeRangeFilter =  TimeRangeFilters.Recent;
            // With TimeRangeFilter set to Recent just above, the default recent window is stored
            // as a count of 12 with the Month unit.
            this.RecentValue = 12;
            this.RecentValueUnits = TimeUnits.Month;
            this.UseRecentBetweenSection = false;
            this.UseRangeToSection = false;
            // DateTime.Now.Date keeps the Local kind, so subtracting one day gives local midnight
            // at the start of yesterday; for example, 14:30 on the 10th becomes 00:00 on the 9th.
            this.RecentFromTime = DateTime.Now.Date - new TimeSpan(1, 0, 0, 0);
            // Adding 23:59:59 to today's midnight gives the last whole second of today in local
            // time, such as 23:59:59 on the 10th.
            this.RecentToTime = DateTime.Now.Date + new TimeSpan(23, 59, 59);
            // Unlike RecentFromTime, this is an exact 24 hours before now, with no rounding to
            // midnight.
            this.RangeFromTime = DateTime.Now - new TimeSpan(1, 0, 0, 0);
            this.RangeToTime = DateTime.Now;
            // The four times are first stored as local values and only then read back and
            // converted, so these lines rely on the setters above having filled the entries.
            // ToUniversalTime applies the machine's local offset; in a UTC+2 zone, 00:00 on the
            // 9th becomes 22:00 on the 8th.
            this.RecentFromTime = this.RecentFromTime.ToUniversalTime();
            this.RecentToTime = this.RecentToTime.ToUniversalTime();
            this.RangeFromTime = this.RangeFromTime.ToUniversalTime();
            this.RangeToTime = this.RangeToTime.ToUniversalTime();
            //Log type:
            this.LogTypes = Event.Types.Log | Event.Types.Alert;
            //Scope:
            this.ScopesFilterEnabled = true;
            // Nine Event.Scopes values are combined with bitwise OR, and with ScopesFilterEnabled
            // set true this is the one filter here that starts enabled with a non-empty set.
            this.Scopes =   Event.Scopes.WiFi | Event.Scopes.Device | Event.Scopes.UATP | Event.Scopes.Port | Event.Scopes.Storage | Event.Scopes.Tampering | Event.Scopes.File | Event.Scopes.Admin | Event.Scopes.Licensing;
            //General event ID:
            this.GeneralEventsFilterEnabled = false;
            // The literal 0 converts implicitly to any enum type, so this stores an Event.Ids
            // value with no bits set, the same as the explicit (Event.Ids)0 casts further down.
            this.GeneralEvents = 0;
            //Port Type:
            this.PortTypesFilterEnabled = false;
            // The port filter starts empty and disabled.
            this.PortTypes = RawPorts.None;
            //P\PG Name:
            this.PolicyIdSelect = null;
            this.PolicyNameFilterEnabled = false;
            this.PolicyNameFilter = FieldFilters.Select;
            this.PolicyNameContains = null;
            //P\PG Type:
            this.PolicyTypes = Policy.PolicyTypes.User | Policy.PolicyTypes.Machine;

            ////--device filters  --///
            //Device , Device type name:
            this.DeviceTypesFilterEnabled = false;
            // Device, group and name filters all start disabled with null text.
            this.DeviceTypes = RawBuiltinDeviceGroups.None;
            //Device group:
            this.DeviceGroupFilterEnabled = false;
            this.DeviceGroupFilter = FieldFilters.Select;
            this.DeviceGroupNameSelect = null;
            this.DeviceGroupNameContains = null;
            //Device name:
            this.DeviceFilterEnabled = false;
            this.DeviceFilter = FieldFilters.Contains;
            this.DeviceFilterText = null;

            ////--device display   --///
            //Device Identification   
            this.DeviceIdentificationType = DeviceIdentificationTypes.ByModel;
            this.DeviceVendor = null;
            this.DeviceModel = null;
            this.DeviceDistinctId = null;

            ////--storage filters     --///
            //Storage , Device type name:
            this.StorageTypesFilterEnabled = false;
            this.StorageTypes = RawBuiltinDeviceGroups.None;
            //Device group strg
            this.StorageDeviceGroupFilterEnabled = false;
            this.StorageDeviceGroupFilter = FieldFilters.Select;
            this.StorageDeviceGroupNameSelect = null;
            this.StorageDeviceGroupNameContains = null;
            //Device name strg
            this.StorageDeviceFilterEnabled = false;
            this.StorageDeviceFilter = FieldFilters.Contains;
            this.StorageDeviceFilterText = null;

            ////--Storage device identification   --///
            this.StorageDeviceIdentificationType = DeviceIdentificationTypes.ByModel;
            this.StorageDeviceVendor = null;
            this.StorageDeviceModel = null;
            this.StorageDeviceDistinctId = null;

            //Storage device size
            this.StorageDeviceSizeFilterEnabled = false;
            // The literal 0 becomes a ulong through the property's type, so the stored object is a
            // boxed ulong that the getter can unbox.
            this.StorageDeviceMinSize = 0;
            // The long constant converts to ulong here because it is a non-negative constant, so
            // 9223372036854775807 is stored.
            this.StorageDeviceMaxSize = UNLIMITED_STORAGE_SIZE;
            // The stored unit is MB, with the min and max values left in their own entries.
            this.StorageDeviceSizeUnits =  DataSizeUnits.MB;

            ////--client status --///
            //Wi-Fi group:
            this.WifiGroupFilterEnabled = false;
            // Both Wi-Fi name filters start at Select with null text and their flags off.
            this.WifiGroupFilter = FieldFilters.Select;
            this.WifiGroupNameSelect = null;
            this.WifiGroupNameContains = null;
            //Wi-Fi net ssid:
            this.WifiNetworkFilterEnabled = false;
            this.WifiNetworkFilter = FieldFilters.Select;
            this.WifiNetworkNameSelect = null;
            this.WifiNetworkNameContains = null;
            //Wi-Fi Advanced:
            this.WifiMacAddress = null;

            this.WifiAuthenticationFilterEnabled = false;
            // Both advanced Wi-Fi choices start at Unknown with their flags off.
            this.WifiAuthentication = WifiAuthTypes.Unknown;

            this.WifiDataEncryptionFilterEnabled = false;
            this.WifiDataEncryption = WifiEncryptTypes.Unknown;

            ////--Client event filters  --///
            this.TamperingEventsFilterEnabled = false;
            // Each client-event filter starts with no Event.Ids bits set and its flag off.
            this.TamperingEvents = 0;

            this.ClientAdminEventsFilterEnabled = false;
            this.ClientAdminEvents = 0;

            this.PolicyUpdateEventsFilterEnabled = false;
            this.PolicyUpdateEvents = 0;

            this.ProtectionSuspensionEventsFilterEnabled = false;
            this.ProtectionSuspensionEvents = 0;

            this.OtherClientErrorsFilterEnabled = false;
            this.OtherClientErrors = 0;

            //Show log entries that contain the following text filter //
            this.SearchText = null;
            //show log entries from the following User\host\Info Contains
            this.UserEventsFilterEnabled = false;
            // An explicit cast from 0 gives the same stored value as the bare 0 used for the
            // client-event filters.
            this.UserEvents = (Event.Ids)0;

            this.SystemEventsFilterEnabled = false;
            this.SystemEvents = (Event.Ids)0;

            // The user, host and additional-data text filters all start disabled with null text.
            this.ByUserFilterEnabled = false;
            this.ByUserFilterText = null;

            this.ByHostFilterEnabled = false;
            this.ByHostFilterText = null;

            this.ByAdditionalDataFilterEnabled = false;
            this.ByAdditionalDataFilterText = null;

            ////--file  --///
            this.FileEventsFilterEnabled = false;
            // A specific operation is stored even though the filter starts disabled.
            this.FileEvents = Event.FileOperations.Read;

            this.ByFileNameFilterEnabled = false;
            this.ByFileNameFilterText = null;

            this.ByFileTypeFilterEnabled = false;
            this.ByFileTypeFilterText = null;

            this.FilePropertiesFilterEnabled = false;

            //file size filter
            this.FileSizeFilterEnabled = false;
            // The file size bounds mirror the storage device size defaults: 0 and
            // UNLIMITED_STORAGE_SIZE as ulong, in MB.
            this.FileSizeFilterMin = 0;
            this.FileSizeFilterMax = UNLIMITED_STORAGE_SIZE;
            this.FileSizeFilterUnits = DataSizeUnits.MB;

            //File creation time filter
            this.FileCreationTimeFilterEnabled = false;
            // Starts at local midnight today, with no ToUniversalTime call, unlike the recent and
            // range times.
            this.FileCreationTimeFilterFrom = DateTime.Now.Date;
            // Ends at 23:59:59 today, so the creation window covers the current local day.
            this.FileCreationTimeFilterTo = DateTime.Now.Date + new TimeSpan(23, 59, 59);

            //File modification time filter
            this.FileModificationTimeFilterEnabled = false;
            // Uses the same local-day window as the creation time filter and is also left
            // unconverted.
            this.FileModificationTimeFilterFrom = DateTime.Now.Date;
            this.FileModificationTimeFilterTo = DateTime.Now.Date + new TimeSpan(23, 59, 59);
        }
        #endregion

    }
}
