namespace Caltavex.Common.Policy.Publishing
{
	/// <summary>
	/// File type control ports of the agent policy: a read and a write port per built-in storage
	/// port or custom storage group.
	/// </summary>
	public static class FileControlConsts
	{
		public enum GroupId
		{
			BUILTIN = 0,
			CUSTOM = 1
		}

		/// <summary>A port's portType: a file type control port, or any other port (0).</summary>
		public enum PortTypes
		{
			FILE_CONTROL_PORT = 1
		}
	}
}
