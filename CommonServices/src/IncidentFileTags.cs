
/*
 * Integer tag ids from zero to two for incident file fields.
 */
namespace Caltavex {
    public static class IncidentFileTags {
        public const int TAG_TAG = 0;
        public const int TAG_INFO = 1;
        public const int TAG_SESSION_UID = 2;
    }

}
