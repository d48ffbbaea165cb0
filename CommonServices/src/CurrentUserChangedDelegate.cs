
/*
 * Callback signature that passes a user name together with its SID string.
 */
namespace Caltavex {
    public delegate void CurrentUserChangedDelegate(string currentUser, string currentUserSID);
}
