/*
 * Exposes a user-changed event together with Start and Stop controls.
 */
namespace Caltavex {
    public interface ILogonMonitor {
    	event LogonTypes.UserChangedEventHandler UserChanged;
    	void Start();
    	void Stop();
    }
}
