/*
 * Enumerates block kinds with explicit values: Crate is -1, and value 2 is not used.
 */
using UnityEngine;

[System.Serializable]
public enum BlockType
{
    Crate = -1,
	Normal = 0,
	Hypno = 1,
	Flip = 3,
	Train = 4
};
