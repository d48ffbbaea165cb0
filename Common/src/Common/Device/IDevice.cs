using System;

namespace Caltavex.Common.Device
{
    /// <summary>
    /// Values are not contiguous, so only the listed members are valid.
    /// </summary>
    public enum ComparisonOperator
    {
        Equality = 1,
        EqualExceptLastField = 2,
        StartsWith = 4
    }

    /*
    What is this port interface?
    All port that support device access implement it. We use in to identify ports or
    traverse port lists 
    */
    public interface IPort
    {
        PortId Id
        {
            get;
        }
        bool HasSameIdAs(IPort other);
    }






    /*
    Device ids types:
    All devices provide an hardware id and a compatible id. Sometimes they also provide an
    instance id.

    The instance id is the physical path of the device. The instance id allows us to identify
    a device as soon as it is plugged in by location only (without hardware id). The problem is
    that, the instance id may be changed when installing a new driver (if the driver supports it
    it will be called a "reset" and will keep the device settings).

    Device Id Structure example:
    <<< BusName 
     || 
     >> DeviceId 
      || 
      >> InstanceId
    The ID_DEVICE (aliased to DeviceId) is composed of the Bus name and the "InstanceId"
    */
    public enum IdTypes
    {
        /// <summary>
        /// Values are explicit and not in declaration order; code compares by value, not position.
        /// </summary>
        DeviceInstanceId = 2,
        HarwareId = 0,
        CompatibleId = 1,
        /// <summary>
        /// The gap from 2 to 5 is part of the numbering and must be kept.
        /// </summary>
        WifiId = 5


    }




    /// <summary>
    /// A manager for the internal collection of device instances
    /// </summary>
    public interface ISecureDeviceManager : IDisposable
    {

        /// <summary>
        /// Looks devices up by directory path keys, the same keys used elsewhere as dnPks.
        /// </summary>
        System.Collections.Generic.List<SecureDevice> GetDevicesByPaths(uint[] dnPks);

        System.Collections.Generic.List<SecureDevice> GetDevicesByUser(string userName);

        SecureDevice UpdateDevice(SecureDevice device);
    }

    /// <summary>
    /// The device manager interface. Defines methods that are exported into the proxy and can be used by modules.
    /// </summary>
    public interface ISecureDeviceProviderManager : IDisposable
    {
        /// <summary>
        /// Create a new provider instance. Will fail if a provider already exists.
        /// </summary>
        /// <param name="providerConfig">The provider's configuration file.</param>
        bool CreateProvider(Caltavex.Utils.Config.IConfiguration providerConfig);

        /// <summary>
        /// Creates an XML configuration of the provider that may be stored persistently and later reused for
        /// creating a new provider with the same configuration.
        /// </summary>
        /// <returns>An XML doc element for the provider's configuration.</returns>
        string GetProviderConfigurationAsString();

        /// <summary>
        /// Removes an existing provider. We currently support just one, but we should be prepared for a multiple
        /// provider future (device branding).
        /// </summary>
        bool RemoveExistingProvider();


        string ProviderUniqueId
        {
            get;
        }
    }


    /// <summary>
    /// Implemented by internal device providers that supply a proxy with  the device info that it
    /// requires to update the drivers.
    /// </summary>
    public interface ISecureDeviceProvider
    {
        /// <summary>
        /// Identifies the provider, since a manager may later hold more than one.
        /// </summary>
        Guid Id { get; }

        void Handshake(Caltavex.Common.Cluster.ManagementClusterNode server, System.Security.Cryptography.RSAParameters eventsPublicKey);

        SecureDevice UpdateDevice(SecureDevice device);

        void Disconnect();




    }

}
