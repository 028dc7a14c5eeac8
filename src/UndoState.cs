/*
 * Lists three states, None, Undo and Reset, numbered 0 to 2.
 */
using UnityEngine;

public enum UndoState
{
	None,
	Undo,
	Reset	
}
