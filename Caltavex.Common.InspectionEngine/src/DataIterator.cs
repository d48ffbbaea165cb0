/*
 * Wraps a data parser so a caller can step through items one at a time. ExtractNext advances the
 * parser and exposes the current item as CurrentInfo, together with its id and parent id.
 * ExtractText then attaches the parser's text to that same CurrentInfo, so it is meant to follow a
 * successful ExtractNext. Close disposes the parser and the current item and marks the parser as
 * disposed, which lets a later CleanData skip a second Dispose before it drops the parser
 * reference.
 */
using System;
using System.Collections.Generic;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.InspectorEntities;
using Caltavex.Utils;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Exceptions;

namespace Caltavex
{
    /// <summary>
    /// Used as a bridge between items iterator and 
	///	Decomposes one item via on-demand using data parsers, and iterates on the items
    /// </summary>
    public class DataIterator
    {
        public DataIterator( IDataParser parser, Tracer tracer )
        {
            parser_ = parser;
            tracer_ = tracer;
        }
        
        public ExtractionResult ExtractNext(out int currentId, out int parentId)
        {
            // Starts null and is filled by the parser through ref; whether it is still null
            // afterwards decides if a failed result can still yield an item.
            RawBytes content = null;
            try
            {
                string availableText;
                ExtractionResult res = parser_.MoveNext(ref content, out availableText, false);
            
                Context ctx = parser_.GetContext();
                currentId = ctx.Id;
                parentId = ctx.ParentId;
    
                // valid result
                if( res == ExtractionResult.Succeeded )
                {
                    CurrentInfo = new RawInfo( content, availableText, ctx );
                }
                // invalid result but can still use the item in some cases
                else if( ( res == ExtractionResult.UnknownFormat || res == ExtractionResult.Failed ) && content != null )
                {
                    CurrentInfo = new RawInfo( content, availableText, ctx );
                }
                // no data or can't extract content 
                else
                {
                    CurrentInfo = null;
                }

                return res;
            } 
            catch( Exception ex )
            {
                CurrentInfo = null;
                currentId = -1;
                parentId = -1;
                tracer_.Warning( "Failed on ExtractNext: " +ex );
                    
                return ExtractionResult.Failed;
            }
        }

        [Throws( Errors.ERROR_CLEANING_DATA, "Thrown when the cleaning have failed" )]
        public void CleanData()
        {
            // Checks the flag set by Close, so a parser that Close already disposed is not
            // disposed a second time.
            if( parser_ != null && !isParserDisposed_ )
            {
                parser_.Dispose();
            }
            
            parser_ = null;
        } 

        public void Close()
        {
            if( parser_ != null )
            {
                parser_.Dispose();
                isParserDisposed_ = true;
            }

            if( CurrentInfo != null )
            {
                CurrentInfo.Dispose();
            }
        }

		public ExtractionResult ExtractText()
        {
            try
            {
                RawBytes text = parser_.GetText();
                // A null text leaves CurrentInfo unchanged and still returns Succeeded; only an
                // exception from GetText gives FailedToExtractText.
                if( text != null )
                {
                    try
                    {
                        List<RawBytes> textList = new List<RawBytes>();
                        // Replaces any earlier text list with a list that holds only this text; an
                        // exception here is traced but does not change the returned result.
                        textList.Add( text );
                        CurrentInfo.TextBytesList = textList;
                    }
                    catch( Exception ex )
                    {
                        tracer_.Error( ex );
                    }
                }
            }
            catch( Exception ex )
            {
                tracer_.Error( ex, "Failed to extract text from item with parser {0}", parser_.Name );
                return ExtractionResult.FailedToExtractText;
            }

            return ExtractionResult.Succeeded;
        }
       
        public RawInfo CurrentInfo
        {
            get;
            private set;
        }

        // internal members
        private IDataParser parser_;
        private readonly Tracer tracer_;
        private bool isParserDisposed_ = false;
    }
}
