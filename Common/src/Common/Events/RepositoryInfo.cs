/*
 * Holds a snapshot of one repository's state: its id, size, depth, whether it is reachable and
 * when it was last updated.
 */
using System;

namespace Caltavex.Common.Events
{
	public class RepositoryInfo
	{
		private Guid _repositoryId;
		private long _size;
		private int _depth;
		private bool _isReachable;
		private DateTime _lastUpdated;

		#region Constructors

		/// <summary>
		/// Leaves every field at its default: an empty Guid, zero size and depth, unreachable, and
		/// DateTime.MinValue.
		/// </summary>
		public RepositoryInfo()
		{
		}

		public RepositoryInfo(Guid repositoryId)
		{
			_repositoryId = repositoryId;
		}

		/// <summary>
		/// Copies all five values from another instance; a null source throws
		/// ArgumentNullException.
		/// </summary>
		public RepositoryInfo(RepositoryInfo info)
		{
			if (info == null)
			{
				throw new ArgumentNullException("info");
			}

			_repositoryId = info.RepositoryId;
			_size = info.Size;
			_depth = info.Depth;
			_isReachable = info.IsReachable;
			_lastUpdated = info.LastUpdated;
		}
		#endregion

		#region Properties

		public Guid RepositoryId
		{
			get { return _repositoryId; }
			set { _repositoryId = value; }
		}

		public long Size
		{
			get { return _size; }
			set { _size = value; }
		}

		public int Depth
		{
			get { return _depth; }
			set { _depth = value; }
		}

		public bool IsReachable
		{
			get { return _isReachable; }
			set { _isReachable = value; }
		}

		public DateTime LastUpdated
		{
			get { return _lastUpdated; }
			set { _lastUpdated = value; }
		}
		#endregion
	}
}
