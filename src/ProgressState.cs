/*
 * Orders progress states from Locked through Unsolved and Solved to Mastered, numbered 0 to 3.
 */
using UnityEngine;

[System.Serializable]
public enum ProgressState
{
    Locked,
    Unsolved,
    Solved,
    Mastered
};
