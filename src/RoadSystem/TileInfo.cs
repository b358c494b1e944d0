using System;
using System.Collections.Generic;

namespace RoadSystem
{
    /// <summary>
    /// The road of a world tile: its pieces from the tile's start (its local origin, heading along
    /// +z) to its end.
    /// </summary>
    [Serializable]
    public class TileInfo
    {
        public List<RoadPartInfo> roadPartInfo = new List<RoadPartInfo>();

        public float roadLength
        {
            get
            {
                float length = 0.0f;
                for (int i = 0; i < roadPartInfo.Count; ++i)
                {
                    length += roadPartInfo[i].length;
                }
                return length;
            }
        }
    }
}
