using System;


namespace Caltavex.UI.Common.Messaging
{
    /// <summary>
    /// Represent a window handle
    /// </summary>
    public class WindowHandle : System.Windows.Forms.IWin32Window
    {
        #region Fields

        /// <summary>
        /// Kept as a 32-bit int, so a handle value wider than 32 bits cannot be held here.
        /// </summary>
        private readonly int handle_;

        #endregion

        /// <summary>
        /// Initialize new instance of <see cref="WindowHandle"/>.
        /// </summary>
        /// <param name="handle">
        /// The handle.
        /// </param>
        public WindowHandle(int handle)
        {
            handle_ = handle;
        }

        /// <summary>
        /// Gets Handle on which the dialog will be shown.
        /// </summary>
        public IntPtr Handle
        {
            get { return new IntPtr(handle_); }
        }
        
        /// <summary>
        /// Two instances are equal when they wrap the same handle value; subclasses never equal the
        /// base type because the runtime types must match.
        /// </summary>
        public override Boolean Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if(GetType() != obj.GetType())
                return false;

            var wh = (WindowHandle) obj;
            return handle_ == wh.handle_;
        }

        public override int GetHashCode()
        {
            return handle_.GetHashCode();
        }
    }
}
