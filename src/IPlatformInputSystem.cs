/*
 * An applet result enum with Failure as its default, and a two-call input contract.
 */
using UnityEngine;

public enum AGInputShowAppletResult
{
    Failure,
    Success,
}

interface IPlatformInputSystem
{
    void CanApplyLayout();
    void ShowDisconnectAppletSync();
}
