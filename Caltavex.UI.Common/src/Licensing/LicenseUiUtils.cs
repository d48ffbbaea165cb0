/*
 * Lets the user save licensing information to a file. The details are wrapped in one sli element
 * carrying the server version, the user picks a path in a save dialog filtered to .sli files, and
 * the text is written there. The argument checks run before the try and still throw, but any later
 * exception is shown as a localized error box instead of being thrown.
 */
using System;
using System.Windows.Forms;

using Caltavex.UI.Common.Utils;
using Caltavex.Utils;
using Caltavex.Utils.Licensing;
using Caltavex.Utils.Resources;
using System.Text;
using System.IO;

namespace Caltavex.UI.Common.Licensing
{
	public abstract class LicenseUiUtils
	{
		private const string LicenseInfoFileExtension = "sli";

		public enum Strings
		{
			LicenseInformation,
            ExportFailedTitle,
            ExportFailedText
		}

		public static void ExportLicenseInformation(ILicensingInfo licensingInfo, string serverVersion, string machineFingerprint)
		{
			ArgumentGuard.NotNull(licensingInfo, "licensingInfo");
			ArgumentGuard.NotNull(machineFingerprint, "machineFingerprint");
			ArgumentGuard.NotNull(serverVersion, "serverVersion");

			var resMgr = LocalizationUtils.OpenResource();
			try
			{
				var licenseInfo = new StringBuilder();
				// The root element is named after the file extension, and its body is the string
				// form of licensingInfo.
				licenseInfo.AppendFormat("<{0} serverVersion='{1}'>{2}</{0}>",
					LicenseInfoFileExtension, serverVersion, licensingInfo);

				using (var saveFileDialog = new SaveFileDialog())
				{
					saveFileDialog.Filter = string.Format("{0} (*.{1})|*.{1}",
						LocalizationUtils.GetString<LicenseUiUtils.Strings>(resMgr, LicenseUiUtils.Strings.LicenseInformation), LicenseInfoFileExtension);
					saveFileDialog.DefaultExt = LicenseInfoFileExtension;
					// Cancelling the dialog returns without writing anything or showing an error.
					if (saveFileDialog.ShowDialog() != DialogResult.OK)
						return;

					File.WriteAllText(saveFileDialog.FileName, licenseInfo.ToString());
				}
			}
			catch (Exception ex)
			{
                string text = LocalizationUtils.GetString<LicenseUiUtils.Strings>(resMgr, Strings.ExportFailedText, ex.Message);
                string title = LocalizationUtils.GetString<LicenseUiUtils.Strings>(resMgr, Strings.ExportFailedTitle);
                MessageBoxUtils.ShowError(text, title);
			}
		}
	}

}
