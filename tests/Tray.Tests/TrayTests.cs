using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.Remoting;
using System.Text;
using System.Windows.Forms;
using Agent.App.UI.TrayIconApplication;
using Agent.UI;
using Caltavex;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy;
using Caltavex.UI.Common.Messaging;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.Platform.Features;
using Caltavex.Utils.Resources;
using Caltavex.Utils.Trace;
using Caltavex.Utils.WinOS;
using Xunit;

namespace Caltavex.Tests
{
	/// <summary>
	/// The tray application's jobs: its features run the agent's calls for its session, the Options
	/// window shows the agent's state, the service's messages reach the Message Center, and the
	/// service's file encryptor runs in the session through the scrambls stand-in (needs a display).
	/// </summary>
	public class TrayTests
	{
		private const uint SESSION = 7;
		private static readonly Tracer TRACER = TracerFactory.GetTracer(typeof(TrayTests));

		[Fact]
		public void EachFeatureRunsTheAgentCallOfItsNameForTheSession()
		{
			Agent_ agent = new Agent_();
			using (AppLogic logic = new AppLogic(agent, SESSION, TRACER))
			{
				bool exit = false;
				logic.ExitApplication += delegate { exit = true; };

				Assert.Same(agent.State, FeatureManager.GetFeature("GetConfiguration").Execute(true));
				FeatureManager.GetFeature("UpdatePolicy").Execute();
				FeatureManager.GetFeature("SendLogs").Execute();
				Assert.Equal(SecurityAgentErrors.WrongPassword, FeatureManager.GetFeature("ValidateAdministrativeRights").Execute("admin"));
				SecurityAgentResponse suspended = (SecurityAgentResponse)FeatureManager.GetFeature("SuspendProtection").Execute("otp", false);
				Assert.Equal(SecurityAgentErrors.WrongPassword, suspended.Error);
				Assert.Equal(3600000L, suspended.ReturnValue);
				FeatureManager.GetFeature("ResumeProtection").Execute();
				FeatureManager.GetFeature("ResetKeyboards").Execute("admin");
				Assert.Equal(false, FeatureManager.GetFeature("PerformOta").Execute("challenge", "response"));
				FeatureManager.GetFeature("Exit").Execute();

				Assert.True(exit);
				Assert.Equal(new[] { "GetConfiguration 7", "GetConfiguration 7", "UpdatePolicy 7", "SendLogs 7",
				                     "ValidateAdministrativeRights 7 admin", "SuspendProtection 7 otp False",
				                     "ResumeProtection 7", "ResetKeyboards 7 admin", "PerformOta challenge response" },
				             agent.Calls);
			}
			Assert.False(FeatureManager.GetFeature("UpdatePolicy").Available);
		}

		[Fact]
		public void AnAgentThatCannotBeReachedIsReportedAsAConnectionError()
		{
			Agent_ agent = new Agent_();
			using (AppLogic logic = new AppLogic(agent, SESSION, TRACER))
			{
				bool lost = false;
				logic.ConnectionError += delegate { lost = true; };
				agent.Unreachable = true;

				Assert.Throws<RemotingException>(() => FeatureManager.GetFeature("UpdatePolicy").Execute());
				Assert.True(lost);
			}
		}

		[Fact]
		public void ANewTrayIconVisibilityInTheAgentsConfigurationIsReported()
		{
			Agent_ agent = new Agent_();
			using (AppLogic logic = new AppLogic(agent, SESSION, TRACER))
			{
				int changes = 0;
				logic.VisibilityChanged += delegate { changes++; };

				logic.ConfigurationUpdated();
				agent.State.Visibility = SettingsPolicyProperties.TrayIconVisibility.Stealth;
				logic.ConfigurationUpdated();

				Assert.Equal(1, changes);
				Assert.Equal(SettingsPolicyProperties.TrayIconVisibility.Stealth, logic.VisibilityLevel);
			}
		}

