/*
 * Declares interfaces for selecting data parsers, pre-processing incident items and searching raw
 * info for patterns. No implementations are given. Process returns nothing, so any result must
 * pass through its collection arguments.
 */
using System.Collections.Generic;

namespace Caltavex
{
    public interface IRemoteParsersManager
    {
        /// <summary>
        /// Write-only: the factory can be assigned here but not read back through this interface.
        /// </summary>
        IParserFactory RemoteFactory { set; }
        IDataParserHelper Helper { get; }
    }
    public interface IncidentPreProcessor
    {
        void Process(Common.Policy.Inspector.Context initialContext, Common.Policy.Inspector.Context.IDGenerator idGenerator, Utils.IRawBytesRepository rawBytesRepos, IList<DataItemBag> initialItemsList, ICollection<Common.DataInspector.ItemData> itemsList);
    }


   public interface IParserFactory
    {
        /// <summary>
        /// Overloads select by context and raw bytes, name, context alone or data alone; some also
        /// take a parser name string.
        /// </summary>
        IDataParser GetParser(Common.Policy.Inspector.Context dataCtx, Utils.RawBytes data);
       
        IDataParser GetParser(Common.Policy.Inspector.Context dataCtx, Utils.RawBytes data, string parserToIgnore);

        IDataParser GetParser(string parserName);

        IDataParser GetParserByCtx(Common.Policy.Inspector.Context dataCtx, string parserToIgnore);

    

        IDataParser GetParserByData(Utils.RawBytes data, string parserToIgnore, Common.Policy.Inspector.Context ctx);

      
        IDataParser GetParserAndStartParse(Common.Policy.Inspector.Context dataCtx, Common.Policy.Inspector.Context.IDGenerator idGenerator, Utils.RawBytes data, string parserToIgnore);
    }

	
	public interface IUnifiedSearchProvider
	{
		IList<Caltavex.Common.Events.Inspector.MatchedItem> Search(Caltavex.Common.InspectorEntities.RawInfo[] arrRi, ICollection<Caltavex.Utils.TextExtraction.IPattern> words);
	}
}
