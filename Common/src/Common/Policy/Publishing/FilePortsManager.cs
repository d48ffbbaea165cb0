using System;
using System.Collections.Generic;

using Caltavex.Utils;
using Caltavex.Utils.Exceptions;

namespace Caltavex.Common.Policy.Publishing
{
	/// <summary>
	///  This is not a real policy publisher.
	///  It is only a work-around to help build ControlFileList.dat
	/// </summary>
	public class FilePortsManager
	{
		#region constructors

		/// <summary>
		/// Groups raw ports and whitelist entries under each generic file-storage port, kept
		/// separately for read and write access.
		/// </summary>
		public FilePortsManager()
		{
			genericPortToRawRead_ = new Dictionary<FileStoragePorts, List<RawPorts>>();
			genericPortToRawWrite_ = new Dictionary<FileStoragePorts, List<RawPorts>>();
			genericPortReadWhitelists_ = new Dictionary<FileStoragePorts, List<string>>();
			genericPortWriteWhitelists_ = new Dictionary<FileStoragePorts, List<string>>();
		}

		#endregion constructors

		#region internal methods

		public void AddPortToList(FileStoragePorts port, RawPorts rawPort, bool isRead)
		{
			Dictionary<FileStoragePorts, List<RawPorts>> list = null;

			if (isRead)
				list = genericPortToRawRead_;
			else
				list = genericPortToRawWrite_;

			// Allow takes precedence over FTC: if the raw port is already allowed, the FTC entry
			// is dropped so the result does not depend on the order policies are added.
			if (port == FileStoragePorts.FTC && list.ContainsKey(FileStoragePorts.Allow) && list[FileStoragePorts.Allow].Contains(rawPort))
				// We give total preference to port allow, no need to override the
				// third parties port to be alowed once more (you would see that
				// if the policy was added first, the port allow policy will override it from the use policy).
				return;

			// Removes only this raw port from FTC; other raw ports grouped under FTC are kept.
			if (port == FileStoragePorts.Allow && list.ContainsKey(FileStoragePorts.FTC) && list[FileStoragePorts.FTC].Contains(rawPort))
			{
				//If someone already added the port as third party only, the port
				// allow overrides it.
				list[FileStoragePorts.FTC].RemoveAll(p => p.Equals(rawPort));
				if (list[FileStoragePorts.FTC].Count == 0)
					list.Remove(FileStoragePorts.FTC);
			}

			if (!list.ContainsKey(port))
				list.Add(port, new List<RawPorts>());

			// Duplicates are not filtered; adding the same raw port twice lists it twice.
			list[port].Add(rawPort);
		}

		public void AddPortWhitelistToList(FileStoragePorts port, string portWhitelist, bool isRead)
		{
			Dictionary<FileStoragePorts, List<string>> list = null;

			if (isRead)
				list = genericPortReadWhitelists_;
			else
				list = genericPortWriteWhitelists_;

			// Same precedence as for raw ports, matched by exact whitelist string.
			if (port == FileStoragePorts.FTC && list.ContainsKey(FileStoragePorts.Allow) && list[FileStoragePorts.Allow].Contains(portWhitelist))
				// We give total preference to port allow, no need to override the
				// third parties port to be alowed once more (you would see that
				// if the policy was added first, the port allow policy will override it from the use policy).
				return;

			// Removes only this whitelist entry from FTC for this access direction.
			if (port == FileStoragePorts.Allow && list.ContainsKey(FileStoragePorts.FTC) && list[FileStoragePorts.FTC].Contains(portWhitelist))
			{
				//If someone already added the port as third party only, the port
				// allow overrides it.
				list[FileStoragePorts.FTC].RemoveAll(w => w == portWhitelist);
				if (list[FileStoragePorts.FTC].Count == 0)
					list.Remove(FileStoragePorts.FTC);
			}

			if (!list.ContainsKey(port))
				list.Add(port, new List<string>());

			list[port].Add(portWhitelist);
		}

		public List<RawPorts> GetRawPortsForGenericPort(FileStoragePorts port, bool isRead)
		{
			Dictionary<FileStoragePorts, List<RawPorts>> list = null;

			if (isRead)
				list = genericPortToRawRead_;
			else
				list = genericPortToRawWrite_;

			// Returns the stored list itself, so changes by the caller alter this manager; the
			// empty list for an unknown port is a new, unattached list.
			if (!list.ContainsKey(port))
				// just return empty list instead
				return new List<RawPorts>();
			else
				return list[port];
		}

		public List<string> GetPortWhitelistsForGenericPort(FileStoragePorts port, bool isRead)
		{
			Dictionary<FileStoragePorts, List<string>> list = null;

			if (isRead)
				list = genericPortReadWhitelists_;
			else
				list = genericPortWriteWhitelists_;

			// Same as above: a stored list is shared with the caller.
			if (!list.ContainsKey(port))
				// just return empty list instead
				return new List<string>();
			else
				return list[port];
		}

		#endregion internal methods

		#region members

		private Dictionary<FileStoragePorts, List<RawPorts>> genericPortToRawRead_;
		private Dictionary<FileStoragePorts, List<RawPorts>> genericPortToRawWrite_;
		private Dictionary<FileStoragePorts, List<string>> genericPortReadWhitelists_;
		private Dictionary<FileStoragePorts, List<string>> genericPortWriteWhitelists_;

		#endregion members
	}
}
