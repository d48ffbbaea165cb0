/*
 * Reads policies and definition data from a chosen StorageType for a principal, optionally leaving
 * out policy bodies, and exposes two events for policy updates.
 */
using System;
using System.Collections.Generic;

using Caltavex.Utils.Config;

using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;

using Caltavex.Utils;

namespace Caltavex {
    public interface IReadOnlyPolicyRepository : IDisposable {
        IList<PolicyDefinition> GetDefsMetadata(StorageType fromStorage, string principal, params object[] defIds);
        IList<DefItem> GetDefItems(StorageType fromStorage, string principal, object defId, IList<object> itemIds);
        /// <summary>
        /// Reads dictionary items in chunks chosen by number and size; moreItems reports whether
        /// further chunks remain.
        /// </summary>
        IList<DefItem> GetAllDictionaryItems(object defId, uint chunkNumber, ulong chunkSize, out bool moreItems);
        /// <summary>
        /// Returns the ids of entries that match a value under the given compare mode.
        /// </summary>
        IList<object> CheckValueExistsInDictionary(object defId, string value, CompareModes compareMod);
        IList<DlpPolicy> GetPolicies(StorageType fromStorage, string principal, string securityFeature);
        IList<DlpPolicy> GetPolicies(StorageType fromStorage, string principal, string securityFeature, bool loadBody);

        event EventHandler<PolicyRequestHandler.PolicyUpdatedEventArgs> PolicyUpdated;
        event ActionHandler PostPolicyUpdated;
    }
}
