
/*
 * Key slot numbers passed to ISecurityLayer methods; the real slots run from zero to six, and Test
 * is set apart at 100.
 */
using Caltavex.Common.InspectorEntities;

namespace Caltavex {

    public enum EncryptionKeyIndexes {
        ProtectorPolicySignatureKey = 0,
        ProtectorPolicyEncryptionKey = 1,
        EventsPublicKey = 2,
        PolicyServerSymmetricKey = 3,
        FileRepositoryMetadataSymmetricKey = 4,
        DBInfoSymmetricKey = 5,
        ProtectorPolicySignatureVerificationKey = 6,
        Test = 100
    }
}
