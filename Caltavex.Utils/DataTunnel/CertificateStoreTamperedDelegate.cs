namespace Caltavex.Utils.DataTunnel
{
    /// <summary>Told that a certificate was added to (or removed from) the store the tunnel trusts.</summary>
    public delegate void CertificateStoreTamperedDelegate(bool certificateAdded);
}
