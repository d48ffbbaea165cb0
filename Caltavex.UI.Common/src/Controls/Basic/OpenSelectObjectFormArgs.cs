/*
 * Bundles two display flags, an object-type filter and two optional callbacks that are all fixed
 * by the constructor. AvailableFilters is the one exception: the constructor leaves it alone and
 * only its setter changes it. Either handler may be null, and the IsXxxDefined properties report
 * whether one was given.
 */
using Caltavex.Common.Domain;

namespace Caltavex.UI.Common.Controls.Basic
{
	public class OpenSelectObjectFormArgs
	{
		private bool _showApply;
		private bool _showCheckBoxes;
		
		private ApplyClickedDelegate _applyClickedHandler;
		private Caltavex.Common.Domain.DirectoryObject.ObjectType _filter;
		private SelectObjectFormClosedDelegate _okClickedHandler;
		
		/// <summary>
		/// The constructor does not set this, so it holds the enum's zero value until the setter
		/// assigns it.
		/// </summary>
		private Caltavex.Common.Domain.DirectoryObject.ObjectType _availableFilters;

		public OpenSelectObjectFormArgs(
			bool showApply,
			bool showCheckBoxes,			
			Caltavex.Common.Domain.DirectoryObject.ObjectType filter,
			SelectObjectFormClosedDelegate okClickedHandler,
			ApplyClickedDelegate applyClickedHandler)
		{
			_filter = filter;
			_showApply = showApply;
			_showCheckBoxes = showCheckBoxes;
			
			_okClickedHandler = okClickedHandler;
			_applyClickedHandler = applyClickedHandler;
		}

		public bool ShowApply
		{
			get
			{
				return _showApply;
			}
		}

		public bool ShowCheckBoxes
		{
			get
			{
				return _showCheckBoxes;
			}
		}

		public Caltavex.Common.Domain.DirectoryObject.ObjectType Filter
		{
			get
			{
				return _filter;
			}
		}

		public SelectObjectFormClosedDelegate OkClickedHandler
		{
			get
			{
				return _okClickedHandler;
			}
		}

		/// <summary>
		/// True only when a non-null OK handler was passed in, so callers can test this rather than
		/// comparing OkClickedHandler with null.
		/// </summary>
		public bool IsOkClickedHandlerDefined
		{
			get
			{
				return (null != _okClickedHandler);
			}
		}

		public ApplyClickedDelegate ApplyClickedHandler
		{
			get
			{
				return _applyClickedHandler;
			}
		}

		public bool IsApplyClickedHandlerDefined
		{
			get
			{
				return (null != _applyClickedHandler);
			}
		}

		public Caltavex.Common.Domain.DirectoryObject.ObjectType AvailableFilters
		{
			get
			{
				return _availableFilters;
			}
			
			set
			{
				_availableFilters = value;
			}
		}
				
	}  // class OpenSelectObjectFormArgs
}  // namespace Caltavex.UI.Common.Controls.Basic
