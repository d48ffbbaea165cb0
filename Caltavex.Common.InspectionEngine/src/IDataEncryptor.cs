using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
    /// <summary>
    /// Interface for data encryption
    /// </summary>
    public interface IDataEncryptor
    {
        /// <summary>
        /// Encrypt the file by replacing the supplied container with encrypted one
        /// </summary>
        /// <param name="incidentInfo">Incident info class, containing all relevant information regarding the incident that took place</param>
        /// <param name="context">The context of the resource</param>
        /// <returns>The return code for the encryption procedure</returns>
        FileEncryptorErrorCodes Encrypt(AgentIncidentInfo incidentInfo, Context context);

        /// <summary>
        /// Checks whether an encryptor can encrypt a given incident
        /// </summary>
        /// <param name="incidentInfo">Incident info containing all relevant information to be used to make the decision</param>
        /// <param name="context">The context of the resource</param>
        /// <returns>True if can encrypt, false otherwise</returns>
        bool CanEncrypt(AgentIncidentInfo incidentInfo, Context context);
    }
}
