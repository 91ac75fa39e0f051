/*
 * Stores a spawn position together with a count that starts at zero.
 */
using UnityEngine;

namespace FIO.Flies.Helpers
{
    public class FlySpawnPoint
    {
        public Vector2 position;
        public int count;

        public FlySpawnPoint(Vector2 position)
        {
            this.position = position;
            this.count = 0;
        }
    }
}
