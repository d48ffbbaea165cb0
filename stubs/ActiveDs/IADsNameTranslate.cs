// Stand-in for ActiveDs.IADsNameTranslate of Windows' ADSI COM interop (Interop.ActiveDs):
// the members 006's ActiveDirectoryProvider calls.
namespace ActiveDs
{
    public interface IADsNameTranslate
    {
        /// <summary>Sets the name to translate, given in the ADS_NAME_TYPE_ENUM format setType.</summary>
        void Set(int setType, string name);

        /// <summary>The name set, in the ADS_NAME_TYPE_ENUM format formatType.</summary>
        string Get(int formatType);
    }
}
