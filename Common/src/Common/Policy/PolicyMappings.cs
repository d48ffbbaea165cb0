/*
 * Translates names used in policy lists into raw enum values for ports, built-in device groups and
 * built-in file-type groups, and tests names against built-in PnP, storage and WiFi category
 * lists. The static constructor fills all six tables once, before any static method or field is
 * used. Each dictionary first gets a key for every enum member's numeric value as a decimal string
 * and then named keys, so a lookup accepts either form. The Get methods report a miss through a
 * false result plus a fallback out value, while the IsBuiltIn methods run a caller's predicate
 * over a name list.
 */
using System.Collections.Generic;

using Caltavex.Utils;

namespace Caltavex.Common.Policy
{
    /// <summary>
    /// Maps between clients and policy>servers names
    /// </summary>
    public abstract class PolicyMappings
    {
        /// <summary>
        /// Neither capacity name is entered in any of the tables built here, so GetBuiltinGroup
        /// returns false for both.
        /// </summary>
        public const string LowCapacityGroupName = "Low Capacity devices";

        public const string HighCapacityGroupName = "High Capacity devices";

        /// <summary>
        /// The read and write names are shared by builtinStorageCategoriesNames_ and
        /// namesToBuiltinCategories_, so both spell them the same way. They resolve through
        /// GetBuiltinGroup, not GetBuiltinFileTypeGroupName, whose table has no such keys.
        /// </summary>
        public const string FileReadOperationGroupName = "File Read Operation";

        public const string FileWriteOperationGroupName = "File Write Operation";
        
        /// <summary>
        /// Consulted only through the IsBuiltIn methods. The PnP and storage lists are sorted after
        /// filling, the WiFi list keeps insertion order, and no shown code changes any of them
        /// after the static constructor.
        /// </summary>
        private static readonly List<string> builtinPnPCategoriesNames_;
        private static readonly List<string> builtinStorageCategoriesNames_;
        private static readonly List<string> builtinWiFiCategoriesNames_;

        /// <summary>
        /// Built with the default string comparer, so lookups are ordinal and case-sensitive:
        /// "Modems" is found, "modems" is not.
        /// </summary>
        private static readonly Dictionary<string, RawPorts> namesToPorts_;
        private static readonly Dictionary<string, RawBuiltinDeviceGroups> namesToBuiltinCategories_;
        private static readonly Dictionary<string, RawBuiltinFileTypeGroups> namesToBuiltinFileTypeCategories_;

