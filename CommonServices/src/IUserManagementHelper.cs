
namespace Caltavex {

    /// <summary>
    /// Tracks the current user and raises CurrentUserChanged between Start and Stop.
    /// </summary>
    public interface IUserManagementHelper {
        event CurrentUserChangedDelegate CurrentUserChanged;

        void Start();
        void Stop();

        /// <summary>
        /// the credentials of the current user.
        /// </summary>
        UserCredentials Credentials { get; }
    }
}
