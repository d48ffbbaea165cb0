namespace Caltavex.Common.Agent.Interfaces
{
}
