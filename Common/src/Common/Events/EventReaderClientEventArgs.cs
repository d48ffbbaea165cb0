using System;

namespace Caltavex.Common.Events {
	/// <summary>
	/// Summary description for EventServerEventArgs.
	/// </summary>
	public class EventReaderClientEventArgs : EventArgs {

        /// <summary>
        /// Defaults to -1, which asks for the last page.
        /// </summary>
        public EventReaderClientEventArgs() : this(-1) {
        }        

		/// <summary>
		/// Page indexes are one based; -1 stands for the last page.
		/// </summary>
		public EventReaderClientEventArgs(int pageIndex) {
			this.PageIndex = pageIndex;
		}
        /// <summary>
        /// The index (one based) of a page that the client requests. -1 means the client requests for the last page
        /// </summary>
		public int PageIndex {
		    set;
		    get;
		}
	}
}
