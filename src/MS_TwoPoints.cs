/*
 * An immutable pair of points that works out, once at construction, the distance and unit
 * direction from a to b. Identical points give distance 0, and Vector3.Normalize returns the zero
 * vector for them.
 */
using UnityEngine;
using System;

public struct MS_TwoPoints {
    public MS_TwoPoints(Vector3 pointA, Vector3 pointB) {
        a = pointA;
        b = pointB;
        distance = Vector3.Distance(pointA, pointB);
        direction = Vector3.Normalize(pointB - pointA);
    }

    public Vector3 a { get; private set; }
    public Vector3 b { get; private set; }
    public float distance { get; private set; }
    public Vector3 direction { get; private set; }
}
