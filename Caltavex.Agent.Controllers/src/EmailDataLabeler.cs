/*
 * Builds modification requests that stamp sensitivity labels onto an outgoing email's subject and
 * body, but only for Email-channel incidents. Label reads the subject strings and the body file
 * path from the first incident's context. It rewrites the subject with a marker-bracketed label,
 * and rewrites the body file in place with a header and footer in the format chosen from the file
 * extension. Body labeling writes to a temporary file, copies it over the original and always
 * deletes the temporary file. Clean later deletes the body file the plugin supplied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Caltavex.Common;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    public class EmailDataLabeler : IDataLabeler
    {
        #region Data Members

        private static readonly Tracer TRACER = TracerFactory.GetTracer(typeof(EmailDataLabeler));

        #endregion // Data Members

        #region IDataLabeler

        public ICollection<IDataModificationRequest> Label(SensitivityLevelsConfig labelingConfig, DataLabelTemplate template, AgentIncidentInfo incidentInfo)
        {
            // Non-email incidents get null rather than an empty list.
            if (incidentInfo.Channel != Channels.Email)
            {
                return null;
            }

            List<IDataModificationRequest> request = new List<IDataModificationRequest>();

            DataLabel subjectDataLabel = template[DataLabel.Types.EmailSubject];
            if (subjectDataLabel.Enabled && !subjectDataLabel.IsEmpty())
            {
                // Only the first incident's context is consulted, here and for the body path.
                string fullSubject = incidentInfo.Incident[0].Context.GetSingleValue("EmailSubject");
                TRACER.Info("Got full subject '{0}' from plugin", fullSubject);

                string normalizedSubject = incidentInfo.Incident[0].Context.GetSingleValue("EmailNormalizedSubject");
                TRACER.Info("Got normalized subject '{0}' from plugin", normalizedSubject);

                request.Add(LabelEmailSubject_(normalizedSubject, fullSubject, labelingConfig, subjectDataLabel));
            }

            DataLabel messageBodyHeader = template[DataLabel.Types.EmailHeader];
            DataLabel messageBodyFooter = template[DataLabel.Types.EmailFooter];

            // The body is processed only when at least one of the header or footer is both enabled
            // and non-empty.
            if ((!messageBodyHeader.Enabled || messageBodyHeader.IsEmpty()) && (!messageBodyFooter.Enabled || messageBodyFooter.IsEmpty()))
            {
                TRACER.Info("No data label is configured on email body.");
            }
            else
            {
                DataLabel.Formats bodyFormat;
                // A null path makes the labeling throw inside LabelEmailBody_, which logs the
                // error and returns null, so no body request is added.
                string bodyFilePath = GetBodyFilePath_(incidentInfo.Incident[0].Context, out bodyFormat);
                TRACER.Info("Got email body file path '{0}' in format {1} from plugin", bodyFilePath, bodyFormat.ToString());

                IDataModificationRequest bodyRequest = LabelEmailBody_(messageBodyHeader, messageBodyFooter, bodyFilePath, bodyFormat);
                if (bodyRequest != null)
                {
                    request.Add(bodyRequest);
                }
            }

            return request;
        }

        public void Clean(AgentIncidentInfo incidentInfo)
        {
            if (incidentInfo.Channel != Channels.Email)
            {
                return;
            }

            // The body file is deleted whether or not labeling succeeded; FileUtils.Delete's
            // result is only traced.
            string bodyFilePath = incidentInfo.Incident[0].Context.GetSingleValue("EmailBody");
            bool res = FileUtils.Delete(bodyFilePath);
            TRACER.Debug("Delete result {0} of email body file {1}", res, bodyFilePath);
        }

        #endregion // IDataLabeler

        #region Implementation

        /// <summary>
        /// The format is chosen from the extension, ignoring case: "mail.RTF" gives RichText, while
        /// ".htm" or a missing extension falls back to PlainText.
        /// </summary>
        private static string GetBodyFilePath_(Context context, out DataLabel.Formats bodyFormat)
        {
            bodyFormat = DataLabel.Formats.PlainText;
            string bodyFilePath = context.GetSingleValue("EmailBody");
            if (string.IsNullOrEmpty(bodyFilePath))
            {
                return null;
            }

            switch (Path.GetExtension(bodyFilePath).ToLower())
            {
                case ".rtf":
                    bodyFormat = DataLabel.Formats.RichText;
                    break;

                case ".html":
                    bodyFormat = DataLabel.Formats.HTML;
                    break;

                default:
                    bodyFormat = DataLabel.Formats.PlainText;
                    break;
            }

            return bodyFilePath;
        }

        private static IDataModificationRequest LabelEmailSubject_(string normalizedSubject, string fullSubject, SensitivityLevelsConfig config, DataLabel subjectLabel)
        {
            string subjectPrefix = string.Empty;

            fullSubject = fullSubject ?? string.Empty;
            string mainSubject = fullSubject;
            if (!string.IsNullOrEmpty(normalizedSubject))
            {
                // Splits off a reply or forward prefix: full "RE: Budget" with normalized "Budget"
                // gives index 4, so the prefix is "RE: " and the main part is "Budget".
                int normalizedSubjectIndex = fullSubject.IndexOf(normalizedSubject);
                // Index 0 means there is no prefix; -1 (not found) keeps the whole subject as the
                // main part.
                if (normalizedSubjectIndex > 0)
                {
                    subjectPrefix = fullSubject.Substring(0, normalizedSubjectIndex);
                    mainSubject = fullSubject.Substring(normalizedSubjectIndex);
                }

                TRACER.Info("Full subject: '{0}', Prefix: '{1}', Main: '{2}'", fullSubject, subjectPrefix, mainSubject);
            }


            // ASCII conversion keeps one byte per non-surrogate character, so the byte indices
            // found below can be used directly on mainSubject in Remove.
            byte[] asciiChars = Encoding.Convert(Encoding.Unicode, Encoding.ASCII, Encoding.Unicode.GetBytes(mainSubject));

            int openingAsciiIndex, closingAsciiIndex;
            GetAsciiCharactersIndex_(out openingAsciiIndex, out closingAsciiIndex, asciiChars, config);

            if (openingAsciiIndex > -1 && closingAsciiIndex > -1)
            {
                TRACER.Info("Old label found - replacing with newer label");
                // Drops the first marker pair and everything between, inclusive. With markers '['
                // and ']', "[Old] Budget" becomes " Budget".
                mainSubject = mainSubject.Remove(openingAsciiIndex, closingAsciiIndex - openingAsciiIndex + 1);
            }

            string subjectLabelPrefix = subjectLabel.GetFormat(DataLabel.Formats.PlainText);

            // The result is the prefix, then the opening marker, the label text, the closing
            // marker, a space, and the remaining subject.
            return new EmailSubjectModificationRequest(string.Format(@"{0}{1}{2}{3} {4}", subjectPrefix, config.OpeningAscii, subjectLabelPrefix, config.ClosingAscii, mainSubject));
        }

        /// <summary>
        /// Finds the first opening marker, then the first closing marker after it. If the opening
        /// marker is missing, both indices stay -1; if no closing marker follows it, only the
        /// closing index stays -1. In both cases the caller removes nothing.
        /// </summary>
        private static void GetAsciiCharactersIndex_(out int openingAsciiIndex, out int closingAsciiIndex, byte[] asciiChars, SensitivityLevelsConfig config)
        {
            openingAsciiIndex = -1;
            closingAsciiIndex = -1;
            for (int i = 0; i < asciiChars.Length; ++i)
            {
                if (asciiChars[i] == config.OpeningAscii)
                {
                    openingAsciiIndex = i;
                    break;
                }
            }

            if (openingAsciiIndex < 0)
            {
                return;
            }

            for (int j = openingAsciiIndex + 1; j < asciiChars.Length; ++j)
            {
                if (asciiChars[j] == config.ClosingAscii)
                {
                    closingAsciiIndex = j;
                    break;
                }
            }
        }

        private static IDataModificationRequest LabelEmailBody_(DataLabel headerLabel, DataLabel footerLabel, string bodyFilePath, DataLabel.Formats bodyFormat)
        {
            string tempFilePath = null;
            try
            {
                // Both labels are rendered in the body's own format, even if one of them is
                // disabled or empty; the per-format writers skip empty strings.
                string header = headerLabel.GetFormat(bodyFormat);
                string footer = footerLabel.GetFormat(bodyFormat);

                tempFilePath = Path.GetTempFileName();
                TRACER.Info("Labeling {0} email body using {1}", bodyFormat.ToString(), tempFilePath);
                switch (bodyFormat)
                {
                    case DataLabel.Formats.RichText:
                        LabelRTFEmailBody_(header, footer, bodyFilePath, tempFilePath);
                        break;

                    case DataLabel.Formats.HTML:
                        LabelHTMLEmailBody_(header, footer, bodyFilePath, tempFilePath);
                        break;

                    default:
                        LabelPlainTextEmailBody_(header, footer, bodyFilePath, tempFilePath);
                        break;
                }

                // The original body file is overwritten, so the returned request names the same
                // path.
                File.Copy(tempFilePath, bodyFilePath, true);

                return new EmailBodyModificationRequest(bodyFilePath);
            }
            catch (Exception e)
            {
                TRACER.Error(e, "Failed applying email body data label");
                return null;
            }
            finally
            {
                // File.Exists returns false for null, so this also holds when GetTempFileName
                // itself failed.
                if (File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }
            }
        }

        private static void LabelPlainTextEmailBody_(string header, string footer, string bodyFilePath, string outputFile)
        {
            // Input is read and output written as UTF-16, and every line is written with
            // WriteLine, so the result always ends with a line break.
            using (StreamWriter output = new StreamWriter(outputFile, false, Encoding.Unicode))
            {
                using (StreamReader input = new StreamReader(bodyFilePath, Encoding.Unicode))
                {
                    if (!string.IsNullOrEmpty(header))
                    {
                        TRACER.Info("Applying plain text header data label");

                        output.WriteLine(header);
                        // A blank line separates the header from the original text, and likewise
                        // the footer below.
                        output.WriteLine();
                    }

                    string line;
                    while ((line = input.ReadLine()) != null)
                    {
                        output.WriteLine(line);
                    }

                    if (!string.IsNullOrEmpty(footer))
                    {
                        TRACER.Info("Applying plain text footer data label");
                        output.WriteLine();
                        output.WriteLine(footer);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the header as a separate HTML BODY block in place of the first opening tag, and the
        /// footer as another BODY block just before the first closing tag. Lines before and after
        /// these tags are copied unchanged.
        /// </summary>
        private static void LabelHTMLEmailBody_(string header, string footer, string bodyFilePath, string outputFile)
        {
            using (StreamWriter output = new StreamWriter(outputFile, false, Encoding.Unicode))
            {
                using (StreamReader input = new StreamReader(bodyFilePath, Encoding.Unicode))
                {
                    string inputLine;
                    int openingTagIndex = -1;
                    if (!string.IsNullOrEmpty(header))
                    {
                        TRACER.Info("Applying HTML header data label");
                        while ((inputLine = input.ReadLine()) != null)
                        {
                            openingTagIndex = inputLine.IndexOf("<HTML", StringComparison.InvariantCultureIgnoreCase);
                            if (openingTagIndex >= 0)
                            {
                                break;
                            }

                            output.WriteLine(inputLine);
                        }

                        // Reaching the end of the file without a tag throws; LabelEmailBody_
                        // catches it, so the body is left untouched.
                        if (string.IsNullOrEmpty(inputLine) || openingTagIndex < 0)
                        {
                            throw new InvalidDataException("Could not find HTML opening tag in email body - neither header nor footer labels will be applied.");
                        }

                        if (openingTagIndex > 0)
                        {
                            output.Write(inputLine.Substring(0, openingTagIndex));
                        }

                        output.Write("<HTML><BODY>{0}<BR/></BODY>", header);

                        // Tracing "<html><body>Hi": the index is 0, and 0 < 14 - 5, so the index
                        // moves to 5. That character is '>', so "<body>Hi" follows the inserted
                        // block. For "<html lang=en>", the tag name is re-emitted before "
                        // lang=en>". A line ending exactly in "<HTML" keeps nothing after the
                        // inserted block.
                        if (openingTagIndex < (inputLine.Length - "<HTML".Length))
                        {
                            openingTagIndex += "<HTML".Length;
                            if (inputLine[openingTagIndex] != '>')
                            {
                                output.Write("<HTML");
                            }
                            else
                            {
                                ++openingTagIndex;
                            }

                            output.Write(inputLine.Substring(openingTagIndex));
                        }
                    }

                    // Without a footer, the rest of the file is copied line by line.
                    if (string.IsNullOrEmpty(footer))
                    {
                        while ((inputLine = input.ReadLine()) != null)
                        {
                            output.WriteLine(inputLine);
                        }
                    }
                    else
                    {
                        TRACER.Info("Applying HTML footer data label");
                        int closingTagIndex = -1;
                        while ((inputLine = input.ReadLine()) != null)
                        {
                            closingTagIndex = inputLine.IndexOf("</HTML>", StringComparison.InvariantCultureIgnoreCase);
                            if (closingTagIndex >= 0)
                            {
                                break;
                            }

                            output.WriteLine(inputLine);
                        }

                        if (string.IsNullOrEmpty(inputLine) || closingTagIndex < 0)
                        {
                            throw new InvalidDataException("Could not find HTML closing tag in email body");
                        }

                        if (closingTagIndex > 0)
                        {
                            output.Write(inputLine.Substring(0, closingTagIndex));
                        }

                        // Text before and after the closing tag on that line is kept, with the
                        // footer block placed between them.
                        output.Write("<BODY><BR/>{0}</BODY>", footer);
                        output.Write(inputLine.Substring(closingTagIndex));

                        while ((inputLine = input.ReadLine()) != null)
                        {
                            output.WriteLine(inputLine);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the Windows Forms RichTextBox to edit the document. The header goes in at the
        /// selection left after loading, followed by two line breaks. The footer is placed after an
        /// explicit move to the end, and the result is saved as RTF.
        /// </summary>
        private static void LabelRTFEmailBody_(string header, string footer, string bodyFilePath, string outputFile)
        {
            using (RichTextBox rtb = new RichTextBox())
            {
                rtb.LoadFile(bodyFilePath);

                if (!string.IsNullOrEmpty(header))
                {
                    TRACER.Info("Applying rich text header data label");
                    rtb.SelectedRtf = header;
                    rtb.SelectedText = "\n\n";
                }

                if (!string.IsNullOrEmpty(footer))
                {
                    TRACER.Info("Applying rich text footer data label");
                    rtb.Select(rtb.TextLength, 0);
                    rtb.SelectedText = "\n\n";
                    rtb.SelectedRtf = footer;
                }

                rtb.SaveFile(outputFile);
            }
        }

        #endregion // Implementation
    }
}
