/*
 * Serializable struct of encryption and compression settings for a stored data range.
 */
using System;
using Caltavex.Utils;

namespace Caltavex.Common.InspectorEntities
{
    [Serializable]
    public struct EncryptionData
    {
        public int Version;
        public string Guid;
        public int CryptoAlgorithm;
        public CompressionUtils.CompressionType CompressionAlgorithm;
        public long DataStart;
        public long DataSize;
        public byte[] Key;
        public byte[] IV;
    }
}
