using System;
using System.Collections.Generic;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.UI.Common.Messaging;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Resources;
using Caltavex.Utils.Trace;
using Caltavex.Utils.WinOS;

namespace UICommonDemo
{
	/// <summary>
	/// The example of 019 UI Common: UICommonDemo.exe fixed|popup|list|missing|layout.
	///   fixed   - a message whose template is a fixed window: answer it (or it times out);
	///   popup   - a notice shown as a popup above the taskbar, which closes itself;
	///   list    - two messages merged in one fixed window, whose link lists them;
	///   missing - a message whose template is not in the configuration;
	///   layout  - a window of layout controls with a grid (LayoutDemo.cs).
	/// The Message Center modes read the templates of UICommonDemo.Templates.xml (beside the
	/// program) and print the context each message is answered with.
	/// </summary>
	internal static partial class Program
	{
		private const string TEMPLATES_FILE = "UICommonDemo.Templates.xml";

		[STAThread]
		private static int Main(string[] args)
		{
			Application.EnableVisualStyles();
			BrandingUtils.InitBranding();
			TracerFactory.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);

			switch (args.Length > 0 ? args[0] : string.Empty)
			{
				case "fixed":
					return ShowMessages_(Message_("Block", "report.docx"));
				case "popup":
					return ShowMessages_(Message_("Notice", "budget.xlsx"));
				case "list":
					return ShowMessages_(Message_("Block", "report.docx"), Message_("Block", "budget.xlsx"));
				case "missing":
					return ShowMessages_(Message_("Warning", "notes.txt"));
				case "layout":
					bool shown = false;
					ShowLayoutDemo_(ref shown);
					if (shown)
					{
						return 0;
					}
					break;
			}
			Console.Error.WriteLine("usage: UICommonDemo.exe fixed|popup|list|missing|layout");
			return 2;
		}

		/// <summary>Shows the layout window (LayoutDemo.cs) and sets shown.</summary>
		static partial void ShowLayoutDemo_(ref bool shown);

		/// <summary>
		/// Hands the messages to a Message Center, each from a thread of its own as the agent's
		/// service would, a second apart (so that a later one may merge into the window of an
		/// earlier one), and prints how each is answered.
		/// </summary>
		private static int ShowMessages_(params MessageContext[] messages)
		{
			XmlDocument config = new XmlDocument();
			config.Load(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TEMPLATES_FILE));
			MessageCenter messageCenter = new MessageCenter(new ResourceManager("UICommonDemo.Strings", typeof(Program).Assembly), new DataViewer_());
			messageCenter.Initialize(config);

			int failures = 0;
			List<Thread> threads = new List<Thread>();
			foreach (MessageContext message in messages)
			{
				MessageContext context = message;
				Thread thread = new Thread(delegate()
				{
					try
					{
						MessageContext answer = messageCenter.ShowMessage(context, "The file's classification: Confidential.");
						Console.WriteLine("{0}: answered {1}", context["FileName"], answer);
					}
					catch (SOperationAbortedException ex)
					{
						Interlocked.Increment(ref failures);
						Console.WriteLine("{0}: not shown ({1}): {2}", context["FileName"], ex.Error, ex.Message);
					}
				});
				thread.Start();
				threads.Add(thread);
				Thread.Sleep(1000);
			}
			foreach (Thread thread in threads)
			{
				thread.Join();
			}
			return failures == 0 ? 0 : 1;
		}

		private static MessageContext Message_(string messageType, string fileName)
		{
			MessageContext context = new MessageContext();
			context["Scope"] = "Demo";
			context[MessageContextItems.MessageType] = messageType;
			context["FileName"] = fileName;
			context["Policy"] = "Removable media";
			context[MessageContextItems.ParentWindowHandle_Int] = 0;
			context[MessageContextItems.WindowsSessionId_Uint] = WinEnvUtils.GetCurrentWindowsSessionId();
			return context;
		}

		/// <summary>Shows a message's additional data (a text) for the window's More info button.</summary>
		private sealed class DataViewer_ : IAdditionalDataViewer
		{
			public bool CanShow(object additionalData)
			{
				return additionalData is string;
			}

			public void Show(IWin32Window owner, object additionalData)
			{
				MessageBox.Show(owner, (string)additionalData, "More info");
			}
		}
	}
}