		[Fact]
		public void TheOptionsWindowShowsTheAgentsState()
		{
			BrandingUtils.InitBranding();
			Agent_ agent = new Agent_();
			agent.State.ComputerName = "box";
			agent.State.ServerHostNames = "policy.example";
			DefaultContollerState settings = new DefaultContollerState("Settings", ProtectionStatus.Protected);
			settings.EffectivePolicies.Add(new EffectivePolicyInfo("$$$settings", "Branch office", 3, PolicyTypes.Machine));
			agent.State.ClientStates["Settings"] = settings;
			Dictionary<string, string> shown = new Dictionary<string, string>();
			List<string> policyRow = new List<string>();
			bool rowDrawable = true;
			Timer timer = new Timer();
			timer.Interval = 500;
			timer.Tick += delegate
			{
				AgentOptionForm form = Application.OpenForms.OfType<AgentOptionForm>().FirstOrDefault();
				if (form == null || !form.Visible)
				{
					return;
				}
				timer.Stop();
				foreach (string name in new[] { "Text", "protectionStatusLblValue_", "machineNameTxtBox_", "oneServerNameTxtBox_", "policyUpdateLblValue_" })
				{
					shown[name] = name == "Text" ? form.Text : ((Control)typeof(AgentOptionForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Text;
				}
				// The row's controls belong to the window's thread (else their paint never comes) and
				// each label is at least one line tall (else it draws no text).
				foreach (Control control in ((Control)typeof(AgentOptionForm).GetField("effectivePoliciesPnl_", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Controls)
				{
					Label label = control as Label;
					rowDrawable &= !control.InvokeRequired && (label == null || label.Height >= label.PreferredHeight);
					if (label != null)
					{
						policyRow.Add(label.Text);
					}
				}
				form.Close();
			};
			timer.Start();
			using (AppLogic logic = new AppLogic(agent, SESSION, TRACER))
			{
				logic.AppName = "Agent";
				FeatureManager.GetFeature("ShowOptionFrom").Execute();
			}

			Assert.Equal("Agent", shown["Text"]);
			Assert.Equal("Protected", shown["protectionStatusLblValue_"]);
			Assert.Equal("box", shown["machineNameTxtBox_"]);
			Assert.Equal("policy.example", shown["oneServerNameTxtBox_"]);
			Assert.Equal("Never", shown["policyUpdateLblValue_"]);
			Assert.Equal(new[] { "Settings:", "Branch office", " (revision 3)", "(Machine)" }, policyRow);
			Assert.True(rowDrawable);
		}

		[Fact]
		public void ADashTypedIntoTheOneTimeCodeIsLeftOut()
		{
			BrandingUtils.InitBranding();
			using (OtpForm form = new OtpForm("Agent", new ResourceManager("Agent.UI.Strings", typeof(OtpForm).Assembly), "box"))
			{
				TextBox[] boxes = (TextBox[])typeof(OtpForm).GetField("textBoxes_", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
				boxes[0].Text = "ABCD-EFGH-IJKL-MNOP-QRST";
				boxes[4].Text += "-";

				Assert.Equal("ABCDEFGHIJKLMNOPQRST", form.Otp);
				Assert.True(((Control)typeof(OtpForm).GetField("btnOK_", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Enabled);
			}
		}

		[Fact]
		public void TheServicesMessagesAreShownByTheMessageCenterAndItsInspectionsSetTheIconBusy()
		{
			List<string> calls = new List<string>();
			MessageCenter center = new MessageCenter(new ResourceManager("Agent.App.UI.TrayIconApplication.Strings", typeof(AppLogic).Assembly),
			                                         MessageCenterHelpersProvider.GetAdditionalDataViewer());
			MessageCenterProxy proxy = new MessageCenterProxy(center, () => calls.Add("configuration"),
			                                                  () => calls.Add("busy"), () => calls.Add("available"), TRACER);

			proxy.ConfigurationUpdated(
				"<windowTemplates><windowTemplate templateId='ID_POLICY' type='Fixed' timeout='1' width='300' submitButtonText='OK'"
				+ " showDismissButton='true' dismissButtonText='Close' showMoreInfoButton='false'><identifiers>"
				+ "<identifier name='AdminMessageType' value='UpdatePolicy' type='System.String' assembly='mscorlib'/></identifiers>"
				+ "<layout type='Normal'><common><title text='Agent'/></common><components><label text='The policy is being updated.'/>"
				+ "</components></layout></windowTemplate></windowTemplates>");
			proxy.ConfigurationUpdated(null);
			MessageContext answer = proxy.ShowMessage(AdminMessage_("UpdatePolicy"));
			proxy.DisplayMessage(AdminMessage_("InspectionBegin"));
			proxy.DisplayMessage(AdminMessage_("InspectionEnd"));

			Assert.Equal("ID_POLICY", answer[MessageContextItems.TemplateId_String]);
			Assert.Equal(MessageContextValues.DialogResult_Cancel, answer[MessageContextItems.DialogResult_String]);
			Assert.Equal(new[] { "configuration", "configuration", "busy", "available" }, calls);
		}

		private static MessageContext AdminMessage_(string type)
		{
			MessageContext message = new MessageContext();
			message[MessageContextItems.AdminMessageType] = type;
			message[MessageContextItems.ParentWindowHandle_Int] = 0;
			message[MessageContextItems.WindowsSessionId_Uint] = WinEnvUtils.GetCurrentWindowsSessionId();
			return message;
		}

		[Fact]
		public void TheServicesFileEncryptorLivesInTheSessionAndEncryptsThroughScrambls()
		{
			IFileEncryptor encryptor = SessionFileEncryptor_();
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(file, "salary list: 4111 1111 1111 1111");
			string encrypted = null;
			ICollection<string> named = null;
			try
			{
				Assert.Equal(FileEncryptorErrorCodes.Success, encryptor.EncryptFile(file, out encrypted));
				byte[] data = File.ReadAllBytes(encrypted);
				Assert.Equal(".scb", Path.GetExtension(encrypted));
				Assert.Equal("SCB1", Encoding.ASCII.GetString(data, 0, 4));
				Assert.DoesNotContain("salary", Encoding.ASCII.GetString(data));
				Assert.False(encryptor.CanEncrypt(encrypted));

				string notThere;
				Assert.Equal(FileEncryptorErrorCodes.PathNotFound, encryptor.EncryptFile(file + ".gone", out notThere));

				// One file without a display name keeps its original name, as several do.
				Assert.Equal(FileEncryptorErrorCodes.Success, encryptor.EncryptFiles(new[] { file }, out named));
				Assert.Equal(Path.GetFileName(file) + ".scb", Path.GetFileName(named.Single()));

				// A file already in the temp folder, named as its display name, is not lost.
				string same;
				encryptor.EncryptFile(file, Path.GetFileName(file), out same);
				Assert.True(File.Exists(file));
			}
			finally
			{
				File.Delete(file);
				if (encrypted != null)
				{
					File.Delete(encrypted);
				}
				if (named != null)
				{
					File.Delete(named.Single());
				}
			}
		}

		[Fact]
		public void SeveralFilesThatCannotBeEncryptedLeaveNoPlaintextCopyBehind()
		{
			IFileEncryptor encryptor = SessionFileEncryptor_();
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			string name = Guid.NewGuid().ToString("N");
			Directory.CreateDirectory(Path.Combine(folder, "Scrambls", "key"));
			string[] files = { Path.Combine(folder, name + "-a.txt"), Path.Combine(folder, name + "-b.txt") };
			File.WriteAllText(files[0], "salary list: 4111 1111 1111 1111");
			string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			try
			{
				ICollection<string> encrypted;
				// The second file is missing: the copying stops after the first.
				Assert.Equal(FileEncryptorErrorCodes.InternalError, encryptor.EncryptFiles(files, out encrypted));
				File.WriteAllText(files[1], "salary list: 5500 0000 0000 0004");
				// scrambls cannot read its key (a folder stands in its place): it fails after the files are copied.
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
				Assert.Equal(FileEncryptorErrorCodes.AccessDenied, encryptor.EncryptFiles(files, out encrypted));

				Assert.Empty(Directory.GetDirectories(Path.GetTempPath(), "735FB82422ED4D279E25719AC6DF7DFF-*")
					.SelectMany(copies => Directory.GetFiles(copies, name + "*")));
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
				Directory.Delete(folder, true);
			}
		}

		/// <summary>The file encryptor the agent's UserSessionFileEncryptor asks the session for, as the agent ships it.</summary>
		private static IFileEncryptor SessionFileEncryptor_()
		{
			string bin = Path.GetDirectoryName(typeof(TrayTests).Assembly.Location);
			Environment.SetEnvironmentVariable("ProgramFiles(x86)", bin);
			Environment.SetEnvironmentVariable("ProgramFiles", bin);
			MessageCenterProxy proxy = new MessageCenterProxy(null, null, null, null, TRACER);
			string type = (string)new ReadOnlyXmlFileBasedConfiguration(Path.Combine(bin, "AgentConfig.xml"), "SDPAgent")["RemoteFileEncryptorType"];
			return (IFileEncryptor)proxy.GetUserSessionHostedObject(new ReflectionUtils.TypeDetails(type)).Unwrap();
		}

		/// <summary>An agent service that records the calls made to it.</summary>
		private sealed class Agent_ : ISecurityAgent
		{
			public readonly List<string> Calls = new List<string>();
			public readonly AgentState State = new AgentState { ProtectionStatus = ProtectionStatus.Protected, ServerHostNames = string.Empty,
			                                                    Visibility = SettingsPolicyProperties.TrayIconVisibility.Full };
			public bool Unreachable;

			private void Call_(string call)
			{
				if (Unreachable)
				{
					throw new RemotingException("Connection refused");
				}
				Calls.Add(call);
			}

			public AgentState GetConfiguration(uint userSessionId)
			{
				Call_("GetConfiguration " + userSessionId);
				return State;
			}

			public void UpdatePolicy(uint userSessionId)
			{
				Call_("UpdatePolicy " + userSessionId);
			}

			public void SendLogs(uint userSessionId)
			{
				Call_("SendLogs " + userSessionId);
			}

			public SecurityAgentErrors SuspendProtection(uint userSessionId, string password, bool administratorSuspend, out long duration)
			{
				Call_("SuspendProtection " + userSessionId + " " + password + " " + administratorSuspend);
				duration = 3600000L;
				return SecurityAgentErrors.WrongPassword;
			}

			public SecurityAgentErrors ResumeProtection(uint userSessionId)
			{
				Call_("ResumeProtection " + userSessionId);
				return SecurityAgentErrors.Success;
			}

			public SecurityAgentErrors ValidateAdministrativeRights(uint userSessionId, string password)
			{
				Call_("ValidateAdministrativeRights " + userSessionId + " " + password);
				return SecurityAgentErrors.WrongPassword;
			}

			public SecurityAgentErrors ResetKeyboards(uint userSessionId, string password)
			{
				Call_("ResetKeyboards " + userSessionId + " " + password);
				return SecurityAgentErrors.Success;
			}

			public bool PerformOta(string challenge, string response)
			{
				Call_("PerformOta " + challenge + " " + response);
				return false;
			}

			public void RegisterInServer(uint userSessionId, ISecurityAgentClient proxy, string proxyId, string userSid, string userName)
			{
				throw new NotSupportedException();
			}

			public bool SendKeepAlive(uint userSessionId, string proxyId)
			{
				throw new NotSupportedException();
			}

			public void UnRegisterFromServer(uint userSessionId, string proxyId)
			{
				throw new NotSupportedException();
			}

			public void ForceUpdatePolicy()
			{
				throw new NotSupportedException();
			}

			public bool OpenEncryptedVolume(string volumePath, string password, uint sessionId, uint threadId, out long errorCode)
			{
				throw new NotSupportedException();
			}

			public void UpdateUserName(uint userSessionId, string userName)
			{
				Call_("UpdateUserName " + userSessionId + " " + userName);
			}
		}
	}
}
