/*
 * All members except OpenEncryptedVolume return SimonErrors codes; OpenEncryptedVolume returns a
 * bool and gives its error code in an out long, and SuspendProtection and GetInfo also return
 * results through out parameters.
 */
using Caltavex.Common.InspectorEntities;

using Caltavex.Utils.Config;

namespace Caltavex {
    public interface ILegacyHelper {
        SimonErrors PerformOTA(string challenge, string response);
        SimonErrors VerifyAdminPassword(string password);
        SimonErrors ResetKeyboards(string password);
        bool OpenEncryptedVolume(string volumePath, string password, uint sessionId, uint threadId, out long errorCode);
        SimonErrors SendLogs();
        SimonErrors SuspendProtection(string password, bool admin, out long duration);
        SimonErrors ResumeProtection();
        SimonErrors GetInfo(out IConfiguration info);
    }
}
