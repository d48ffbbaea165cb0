namespace Caltavex.Common.Policy.Inspector
{
}
