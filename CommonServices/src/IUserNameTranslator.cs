/*
 * Translates names, with an overload that names both the source and the target directory name
 * types.
 */
using Caltavex.Utils.WinOS;

namespace Caltavex {

    public interface IUserNameTranslator {
        string Translate(string name);
        string Translate(ActiveDirectoryNameType sourceType, string name,
            ActiveDirectoryNameType targetType);
    }
}
