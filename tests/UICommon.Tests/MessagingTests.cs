using System;
using System.Collections.Generic;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.Policy;
using Caltavex.UI.Common.Messaging;
using Caltavex.UI.Common.Messaging.Controls;
using Caltavex.UI.Common.Utils.Platform.Menus;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Platform.Contexts;
using Caltavex.Utils.Platform.Features;
using Caltavex.Utils.Platform.Menus;
using Caltavex.Utils.WinOS;
using Qios.DevSuite.Components;
using Xunit;

namespace Caltavex.Tests
{
	/// <summary>
	/// The Message Center shows each message in the window of its template and answers it (needs a
	/// display); and the rules its windows and the menus rest on.
	/// </summary>
	public class MessagingTests
	{
		private const string CHOICE = "ID_CHOICE";

		private static string Template_(string id, string type, string identifiers, int timeout)
		{
			return "<windowTemplate templateId='" + id + "' type='" + type + "' timeout='" + timeout + "' width='400'"
				+ " submitButtonText='OK' showDismissButton='true' dismissButtonText='Cancel' showMoreInfoButton='false'>"
				+ "<identifiers>" + identifiers + "</identifiers>"
				+ "<layout type='Normal'><common><title text='Notice'/></common><components>"
				+ "<label text='@@File@@ is blocked.'/>"
				+ (type == "Fixed" ? "<input type='Dropdown' ctlId='" + CHOICE + "' width='200' defaultValue='Work'><option text='Work'/><option text='Other'/></input>" : "")
				+ "</components></layout></windowTemplate>";
		}

		private static string Identifier_(string name, string value)
		{
			return "<identifier name='" + name + "' value='" + value + "' type='System.String' assembly='mscorlib'/>";
		}

		private static MessageCenter MessageCenter_(params string[] templates)
		{
			XmlDocument config = new XmlDocument();
			config.LoadXml("<windowTemplates>" + string.Concat(templates) + "</windowTemplates>");
			MessageCenter center = new MessageCenter(new ResourceManager("none", typeof(MessagingTests).Assembly), new NoData_());
			center.Initialize(config);
			return center;
		}

		private static MessageContext Message_(string kind)
		{
			MessageContext context = new MessageContext();
			context["Kind"] = kind;
			context["File"] = "a.doc";
			context[MessageContextItems.ParentWindowHandle_Int] = 0;
			context[MessageContextItems.WindowsSessionId_Uint] = WinEnvUtils.GetCurrentWindowsSessionId();
			return context;
		}

		[Fact]
		public void AMessageIsAnsweredByTheWindowOfItsTemplateAndOneWithNoTemplateIsRefused()
		{
			MessageCenter center = MessageCenter_(Template_("ID_BLOCK", "Fixed", Identifier_("Kind", "Block"), 1));

			// Nobody answers: the window times out and answers with the inputs' defaults.
			MessageContext answer = center.ShowMessage(Message_("Block"));
			Assert.Equal("ID_BLOCK", answer[MessageContextItems.TemplateId_String]);
			Assert.Equal(MessageContextValues.DialogResult_Cancel, answer[MessageContextItems.DialogResult_String]);
			Assert.Equal("Work", answer[CHOICE]);

			SOperationAbortedException refused = Assert.Throws<SOperationAbortedException>(() => center.ShowMessage(Message_("Warning")));
			Assert.Equal(Errors.UM_NoTemplateMatch, refused.Error);
		}

		[Fact]
		public void TheOptionsOfACheckListTemplateTakeIdsApartFromTheMessagesEntries()
		{
			XmlDocument input = new XmlDocument();
			input.LoadXml("<input type='CheckList' ctlId='ID_RULES' contextItem='Rules' width='300'><option text='None of these' selected='false' type='0'/></input>");
			MessageContext message = Message_("Block");
			message["Rules"] = new List<CheckListEntry> { new CheckListEntry(0, "Card numbers", string.Empty, true) };

			McCheckListControl list = (McCheckListControl)MessageCenterUtils.GenerateControl(input.DocumentElement, new List<UserMessage> { new UserMessage(message) }, false);
			List<CheckListEntry> entries = (List<CheckListEntry>)list.Value;

			Assert.Equal(2, entries.Count);
			Assert.NotEqual(entries[0].Id, entries[1].Id);
		}

