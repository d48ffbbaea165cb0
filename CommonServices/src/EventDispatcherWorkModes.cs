/*
 * Two dispatcher work modes: Online is zero and Offline is one.
 */
namespace Caltavex {

    public enum EventDispatcherWorkModes {
        Online = 0,
        Offline = 1
    }
}
