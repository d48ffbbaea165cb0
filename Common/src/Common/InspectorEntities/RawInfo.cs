/*
 * Holds inspected content: a binary RawBytes payload, a policy Context, and text kept either as
 * one string or as a list of RawBytes chunks, each read with its own encoding. Readers go through
 * GetText, WriteTextTo and GetEncodedText, which use whichever form is present. Text no longer
 * than the 1 MB threshold is cached as a string (dropping the chunks), while larger text is
 * streamed or written to a temp file. Custom serialization flattens the text to a string.
 * Signature is a lazily computed hash of the data format and the text, and Dispose releases the
 * payload and the chunks.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using Caltavex.Utils;
using System.Collections.Generic;
using Caltavex.Utils.Crypto;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex.Common.InspectorEntities
{
    [Serializable()]
    public class RawInfo : ISerializable, IDisposable
    {
        /// <summary>
        /// Compared against GetTotalTextLength, which is not a byte count in any particular
        /// encoding.
        /// </summary>
        private const int DUMP_TO_FS_LENGTH_THRESHOLD = 1048576; // 1 MB

        public RawInfo(RawBytes dataStream, string text, Context ciContext)
        {
            bytes_ = dataStream;
            context_ = ciContext;
            text_ = text;
        }

        /// <summary>
        /// Deserialization counterpart of GetObjectData. Text comes back as a plain string and the
        /// chunk list stays null; the signature is not stored, so it is recomputed on first use.
        /// </summary>
        public RawInfo(SerializationInfo info, StreamingContext ctxt)
        {
            bytes_ = (RawBytes)info.GetValue("RawBytes", typeof(RawBytes));
            context_ = (Caltavex.Common.Policy.Inspector.Context)info.GetValue("Context", typeof(Caltavex.Common.Policy.Inspector.Context));
            this.text_ = (string)info.GetValue("string", typeof(string));
        }

        #region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("RawBytes", bytes_);
            info.AddValue("Context", context_);
            // Uses GetText rather than text_, so chunked text is joined into one string before it
            // is stored.
            info.AddValue("string", GetText());
        }

        #endregion ISerializable Members

        public RawInfo()
        {
        }

        #region IDisposable Members

        /// <summary>
        /// After Dispose the text is an empty string rather than null, so HasText stays true.
        /// </summary>
        public void Dispose()
        {
            if (bytes_ != null) bytes_.Dispose();
            DisposeTextBytesList_();
            text_ = String.Empty;
        }

        #endregion IDisposable Members

        #region Text operations

        /// <summary>
        /// Gets the total character length of the contained text
        /// </summary>
        public long GetTotalTextLength()
        {
            // A string takes precedence over chunks. Otherwise the Length of each chunk is summed,
            // and 0 means there is no text at all.
            if (text_ != null) return text_.Length;

            long length = 0;

            if (textBytesList_ == null) return 0;
            foreach (RawBytes item in textBytesList_) length += item.Length;

            return length;
        }

        /// <summary>
        /// Gets the contained text as a string
        /// </summary>
        public string GetText()
        {
            // Returns the held string, or null when neither form is set.
            if (text_ != null || textBytesList_ == null) return text_;

            // Clamped to int.MaxValue because StringBuilder capacity is an int.
            int totalTextLength = (int)Math.Min(GetTotalTextLength(), int.MaxValue);
            StringBuilder unifiedText = new StringBuilder(totalTextLength);
            ForEachTextBytes_(delegate(TextReader reader)
            {
                unifiedText.Append(reader.ReadToEnd());
            });
            string text = unifiedText.ToString();

            // Caching replaces and disposes the chunks. Chunks totalling 600,000 leave text_ set
            // and the list null afterwards, while a total of 2,000,000 is rebuilt from the chunks
            // on every call.
            if (totalTextLength <= DUMP_TO_FS_LENGTH_THRESHOLD) SetText(text);

            return text;
        }

        /// <summary>
        /// Gets the contained text as a RawBytes object with a specified encoding. The function searches for an
        /// optimal repository to place the result in according to the result's size.
        /// </summary>
        public RawBytes GetEncodedText(Encoding encoding, IRawBytesRepository repository)
        {
            // Small text goes to a memory stream presized to the encoding's worst-case byte count.
            // Larger text goes to a new temp file, whose RawBytes is built from the path. Both
            // results are handed the given repository.
            int totalTextLength = (int)Math.Min(GetTotalTextLength(), int.MaxValue);
            if (totalTextLength <= DUMP_TO_FS_LENGTH_THRESHOLD)
            {
                using (MemoryStream memoryStream = new MemoryStream(encoding.GetMaxByteCount(totalTextLength)))
                {
                    WriteTextTo(memoryStream, encoding);
                    memoryStream.Flush();
                    return new RawBytes(memoryStream.ToArray(), repository);
                }
            }
            else
            {
                string fileName = Path.GetTempFileName();
                WriteTextTo(fileName, encoding);
                return new RawBytes(fileName, repository);
            }
        }

        /// <summary>
        /// Writes the contained text to a TextWriter
        /// </summary>
        public void WriteTextTo(TextWriter writer)
        {
            // Chunks are copied in list order through a 256 KB buffer, so large text never has to
            // become a single string. When neither form is present, nothing is written.
            if (text_ != null) writer.Write(text_);
            else if (textBytesList_ != null)
                ForEachTextBytes_(delegate(TextReader reader)
                {
                    FileUtils.Copy(reader, writer, 0x40000);
                });
        }

        /// <summary>
        /// Writes the contained text to a Stream with a specified encoding
        /// </summary>
        public void WriteTextTo(Stream stream, Encoding encoding)
        {
            // Disposing the StreamWriter also closes the stream passed in.
            using (StreamWriter writer = new StreamWriter(stream, encoding, 0x40000))
                WriteTextTo(writer);
        }

        /// <summary>
        /// Writes the contained text to a file with a specified encoding
        /// </summary>
        public void WriteTextTo(string filePath, Encoding encoding)
        {
            using (StreamWriter writer = new StreamWriter(filePath, false, encoding, 0x40000))
                WriteTextTo(writer);
        }

        /// <summary>
        /// Changes the contained text to the specified string
        /// </summary>
        /// <param name="text"></param>
        public void SetText(string text)
        {
            // Any chunks are disposed before the string takes over, so the two forms are never
            // held together; SetText(null) leaves no text and HasText false.
            DisposeTextBytesList_();
            text_ = text;
        }

        /// <summary>
        /// Returns true iff the object's data is text
        /// </summary>
        public bool HasText
        {
            get { return text_ != null || textBytesList_ != null; }
        }

        #region Text operations Internal

        //Iterate through all text containers
        private delegate void EnumTextBytesDelegate(TextReader reader);
        /// <summary>
        /// Opens, reads and closes each chunk in turn, calling action once per chunk; a chunk that
        /// yields no stream raises an Exception. textBytesList_ must be non-null, which the callers
        /// check first.
        /// </summary>
        private void ForEachTextBytes_(EnumTextBytesDelegate action)
        {
            foreach (RawBytes rawBytes in textBytesList_)
            {
                using (Stream textStream = rawBytes.ToStream())
                {
                    if (textStream == null) throw new Exception("couldn't read text from a RawBytes object");
                    // Decoded with the chunk's own encoding, so chunks may differ; passing false
                    // turns off byte-order-mark detection.
                    using (StreamReader reader = new StreamReader(textStream, rawBytes.Encoding, false, 0x40000))
                        action(reader);
                }
            }
        }

        private void DisposeTextBytesList_()
        {
            if (textBytesList_ == null) return;
            foreach (RawBytes textBytesObject in textBytesList_)
                textBytesObject.Dispose();

            textBytesList_ = null;
        }


        #endregion Text operations Internal

        #endregion Text operations

        public RawBytes Bytes
        {
            set { bytes_ = value; }
            get { return bytes_; }
        }

        public Context Context
        {
            set { context_ = value; }
            get { return context_; }
        }

        /// <summary>
        /// Assigning a list does not clear text_, and a non-null text_ is always read in preference
        /// to the list.
        /// </summary>
        public List<RawBytes> TextBytesList
        {
            set { textBytesList_ = value; }
            get { return textBytesList_; }
        }

        /// <summary>
        /// Computed once on the first read and reused afterwards; the setter can supply a value or
        /// clear it to force recomputation.
        /// </summary>
        public string Signature
        {
            set { signature_ = value; }
            get
            {
                if (signature_ != null) return signature_;
                return signature_ = GetSignature_();
            }
        }

        #region Signature

        private string GetSignature_()
        {
            StringBuilder signature = new StringBuilder();

            // context_ must be set. Only the first DataFormat value is used, followed by the text,
            // so the same format and text always hash to the same signature.
            if (context_.Contains("DataFormat"))
                signature.Append(context_["DataFormat"][0]);
            if (HasText)
                signature.Append(GetText());

            return BasicCryptoUtils.ComputeHash64(signature.ToString());
        }

        #endregion Signature

        private string text_;

        private RawBytes bytes_;
        private Context context_;
        private string signature_;
        private List<RawBytes> textBytesList_;
    }
}
