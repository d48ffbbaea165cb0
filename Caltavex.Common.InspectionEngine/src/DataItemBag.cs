/*
 * Mutable holder that pairs a block of raw bytes with its inspection context and an optional text,
 * which always starts null.
 */
using System;
using Caltavex.Utils;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
    public class  DataItemBag 
    {
        private RawBytes bytes_;
        private Context context_;
        private String text_=null;

        public DataItemBag(RawBytes data, Context context)
        {
            bytes_ = data;
            context_ = context;
            text_ = null;
        }

        /// <summary>
        /// Leaves the bytes and context null until they are set through the properties.
        /// </summary>
        public DataItemBag()
        {
            text_ = null;
        }

        public Context Context
        {
            get { return context_; }
            set { context_ = value; }
        }

        public RawBytes Bytes
        {
            get { return bytes_; }
            set { bytes_ = value; }
        }

        public String Text
        {
            get { return text_; }
            set { text_ = value; }
        }
    }
}
