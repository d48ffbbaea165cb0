/*
 * Windows host that reports the Windows agent type and routes visitors to their Windows-specific
 * method.
 */
using System;
namespace Caltavex.Common.Domain
{
	[Serializable]
	public class WinHost : Host
	{
		public WinHost(IHost host) : base(host)
		{}

		public WinHost(string hostName, string accessibleName) : base (NormalizeHostName(hostName), accessibleName)
		{
		}

		public override bool Visit(IHostVisitor visitor)
		{
			return visitor.VisitWinHost(this);
		}

		public override AgentTypes Type
		{
			get{return AgentTypes.Windows;}
		}

		/// <summary>
		/// Trims, then lower-cases, so " Srv1 " becomes "srv1"; the name-based constructor applies
		/// this before storing the name.
		/// </summary>
		public static string NormalizeHostName(string hostName)
		{
			return hostName.Trim().ToLower();
		}
	}
}
