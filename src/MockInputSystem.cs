/*
 * Input backend whose layout and disconnect-applet calls only write an info log message.
 */
using UnityEngine;

internal class MockInputSystem : IPlatformInputSystem
{
    static readonly AGLog<MockInputSystem> Log = new AGLog<MockInputSystem>();
    public void CanApplyLayout() {
        Log.Info("MOCK - CanApplyLayout");
    }

    public void ShowDisconnectAppletSync()
    {
        Log.Info("MOCK - Should ShowDisconnectApplet");
    }
}
