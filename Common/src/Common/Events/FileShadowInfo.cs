/*
 * Holds where a shadowed file is kept: its path and name, the repository it belongs to and its
 * size there; the properties read and write their fields with no checks.
 */
using System;

namespace Caltavex.Common.Events
{
	public class FileShadowInfo
	{
		private string _path;
		private string _name;
		private Guid _repositoryId;
		private long _sizeOnRepository;

		#region Properties

		public string Path
		{
			get { return _path; }
			set { _path = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public Guid RepositoryId
		{
			get { return _repositoryId; }
			set { _repositoryId = value; }
		}

		public long SizeOnRepository
		{
			get { return _sizeOnRepository; }
			set { _sizeOnRepository = value; }
		}

		#endregion

		#region Constructors

		public FileShadowInfo()
		{
		}

		#endregion
	}
}
