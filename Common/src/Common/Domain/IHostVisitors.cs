/*
 * Visitor-style host contract. An IHost accepts an IHostVisitor through Visit and reports success
 * as a bool. The visitor exposes a Windows-host callback and an Error text. IHostVisitorCreator
 * builds one visitor per ClientNotifications message.
 */
using System;

namespace Caltavex.Common.Domain
{
    public interface IHost
    {
        bool Visit(IHostVisitor visitor);
        string HostName { get; }
        string AccessibleName { get; }
        AgentTypes Type { get; }
    }

    public interface IHostVisitor
    {
        bool VisitWinHost(WinHost windowsHost);
        string Error { get; }
    }

    public interface IHostVisitorCreator
    {
        IHostVisitor Create(ClientNotifications message);
    }
}
