using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// Panel that scrolls its child controls using its own scroll bars
	/// </summary>
	public class ScrollablePanel : System.Windows.Forms.UserControl
	{
		#region members
		private System.Windows.Forms.Panel panel_;
		private System.Windows.Forms.HScrollBar hScrollBar_;
		private System.Windows.Forms.VScrollBar vScrollBar_;
		private System.ComponentModel.Container components;

		public bool VScrollEnabled = true;
		public bool HScrollEnabled = true;
		private bool vScrollVisible_;
		private bool hScrollVisible_;

		internal struct LongPoint
		{
			/// <summary>
			/// X Coordinates
			/// </summary>
			public int X;
			/// <summary>
			/// Y Coordinates
			/// </summary>
			public int Y;
			/// <summary>
			/// Default constructor
			/// </summary>
			/// <param name="x"></param>
			/// <param name="y"></param>
			public LongPoint(int x,int y)
			{
				X = x;
				Y = y;
			}
		}
		/// <summary>
		/// Hash table to save the original positions of the controls 
		/// when assigned to this panel 
		/// </summary>
		private Hashtable locations_ = new Hashtable();
		/// <summary>
		/// Holds the logical width of this panel
		/// Logical width is the width according to the locations of the controls
		/// Where the topmost left controls' top left corner is 0,0
		/// </summary>
		private int logicalWidth_;
		/// <summary>
		/// Logical height same as logical width
		/// </summary>
		private int logicalHeight_;
		/// <summary>
		/// Since I listen to changes in the size of the control
		/// When I resize the control I want to save the original size
		/// To properly adjust the scrollbars in the end of the resize event handler
		/// </summary>
		private Size oldsize_;

		#endregion

		#region constructors
		/// <summary>
		/// Default constructor
		/// </summary>
		public ScrollablePanel()
		{
			InitializeComponent();
			
			panel_.MouseWheel += new System.Windows.Forms.MouseEventHandler(panel_MouseWheel_);
		}
		#endregion

		#region Clean up
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support
		/// </summary>
		private void InitializeComponent()
		{
			this.panel_ = new System.Windows.Forms.Panel();
			this.hScrollBar_ = new System.Windows.Forms.HScrollBar();
			this.vScrollBar_ = new System.Windows.Forms.VScrollBar();
			this.SuspendLayout();
			// 
			// _panel
			// 
			this.panel_.Location = new System.Drawing.Point(0, 0);
			this.panel_.Name = "_panel";
			this.panel_.TabIndex = 0;
			// 
			// _hScrollBar
			// 
			this.hScrollBar_.Location = new System.Drawing.Point(0, 112);
			this.hScrollBar_.Name = "_hScrollBar";
			this.hScrollBar_.Size = new System.Drawing.Size(200, 16);
			this.hScrollBar_.TabIndex = 1;
			this.hScrollBar_.ValueChanged += new System.EventHandler(this.ScrollValuesChanged_);
			// 
			// _vScrollBar
			// 
			this.vScrollBar_.Location = new System.Drawing.Point(216, 0);
			this.vScrollBar_.Name = "_vScrollBar";
			this.vScrollBar_.Size = new System.Drawing.Size(16, 104);
			this.vScrollBar_.TabIndex = 2;
			this.vScrollBar_.ValueChanged += new System.EventHandler(this.ScrollValuesChanged_);
			
			// 
			// NoAutoScrollPanel
			// 
			this.Controls.Add(this.vScrollBar_);
			this.Controls.Add(this.hScrollBar_);
			this.Controls.Add(this.panel_);
			this.Name = "NoAutoScrollPanel";
			this.Size = new System.Drawing.Size(248, 144);
			this.Resize += new System.EventHandler(this.NoAutoScrollPanel_Resize_);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// oldsize_ starts empty, so the first resize counts the whole size as growth. When the
		/// control grows, the scroll value is pulled back by the same amount so content fills the
		/// new space, never going below zero. Shrinking leaves the value unchanged.
		/// </summary>
		private void NoAutoScrollPanel_Resize_(object sender, System.EventArgs e)
		{
			int dh = this.Height - oldsize_.Height;
			int dw = this.Width - oldsize_.Width;

			if(vScrollVisible_ && dh>0)
			{
				vScrollBar_.Value = Math.Max(0,vScrollBar_.Value - dh);
			} 
			if(hScrollVisible_ && dw>0 && dw > 0)
			{
				hScrollBar_.Value = Math.Max(0,hScrollBar_.Value - dw);
			}
			oldsize_ = this.Size;
		}

		/// <summary>
		/// Recalculates the logical size and the scroll bar values
		/// </summary>
		/// <param name="levent"></param>
		protected override void OnLayout(LayoutEventArgs levent)
		{
			// Child layout is suspended while the logical size and scroll bars are recalculated,
			// so the panel and the bars are resized in one pass.
			panel_.SuspendLayout();
			base.OnLayout(levent);
			CalculateLogicals_();
			CalculateScrollBars_();
			panel_.ResumeLayout();
		}

		/// <summary>
		/// Redeploy the controls since their locations are now 
		/// Changed by scrollbars
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ScrollValuesChanged_(object sender, System.EventArgs e)
		{
			// Every child must have an entry in locations_, set by AddControl; a child added to
			// panel_ any other way makes the unboxing here fail. Screen position is the stored
			// logical position minus the scroll offset, for example logical Y 300 with scroll
			// value 120 is drawn at 180.
			foreach(Control child in panel_.Controls)
			{
				LongPoint pt = (LongPoint)locations_[child];
				child.Location = new Point(pt.X-hScrollBar_.Value,pt.Y-vScrollBar_.Value);
			}
		}

		/// <summary>
		/// Allows inheritors to add controls directly
		/// </summary>
		/// <param name="control"></param>
		public void AddControl(Control control)
		{
			AddControl(control,control.Left,control.Top);
		}

		/// <summary>
		/// Allows inheritors to add controls directly
		/// </summary>
		/// <param name="control"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public void AddControl(Control control,int x , int y)
		{
			// The logical position is stored before the control is placed, so later scrolling and
			// layout can always recover it. Adding the same control again replaces its stored
			// position.
			locations_[control] = new LongPoint(x,y);
			control.Location = new Point(x-hScrollBar_.Value,y-vScrollBar_.Value);
			panel_.Controls.Add(control);
			PerformLayout();
		}

		/// <summary>
		/// Removes the given control from this panel
		/// </summary>
		/// <param name="control"></param>
		public void RemoveControl(Control control)
		{
			// The entry in locations_ is removed first so the layout that follows never measures a
			// control that is no longer tracked.
			locations_.Remove(control);
			panel_.Controls.Remove(control);
			PerformLayout();
		}

		/// <summary>
		/// Returns the original top location of the control
		/// </summary>
		/// <param name="control"></param>
		/// <returns></returns>
		public int GetControlVOffset(Control control)
		{
			// Throws if the control was never added to this panel, because a missing entry cannot
			// be unboxed.
			return ((LongPoint)locations_[control]).Y;
		}

		/// <summary>
		/// Returns the original left location of the control
		/// </summary>
		/// <param name="control"></param>
		/// <returns></returns>
		public int GetControlHOffset(Control control)
		{
			return ((LongPoint)locations_[control]).X;
		}

		/// <summary>
		/// Calculates the logical height and width of this panel, which is the 
		/// height and width according to the position of the controls, instead of the
		/// actual panel height and width which is usually larger
		/// </summary>
		private void CalculateLogicals_()
		{
			// With no children the bounds stay at their start values, so the logical size is
			// meaningless until at least one control is added.
			// The logical size runs from the origin to the far edge of the children, for example
			// children spanning X 10 to 250 give a width of 250.
			int minx = int.MaxValue;
			int maxx = int.MinValue;
			int miny = int.MaxValue;
			int maxy = int.MinValue;
			foreach(Control child in panel_.Controls)
			{
				LongPoint pt = (LongPoint)locations_[child];
				if(pt.Y<miny)
					miny = pt.Y;
				if(pt.Y + child.Height > maxy)
					maxy = pt.Y+child.Height;
				if(pt.X < minx)
					minx = pt.X;
				if(pt.X+child.Width>maxx)
					maxx = pt.X+child.Width;
			}

			logicalWidth_ = maxx;
			logicalHeight_ = maxy;
		}
		/// <summary>
		/// Decides which scroll bars are visible and lays out the panel and the scroll bars
		/// </summary>
		private void CalculateScrollBars_()
		{
			bool oldVScrollVisible = vScrollVisible_;
			bool oldHScrollVisible = hScrollVisible_;


			// Showing one bar shrinks the room left for the other, so content that fits one way
			// may still need both bars once the other bar takes its width or height.
			if(logicalHeight_ > this.Height && logicalWidth_ > this.Width)
			{
				vScrollVisible_ = true;
				hScrollVisible_ = true;
			} 
			else if (logicalWidth_ > this.Width && logicalHeight_ > this.Height-hScrollBar_.Height)
			{
				vScrollVisible_ = true;
				hScrollVisible_ = true;
			} 
			else if (logicalHeight_ > this.Height && logicalWidth_ > this.Width-vScrollBar_.Width)
			{
				vScrollVisible_ = true;
				hScrollVisible_ = true;
			}
			else if (logicalHeight_ > this.Height && logicalWidth_ < this.Width)
			{
				vScrollVisible_ = true;
				hScrollVisible_ = false;
			} 
			else if (logicalWidth_ > this.Width && logicalHeight_ < this.Height)
			{
				vScrollVisible_ = false;
				hScrollVisible_ = true;
			} 
			else 
			{
				vScrollVisible_ = false;
				hScrollVisible_ = false;
			}
			
			// Hide the scroll bars that are disabled
			vScrollVisible_ = vScrollVisible_ && VScrollEnabled;
			hScrollVisible_ = hScrollVisible_ && HScrollEnabled;
			
			// Reset the values if the scrollbars are not visible
			if(oldVScrollVisible && !vScrollVisible_)
				vScrollBar_.Value = 0;
			if(oldHScrollVisible && !hScrollVisible_)
				hScrollBar_.Value = 0;

			// Finally set the visible properties of the scroll bars
			vScrollBar_.Visible = vScrollVisible_;
			hScrollBar_.Visible = hScrollVisible_;
			
			// Set the panel's size
			int width = vScrollVisible_ ? this.Width - vScrollBar_.Width : this.Width;
			int height = hScrollVisible_ ? this.Height - hScrollBar_.Height : this.Height;

			panel_.Size = new Size(width,height);

			// Set the scroll bars locations and sizes
			if(vScrollVisible_)
			{
				// When both bars show, each is shortened by the other's thickness so they do not
				// overlap in the corner.
				int dif = hScrollVisible_ ? this.Height - hScrollBar_.Height : this.Height;
				vScrollBar_.Height = dif;
				vScrollBar_.Location = new Point(panel_.Right,0);
			}
			
			if(hScrollVisible_)
			{
				int dif = vScrollVisible_? this.Width - vScrollBar_.Width : this.Width;
				hScrollBar_.Width = dif;
				hScrollBar_.Location = new Point(0,panel_.Bottom);
			}
			SetScrollSizes_();
		}

		/// <summary>
		/// Re calculates the regular scroll bar values
		/// </summary>
		private void SetScrollSizes_()
		{
			if(vScrollVisible_)
			{
				int oldMax = vScrollBar_.Maximum;
				// Maximum is the full logical size and LargeChange the visible size, so the
				// reachable value tops out at Maximum minus LargeChange; for example 600 logical
				// and 200 visible allows 0 to 400. SmallChange is a fifth of the page and at least
				// 1.
				vScrollBar_.Maximum = logicalHeight_;
				vScrollBar_.LargeChange = panel_.Height;
				vScrollBar_.SmallChange = Math.Max(vScrollBar_.LargeChange/5,1);
				// When the content shrinks the current value may point past the new end, so it is
				// clamped to the last reachable position.
				if(oldMax > vScrollBar_.Maximum)
				{
					int realMax = vScrollBar_.Maximum - vScrollBar_.LargeChange;
					if(vScrollBar_.Value > realMax)
					{
						vScrollBar_.Value=realMax;
					}
				}
			}
			if(hScrollVisible_)
			{
				int oldMax = hScrollBar_.Maximum;
				hScrollBar_.Maximum = logicalWidth_;
				hScrollBar_.LargeChange = panel_.Width;
				hScrollBar_.SmallChange = Math.Max(hScrollBar_.LargeChange/5,1);
				if(oldMax > hScrollBar_.Maximum)
				{
					int realMax = hScrollBar_.Maximum - hScrollBar_.LargeChange;
					if(hScrollBar_.Value > realMax)
					{
						hScrollBar_.Value=realMax;
					}
				}
			}
		}
		private void panel_MouseWheel_(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(vScrollVisible_)
			{
				int val = vScrollBar_.Value;
				// A negative wheel delta scrolls down by SmallChange, a positive one scrolls up;
				// each notch moves the same amount whatever its size. The value is written only
				// when it changes, to avoid moving every child for nothing.
				if(e.Delta < 0)
				{
					// Make sure that NewValue won't surpass the position Maximum position - LargeChange
					if(vScrollBar_.Value < vScrollBar_.Maximum - vScrollBar_.LargeChange)
					{
						val = Math.Min(vScrollBar_.Value+vScrollBar_.SmallChange,vScrollBar_.Maximum - vScrollBar_.LargeChange);
					}
				}
				else if (e.Delta > 0)
				{
					if(vScrollBar_.Value > 0)
					{
						val = Math.Max(vScrollBar_.Value - vScrollBar_.SmallChange,vScrollBar_.Minimum);
					}
				}
				if(val != vScrollBar_.Value)
				{
					vScrollBar_.Value = val;
				}
			}
		}

		// designed to be used in inheritors when they would like to 
		// dynamically move controls around 
		public void SetControlLocation(Control control,int x , int y) 
		{
			// Unlike AddControl this does not add the control to the panel; it must already have
			// been added so its stored position is used when scrolling.
			locations_[control] = new LongPoint(x,y);
			control.Location = new Point(x-hScrollBar_.Value,y-vScrollBar_.Value);
			PerformLayout();
		}
	}
}
