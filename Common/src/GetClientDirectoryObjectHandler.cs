/*
 * Declares a callback type that returns the directory object for a given host name.
 */
using Caltavex.Common;
using Caltavex.Common.Domain;

namespace Caltavex
{	
	public delegate DirectoryObject GetClientDirectoryObjectHandler(string hostName);
}
