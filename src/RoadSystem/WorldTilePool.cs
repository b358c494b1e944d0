using System.Collections.Generic;

namespace RoadSystem
{
    /// <summary>
    /// Hands out the WorldTileInstance objects of the road's tile chain and takes them back once the
    /// road has moved far past them, or when a new road starts.
    /// </summary>
    public static class WorldTilePool
    {
        /// <summary>
        /// A new tile is placed when the laid road, up to 250 m ahead of the player, reaches its
        /// start. Road stays laid 120 m behind the player plus 8 despawn-queued parts (up to 74 m
        /// each), so a tile that ended more than 1000 m before the new one starts carries no road any
        /// more.
        /// </summary>
        private static readonly float ksKeepBehind = 1000.0f;

        private static Pool<WorldTileInstance> msPool = new Pool<WorldTileInstance>();
        private static Queue<WorldTileInstance> msLive = new Queue<WorldTileInstance>();

        public static WorldTileInstance Spawn()
        {
            WorldTileInstance tile = msPool.Spawn();
            msLive.Enqueue(tile);
            return tile;
        }

        /// <summary>
        /// Called by a tile once it is placed: releases, oldest first, the tiles left far behind it,
        /// or all earlier tiles when it starts a new road.
        /// </summary>
        internal static void ReleaseOldTiles(WorldTileInstance current)
        {
            while (msLive.Count > 0 && msLive.Peek() != current &&
                (current.IsFirst || msLive.Peek().End < current.Start - ksKeepBehind))
            {
                msPool.Despawn(msLive.Dequeue());
            }
        }
    }
}
