using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Config;

namespace Caltavex
{
    /// <summary>
    /// Parses the body of a web upload: a MIME multipart form (multipart/form-data) or, on the web
    /// channels, an url-encoded form. The body itself is the first item; its text is the values of the
    /// form fields (one a line), leaving out the fields the settings policy names as ignored URL
    /// fields. Every uploaded file of a multipart form is then a sub-item, written to the temporary
    /// folder and handed to the parser that knows its format.
    /// </summary>
    public class MIMEParser : BaseDataParser
    {
        public const string PARSER_NAME = "MIMEParser";

        /// <summary>The init argument that holds the ignored field names (separated by ',', ';' or white space).</summary>
        public const string IgnoredFieldsArg = "IgnoredURLFields";

        private static readonly Regex BOUNDARY_IN_TYPE = new Regex("boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
        private static readonly Regex FIRST_BOUNDARY = new Regex(@"\A--([^\r\n]{1,70})\r?\n", RegexOptions.None);
        private static readonly Regex HEADER_PARAM = new Regex("(\\w+)\\*?=\"([^\"]*)\"|(\\w+)=([^;\\s]+)", RegexOptions.IgnoreCase);
        private static readonly Encoding LATIN1 = Encoding.GetEncoding(28591);

        private HashSet<string> ignoredFields_ = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private RawBytes data_;
        private Context baseContext_;
        private Context currentContext_;
        private List<Part_> parts_;
        private int nextPart_;

        public MIMEParser()
            : base(PARSER_NAME)
        {
        }

        /// <summary>The parser's configuration for the web channels, with the ignored URL fields of the service configuration.</summary>
        public static ParserConfig CreateWebParserConfig(IConfiguration config)
        {
            ParserConfig parserConfig = new ParserConfig();
            parserConfig.ParserName = PARSER_NAME;
            parserConfig.ParserAssembly = typeof(MIMEParser).Assembly.FullName;
            parserConfig.ParserType = typeof(MIMEParser).FullName;
            parserConfig.ContextConditions = new List<Dictionary<string, string>>
            {
                new Dictionary<string, string> { { "Channel", Channels.Web + " " + Channels.Webmail } }
            };
            parserConfig.ParserInitInfo = new Dictionary<string, string>();
            string ignoredKey = SettingsPolicyProperties.ContentInspection.IgnoredURLFields.ToString();
            if (config != null && config.HasItem(ignoredKey))
            {
                parserConfig.ParserInitInfo.Add(IgnoredFieldsArg, Convert.ToString(config[ignoredKey]));
            }
            return parserConfig;
        }

        public override IDataParser Clone()
        {
            MIMEParser clone = (MIMEParser)base.Clone();
            clone.data_ = null;
            clone.baseContext_ = null;
            clone.currentContext_ = null;
            clone.parts_ = null;
            clone.nextPart_ = 0;
            return clone;
        }

        public override void ResetState()
        {
            parts_ = null;
            nextPart_ = 0;
            currentContext_ = null;
        }

        protected override void InternalInit_(IDictionary<string, string> initArgs)
        {
            string ignored;
            if (initArgs != null && initArgs.TryGetValue(IgnoredFieldsArg, out ignored) && ignored != null)
            {
                ignoredFields_ = new HashSet<string>(ignored.Split(new[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries),
                                                     StringComparer.OrdinalIgnoreCase);
            }
        }

        protected override bool CanParse_(RawBytes data, Context ctx)
        {
            return GetBoundary_(ReadHead_(data), ctx) != null;
        }

        protected override ExtractionResult StartParse_(RawBytes data, Context baseCtx)
        {
            data_ = data;
            baseContext_ = baseCtx;
            nextPart_ = -1;
            byte[] body = data.GetBytes();
            string boundary = GetBoundary_(body, baseCtx);
            if (boundary != null)
            {
                parts_ = ParseMultipart_(body, boundary);
            }
            else if (IsWebChannel_(baseCtx) && LooksUrlEncoded_(body))
            {
                parts_ = ParseUrlEncoded_(LATIN1.GetString(body));
            }
            else
            {
                return ExtractionResult.UnknownFormat;
            }
            TraceInfo_("Found {0} form parts", parts_.Count);
            return ExtractionResult.Succeeded;
        }

        protected override ExtractionResult InternalMoveNext_(ref RawBytes bytes, out string avilableText, bool extractAll)
        {
            avilableText = null;
            if (nextPart_ < 0)
            {
                // The body itself.
                nextPart_ = 0;
                currentContext_ = baseContext_;
                bytes = data_;
                return ExtractionResult.Succeeded;
            }
            while (nextPart_ < parts_.Count && parts_[nextPart_].FileName == null)
            {
                nextPart_++;
            }
            if (nextPart_ >= parts_.Count)
            {
                return ExtractionResult.ReachedEnd;
            }

            Part_ part = parts_[nextPart_++];
            string fileName = Path.GetFileName(part.FileName.Replace('\\', '/'));
            string filePath = Path.Combine(TempFilesFolder, nextPart_ + "_" + (fileName.Length > 0 ? fileName : "part"));
            File.WriteAllBytes(filePath, part.Body);
            bytes = CreateRawBytes_(filePath, false, true);

            currentContext_ = baseContext_.Clone(idGenerator_);
            currentContext_.AddInfo("FileName", fileName, true);
            currentContext_.AddInfo("DataLocation", fileName, true);
            currentContext_.AddInfo("DataSize", part.Body.Length.ToString(), true);
            currentContext_.AddInfo("FileSize", part.Body.Length.ToString(), true);
            currentContext_.AddInfo("IsContainer", bool.FalseString, true);
            // The file's format is the next parser's to find.
            return ExtractionResult.UnknownFormat;
        }

        protected override RawBytes InternalGetText_()
        {
            if (currentContext_ != baseContext_ || parts_ == null)
            {
                return null;
            }
            StringBuilder text = new StringBuilder();
            foreach (Part_ part in parts_)
            {
                if (part.FileName == null && (part.Name == null || !ignoredFields_.Contains(part.Name)))
                {
                    text.AppendLine(part.GetText());
                }
            }
            if (text.Length == 0)
            {
                return null;
            }
            string textPath = Path.Combine(TempFilesFolder, Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(textPath, text.ToString(), Encoding.Unicode);
            RawBytes textBytes = CreateRawBytes_(textPath, false, true);
            textBytes.Encoding = Encoding.Unicode;
            return textBytes;
        }

        protected override Context InternalGetContext_()
        {
            return currentContext_ ?? baseContext_;
        }

        protected override void InternalDispose_(bool dispose)
        {
            parts_ = null;
        }

        private static bool IsWebChannel_(Context ctx)
        {
            string channel = ctx != null && ctx.Contains("Channel") ? ctx.GetSingleValue("Channel") : null;
            return channel == Channels.Web.ToString() || channel == Channels.Webmail.ToString();
        }

        private static byte[] ReadHead_(RawBytes data)
        {
            using (Stream stream = data.ToStream())
            {
                byte[] head = new byte[256];
                int read = stream == null ? 0 : stream.Read(head, 0, head.Length);
                Array.Resize(ref head, Math.Max(read, 0));
                return head;
            }
        }

        /// <summary>The boundary from the context's content type, or from the body's first line ("--boundary").</summary>
        private static string GetBoundary_(byte[] body, Context ctx)
        {
            foreach (string key in new[] { "ContentType", "Content-Type" })
            {
                if (ctx != null && ctx.Contains(key))
                {
                    Match typeMatch = BOUNDARY_IN_TYPE.Match(ctx.GetSingleValue(key) ?? string.Empty);
                    if (typeMatch.Success)
                    {
                        return typeMatch.Groups[1].Value;
                    }
                }
            }
            string head = LATIN1.GetString(body, 0, Math.Min(body.Length, 512));
            Match firstLine = FIRST_BOUNDARY.Match(head);
            if (firstLine.Success && head.IndexOf("Content-Disposition:", StringComparison.OrdinalIgnoreCase) > 0)
            {
                return firstLine.Groups[1].Value.TrimEnd();
            }
            return null;
        }

        private static List<Part_> ParseMultipart_(byte[] body, string boundary)
        {
            List<Part_> parts = new List<Part_>();
            byte[] delimiter = LATIN1.GetBytes("--" + boundary);
            int position = IndexOf_(body, delimiter, 0);
            while (position >= 0)
            {
                int start = position + delimiter.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-')
                {
                    break; // the closing delimiter
                }
                int headerStart = SkipLineEnd_(body, start);
                int next = IndexOf_(body, delimiter, headerStart);
                int end = next < 0 ? body.Length : next;
                // The line break before the next delimiter belongs to the delimiter.
                if (end >= 2 && body[end - 2] == '\r' && body[end - 1] == '\n')
                {
                    end -= 2;
                }
                else if (end >= 1 && body[end - 1] == '\n')
                {
                    end -= 1;
                }
                Part_ part = ParsePart_(body, headerStart, end);
                if (part != null)
                {
                    parts.Add(part);
                }
                position = next;
            }
            return parts;
        }

        private static Part_ ParsePart_(byte[] body, int start, int end)
        {
            int headersEnd = IndexOf_(body, new byte[] { (byte)'\r', (byte)'\n', (byte)'\r', (byte)'\n' }, start);
            int separator = 4;
            if (headersEnd < 0 || headersEnd > end)
            {
                headersEnd = IndexOf_(body, new byte[] { (byte)'\n', (byte)'\n' }, start);
                separator = 2;
            }
            if (headersEnd < 0 || headersEnd > end)
            {
                return null;
            }
            Part_ part = new Part_();
            foreach (string line in LATIN1.GetString(body, start, headersEnd - start).Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }
                string name = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                if (name.Equals("Content-Disposition", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (Match param in HEADER_PARAM.Matches(value))
                    {
                        string key = param.Groups[1].Success ? param.Groups[1].Value : param.Groups[3].Value;
                        string text = param.Groups[1].Success ? param.Groups[2].Value : param.Groups[4].Value;
                        // Names are sent as UTF-8 bytes.
                        text = Encoding.UTF8.GetString(LATIN1.GetBytes(text));
                        if (key.Equals("name", StringComparison.OrdinalIgnoreCase))
                        {
                            part.Name = text;
                        }
                        else if (key.Equals("filename", StringComparison.OrdinalIgnoreCase))
                        {
                            part.FileName = text;
                        }
                    }
                }
                else if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    part.ContentType = value;
                }
            }
            int bodyStart = headersEnd + separator;
            part.Body = new byte[Math.Max(0, end - bodyStart)];
            Array.Copy(body, bodyStart, part.Body, 0, part.Body.Length);
            return part;
        }

        private static bool LooksUrlEncoded_(byte[] body)
        {
            if (body.Length == 0 || body.Length > 16 * 1024 * 1024)
            {
                return false;
            }
            foreach (byte b in body)
            {
                if (b < 0x21 || b > 0x7E)
                {
                    return false;
                }
            }
            return Array.IndexOf(body, (byte)'=') > 0;
        }

        private static List<Part_> ParseUrlEncoded_(string body)
        {
            List<Part_> parts = new List<Part_>();
            foreach (string pair in body.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int equals = pair.IndexOf('=');
                Part_ part = new Part_();
                part.Name = Decode_(equals < 0 ? pair : pair.Substring(0, equals));
                part.Body = Encoding.UTF8.GetBytes(equals < 0 ? string.Empty : Decode_(pair.Substring(equals + 1)));
                parts.Add(part);
            }
            return parts;
        }

        private static string Decode_(string text)
        {
            try
            {
                return Uri.UnescapeDataString(text.Replace('+', ' '));
            }
            catch (UriFormatException)
            {
                return text;
            }
        }

        private static int SkipLineEnd_(byte[] body, int position)
        {
            if (position < body.Length && body[position] == '\r')
            {
                position++;
            }
            if (position < body.Length && body[position] == '\n')
            {
                position++;
            }
            return position;
        }

        private static int IndexOf_(byte[] data, byte[] pattern, int start)
        {
            for (int i = Math.Max(start, 0); i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        private class Part_
        {
            public string Name;
            public string FileName;
            public string ContentType;
            public byte[] Body;

            /// <summary>A field's value: UTF-8 unless its content type names another charset.</summary>
            public string GetText()
            {
                Encoding encoding = Encoding.UTF8;
                Match charset = ContentType == null ? null : Regex.Match(ContentType, "charset=\"?([^\";]+)", RegexOptions.IgnoreCase);
                if (charset != null && charset.Success)
                {
                    try
                    {
                        encoding = Encoding.GetEncoding(charset.Groups[1].Value);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                return encoding.GetString(Body);
            }
        }
    }
}
