
/*
 * Mutable value type that pairs a user name with its SID string.
 */
namespace Caltavex {

	public struct UserCredentials {
        public string UserName;
        public string UserNameSID;
	}
}
