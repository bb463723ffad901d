/*
 * Listens for Rewired controller connect and pre-disconnect events and forwards platform input
 * requests to an IPlatformInputSystem implementation created on awake. On each pre-disconnect it
 * starts a coroutine that may wait for a delay supplied by the core config, then calls the
 * implementation's synchronous disconnect applet between two single-frame yields. The event
 * handlers are subscribed in SingletonAwake and removed in OnDestroy.
 */
using System.Collections;
using UnityEngine;

public class AGInputSystem : AGSingletonMonoBehaviour<AGInputSystem>
{
    static readonly AGThreadLog<AGInputSystem> ThreadLog = new AGThreadLog<AGInputSystem>();
    static readonly AGLog<AGInputSystem> Log = new AGLog<AGInputSystem>();
    IPlatformInputSystem _inputSystemImplementation;
    IPlatformInputSystem GetInputImplementation()
    {
        // Always returns the mock implementation, so every call forwarded through
        // _inputSystemImplementation only writes a log line.
        return new MockInputSystem();
    }

    public void Init() {
        Log.Debug("################################## AGInputSystem:");
    }

    public void CanApplyLayout() {
        _inputSystemImplementation.CanApplyLayout();
    }

    protected override void SingletonAwake() {
        base.SingletonAwake();
        Log.Debug("[AGInputSystem] - Awake");
        Rewired.ReInput.ControllerConnectedEvent += OnJoystickConnected;
        Rewired.ReInput.ControllerPreDisconnectEvent += OnJoystickPreDisconnected;
        // Assigned after the Rewired subscriptions; CanApplyLayout and the disconnect coroutine
        // dereference this field, so they rely on SingletonAwake having run.
        _inputSystemImplementation = GetInputImplementation();
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        Log.Debug("[AGInputSystem] - Destroy");
        // Removes this instance's handlers from the static Rewired events so they are no longer
        // invoked once the component is destroyed.
        Rewired.ReInput.ControllerConnectedEvent -= OnJoystickConnected;
        Rewired.ReInput.ControllerPreDisconnectEvent -= OnJoystickPreDisconnected;
    }

    void OnJoystickConnected(Rewired.ControllerStatusChangedEventArgs obj) {
        Log.Debug(string.Format("[AGInputSystem] - Connected id:{0}  id:{1}", obj?.controller, obj?.controller?.id));
    }

    void OnJoystickPreDisconnected(Rewired.ControllerStatusChangedEventArgs obj) {
        Log.Debug(string.Format("[AGInputSystem] - Disconnected controller:{0} id:{1}", obj?.controller, obj?.controller?.id));
        // Each pre-disconnect event starts its own coroutine, so several disconnects in a row each
        // lead to their own applet call.
        StartCoroutine(WaitDisconnectHandleAndCallPlatformHandler());
    }

    IEnumerator WaitDisconnectHandleAndCallPlatformHandler() {
        Log.Debug(string.Format("[AGInputSystem] - WaitDisconnectHandleAndCallPlatformHandler start time:{0}", System.DateTime.Now));
        if (AGCore.Instance.VelteNixConfig.OnControllerDisconnectBeforeApplet != null) {
            // The config delegate returns the delay in seconds; when the delegate is null the
            // coroutine goes straight on without waiting.
            yield return new WaitForSeconds(AGCore.Instance.VelteNixConfig.OnControllerDisconnectBeforeApplet());
        }
        Log.Debug(string.Format("[AGInputSystem] - WaitDisconnectHandleAndCallPlatformHandler after corroutine time:{0}", System.DateTime.Now));
        Log.Debug("[AGInputSystem] - Calling ShowDisconnectApplet");
        // Yields one frame before the blocking applet call and one frame after it.
        yield return null;
        // This synced method blocks the UI thread.
        _inputSystemImplementation.ShowDisconnectAppletSync();
        yield return null;
        Log.Debug("[AGInputSystem] - COMPLETED!");
    }
}