        /// <summary>
        /// Uses the indexer rather than Add throughout, so a key set twice keeps its last value
        /// instead of throwing.
        /// </summary>
        static PolicyMappings()
        {

            namesToPorts_ = new Dictionary<string, RawPorts>();
            foreach (RawPorts port in System.Enum.GetValues(typeof(RawPorts)))
            {
                // The member's value is cast to uint and formatted in decimal, so a member whose
                // value is 4 is also reachable by the key "4".
                namesToPorts_[((uint)port).ToString()] = port;
            }

            // there several lists in Policy Manager
            // this is the NoneSpecifiedList as well
            namesToPorts_["None"] = RawPorts.None;
            // device control
            namesToPorts_["Universal Serial Bus"] = RawPorts.USB;
            namesToPorts_["Infrared devices"] = RawPorts.IrDA;
            namesToPorts_["PCMCIA adapters"] = RawPorts.PCMCIA;
            namesToPorts_["Serial Ports"] = RawPorts.Serial;
            namesToPorts_["Parallel Ports"] = RawPorts.Parallel;
            namesToPorts_["IEEE 1394 Bus host controllers"] = RawPorts.FireWire;
            namesToPorts_["Bluetooth Devices"] = RawPorts.Bluetooth;
            namesToPorts_["Secure Digital host controllers"] = RawPorts.SD;
            namesToPorts_["Modems"] = RawPorts.Modem;
            namesToPorts_["Internal devices"] = RawPorts.Internal;
            
            // storage control
            namesToPorts_["External Hard Drives"] = RawPorts.EXTERNAL_HARD_DRIVES;
            namesToPorts_["SATA"] = RawPorts.eSATA;
            namesToPorts_["Disk On Keys"] = RawPorts.DISK_ON_KEYS;
            namesToPorts_["Redirected Storage"] = RawPorts.REDIRECTED_STORAGE;
            // A second name for the same member as "Disk On Keys", so GetPort returns DISK_ON_KEYS
            // for both names.
            namesToPorts_["External Storage Drives"] = RawPorts.DISK_ON_KEYS;
            namesToPorts_["Floppy disk drives"] = RawPorts.FLOPPY_PORT;
            namesToPorts_["DVD/CD-ROM drives"] = RawPorts.DVD_CDROM_DRIVES_PORT;
            namesToPorts_["Tape drives"] = RawPorts.TAPE_DRIVES_PORT;
            namesToPorts_["Smart disk functionality"] = RawPorts.SMART_DISKS_PORT;
			namesToPorts_["Internal Storage"] = RawPorts.INTERNAL_STORAGE;
            namesToPorts_["Encryption"] = RawPorts.HARD_DISK_ENCRYPTION;
            
			// Whitelisting applications
            namesToPorts_["Application Control File Type Whitelist"] = RawPorts.APPLICATION_CONTROL_FILE_TYPE_WHITELIST;
            namesToPorts_["Application Control Process Whitelist"] = RawPorts.APPLICATION_CONTROL_PROCESS_WHITELIST;            
			// Both cloud names also appear in namesToBuiltinCategories_, but there the
			// repositories entry is keyed "Repositories". As a result, "Cloud Storage
			// Repositories" resolves only as a port.
			namesToPorts_["Cloud Storage Executables"] = RawPorts.CloudStorageExecutables;
			namesToPorts_["Cloud Storage Repositories"] = RawPorts.CloudStorageRepositories;
			
            // WiFi control
            namesToPorts_["Wireless Networking"] = RawPorts.WiFi ;
            
            namesToPorts_["Internal Wired Devices"] = RawPorts.WiredInternal;

            // These names are used only for membership tests. Some, such as "Removable Storage",
            // have no key in namesToBuiltinCategories_, so IsBuiltInPnpCategoryName can accept a
            // name that GetBuiltinGroup rejects.
            builtinPnPCategoriesNames_ = new List<string>();
            builtinPnPCategoriesNames_.Add("Unknown Devices");
            builtinPnPCategoriesNames_.Add("USB Composite Devices");
            builtinPnPCategoriesNames_.Add("USB Hubs");
            builtinPnPCategoriesNames_.Add("Storage Ports");
            builtinPnPCategoriesNames_.Add("Storage Volumes");
            builtinPnPCategoriesNames_.Add("Removable Storage"); 
            builtinPnPCategoriesNames_.Add("Printers");
            builtinPnPCategoriesNames_.Add("HID");
            builtinPnPCategoriesNames_.Add("Imaging Devices");
            builtinPnPCategoriesNames_.Add("Network Adaptors");
            builtinPnPCategoriesNames_.Add("Audio and Video Devices");
            builtinPnPCategoriesNames_.Add("Smart Cards");
            builtinPnPCategoriesNames_.Add("Content Security");
            builtinPnPCategoriesNames_.Add("Wireless Communication Devices");
            builtinPnPCategoriesNames_.Add("BlackBerry Devices");
            builtinPnPCategoriesNames_.Add("Windows CE Devices");
            builtinPnPCategoriesNames_.Add("Palm OS Handheld Devices");
            builtinPnPCategoriesNames_.Add("IPhones");
            builtinPnPCategoriesNames_.Add("Key Loggers");
            builtinPnPCategoriesNames_.Add("SBP2 Compliant IEEE 1394 device");
            builtinPnPCategoriesNames_.Add("Android");
            // Sorted with the default culture-aware string comparison; Exists checks entries until
            // one matches, so order does not change its result.
            builtinPnPCategoriesNames_.Sort();
			
            // Mixes the two file-operation names with file-type names. The file-type names resolve
            // through GetBuiltinFileTypeGroupName, the operation names only through
            // GetBuiltinGroup, and "Not Encrypted" and "Encrypted" through neither.
            builtinStorageCategoriesNames_ = new List<string>();
            builtinStorageCategoriesNames_.Add("Unknown Devices");
            builtinStorageCategoriesNames_.Add(FileReadOperationGroupName);
            builtinStorageCategoriesNames_.Add(FileWriteOperationGroupName);
            builtinStorageCategoriesNames_.Add("Published Documents");
            builtinStorageCategoriesNames_.Add("Images");
            builtinStorageCategoriesNames_.Add("Web Pages");
            builtinStorageCategoriesNames_.Add("Microsoft Office");
            builtinStorageCategoriesNames_.Add("Text and Program Code");
            builtinStorageCategoriesNames_.Add("Multimedia");
            builtinStorageCategoriesNames_.Add("Compressed");
            builtinStorageCategoriesNames_.Add("CD/DVD Image File");
            builtinStorageCategoriesNames_.Add("Executables");
            builtinStorageCategoriesNames_.Add("PGP Encrypted");
            builtinStorageCategoriesNames_.Add("CAD");
            builtinStorageCategoriesNames_.Add("Microsoft Outlook");
            builtinStorageCategoriesNames_.Add("Databases");
            builtinStorageCategoriesNames_.Add("FrameMaker");
            builtinStorageCategoriesNames_.Add("Not Encrypted");
            builtinStorageCategoriesNames_.Add("Encrypted");
            builtinStorageCategoriesNames_.Sort();
            
            // Holds only three entries and is left unsorted; each of the three has a key in
            // namesToBuiltinCategories_.
            builtinWiFiCategoriesNames_ = new List<string>();
            builtinWiFiCategoriesNames_.Add("Unknown Devices");
            builtinWiFiCategoriesNames_.Add("Peer to Peer");
            builtinWiFiCategoriesNames_.Add("Access Point");

            namesToBuiltinCategories_ = new Dictionary<string, RawBuiltinDeviceGroups>();
            foreach (RawBuiltinDeviceGroups g in System.Enum.GetValues(typeof(RawBuiltinDeviceGroups)))
            {
                // Uses the same decimal-string keys as the port table, so a group given as its
                // number resolves as well.
                namesToBuiltinCategories_[((uint)g).ToString()] = g;
            }

            // pnp categories
            namesToBuiltinCategories_["None"] = RawBuiltinDeviceGroups.None;
            namesToBuiltinCategories_["USB Composite Devices"] = RawBuiltinDeviceGroups.CompositeDevices;
            namesToBuiltinCategories_["USB Hubs"] = RawBuiltinDeviceGroups.UsbHubs;
            // Several names share one member: "Disk On Keys" and "External Storage Drives" both
            // give RemovableStorage, and "Access Point" and "AccessPoint" further down both give
            // WiFiAccessPoints.
            namesToBuiltinCategories_["Disk On Keys"] = RawBuiltinDeviceGroups.RemovableStorage;
            namesToBuiltinCategories_["External Storage Drives"] = RawBuiltinDeviceGroups.RemovableStorage;
            namesToBuiltinCategories_["External Hard Drives"] = RawBuiltinDeviceGroups.ExternalStorage;
            namesToBuiltinCategories_["Internal Storage"] = RawBuiltinDeviceGroups.InternalStorage;
            namesToBuiltinCategories_["Storage Ports"] = RawBuiltinDeviceGroups.StoragePorts;
            namesToBuiltinCategories_["Storage Volumes"] = RawBuiltinDeviceGroups.StorageVolumes;
            namesToBuiltinCategories_["Printers"] = RawBuiltinDeviceGroups.Printers;
            namesToBuiltinCategories_["HID"] = RawBuiltinDeviceGroups.Hid;
            namesToBuiltinCategories_["Imaging Devices"] = RawBuiltinDeviceGroups.Imaging;
            namesToBuiltinCategories_["Network Adaptors"] = RawBuiltinDeviceGroups.NetworkAdapters;
            namesToBuiltinCategories_["IrDA Bridges"] = RawBuiltinDeviceGroups.IrdaBridges;
            namesToBuiltinCategories_["Audio and Video Devices"] = RawBuiltinDeviceGroups.AudioVideo;
            namesToBuiltinCategories_["Smart Cards"] = RawBuiltinDeviceGroups.SmartCards;
            namesToBuiltinCategories_["SBP2 Compliant IEEE 1394 device"] = RawBuiltinDeviceGroups.SBP2Firewire;
            namesToBuiltinCategories_["Content Security"] = RawBuiltinDeviceGroups.ContentSecurity;
            namesToBuiltinCategories_["Floppy disk drives"] = RawBuiltinDeviceGroups.Floppy;
            namesToBuiltinCategories_["DVD/CD-ROM drives"] = RawBuiltinDeviceGroups.CdDvdDrives;
            namesToBuiltinCategories_["Tape drives"] = RawBuiltinDeviceGroups.TapeDrives;
            // "Unknown Devices" is a found key, so GetBuiltinGroup returns true for it with
            // Unknown. That is the same out value a miss produces, which makes the return value
            // the only way to tell the two apart.
            namesToBuiltinCategories_["Unknown Devices"] = RawBuiltinDeviceGroups.Unknown;
            namesToBuiltinCategories_["Peer to Peer"] = RawBuiltinDeviceGroups.WiFiPeerToPeer;
            namesToBuiltinCategories_["Access Point"] = RawBuiltinDeviceGroups.WiFiAccessPoints;

            // storage control
            namesToBuiltinCategories_[FileReadOperationGroupName] = RawBuiltinDeviceGroups.FileReadOperation;
            namesToBuiltinCategories_[FileWriteOperationGroupName] = RawBuiltinDeviceGroups.FileWriteOperation;
            namesToBuiltinCategories_["Smart disk functionality"] = RawBuiltinDeviceGroups.SmartDisks;
            namesToBuiltinCategories_["BlackBerry Devices"] = RawBuiltinDeviceGroups.BlackberryDevices;
            namesToBuiltinCategories_["Windows CE Devices"] = RawBuiltinDeviceGroups.WinCEDevices;
            namesToBuiltinCategories_["Palm OS Handheld Devices"] = RawBuiltinDeviceGroups.PalmOSDevices;
            namesToBuiltinCategories_["IPhones"] = RawBuiltinDeviceGroups.IPhones;
            namesToBuiltinCategories_["Android"] = RawBuiltinDeviceGroups.Android;
            namesToBuiltinCategories_["Wireless Communication Devices"] = RawBuiltinDeviceGroups.MobilePhones;
            namesToBuiltinCategories_["Key Loggers"] = RawBuiltinDeviceGroups.KeyLoggers;
            namesToBuiltinCategories_["CD/DVD Writers"] = RawBuiltinDeviceGroups.CdDvdWriters;
            namesToBuiltinCategories_["Cloud Storage Executables"] = RawBuiltinDeviceGroups.CloudStorageExecutables;
            namesToBuiltinCategories_["Whitelisted Executables"] = RawBuiltinDeviceGroups.WhitelistedExecutables;
            namesToBuiltinCategories_["Repositories"] = RawBuiltinDeviceGroups.CloudStorageRepositories;
			namesToBuiltinCategories_["Redirected Storage"] = RawBuiltinDeviceGroups.RedirectedStorage;

            //Wifi control
            namesToBuiltinCategories_["AccessPoint"] = RawBuiltinDeviceGroups.WiFiAccessPoints;

            // This table has no None entry, so every name found here makes
            // GetBuiltinFileTypeGroupName return true.
            namesToBuiltinFileTypeCategories_ = new Dictionary<string, RawBuiltinFileTypeGroups>();
            foreach (RawBuiltinFileTypeGroups g in System.Enum.GetValues(typeof(RawBuiltinFileTypeGroups)))
            {
                namesToBuiltinFileTypeCategories_[((uint)g).ToString()] = g;
            }

            // The same name maps to AllOthers here but to Unknown in namesToBuiltinCategories_, so
            // the result depends on which Get method is called.
            namesToBuiltinFileTypeCategories_["Unknown Devices"] = RawBuiltinFileTypeGroups.AllOthers;
            namesToBuiltinFileTypeCategories_["Published Documents"] = RawBuiltinFileTypeGroups.PublishedDocuments;
            namesToBuiltinFileTypeCategories_["Images"] = RawBuiltinFileTypeGroups.Images;
            namesToBuiltinFileTypeCategories_["Web Pages"] = RawBuiltinFileTypeGroups.WebPages;
            namesToBuiltinFileTypeCategories_["Microsoft Office"] = RawBuiltinFileTypeGroups.MicrosoftOffice;
            namesToBuiltinFileTypeCategories_["Text and Program Code"] = RawBuiltinFileTypeGroups.TextProgramCode;
            namesToBuiltinFileTypeCategories_["Multimedia"] = RawBuiltinFileTypeGroups.Multimedia;
            namesToBuiltinFileTypeCategories_["Compressed"] = RawBuiltinFileTypeGroups.Compressed;
            namesToBuiltinFileTypeCategories_["CD/DVD Image File"] = RawBuiltinFileTypeGroups.CdDvdImageFiles;
            namesToBuiltinFileTypeCategories_["Executables"] = RawBuiltinFileTypeGroups.Executables;
            namesToBuiltinFileTypeCategories_["PGP Encrypted"] = RawBuiltinFileTypeGroups.PgpEncrypted;
            namesToBuiltinFileTypeCategories_["CAD"] = RawBuiltinFileTypeGroups.CAD;
            namesToBuiltinFileTypeCategories_["Microsoft Outlook"] = RawBuiltinFileTypeGroups.MicrosoftOutlook;
            namesToBuiltinFileTypeCategories_["Databases"] = RawBuiltinFileTypeGroups.Databases;
            namesToBuiltinFileTypeCategories_["FrameMaker"] = RawBuiltinFileTypeGroups.FrameMaker;
        }


        
        /// <summary>
        /// Get whether a category name is a built-in category or not
        /// This is relevant residually for >D (D1.0) clients, who cannot determine by themselves 
        /// whether a list is a built-in one or not, since policy lists and signatures support was 
        /// only introduced in 2.0 (even 2.0 clients don't know how to deal with builtin-category mappings themselves)
        /// </summary>
        /// <param name="name"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public static bool IsBuiltInPnpCategoryName(string name, System.Predicate<string> predicate)
        {
            // check if the pnp category's name is a builtin category name
            return (builtinPnPCategoriesNames_.Exists(predicate));
        }
        
