/*
 * Defines the XML tag and attribute names used for secrets, and an immutable secret record that is
 * either global or bound to an entity. Instances come only from the two static factory methods.
 * The private property setters check the id and the data while the record is constructed.
 */
using System;
using Caltavex.Utils;

namespace Caltavex.Common.Secrets
{
    /// <summary>
    /// Container for Secrets and related helper classes
    /// </summary>
    public abstract class Xml
    {
        #region Constants

        /// <summary>
        /// The root element name, its version attribute, and the per-secret element with its data
        /// attribute.
        /// </summary>
        public const string ROOT_TAG = "secrets";
        public const string VERSION_ATTR = "version";
        public const string SECRET_TAG = "secret";
        public const string DATA_ATTR = "data";

        #endregion
    }

    public class Secret
    {
        private string _secretId;
        private string _secretData;
        private Nullable<int> _entityId;
        private BoundEntityType _boundEntityType;

        /// <summary>
        /// All values pass through the private setters, so an invalid id or invalid data makes
        /// construction fail.
        /// </summary>
        private Secret(string secretId, string secretData, Nullable<int> entityId,
            BoundEntityType entityType)
        {
            SecretId = secretId;
            SecretData = secretData;
            EntityId = entityId;
            EntityType = entityType;
        }

        /// <summary>
        /// Decided by EntityType alone, so a secret made by EntityBoundSecret with
        /// BoundEntityType.Global also counts as global.
        /// </summary>
        public static bool IsGlobalSecret(Secret secret)
        {
            return (BoundEntityType.Global == secret.EntityType);
        }

        public static Secret GlobalSecret(string secretId, string secretData)
        {
            // A global secret carries no entity id.
            return new Secret(secretId, secretData, null, BoundEntityType.Global);
        }

        public static Secret EntityBoundSecret(string secretId, string secretData,
            Nullable<int> entityId, BoundEntityType entityType)
        {
            return new Secret(secretId, secretData, entityId, entityType);
        }

        #region Properties

        public string SecretId
        {
            get { return _secretId; }
            private set
            {
                // The id must be neither null nor empty.
                ArgumentGuard.NotNullOrEmpty(value);
                _secretId = value;
            }
        }

        public string SecretData
        {
            get { return _secretData; }
            private set
            {
                // The data may be empty but not null.
                ArgumentGuard.NotNull(value);
                _secretData = value;
            }
        }

        public Nullable<int> EntityId
        {
            get { return _entityId; }
            private set { _entityId = value; }
        }

        public BoundEntityType EntityType
        {
            get { return _boundEntityType; }
            private set { _boundEntityType = value; }
        }

        #endregion
    }
}
