namespace Caltavex.Utils.Crypto
{
    /// <summary>
    /// The fixed start of a shadow file's security header: an ASCII watermark, then one version byte.
    /// Version 2 added the data id and version 3 the compression field that follows the key data.
    /// </summary>
    public static class EncryptedFileShadowHeader
    {
        public const string FILE_SHADOW_SECURITY_LAYER_WATERMARK = "CVXSHDW";
        public const int FILE_SHADOW_SECURITY_LAYER_VERSION = 3;
    }
}
