// Stand-in for the Rewired input library, a device library that is not rebuilt: it holds the two
// controller events that the library subscribes to, and two methods of its own that play a
// controller plugged in and one about to be pulled out.
using System;

namespace Rewired
{
    public class Controller
    {
        public int id { get; internal set; }
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public Controller controller { get; internal set; }
    }

    public static class ReInput
    {
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;

        public static void PlugIn(int controllerId)
        {
            ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs { controller = new Controller { id = controllerId } });
        }

        public static void PullOut(int controllerId)
        {
            ControllerPreDisconnectEvent?.Invoke(new ControllerStatusChangedEventArgs { controller = new Controller { id = controllerId } });
        }
    }
}
