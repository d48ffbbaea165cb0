/*
 * Parent control designer that blocks design-time drag-and-drop onto its control while the
 * control's CanDrag is false.
 */
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Controls.Basic
{
	public class SingleObjectContainerDesigner : ParentControlDesigner
	{
		protected override void OnDragEnter(DragEventArgs de) 
		{
			ISingleObjectContainer control = this.Control as ISingleObjectContainer;
			
			if (!control.CanDrag)
			{
				// An effect of None rejects the drop before the base handling runs.
				de.Effect = DragDropEffects.None;    
				return;
			}
			base.OnDragEnter(de);
		}

	}
}
