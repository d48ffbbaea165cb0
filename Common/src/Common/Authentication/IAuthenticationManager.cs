using System;
using System.Collections;
using System.Collections.Generic;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Config;
using Caltavex.Utils;

namespace Caltavex.Common.Authentication
{
    public delegate void InternalIdChangedHandler(UpdateInternalIdContext context);
    public delegate void ClientUnregisteredHandler(AuthenticatorType type);
    public delegate void AuthenticationFailedHandler(string objectId);

    public enum UserAuthenticationType
    {
        Local,
        Domain,
        Pki
    }

    public enum AuthenticatorType
    {
        Machine,
        User
    }

    /// <summary>
    /// Registers, validates and unregisters machines and users, and raises events when an object's
    /// registration or internal id changes.
    /// </summary>
    public interface IAuthenticationManager
    {
        /// <summary>
        /// An event to notify when an object (machine or user) was unregistered
        /// </summary>
        event ClientUnregisteredHandler ClientUnregistered;
        
        /// <summary>
        /// An event to notify when an object's (machine or user) internal id was updated
        /// </summary>
        event InternalIdChangedHandler InternalIdChanged;

        event AuthenticationFailedHandler AuthenticationUserFailed;
        event AuthenticationFailedHandler AuthenticationMachineFailed;

        bool LocalUsersSupported
        {
            get;
            set;
        }

        bool IsPkiEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Registers a new user or machine by generates its token and return a key to encrypt communication with it
        /// </summary>
        bool RegisterMachine(string machineID, out string machineToken, out string symmetricKey);
        /// <summary>
        /// Users register with a password and get back a salt, where machines get back a token.
        /// </summary>
        bool RegisterUser(string userID, string password, out string salt, out string symmetricKey);

        /// <summary>
        /// Validates a machine or user request.
        /// </summary>
        bool ValidateRegistration(string objectID, string objectToken, AuthenticatorType authenticatorType);

        /// <summary>
        /// Update machine ID (deletes the machine with the old name and registers machine with the new name)
        /// </summary>
        bool UpdateMachineID(string oldMachineID, ref string machineToken, string newMachineID, out string symmetricKey);

        /// <summary>
        /// Unregisteres an object (machine/user) from the database
        /// </summary>
        bool Unregister(string objectID, string objectToken, AuthenticatorType authenticatorType);

        /// <summary>
        /// Unregisters object in block master mode in which there's no object token
        /// </summary>
        bool UnregisterBlocked(IList objectNameList, AuthenticatorType authenticatorType);
        /// <summary>
        /// Overload that selects objects by directory path keys instead of names.
        /// </summary>
        bool UnregisterBlocked(uint[] dnPks, AuthenticatorType authenticatorType);

        void Configure(IConfiguration dbConfig, IConfiguration xmlConfig);
    }


    /// <summary>
    /// Object which owns an internal id and needs to be notifies when the id changes
    /// </summary>
    public interface IInternalIdUpdatable
    {
		/// <summary>
		/// Save the passed internal id in the object.
		/// Returns true if the internal id was really updated, and false if not.
		/// </summary>
        bool UpdateInternalId(UpdateInternalIdContext context);
    }
}