		[Fact]
		public void ACheckListShowsAndUpdatesTheEntriesAssignedToItsValue()
		{
			McCheckListControl list = new McCheckListControl(new List<CheckListEntry> { new CheckListEntry(0, "Card numbers", string.Empty, true), new CheckListEntry(1, "Names", string.Empty, false) });
			List<CheckListEntry> assigned = new List<CheckListEntry> { new CheckListEntry(0, "Card numbers", string.Empty, false), new CheckListEntry(1, "Names", string.Empty, true) };
			Control.ControlCollection boxes = list.Controls[0].Controls;

			list.Value = assigned;
			Assert.False(((CheckBox)boxes[0]).Checked);
			Assert.True(((CheckBox)boxes[1]).Checked);

			((CheckBox)boxes[0]).Checked = true;
			List<CheckListEntry> value = (List<CheckListEntry>)list.Value;
			Assert.Same(assigned[0], value[0]);
			Assert.True(value[0].IsChecked);
		}

		[Fact]
		public void AWindowWithACheckListTimesOutAndAnswersWithTheEntriesFirstChecks()
		{
			string template = Template_("ID_CLASSIFY", "Fixed", Identifier_("Kind", "Classify"), 1)
				.Replace("<label text='@@File@@ is blocked.'/>", "<input type='CheckList' ctlId='ID_RULES' contextItem='Rules' width='300'/>");
			MessageCenter center = MessageCenter_(template);
			MessageContext message = Message_("Classify");
			message["Rules"] = new List<CheckListEntry> { new CheckListEntry(0, "Card numbers", string.Empty, true) };
			MessageContext answer = null;

			Thread shown = new Thread(() => answer = center.ShowMessage(message)) { IsBackground = true };
			shown.Start();
			Assert.True(shown.Join(15000), "the window did not time out");

			Assert.Equal(MessageContextValues.DialogResult_Cancel, answer[MessageContextItems.DialogResult_String]);
			Assert.True(((List<CheckListEntry>)answer["ID_RULES"])[0].IsChecked);
		}

		[Fact]
		public void TheTemplateWithTheMostMatchingIdentifiersIsChosen()
		{
			MessageCenter center = MessageCenter_(
				Template_("ID_ANY", "Fixed", Identifier_("File", "a.doc"), 1),
				Template_("ID_BLOCK_FILE", "Fixed", Identifier_("File", "a.doc") + Identifier_("Kind", "Block"), 1));

			Assert.Equal("ID_BLOCK_FILE", center.ShowMessage(Message_("Block"))[MessageContextItems.TemplateId_String]);
		}

		[Fact]
		public void AMessageWithoutAParentWindowOrForAnotherSessionIsRejected()
		{
			MessageCenter center = MessageCenter_(Template_("ID_BLOCK", "Fixed", Identifier_("Kind", "Block"), 1));
			MessageContext noParent = Message_("Block");
			noParent.Remove(MessageContextItems.ParentWindowHandle_Int);
			MessageContext otherSession = Message_("Block");
			otherSession[MessageContextItems.WindowsSessionId_Uint] = WinEnvUtils.GetCurrentWindowsSessionId() + 1;

			Assert.Throws<ArgumentException>(() => center.ShowMessage(noParent));
			Assert.Throws<InvalidOperationException>(() => center.ShowMessage(otherSession));
		}

