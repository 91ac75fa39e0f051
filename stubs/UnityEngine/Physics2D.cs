// Stand-in for the Unity engine: 2D colliders (circles and axis-aligned boxes), overlap queries
// with a layer mask, and trigger messages after each fixed step.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        internal Vector2 cachedCenter; internal Vector2 cachedExtent; internal bool cached;
        internal Vector2 Center => cached ? cachedCenter : (Vector2)transform.TransformPoint(offset);
        internal virtual Vector2 Extent => Vector2.zero;
        internal void Cache() { cached = false; cachedCenter = Center; cachedExtent = Extent; cached = true; }
        internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;
        internal virtual bool Overlaps(Vector2 point, float radius) => false;
        internal virtual bool Overlaps(Collider2D other) => false;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal float WorldRadius { get { if (cached) return cachedExtent.x; Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
        internal override Vector2 Extent => new Vector2(WorldRadius, WorldRadius);
        internal override bool Overlaps(Vector2 point, float r) => (Center - point).sqrMagnitude <= (WorldRadius + r) * (WorldRadius + r);
        internal override bool Overlaps(Collider2D other) => other.Overlaps(Center, WorldRadius);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal Vector2 Half { get { if (cached) return cachedExtent; Vector3 s = transform.lossyScale; return new Vector2(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y)) / 2; } }
        internal override Vector2 Extent => Half;
        /// <summary>
        /// Box overlap ignores the transform's rotation, so a rotated box still tests as
        /// axis-aligned here. Unity rotates box colliders with their transform.
        /// </summary>
        internal override bool Overlaps(Vector2 point, float r)
        {
            Vector2 c = Center, h = Half;
            Vector2 closest = new Vector2(Mathf.Clamp(point.x, c.x - h.x, c.x + h.x), Mathf.Clamp(point.y, c.y - h.y, c.y + h.y));
            return (closest - point).sqrMagnitude <= r * r;
        }
        internal override bool Overlaps(Collider2D other)
        {
            if (other is BoxCollider2D b)
            {
                Vector2 d = b.Center - Center, s = Half + b.Half;
                return Math.Abs(d.x) <= s.x && Math.Abs(d.y) <= s.y;
            }
            return other.Overlaps(this);
        }
    }

    public class Rigidbody2D : Component
    {
        public bool isKinematic;
        /// <summary>
        /// Step here reads neither isKinematic nor velocity, so a body never moves from its
        /// velocity. Unity integrates velocity each fixed step.
        /// </summary>
        public Vector2 velocity;
    }

    public static class Physics2D
    {
        static readonly List<Collider2D> colliders = new List<Collider2D>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        internal static void Add(Collider2D c) { colliders.Add(c); }
        internal static void Remove(Collider2D c) { colliders.Remove(c); }
        internal static void Reset() { colliders.Clear(); touching.Clear(); }

        static bool InMask(Collider2D c, int mask) => (mask & (1 << c.gameObject.layer)) != 0;

        /// <summary>
        /// The default mask of -1 includes every layer. Unity's default,
        /// Physics2D.DefaultRaycastLayers, leaves out the Ignore Raycast layer.
        /// </summary>
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = -1) =>
            colliders.FirstOrDefault(c => c.Live && InMask(c, layerMask) && c.Overlaps(point, radius));

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1) =>
            colliders.Where(c => c.Live && InMask(c, layerMask) && c.Overlaps(point, radius)).ToArray();

        /// <summary>
        /// After a fixed step: OnTriggerEnter2D to both objects of a pair that starts overlapping,
        /// OnTriggerStay2D every step while it overlaps, OnTriggerExit2D when it stops. One of the pair
        /// must be a trigger; colliders under one root never meet.
        /// </summary>
        internal static void Step()
        {
            var live = colliders.Where(c => c.Live).ToArray();
            foreach (var c in live) c.Cache();
            live = live.OrderBy(c => c.cachedCenter.x - c.cachedExtent.x).ToArray();
            var roots = live.Select(c => c.transform.root).ToArray();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Length; i++)
            {
                float maxX = live[i].cachedCenter.x + live[i].cachedExtent.x;
                for (int j = i + 1; j < live.Length && live[j].cachedCenter.x - live[j].cachedExtent.x <= maxX; j++)
                {
                    // A pair needs only a trigger here. Unity also requires a Rigidbody2D on one
                    // of the two colliders before it sends trigger messages.
                    if (!(live[i].isTrigger || live[j].isTrigger) || ReferenceEquals(roots[i], roots[j])) continue;
                    if (live[i].Overlaps(live[j])) now.Add(live[i].GetInstanceID() < live[j].GetInstanceID() ? (live[i], live[j]) : (live[j], live[i]));
                }
            }
            foreach (var c in live) c.cached = false;
            foreach (var pair in now)
            {
                bool entered = !touching.Contains(pair);
                if (entered) Both(pair, "OnTriggerEnter2D");
                Both(pair, "OnTriggerStay2D");
            }
            foreach (var pair in touching) if (!now.Contains(pair)) Both(pair, "OnTriggerExit2D");
            touching = now;
        }

        static void Both((Collider2D a, Collider2D b) pair, string message)
        {
            if (pair.a.Live && pair.b.Live) Engine.SendToObject(pair.a.gameObject, message, pair.b);
            if (pair.a.Live && pair.b.Live) Engine.SendToObject(pair.b.gameObject, message, pair.a);
        }
    }
}
