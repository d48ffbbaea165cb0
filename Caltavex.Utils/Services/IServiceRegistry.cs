namespace Caltavex.Utils.Services
{
    /// <summary>Hands out the services registered with it, by type.</summary>
    public interface IServiceRegistry
    {
        T GetService<T>();

        /// <summary>The service registered under that name.</summary>
        T GetService<T>(string name);
    }
}
