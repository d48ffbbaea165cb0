
/*
 * Init takes a URL-handling callback and feature names; the manager also records the current user.
 */
namespace Caltavex {
    public interface IPublishedPolicyManager {
        void BeginUpdatePolicy(bool purgeStoredData);
        void Init(HandleDefinitionsDispatcherUrls handleDefinitionsDispatcherURLs, string[] features);
        void SetCurrentUser(string currentUserName, string currentUserSid);
        void Stop();
    }
}
