/*
 * Distinguishes the two fade directions, In and Out.
 */
using UnityEngine;

public enum FadeType
{
	In, 
	Out
};
