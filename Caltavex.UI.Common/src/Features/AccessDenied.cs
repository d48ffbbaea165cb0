using Caltavex.Common.Login;

namespace Caltavex.UI.Common.Features
{
    /// <summary>
    /// Infomation on denied action
    /// </summary>
    public delegate void AccessDeniedHandler(string feature, string permission, AccessRights.Rights rights);
}
