/*
 * Enumerates sprite scales whose values equal the multiplier, 1 to 4, with Undefined as 5.
 */
using UnityEngine;

[System.Serializable]
public enum SpriteResolution
{
	r1x = 1,
	r2x = 2,
	r3x = 3,
	r4x = 4,
    Undefined = 5
}
