/*
 * Enumerates five entangle values; None is -1, so E1 is 0 and E5 is 4.
 */
using UnityEngine;

[System.Serializable]
public enum Entangle
{
    None = -1,
    E1,
    E2,
    E3,
    E4,
    E5
};
