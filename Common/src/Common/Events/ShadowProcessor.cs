namespace Caltavex.Common.Events
{
    /// <summary>
    /// The shadow copies of an event's files: the tags a shadow's repository file carries.
    /// </summary>
    public static class ShadowProcessor
    {
        public enum Tags : uint
        {
            /// <summary>The event session the shadow belongs to.</summary>
            SessionId = 0,
            /// <summary>The id of the raw item the shadow copies.</summary>
            RawBytesId = 1,
            /// <summary>The transmission that carries the shadow; empty while it waits.</summary>
            TransmissionId = 2
        }
    }
}
