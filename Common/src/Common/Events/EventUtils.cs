/*
 * Static helpers that classify events. They map scope and id to a data-source category, work out
 * which application features an event relates to, decide whether an event's device details are
 * complete enough to copy the device, and read the dispatched id attached to an event id. Feature
 * lookup tries the event id first and falls back to the scope. The policy-update path reads the
 * effective policies, and the Data scope path parses the incident XML and writes the channel back
 * into the event. The device checks parse string attributes into enums, and the copy check turns
 * any exception into false.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Caltavex.Common.Device;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Policy;
using Caltavex.Common.Queries;
using Caltavex.Utils;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Events {
    /// <summary>
    /// Summary description for Event.
    /// </summary>
    public static class EventUtils {
        /// <summary>
        /// This is static readonly rather than const, so referencing assemblies read the value at
        /// run time instead of compiling it into their own code.
        /// </summary>
        public static readonly string ConsoleClientId = "$$CONSOLE$$";

        /// <summary>
        /// Port-scope events always give false. WiFi ports go only to the WiFi check. Other ports
        /// also need a parseable built-in group and pass through CheckDeviceType_. A missing or
        /// unparseable Port or BuiltinGroup attribute throws inside the try and yields false.
        /// </summary>
        public static bool CanCopyDevice(Event ev) {
            try {
                if (ev.Scope == Event.Scopes.Port) {
                    return false;
                }

                RawPorts port = GetSpecificPort_(ev);

                if(RawPorts.WiFi == port) {
                    return CheckIsWiFiType_(port, ev);
                }

                RawBuiltinDeviceGroups deviceType = GetDeviceType_(ev);
                
                return CheckDeviceType_(deviceType, ev, port);
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Returns 0 when the id has no DispatchedEventIDAttribute, so a result of 0 can't be told
        /// apart from an attribute whose Id is 0.
        /// </summary>
        public static ushort GetDispatchedEventId(Event.Ids id) {
            Event.DispatchedEventIDAttribute attribute = ReflectionUtils.GetEnumValueAttribute(id, typeof(Event.DispatchedEventIDAttribute)) as Event.DispatchedEventIDAttribute;
            if (attribute == null) {
                return 0;
            }

            return attribute.Id;
        }

        /// <summary>
        /// Only ClientEventSource instances are classified by scope and id. Any other source maps
        /// to ServerEvents, including null, because the is test is false for null.
        /// </summary>
        public static DataSource.Types GetEventSourceType(EventSource eventSource, Event ev) {
            if (eventSource is ClientEventSource) {
                return GetClientEventSourceType(ev);
            }
            
            return DataSource.Types.ServerEvents;                
        }

        public static DataSource.Types GetClientEventSourceType(Event ev) {
            return GetClientEventSourceType(ev.Scope, ev.Id);
        }

        /// <summary>
        /// Most scopes map to a fixed category, while Admin and Mobile also look at the id.
        /// Example: Admin with ClientEncryptionInitialized gives DeviceEvents, and Admin with an id
        /// not listed gives Unknown. Mobile with any id other than the three app ids gives
        /// DataEvents.
        /// </summary>
        public static DataSource.Types GetClientEventSourceType(Event.Scopes scope, Event.Ids eventId) {
            switch (scope) {
                case Event.Scopes.Admin: {
                        switch (eventId)
                        {
                            case Event.Ids.ClientFailedToSendEvents:
                            case Event.Ids.ClientPolicyUpdated:
                            case Event.Ids.ClientPolicyUpdateFailed:
                            case Event.Ids.ClientInternalError:
                            case Event.Ids.ClientFileLimitExceeded:
                            case Event.Ids.ClientDiskSizeExceeded:
                            case Event.Ids.ClientSuspended:	
                            case Event.Ids.ClientSuspensionFailure:
                            case Event.Ids.ClientResumed:	
                            case Event.Ids.ClientInstalled:	
                            case Event.Ids.ClientUninstalled:
                            case Event.Ids.ClientAdminSuspended:
                            case Event.Ids.ClientBadAdminPwd:
                            case Event.Ids.ClientProtectedApplicationPluginTampered:
                            case Event.Ids.ServerGeneratedSuspendPwd:
                                return DataSource.Types.AdminEvents;

                            case Event.Ids.ClientSetEncryptionPassword:
                            case Event.Ids.ClientEncryptionInitialized:
                            case Event.Ids.ClientEncryptionTerminated:
                                return DataSource.Types.DeviceEvents;    
                            
                            case Event.Ids.ClientIHDEOSNotSupported:
                            case Event.Ids.ServerIHDEAccessOtpGranted:
                                return DataSource.Types.HDEEvents; 

                            default:
                                return DataSource.Types.Unknown;
                        }
                    }
                case Event.Scopes.Application:
                    return DataSource.Types.DataEvents;
                case Event.Scopes.Data:
                    return DataSource.Types.DataEvents;
                case Event.Scopes.Device:
                    return DataSource.Types.DeviceEvents;
                case Event.Scopes.UATP:
                    return DataSource.Types.DeviceEvents;
                case Event.Scopes.File:
                    return DataSource.Types.DataEvents;
                case Event.Scopes.FileShadowing:
                    return DataSource.Types.DataEvents;
                case Event.Scopes.Licensing:
                    return DataSource.Types.AdminEvents;
                case Event.Scopes.Media:
                    return DataSource.Types.DeviceEvents;
                case Event.Scopes.MediaFile:
                    return DataSource.Types.DataEvents;
                case Event.Scopes.Port:
                    return DataSource.Types.DeviceEvents;
                case Event.Scopes.RemoteFile:
                    return DataSource.Types.DataEvents;
                case Event.Scopes.Storage:
                    return DataSource.Types.DeviceEvents;
                case Event.Scopes.Tampering:
                    return DataSource.Types.AdminEvents;
                case Event.Scopes.WiFi:
                    return DataSource.Types.DeviceEvents;
                case Event.Scopes.UserClassification:
                    return DataSource.Types.UserClassificationEvents;
                case Event.Scopes.Mobile:
                    switch (eventId)
                    {
                        case Event.Ids.MobileAppDetected:
                        case Event.Ids.MobileAppProtected:
                        case Event.Ids.MobileAppUserNotified:
                            return DataSource.Types.AdminEvents;
                        default:
                            return DataSource.Types.DataEvents;
                    }
                default:
                    return DataSource.Types.Unknown;
            }
        }

        /// <summary>
        /// The id-based lookup wins, and the scope is used only when that lookup returns nothing.
        /// Example: a ClientPolicyUpdated event without EffectivePolicies gets an empty list from
        /// the id path and is then classified by its scope.
        /// </summary>
        public static IList<ApplicationFeatures> GetApplicationFeatures(Event ev) {
            IList<ApplicationFeatures> features = new List<ApplicationFeatures>();

            features = _GetApplicationFeaturesByEventId(ev);

            if (features.Count == 0) {
                features = _GetApplicationFeaturesByScope(ev);
            }

            return features;
        }

        /// <summary>
        /// Scopes not listed here, such as Admin, Licensing, Tampering, Mobile and
        /// UserClassification, give an empty list. For the Data scope, a failed incident parse adds
        /// None, so the list holds one None entry instead of being empty.
        /// </summary>
        private static IList<ApplicationFeatures> _GetApplicationFeaturesByScope(Event ev) {
            IList<ApplicationFeatures> features = new List<ApplicationFeatures>();
            
            switch (ev.Scope)	{                
                case Event.Scopes.WiFi:
                case Event.Scopes.Device:
                case Event.Scopes.Port:
                case Event.Scopes.Storage:
                case Event.Scopes.File:
                    features.Add(ApplicationFeatures.Protector);
                    break;
                case Event.Scopes.Data:
                    // This call also writes the parsed channel into the event.
                    features.Add(_GetApplicationFeaturesFromIncidentInfo(ev));
                    break;
                case Event.Scopes.Application:
                    features.Add(ApplicationFeatures.InspectorEndpoint);
                    break;
                case Event.Scopes.RemoteFile:
                case Event.Scopes.Media:
                case Event.Scopes.MediaFile:
                case Event.Scopes.FileShadowing:
                case Event.Scopes.UATP:
                    features.Add(ApplicationFeatures.Protector);
                    break;
                default:
                    break;
            }

            return features;
        }

        /// <summary>
        /// Ids not named here give an empty list, which tells GetApplicationFeatures to fall back
        /// to the scope. For ClientPolicyUpdated the list comes from the effective policies and may
        /// itself be empty.
        /// </summary>
        private static IList<ApplicationFeatures> _GetApplicationFeaturesByEventId(Event ev) {
            IList<ApplicationFeatures> features = new List<ApplicationFeatures>();

            switch (ev.Id)
            {
                case Event.Ids.ClientPolicyUpdated:
                    features = GetApplicationFeaturesFromEffectivePolicies(ev);
                    break;
                case Event.Ids.ClientFileEncrypted:
                case Event.Ids.ClientFileDecrypted:
                case Event.Ids.ClientFileTranscoded:
                case Event.Ids.ClientProcessTerminatedByFileEncryptionRequest:
                case Event.Ids.ClientMailMessageEncrypted:
                case Event.Ids.ClientMailMessageDecrypted:
                case Event.Ids.ClientUserChoseEncryptionForALLEFI:
                case Event.Ids.ClientUserChoseEncryptionForPDFPrintout:
                case Event.Ids.ClientUserChoseEncryptionForXPSPrintout:
                case Event.Ids.ClientUserChoseEncryptionForPDFXPSandEFI:
                case Event.Ids.ClientUserChoseEncryptionForEFIonly:
                case Event.Ids.ClientUserChoseEncryptionForUserTagging:
                case Event.Ids.ClientUserChoseFileEncryption:
                case Event.Ids.ServerDecryptionRequested:
                case Event.Ids.ServerProtectedIntegrityRequested:
                case Event.Ids.ClientDownloadedUnencryptedFile:
                case Event.Ids.ClientEncryptionError:
                    features.Add(ApplicationFeatures.Encryptor);
                    break;
                case Event.Ids.ClientFileCopiedToEFI:
                case Event.Ids.ClientFileCopiedToEFIError:
                case Event.Ids.ClientDiscoveryWriteToEFI:
                case Event.Ids.ClientDiscoveryWriteToEFIError:
                case Event.Ids.ClientDiscoveryIncident:
                    features.Add(ApplicationFeatures.Discoverer);
                    break;
                default:
                    break;
            }

            return features;
        }

        /// <summary>
        /// Builds a PoliciesManager from the EffectivePolicies attribute string. It adds the mapped
        /// feature for each display-name body that has at least one policy, in the order of the
        /// names array. Example: policies only under $$$encryptor and $$$inspector give Encryptor
        /// and InspectorEndpoint.
        /// </summary>
        public static IList<ApplicationFeatures> GetApplicationFeaturesFromEffectivePolicies(Event ev) {
            IList<ApplicationFeatures> features = new List<ApplicationFeatures>();

            if (!ev.Contains(Event.Attributes.EffectivePolicies)) {
                return features;
            }

            PoliciesManager policies = new PoliciesManager(ev[Event.Attributes.EffectivePolicies]);


            // Jump over $$$file and $$$MobileApps
            string[] securityFeatures = Policy.SecurityFeatures.GetAllNamesToDisplay();

            foreach (string feature in securityFeatures) {
                if (policies.GetPolicyCountByBody(feature) > 0) {
                    ApplicationFeatures af = _GetApplicationFeatureFromPolicyBody(feature);

                    // Because of a design weakness, we can't really tell the application features based on the policy names, so the 
                    // function returns ApplicationFeatures.None for the features that are supposed to be skipped
                    if (af != ApplicationFeatures.None) {
                        features.Add(af);
                    }
                }
            }

            return features;
        }

        /// <summary>
        /// Unlike CanCopyDevice, there is no try around the port lookup, so for a non-WiFi scope an
        /// unparseable Port attribute throws to the caller.
        /// </summary>
        public static bool CheckIsWiFiType(Event ev) {
            RawPorts port = GetSpecificPort_(ev);
            return RawPorts.WiFi == port && CheckIsWiFiType_(port, ev);
        }
        
        /// <summary>
        /// A WiFi scope decides the port without reading attributes. Otherwise the Port attribute
        /// must parse as a RawPorts value, case-sensitively, and numeric strings also parse;
        /// anything else makes Enum.Parse throw.
        /// </summary>
        private static RawPorts GetSpecificPort_(Event ev) {
            if(ev.Scope == Event.Scopes.WiFi) {
                return RawPorts.WiFi;
            }
            return (RawPorts)Enum.Parse(typeof(RawPorts), ev[Event.Attributes.Port]);
        }

        /// <summary>
        /// Both network attributes must parse into their enums, or the result is false. After that,
        /// one non-empty identifying field is enough. Example: valid encryption and auth values, an
        /// empty description and a distinct id of "X1" give true.
        /// </summary>
        private static bool CheckIsWiFiType_(RawPorts port, Event ev) {
            try {
                // these two enums only exist in wifi type - if fails then it's not wifi...
                Enum.Parse(typeof(WifiEncryptTypes), ev[Event.Attributes.NetworkEncrypt]);
                Enum.Parse(typeof(WifiAuthTypes), ev[Event.Attributes.NetworkAuth]);

                // either fields are mandatory in copy for device procedures
                return ev[Event.Attributes.DeviceDescription].Length > 0 || ev[Event.Attributes.ProcessingDeviceDistinctId].Length > 0;
            }
            catch {
                return false;
            }
        }
        
        /// <summary>
        /// Throws when BuiltinGroup is missing or doesn't parse; CanCopyDevice catches this.
        /// </summary>
        private static RawBuiltinDeviceGroups GetDeviceType_(Event ev) {
            return (RawBuiltinDeviceGroups)Enum.Parse(typeof(RawBuiltinDeviceGroups), ev[Event.Attributes.BuiltinGroup]);
        }

        /// <summary>
        /// CD/DVD media needs both the distinct device id and the long media fingerprint, and skips
        /// every port check. Any other group needs a port id that parses as PortId.RestrictedPort,
        /// a port other than Internal or SD, and a non-empty vendor and model. Example: vendor "V"
        /// with model "" fails on the model.
        /// </summary>
        private static bool CheckDeviceType_(RawBuiltinDeviceGroups deviceType, Event ev, RawPorts port) {
            try {
                if (deviceType == RawBuiltinDeviceGroups.CdDvdMedia) {
                    // when Device Id is "Unknown". We will not be able to create copy policy on such device
                    string deviceId      = ev[Event.Attributes.ProcessingDeviceDistinctId];
                    string longFingerPrint = ev[Event.Attributes.LongMediaFingerprint];

                    if (String.IsNullOrEmpty(deviceId) || String.IsNullOrEmpty(longFingerPrint)) {
                        return false;
                    }

                    return true;
                }

                // when port identifier is empty or not there at all - we will not be able to create copy policy for it
                string portId = ev[Event.Attributes.ProcessingDevicePort];
                if (String.IsNullOrEmpty(portId)) {
                    return false;
                }

                // The parsed value is discarded: the call only validates the port id, and a
                // failure lands in the catch as false.
                Enum.Parse(typeof(PortId.RestrictedPort), portId); 
                return  port             != RawPorts.Internal &&
                                                port             != RawPorts.SD &&
                                                ev[Event.Attributes.ProcessingDeviceVendor].Length > 0 &&
                                                ev[Event.Attributes.ProcessingDeviceModel].Length > 0 ;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and any other body name maps to None.
        /// </summary>
        private static ApplicationFeatures _GetApplicationFeatureFromPolicyBody(string feature) {
            switch (feature) {
                case "$$$protector":
                    return ApplicationFeatures.Protector;

                case "$$$encryptor":
                    return ApplicationFeatures.Encryptor;

                case "$$$inspector":
                    return ApplicationFeatures.InspectorEndpoint;

                case "$$$discovery":
                    return ApplicationFeatures.Discoverer;

                default:
                    return ApplicationFeatures.None;
            }
        }

        /// <summary>
        /// The attribute holds XML-escaped text that is decoded, loaded and parsed from its
        /// dataIncident element. A failure in any of these steps gives None and leaves the event
        /// unchanged.
        /// </summary>
        private static ApplicationFeatures _GetApplicationFeaturesFromIncidentInfo(Event ev) {
            IncidentInfo incidentInfo = null;
            try {
                // parse the incident info
                string incidentData = XmlUtils.XmlDecodeValue(ev[Event.Attributes.DataControlIncidentData]);

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(incidentData);

                incidentInfo = IncidentInfo.Parse(xmlDocument["dataIncident"]);
            }
            catch {
                return ApplicationFeatures.None;
            }

            Policy.Inspector.Channels channel = incidentInfo.Channel;
            // The channel's integer value is written back into the event, so a feature lookup for
            // a Data scope event changes the event it is given.
            ev[Event.Attributes.DataControlChannel] = ((int)channel).ToString();
            if (channel == Policy.Inspector.Channels.Discovery) {
                return ApplicationFeatures.Discoverer;
            }

            return ApplicationFeatures.InspectorEndpoint;
        }					
    }
}
