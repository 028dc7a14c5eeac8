/*
 * Holds one public string field that Unity can serialize, for a puzzle's title.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public sealed class PuzzleName
{
    public string name;
    /// <summary>
    /// Stores the argument unchanged, including null or empty.
    /// </summary>
    public PuzzleName(string aName)
    {
        name = aName;
    }
}
