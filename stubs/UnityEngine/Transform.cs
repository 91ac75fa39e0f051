// Stand-in for the Unity engine: Transform, with parent and children, and world values worked
// out through the parent chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        [SerializeField] internal Vector3 m_LocalPosition;
        [SerializeField] internal Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] internal Vector3 m_LocalScale = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public Transform root => parentTransform is null ? this : parentTransform.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTransform)) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p is null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(Inv(ps.x) * scale.x, Inv(ps.y) * scale.y, Inv(ps.z) * scale.z);
            }
            bool isActive = gameObject.activeInHierarchy;
            if (!wasActive && isActive) StandIn.Engine.Activated(gameObject);
            else if (wasActive && !isActive) StandIn.Engine.Deactivated(gameObject);
        }

        /// <summary>A zero scale inverts to 0, as in Unity, never to infinity or NaN.</summary>
        static float Inv(float f) => f == 0 ? 0 : 1 / f;

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }

        public Vector3 lossyScale => parentTransform is null ? m_LocalScale : Vector3.Scale(parentTransform.lossyScale, m_LocalScale);
        public Quaternion rotation
        {
            get => parentTransform is null ? m_LocalRotation : parentTransform.rotation * m_LocalRotation;
            set => m_LocalRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => parentTransform is null ? m_LocalPosition : parentTransform.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = parentTransform is null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, d = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(d.x * Inv(s.x), d.y * Inv(s.y), d.z * Inv(s.z));
        }

        public void Translate(Vector3 translation) { position += rotation * translation; }
        public void Rotate(Vector3 eulers) { m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }

        public Transform Find(string n)
        {
            // Only direct children whose name matches exactly are found; Unity's Transform.Find
            // also takes a path such as "a/b" and walks down it.
            foreach (var c in children) if (c.name == n) return c;
            return null;
        }
        /// <summary>
        /// For a transform with no parent the sibling methods do nothing and GetSiblingIndex gives
        /// 0, whereas Unity orders root objects within their scene.
        /// </summary>
        public void SetAsLastSibling() { if (parentTransform is null) return; parentTransform.children.Remove(this); parentTransform.children.Add(this); }
        public void SetAsFirstSibling() { if (parentTransform is null) return; parentTransform.children.Remove(this); parentTransform.children.Insert(0, this); }
        public void SetSiblingIndex(int index) { if (parentTransform is null) return; parentTransform.children.Remove(this); parentTransform.children.Insert(Mathf.Clamp(index, 0, parentTransform.children.Count), this); }
        public int GetSiblingIndex() => parentTransform is null ? 0 : parentTransform.children.IndexOf(this);
        public void DetachChildren() { foreach (var c in new List<Transform>(children)) c.SetParent(null, true); }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// These are plain fields that move or resize nothing, unlike Unity's RectTransform, whose
        /// layout values change its rect and position.
        /// </summary>
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
        public Vector2 anchorMin, anchorMax, pivot;
    }
}