        /// <summary>
        /// Get whether a category name is a built-in category or not
        /// This is relevant residually for >D (D1.0) clients, who cannot determine by themselves 
        /// whether a list is a built-in one or not, since policy lists and signatures support was 
        /// only introduced in 2.0 (even 2.0 clients don't know how to deal with builtin-category mappings themselves)
        /// </summary>
        /// <param name="name"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public static bool IsBuiltInStorageCategoryName(string name, System.Predicate<string> predicate)
        {
            // check if the storage category's name is a builtin category name
            return (builtinStorageCategoriesNames_.Exists(predicate));
        }

        /// <summary>
        /// Get whether a category name is a built-in category or not
        /// This is relevant residually for >D (D1.0) clients, who cannot determine by themselves 
        /// whether a list is a built-in one or not, since policy lists and signatures support was 
        /// only introduced in 2.0 (even 2.0 clients don't know how to deal with builtin-category mappings themselves)
        /// </summary>
        /// <param name="name"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public static bool IsBuiltInWiFiCategoryName(string name, System.Predicate<string> predicate)
        {
            // check if the WiFi category's name is a builtin category name
            return (builtinWiFiCategoriesNames_.Exists(predicate));
        }
        
        /// <summary>
        /// Maps from port names to ports 
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="rawPort"></param>
        /// <returns>false iff error, true otherwise, including if port is Ports.Unknown</returns>
        public static bool GetPort(string portName, out RawPorts rawPort)
        {
            // The null check comes first because Dictionary.TryGetValue throws
            // ArgumentNullException for a null key. There are three outcomes. A null or unknown
            // name gives Unknown and false. "None", or None's numeric string, gives None and
            // false. Any other key gives its member and true, for example "Modems" gives Modem and
            // true.
            if (portName == null || (false == namesToPorts_.TryGetValue(portName, out rawPort)))
            {
                rawPort = RawPorts.Unknown;
                return false;
            }
            else
                return !(rawPort == RawPorts.None);
        }

