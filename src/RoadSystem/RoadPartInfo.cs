using System;

namespace RoadSystem
{
    /// <summary>
    /// One piece of a world tile's road, in road order. Autobahn lays a straight piece as one 15 m
    /// part, so straight pieces are 15 m long; a curve turns curveDegree degrees (negative to the
    /// left) over its length.
    /// </summary>
    [Serializable]
    public class RoadPartInfo
    {
        public bool curved = false;
        public float curveDegree = 0.0f;
        public float length = 15.0f;
    }
}
