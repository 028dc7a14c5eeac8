/*
 * Holds a Vector3's components in a serializable struct; value rebuilds the Vector3.
 */
using System;
using UnityEngine;

[Serializable]
public struct SerializableVector3
{
    public float x;
    public float y;
    public float z;

    public SerializableVector3(Vector3 v) {
        x = v.x;
        y = v.y;
        z = v.z;
    }

    public Vector3 value { get { return new Vector3(x, y, z); } }
}
