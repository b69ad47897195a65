/*
 * Sets a Toggle's state without firing its onValueChanged listeners.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class UIEventSyncExtensions
{
    private static Toggle.ToggleEvent emptyToggleEvent = new Toggle.ToggleEvent();

    public static void SetValue(this Toggle instance, bool value)
    {
        Toggle.ToggleEvent pointer = instance.onValueChanged;
        // Swapping in a listener-free event means changing isOn triggers nothing, and the original
        // event is then put back.
        instance.onValueChanged = emptyToggleEvent;
        instance.isOn = value;
        instance.onValueChanged = pointer;
    }

}
