/*
 * A user control that shows a status picture beside a text label, where the image, text and text
 * color all follow the current ChallengeStatus. Each of the four statuses has its own stored
 * image, text and color. Setting one of these updates the visible controls only when it belongs to
 * the current status, while assigning Status reapplies all three through SetImage, SetText and
 * SetColor and then raises StatusChanged. The constructor seeds every status with the same
 * defaults and then sets Status to Empty so the display matches. Minimum and preferred sizes come
 * from the grid layout through IProvideLayoutInformation.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Caltavex.UI.Common.Controls.Layout;
using Syncfusion.Windows.Forms.Tools;

namespace Caltavex.UI.Common.Controls.Basic
{
	public class ChallengeStatusSummaryControl : UserControl, IProvideLayoutInformation
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// These static images are created once per type, so every instance that keeps a default
		/// refers to the same Image objects.
		/// </summary>
		public static readonly Image DefaultValidStatusImage = SystemIcons.Information.ToBitmap();
		public static readonly Image DefaultPartialStatusImage = SystemIcons.Information.ToBitmap();
		public static readonly Image DefaultInvalidStatusImage = SystemIcons.Error.ToBitmap();
		public static readonly Image DefaultEmptyStatusImage = SystemIcons.Information.ToBitmap();

		private GridBagLayout _controlLayout;
		private AutoSizeLabel _statusLabel;
		private PictureBox _statusPictureBox;
		/// <summary>
		/// This field is written only by the Status setter, so the picture and label stay in step
		/// with it.
		/// </summary>
		private ChallengeStatus _status;

		#region Fields
		/// <summary>
		/// Per-status settings are read by SetColor, SetText and SetImage when Status changes, and
		/// are pushed directly by their own setters when their status is current.
		/// </summary>
		private Color _partialStatusColor;
		private Color _invalidStatusColor;
		private Color _validStatusColor;
		private Color _emptyStatusColor;

		/// <summary>
		/// After construction these are never null, because each text setter replaces null with an
		/// empty string.
		/// </summary>
		private string _invalidStatusText;
		private string _partialStatusText;
		private string _validStatusText;
		private string _emptyStatusText;

		private Image _validStatusImage;
		private Image _partialStatusImage;
		private Image _invalidStatusImage;
		private Image _emptyStatusImage;
		#endregion

		#region StatusChange event
		/// <summary>
		/// This event is raised after every Status assignment, even one that repeats the current
		/// value.
		/// </summary>
		public event EventHandler StatusChanged;
		#endregion

		#region Constructor, dispose and settings
		/// <summary>
		/// InitializeComponent must run first, because every setter below writes to _statusLabel or
		/// _statusPictureBox.
		/// </summary>
		public ChallengeStatusSummaryControl()
		{
			InitializeComponent();

			// The label's ForeColor is read after InitializeComponent, so all four statuses start
			// with the same text color.
			this.PartialStatusTextColor = this._statusLabel.ForeColor;
			this.PartialStatusText = string.Empty;
			this.PartialStatusImage = DefaultPartialStatusImage;

			this.InvalidStatusTextColor = this._statusLabel.ForeColor;
			this.InvalidStatusText = string.Empty;
			this.InvalidStatusImage = DefaultInvalidStatusImage;

			this.ValidStatusTextColor = this._statusLabel.ForeColor;
			this.ValidStatusText = string.Empty;
			this.ValidStatusImage = DefaultValidStatusImage;
			
			this.EmptyStatusTextColor = this._statusLabel.ForeColor;
			this.EmptyStatusText = string.Empty;
			this.EmptyStatusImage = DefaultEmptyStatusImage;

			// This assignment applies the Empty image, text and color in one step. Nothing can be
			// subscribed to StatusChanged yet, so the event it raises goes unheard.
			this.Status = ChallengeStatus.Empty;
		}

		/// <summary>
		/// Disposing the components container also disposes the GridBagLayout created with it, and
		/// base.Dispose handles the child controls.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// The picture box sits in grid column 0 at a fixed 32x32 with a 5-pixel inset. The label
		/// sits in column 1 with a horizontal weight of 1 and horizontal fill, so it takes up any
		/// extra width.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this._controlLayout = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this._statusPictureBox = new System.Windows.Forms.PictureBox();
			this._statusLabel = new AutoSizeLabel();
			((System.ComponentModel.ISupportInitialize)(this._controlLayout)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._statusPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// _controlLayout
			// 
			this._controlLayout.BottomMargin = 2;
			this._controlLayout.ContainerControl = this;
			this._controlLayout.HorzFarMargin = 2;
			this._controlLayout.HorzNearMargin = 2;
			this._controlLayout.TopMargin = 2;
			// 
			// _statusPictureBox
			// 
			this._controlLayout.SetConstraints(this._statusPictureBox, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.TopLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 0), 0, 0, false));
			this._statusPictureBox.Location = new System.Drawing.Point(2, 8);
			this._statusPictureBox.Name = "_statusPictureBox";
			this._statusPictureBox.Size = new System.Drawing.Size(32, 32);
			this._statusPictureBox.TabIndex = 0;
			this._statusPictureBox.TabStop = false;
			// 
			// _statusLabel
			// 
			this._controlLayout.SetConstraints(this._statusLabel, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.TopLeft, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this._statusLabel.Location = new System.Drawing.Point(39, 17);
			this._controlLayout.SetMinimumSize(this._statusLabel, new System.Drawing.Size(144, 14));
			this._statusLabel.Name = "_statusLabel";
			this._controlLayout.SetPreferredSize(this._statusLabel, new System.Drawing.Size(144, 14));
			this._statusLabel.Size = new System.Drawing.Size(144, 14);
			this._statusLabel.TabIndex = 1;
			this._statusLabel.Text = "_statusLabel";
			// 
			// ChallengeStatusSummaryControl
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this._statusLabel);
			this.Controls.Add(this._statusPictureBox);
			this.Name = "ChallengeStatusSummaryControl";
			this.Size = new System.Drawing.Size(185, 48);
			((System.ComponentModel.ISupportInitialize)(this._controlLayout)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._statusPictureBox)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		#region Properties
		/// <summary>
		/// The setter applies the image, then the text, then the color, and only then raises
		/// StatusChanged. Handlers therefore see a fully updated display. Any value other than the
		/// four handled ones makes the Set methods throw InvalidOperationException.
		/// </summary>
		public ChallengeStatus Status
		{
			get
			{
				return this._status;
			}

			set
			{
				this._status = value;

				this.SetImage();
				this.SetText();
				this.SetColor();

				if (this.StatusChanged != null)
				{
					this.StatusChanged(this, EventArgs.Empty);
				}
			}
		}

		#region Displayed image
		/// <summary>
		/// Because of the Hidden attribute, the designer does not write these properties into a
		/// host form's code, so they have to be set at run time.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Image ValidStatusImage
		{
			get
			{
				return this._validStatusImage;
			}

			set
			{
				this._validStatusImage = value;
				if (ChallengeStatus.Valid == this.Status)
				{
					this._statusPictureBox.Image = this._validStatusImage;
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Image PartialStatusImage
		{
			get
			{
				return this._partialStatusImage;
			}

			set
			{
				this._partialStatusImage = value;
				if (ChallengeStatus.Partial == this.Status)
				{
					this._statusPictureBox.Image = this._partialStatusImage;
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Image InvalidStatusImage
		{
			get
			{
				return this._invalidStatusImage;
			}

			set
			{
				this._invalidStatusImage = value;
				if (ChallengeStatus.Invalid == this.Status)
				{
					this._statusPictureBox.Image = this._invalidStatusImage;
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Image EmptyStatusImage
		{
			get
			{
				return this._emptyStatusImage;
			}

			set
			{
				this._emptyStatusImage = value;
				if (ChallengeStatus.Empty == this.Status)
				{
					this._statusPictureBox.Image = this._emptyStatusImage;
				}
			}
		}
		#endregion

		#region Displayed text
		/// <summary>
		/// Null is turned into an empty string, so neither the getter nor the label text is ever
		/// null.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string InvalidStatusText
		{
			get
			{
				return this._invalidStatusText;
			}

			set
			{
				if (value == null)
				{
					value = string.Empty;
				}
				this._invalidStatusText = value;

				if (ChallengeStatus.Invalid == this.Status)
				{
					this._statusLabel.Text = this._invalidStatusText;
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ValidStatusText
		{
			get
			{
				return this._validStatusText;
			}

			set
			{
				if (value == null)
				{
					value = string.Empty;
				}
				this._validStatusText = value;

				if (ChallengeStatus.Valid == this.Status)
				{
					this._statusLabel.Text = this._validStatusText;
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string PartialStatusText
		{
			get
			{
				return this._partialStatusText;
			}

			set
			{
				if (value == null)
				{
					value = string.Empty;
				}
				this._partialStatusText = value;

				if (ChallengeStatus.Partial == this.Status)
				{
					this._statusLabel.Text = this._partialStatusText;
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string EmptyStatusText
		{
			get
			{
				return this._emptyStatusText;
			}

			set
			{
				if (value == null)
				{
					value = string.Empty;
				}
				this._emptyStatusText = value;
				
				if (ChallengeStatus.Empty == this.Status)
				{
					this._statusLabel.Text = this._emptyStatusText;
				}
			}
		}
		#endregion

		#region Displayed text color
		/// <summary>
		/// A color set for a status that is not current is kept and applied later by SetColor when
		/// Status switches to it.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Color EmptyStatusTextColor
		{
			get
			{
				return this._emptyStatusColor;
			}

			set
			{
				this._emptyStatusColor = value;
				if (ChallengeStatus.Empty == this.Status)
				{
					this._statusLabel.ForeColor = this._emptyStatusColor;
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Color ValidStatusTextColor
		{
			get
			{
				return this._validStatusColor;
			}

			set
			{
				this._validStatusColor = value;
				if (ChallengeStatus.Valid == this.Status)
				{
					this._statusLabel.ForeColor = this._validStatusColor;
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Color InvalidStatusTextColor
		{
			get
			{
				return this._invalidStatusColor;
			}

			set
			{
				this._invalidStatusColor = value;
				if (ChallengeStatus.Invalid == this.Status)
				{
					this._statusLabel.ForeColor = this._invalidStatusColor;
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Color PartialStatusTextColor
		{
			get
			{
				return this._partialStatusColor;
			}

			set
			{
				this._partialStatusColor = value;
				if (ChallengeStatus.Partial == this.Status)
				{
					this._statusLabel.ForeColor = this._partialStatusColor;
				}
			}
		}
		#endregion
		#endregion

		/// <summary>
		/// When the control is hosted in a designer, it shows placeholder text in the Empty state.
		/// Because EmptyStatusText is hidden from serialization, the placeholder is not saved into
		/// the host form's code.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if ((this.Site != null) && this.Site.DesignMode)
			{
				this.EmptyStatusText = "You are in design mode!";
				this.Status = ChallengeStatus.Empty;
			}
		}




		/// <summary>
		/// The getters used here return the stored per-status fields unchanged.
		/// </summary>
		private void SetColor()
		{
			switch (this.Status)
			{
				case ChallengeStatus.Empty:
					this._statusLabel.ForeColor = this.EmptyStatusTextColor;
					break;
				case ChallengeStatus.Valid:
					this._statusLabel.ForeColor = this.ValidStatusTextColor;
					break;
				case ChallengeStatus.Invalid:
					this._statusLabel.ForeColor = this.InvalidStatusTextColor;
					break;
				case ChallengeStatus.Partial:
					this._statusLabel.ForeColor = this.PartialStatusTextColor;
					break;
				default:
					throw new InvalidOperationException("Some ChallengeStatus enum value is not handled.");
			}
		}


		/// <summary>
		/// The stored texts are never null, so the label always receives a string.
		/// </summary>
		private void SetText()
		{
			switch (this.Status)
			{
				case ChallengeStatus.Empty:
					this._statusLabel.Text = this.EmptyStatusText;
					break;

				case ChallengeStatus.Valid:
					this._statusLabel.Text = this.ValidStatusText;
					break;

				case ChallengeStatus.Invalid:
					this._statusLabel.Text = this.InvalidStatusText;
					break;

				case ChallengeStatus.Partial:
					this._statusLabel.Text = this.PartialStatusText;
					break;

				default:
					throw new InvalidOperationException("Some ChallengeStatus enum value is not handled.");
			}
		}


		/// <summary>
		/// The image may be null if a caller assigned null, which leaves the picture box empty.
		/// </summary>
		private void SetImage()
		{
			switch (this.Status)
			{
				case ChallengeStatus.Empty:
					this._statusPictureBox.Image = this.EmptyStatusImage;
					break;

				case ChallengeStatus.Valid:
					this._statusPictureBox.Image = this.ValidStatusImage;
					break;

				case ChallengeStatus.Invalid:
					this._statusPictureBox.Image = this.InvalidStatusImage;
					break;

				case ChallengeStatus.Partial:
					this._statusPictureBox.Image = this.PartialStatusImage;
					break;

				default:
					throw new InvalidOperationException("Some ChallengeStatus enum value is not handled.");
			}
		}








		#region IProvideLayoutInformation Members
		/// <summary>
		/// This is an explicit implementation, so it is reached only through an
		/// IProvideLayoutInformation reference. It is computed from the grid layout rather than
		/// from Control.MinimumSize.
		/// </summary>
		Size IProvideLayoutInformation.MinimumSize
		{
			get { return LayoutUtils.GetMinimumLayoutSize(this._controlLayout); }
		}

		/// <summary>
		/// The preferred size is computed from the constraints and preferred sizes registered on
		/// _controlLayout, not from the current control size.
		/// </summary>
		Size IProvideLayoutInformation.PreferredSize
		{
			get { return LayoutUtils.GetPreferredLayoutSize(this._controlLayout); }
		}
		#endregion
	}
}
