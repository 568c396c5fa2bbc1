/*
 * Component holding two public lists of plane normals and points.
 */
using System.Collections.Generic;
using UnityEngine;

public class CuttingPlanes : MonoBehaviour
{
    public List<Vector3> normals = new List<Vector3>();
    public List<Vector3> points = new List<Vector3>();
}
