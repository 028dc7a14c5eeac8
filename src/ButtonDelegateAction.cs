/*
 * Declares a callback type that receives a Unity UI Button and returns nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public delegate void ButtonDelegateAction(Button button);
