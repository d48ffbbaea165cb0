/*
 * Defines key names and fixed values for a message context, and the context type itself, a
 * serializable Dictionary<string, object>. MessageContextItems and MessageContextValues only hold
 * static strings and constants that callers use as keys and values. MessageContext stores the
 * pairs and can render them as one line of text. The dictionary accepts any object under any key,
 * so the type suffixes in some key names are not checked.
 */
using System;
using System.Security;
using System.Security.Principal;
using Caltavex.Utils;

namespace Caltavex.Common.Agent.Interfaces
{
	/// <summary>
	/// Message context item description.
	/// </summary>
	public abstract class MessageContextItems
	{
		/// <summary>
		/// The protected constructor, together with the abstract modifier, keeps this holder of
		/// names from being created directly.
		/// </summary>
		protected MessageContextItems()
		{
		}

		/// <summary>
		/// These are static readonly rather than const, so referencing code reads the values at run
		/// time instead of having them copied in at compile time.
		/// </summary>
		public static readonly string WindowsSessionId_Uint = "WindowsSessionId";
		public static readonly string WindowsThreadId_Uint = "WindowsThreadIdd";
		public static readonly string TemplateId_String = "TemplateId";
		public static readonly string ParentWindowHandle_Int = "ParentWindowHandle";
		public static readonly string DialogResult_String = "DialogResult";
		public static readonly string ForceDisableParent_Bool = "ForceDisableParent";
		public static readonly string OriginalParentWindowHandle_Int = "OriginalParentWindowHandle";
		public static readonly string WindowIds = "WindowIds";
		public static readonly string TransactionId = "TransactionId";
		public static readonly string JustificationMultiSelectionExplanationLabelControlId = "ID_JUSTIFICATION_MULTI_SELECTION_EXPLANATION_LABEL";
		public static readonly string JustificationFreeTextExplanationLabelControlId = "ID_JUSTIFICATION_FREE_TEXT_EXPLANATION_LABEL";
		public static readonly string ActionLinkControlId = "ID_ACTION_LINK";
		public static readonly string JustificationMultiSelectionControlId = "ID_JUSTIFICATION_MULTI_SELECTION";
		public static readonly string JustificationFreeTextControlId = "ID_JUSTIFICATION_FREE_TEXT";
		public static readonly string ManualClassificationCheckListControlId = "ID_MANUAL_CLASSIFICATION_CHECKLIST";
		public static readonly string MessageControlId = "ID_MESSAGE_LABEL";
		public static readonly string AssistanceInfoControlId = "ID_ASSISTANCE_INFO";
		public static readonly string Scope = "Scope";
		public static readonly string IdentificationKey = "IdentificationKey";
		public static readonly string SecurityAction = "SecurityAction";
		public static readonly string Channel = "Channel";
		public static readonly string AdminMessageType = "AdminMessageType";
		public static readonly string Duration = "Duration";
		public static readonly string AdminMessageGroup = "AdminMessageGroup";
		public static readonly string AskUserStep = "AskUserStep";
		/// <summary>
		/// This is the same string as the checklist control ID, so both names address one
		/// dictionary entry. Static fields initialize in declaration order, so this field must stay
		/// below that one or it would be null.
		/// </summary>
		public static readonly string ManualClassification = ManualClassificationCheckListControlId;
		public static readonly string TrayIconSource = "TrayIconSource";
		public static readonly string Title = "SimonMessageTitle";
		public static readonly string Text = "SimonMessageText";
		public static readonly string MessageType = "MessageType";
		public static readonly string OriginalBubbleText = "OriginalBubbleText";
		public static readonly string Subject = "SimonMessageSubject";
		public static readonly string DevicePort = "DevicePort";
		public static readonly string DeviceType = "DeviceType";
		public static readonly string DeviceName = "DeviceName";
		public static readonly string SimonIcon = "SimonMessageIcon";
		public static readonly string SecretParams = "SecretParams";
	}

	/// <summary>
	/// Message context values description.
	/// </summary>
	public abstract class MessageContextValues
	{
		public const char ValueSeperator = ';';
		public const string DialogResult_OK = "OK";
		public const string DialogResult_Cancel = "Cancel";

		public const string JustificationStep = "Justification";
		public const string ConfirmationStep = "Confirmation";

		protected MessageContextValues()
		{
		}
	}

	/// <summary>
	/// Message context class.
	/// </summary>
	[Serializable]
	public class MessageContext: System.Collections.Generic.Dictionary<string, object>
	{
		public MessageContext():base()
		{
		}

		/// <summary>
		/// Deserialization constructor: Dictionary implements ISerializable, so a [Serializable]
		/// subclass needs this constructor to be rebuilt from serialized data.
		/// </summary>
		public MessageContext(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctx)
			: base(info, ctx)
		{
		}

		public override string ToString()
		{
			System.Text.StringBuilder res = new System.Text.StringBuilder();

			// Each pair is written as Key=Value followed by ", " in enumeration order. A null
			// value adds nothing after the equals sign.
			foreach (System.Collections.Generic.KeyValuePair<string, object> p in this)
			{
				res.Append(p.Key);
				res.Append("=");
				res.Append(p.Value);
				res.Append(", ");
			}

			// Drops the trailing ", ", and only an empty dictionary skips this step and returns an
			// empty string. For example, {A:1, B:2} builds "A=1, B=2, " and ends as "A=1, B=2".
			if (res.Length >= 2)
			{
				res.Remove(res.Length-2, 2);
			}

			return res.ToString();
		}
	}
}
