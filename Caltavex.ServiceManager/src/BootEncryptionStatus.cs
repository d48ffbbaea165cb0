namespace Caltavex
{
    /// <summary>
    /// How the machine's disk encryption began, stored as its number under the data-repository key
    /// "prevEncryptionStatus": a machine encrypted before boot keeps its stored computer name.
    /// </summary>
    public enum BootEncryptionStatus
    {
        InitialPreBootEncryption = 1
    }
}
