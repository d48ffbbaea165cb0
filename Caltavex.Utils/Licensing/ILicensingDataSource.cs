namespace Caltavex.Utils.Licensing
{
    /// <summary>Where the gateway's licence details are kept; the gateway registers one in the DI container.</summary>
    public interface ILicensingDataSource
    {
    }
}
