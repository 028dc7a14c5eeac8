/*
 * Enumerates block colours; None is -1, so Cyan is 0 and Pink is 9.
 */
using UnityEngine;

[System.Serializable]
public enum BlockColor
{
    None = -1,
    Cyan,
    Red,
    Orange,
    Purple,
    Teal,
    Yellow,
    Blue,
    Forest,
    Lime,
    Pink
};