		[Fact]
		public void InStealthVisibilityPopupsAreAnsweredWithoutAWindow()
		{
			MessageCenter center = MessageCenter_(Template_("ID_NOTE", "Popup", Identifier_("Kind", "Note"), 60));
			center.VisibilityLevel = SettingsPolicyProperties.TrayIconVisibility.Stealth;

			MessageContext answer = center.ShowMessage(Message_("Note"));

			Assert.Equal("ID_NOTE", answer[MessageContextItems.TemplateId_String]);
			Assert.False(answer.ContainsKey(MessageContextItems.DialogResult_String));
		}

		[Fact]
		public void ALaterMessageOfTheSameTransactionClosesTheDelayedPopup()
		{
			MessageCenter center = MessageCenter_(
				Template_("ID_WAIT", "DelayedPopup", Identifier_("Kind", "Wait"), 60),
				Template_("ID_DONE", "RemoveDelayedPopup", Identifier_("Kind", "Done"), 0));
			MessageContext waiting = Message_("Wait");
			waiting[MessageContextItems.TransactionId] = "t1";
			MessageContext done = Message_("Done");
			done[MessageContextItems.TransactionId] = "t1";

			Thread popup = new Thread(() => center.ShowMessage(waiting));
			popup.Start();
			Thread.Sleep(1500);
			Thread remove = new Thread(() => center.ShowMessage(done));
			remove.Start();

			Assert.True(popup.Join(15000), "the delayed popup was not closed");
			Assert.True(remove.Join(15000), "the removing message was not answered");
			Assert.Equal(MessageContextValues.DialogResult_Cancel, waiting[MessageContextItems.DialogResult_String]);
		}

		[Fact]
		public void TemplateTextsTakeTheMessagesItemsAndUnknownItemsAreDropped()
		{
			MessageContext context = Message_("Block");
			context["User"] = "jo";
			MessageParameterProcessor processor = new MessageParameterProcessor(new UserMessage(context));

			Assert.Equal("jo copied a.doc ()", processor.Process("@@User@@ copied @@File@@ (@@Size@@)"));
		}

		[Fact]
		public void AMenuItemNeedsItsLicenceAndIsEnabledWhileItsFeatureIsAvailable()
		{
			Feature feature = new Feature("MessagingTests.Export", delegate { return null; });
			FeatureManager.AddFeature(feature);
			MenuItemConfig menu = new MenuItemConfig(null, "menu");
			MenuItemConfig export = new MenuItemConfig(menu, "export") { FeatureName = feature.Name };
			MenuItemConfig report = new MenuItemConfig(menu, "report") { FeatureName = feature.Name };
			report.LicensedFeatures.Add("Reporter");
			List<string> licensed = new List<string> { "Protector" };

			QiosMenuItem exportItem = new QiosMenuItem(new QMenuItem("Export"), export, licensed);
			QiosMenuItem reportItem = new QiosMenuItem(new QMenuItem("Report"), report, licensed);
			Assert.True(exportItem.Enabled);
			Assert.False(reportItem.Visible);

			feature.Available = false;
			Assert.False(exportItem.Enabled);
		}

		[Fact]
		public void AMenuItemWithOnlyExcludingContextsIsEnabledUntilOneOfThemIsEntered()
		{
			MenuItemConfig menu = new MenuItemConfig(null, "menu");
			MenuItemConfig print = new MenuItemConfig(menu, "print");
			print.ExcludingContexts.Add("MessagingTests.Offline");

			QiosMenuItem printItem = new QiosMenuItem(new QMenuItem("Print"), print, new List<string>());
			Assert.True(printItem.Enabled);

			UIContextManager.EnterContext("MessagingTests.Offline");
			try
			{
				printItem.Update();
				Assert.False(printItem.Enabled);
			}
			finally
			{
				UIContextManager.ExitContext();
			}
		}

		private sealed class NoData_ : IAdditionalDataViewer
		{
			public bool CanShow(object additionalData)
			{
				return false;
			}

			public void Show(IWin32Window owner, object additionalData)
			{
			}
		}
	}
}
