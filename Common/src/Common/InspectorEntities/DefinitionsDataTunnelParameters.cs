/*
 * Shared key strings and separator characters for definitions tunnel parameters, held in an
 * abstract class that is never instantiated. OrderedDeltaEntryFormat is a composite format:
 * string.Format with 3 gives "[orderedDelta#3]".
 */
namespace Caltavex.Common.InspectorEntities
{
    public abstract class DefinitionsDataTunnelParameters
    {
        
        public const char DefsSeparator = ';';
    	public const char DefIdAndRevisionSeparator = ',';

        public const string OrderedDeltaEntryFormat = "[orderedDelta#{0}]";
        public const string ClientVersion = "[clientVersion]";
        public const string ClientId = "[clientId]";

		public const string UserName = "[userName]";
        public const string ExistingDefinitions = "[existingDefinitions]";
		public const string RequiredDefinitions = "[requiredDefinitions]";
        public const string TransmissionResult = "[transmissionResult]";
 
		
    	public const string TotalDeltasCount = "[totalDeltasCount]";
        public const string DefinitionsToFlush = "[definitionsToFlush]";
		public const string EndRevisions = "[endRevisions]";
	}
}
