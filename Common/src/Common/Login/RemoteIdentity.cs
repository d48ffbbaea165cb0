using System;
using System.Security.Principal;

namespace Caltavex.Common.Login {
    /// <summary>Represents a windows account for use on a remote clien.</summary>
    [Serializable]
    public class RemoteIdentity : IIdentity {
        /// <summary>The represented identity.</summary>
        private IIdentity _identity;
        /// <summary>The remote host</summary>
        private string _host;
        /// <summary>The culture.</summary>
        private string _cultureName;

        /// <summary>Initializes a new instance.</summary>
        /// <param name="identity">The user of any kind.</param>
        /// <param name="host">The remote host.</param>
        /// <param name="cultureName">The culture under which the user will work.</param>
        public RemoteIdentity(IIdentity identity, string host, string cultureName) {
            // All three arguments must be non-null; empty strings are accepted.
            if (identity == null) {
                throw new ArgumentNullException("identity");
            }
            if (host == null) {
                throw new ArgumentNullException("host");
            }
            if (cultureName == null) {
                throw new ArgumentNullException("cultureName");
            }

            // Being Serializable, this type serializes only if the wrapped identity is
            // serializable as well.
            _identity = identity;
            _host = host;
            _cultureName = cultureName;
        }

        #region IIdentity Members

        /// <summary>Gets a value indicating whether <see cref="IsAuthenticated"/>  is authenticated.</summary>
        /// <value><see langword="true"/> if authenticated; otherwise, <see langword="false"/>.</value>
        public bool IsAuthenticated {
            get {
                // The three IIdentity members delegate to the wrapped identity and reflect its
                // state at the moment of the call.
                return _identity.IsAuthenticated;
            }
        }

        /// <summary>
        /// Gets the name of the current user.
        /// </summary>
        /// <returns>The name of the user on whose behalf the code is running.</returns>
        public string Name {
            get {
                return _identity.Name;
            }
        }

        /// <summary>
        /// Gets the type of authentication used.
        /// </summary>
        /// <returns>The type of authentication used to identify the user.</returns>
        public string AuthenticationType {
            get {
                return _identity.AuthenticationType;
            }
        }

        #endregion

        #region generated

        /// <summary>Gets the remote host.</summary>
        /// <value>The host.</value>
        public string Host {
            get {
                return _host;
            }
        }


        /// <summary>Gets the name of the culture.</summary>
        /// <value>The name of the culture.</value>
        public string CultureName {
            get {
                return _cultureName;
            }
        }

        #endregion
    }
}