        /// <summary>
        /// Map from a builtin pnp category (group) name to a builtin category
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="builtinGroup"></param>
        /// <returns></returns>
        public static bool GetBuiltinGroup(string groupName, out RawBuiltinDeviceGroups builtinGroup)
        {
            // Follows the same three outcomes as GetPort. For example, "Printers" gives Printers
            // and true, "None" gives None and false, and "printers" misses and gives Unknown and
            // false.
            if (groupName == null || (false == namesToBuiltinCategories_.TryGetValue(groupName, out builtinGroup)))
            {
                builtinGroup = RawBuiltinDeviceGroups.Unknown;
                return false;
            }
            else
                return !(builtinGroup == RawBuiltinDeviceGroups.None);
        }

        /// <summary>
        /// Map from a builtin storage category (file type group) name to a builtin category
        /// </summary>
        /// <param name="fileTypeGroupName"></param>
        /// <param name="builtinFileTypeGroup"></param>
        /// <returns></returns>
        public static bool GetBuiltinFileTypeGroupName(string fileTypeGroupName, out RawBuiltinFileTypeGroups builtinFileTypeGroup)
        {
            // Unlike the other two Get methods, this has no None test: any found key returns true,
            // and a miss or null gives Unspecified and false. For example, "Images" gives Images
            // and true, while "File Read Operation" misses here.
            if (fileTypeGroupName == null || (false == namesToBuiltinFileTypeCategories_.TryGetValue(fileTypeGroupName, out builtinFileTypeGroup)))
            {
                builtinFileTypeGroup = RawBuiltinFileTypeGroups.Unspecified;
                return false;
            }
            else
                return true;
        }


    }    
}
