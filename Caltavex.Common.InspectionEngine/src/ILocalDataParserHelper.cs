/*
 * Adds two write-only callback slots to the parser helper contract.
 */
namespace Caltavex
{
    public interface ILocalDataParserHelper : IDataParserHelper
    {
        NewParserRequiredDelegate NewParserRequiredCallback { set; }
        GetMoreDataInfoDelegate GetMoreDataInfoCallback { set; }
  
    }
}
