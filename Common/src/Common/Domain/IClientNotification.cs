/*
 * Contract for sending one ClientNotifications message to a host list. Distribution is begun, then
 * completed or aborted. While it runs, progress, the host list and an in-progress flag can be
 * queried.
 */
using System.Collections;
using System.Collections.Generic;
using Caltavex.Utils.Tasks;

namespace Caltavex.Common.Domain
{
    public interface IClientNotification
    {
        void BeginNotificationDistribution(ClientNotifications message, IList hosts);
        void CompleteNotificationDistribution();
        void AbortNotificationDistribution();
        IList GetHostDistributionList();
        IProgressSampler GetProgress();
        bool IsDistributingNotification();
    }
}
