/*
 * Exposes one event of the UserProfileListener profile delegate type.
 */
namespace Caltavex {
    public interface IUserProfileListener {
        event UserProfileListener.OnUserProfileDelegate UserProfileReady;
    }
}
