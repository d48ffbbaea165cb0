using System;
using System.Drawing;
using System.Windows.Forms;

using Syncfusion.Windows.Forms.Tools;

namespace Caltavex.UI.Common.Controls.Layout
{
    /// <summary>
    /// This class provides utility functions for working with controls.
    /// </summary>
    public class LayoutUtils
    {
        // --------------------------------------------------------------------
        #region Consts

        private const int MAX_ITERATIONS = 5;

        #endregion
        #region Methods

        /// <summary>
        /// The returned size includes the manager's margins. A preferred size of 200x100 with
        /// horizontal margins of 5 and 5 and vertical margins of 3 and 2 gives 210x105.
        /// </summary>
        public static Size GetPreferredLayoutSize(LayoutManager mgr)
        {
            return _GetSizeWithMargins(mgr.PreferredLayoutSize(), mgr.HorzFarMargin,
                mgr.HorzNearMargin, mgr.TopMargin, mgr.BottomMargin);
        }

        public static Size GetMinimumLayoutSize(LayoutManager mgr)
        {
            return _GetSizeWithMargins(mgr.MinimumLayoutSize(), mgr.HorzFarMargin,
                mgr.HorzNearMargin, mgr.TopMargin, mgr.BottomMargin);
        }

        private static Size _GetSizeWithMargins(Size s, int rightMargin,
            int leftMargin, int topMargin, int bottomMargin)
        {
            int width = s.Width + rightMargin + leftMargin;
            int height = s.Height + topMargin + bottomMargin;

            return new Size(width, height);
        }

        public static void SetContainerLayoutInfo(GridBagLayout gbLayout, bool setContainerSize, Size minSize)
        {
            _SetContainerLayoutInfo(gbLayout, setContainerSize, minSize);
        }
        public static void SetContainerLayoutInfo(GridBagLayout gbLayout, bool setContainerSize)
        {
            _SetContainerLayoutInfo(gbLayout, setContainerSize, Size.Empty);
        }

        /// <summary>
        /// Sets the container's size and the ILayoutInformation associated with it.
        /// </summary>
        /// <param name="gbLayout"></param>
        /// <param name="setContainerSize"></param>
        private static void _SetContainerLayoutInfo(GridBagLayout gbLayout, bool setContainerSize, Size minSize)
        {
            // A layout bound to a container is required. Containers that do not implement
            // ILayoutInformation are left untouched.
            if (gbLayout == null)
            {
                throw new ArgumentNullException();
            }
            Control container = gbLayout.ContainerControl;
            if (container == null)
            {
                throw new InvalidOperationException();
            }

            // hack for a bug in the layout manager -
            // preferred size is not returned before layout.
            if (container is ILayoutInformation)
            {
                ILayoutInformation li = (ILayoutInformation)gbLayout.ContainerControl;

                // call layout to set child control positions
                gbLayout.LayoutContainer();

                // set LayoutInformation on container
                li.PreferredSize = new Size(Math.Max(minSize.Width, gbLayout.PreferredLayoutSize().Width), Math.Max(minSize.Height, gbLayout.PreferredLayoutSize().Height));
                // Both sizes are floored component-wise by minSize. Size.Empty floors at 0x0, so
                // the overload without minSize uses the layout sizes alone.
                li.MinimumSize = new Size(Math.Max(minSize.Width, gbLayout.MinimumLayoutSize().Width), Math.Max(minSize.Height, gbLayout.MinimumLayoutSize().Height));

                // set container's size
                if (setContainerSize)
                {
                    // The container gets the raw preferred size, which is not floored by minSize.
                    container.Size = gbLayout.PreferredLayoutSize();

                    // if autolayout is not set, then layout the container
                    if (!gbLayout.AutoLayout)
                    {
                        // set positions for child controls with new size
                        gbLayout.LayoutContainer();
                    }
                }
            }
        }
        #endregion
        #region Resize Fitting Utils

        /// <summary>
        /// Adjusts the sizes. Returns false if max iterations number was reached.
        ///What it does is it resizes the control"driends" according to their prefered sizes.
        ///When control1 changes coz of control2 we again want to change control2 according to control1 
        ///and do it more than once untill a fitting resize is done.
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="controls"></param>
        /// <returns></returns>
        public static bool AdjustSizes(LayoutManager manager, IAdjustable[] controls)
        {
            //Initialize Sizes.
            int i;
            // Runs at most MAX_ITERATIONS (5) layout passes and returns false if some control was
            // still changing after the last one. An empty array settles after one pass and returns
            // true.
            int iteration = 0;
            bool bResizeCompleted = false;
            Size[] prevPrefferedSize = _CreateSizesArray(controls, true);
            Size[] prefferedSize = _CreateSizesArray(controls, false);

            while (iteration < MAX_ITERATIONS && !bResizeCompleted)
            {
                //Invoke layout to resize according to difference size.
                _InvokeLayout(manager);
                bResizeCompleted = true;
                
                for (i = 0; i < controls.Length; i++)
                {
                    Size currentSize = controls[i].Size;
                    // A control counts as settled when its size equals its last preferred size or
                    // the size seen on the previous pass. Otherwise both are refreshed and another
                    // pass follows. For example, with size 100x20 and preferred 120x20, a pass
                    // that leaves it at 110x20 is recorded and its preferred size is read again.
                    if (!currentSize.Equals(prefferedSize[i]) && !currentSize.Equals(prevPrefferedSize[i]))
                    {
                        bResizeCompleted = false; // Try one more time to see we're ok.
                        prevPrefferedSize[i] = currentSize;
                        prefferedSize[i] = controls[i].PreferredSize;
                    }
                }

                ++iteration;
            }

            // When exists loop it means we have done our resizes.
            return bResizeCompleted;
        }

        private static void _InvokeLayout(LayoutManager manager)
        {
            Control container = manager.ContainerControl;
            // Layout runs on the container's UI thread. Invoke blocks the caller until it has
            // finished.
            if (container.InvokeRequired)
            {
                container.Invoke(new MethodInvoker(manager.LayoutContainer));
                return;
            }
            manager.LayoutContainer();
        }     
        
        /// <summary>
        /// Creates s sizes array for initialized control or for preffered sizes.
        /// </summary>
        /// <param name="controls"></param>
        /// <param name="isInitial"></param>
        /// <returns></returns>
        private static Size[] _CreateSizesArray(IAdjustable[] controls, bool isInitial)
        {
            // When isInitial is true the array holds the current sizes; when it is false it holds
            // the preferred sizes.
            Size[] prefferedSizes = new Size[controls.Length];

            if (isInitial)
            {   // We are during 1st iteration.
                for (int i = 0; i < controls.Length; i++)
                {
                    prefferedSizes[i] = controls[i].Size;
                }
            }
            else
            {   
                // We are during 2nd iteration.
                for (int i = 0; i < controls.Length; i++)
                {
                    prefferedSizes[i] = controls[i].PreferredSize;
                }
            }

            return prefferedSizes;
        }

        #endregion
    }
}
