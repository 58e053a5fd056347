// Stand-in for the Unity engine (UnityEngine): Transform hierarchy and RectTransform.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Local position, rotation and scale under a parent; world values are composed up the chain.</summary>
    public class Transform : Component
    {
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();

        internal void CopyPlacement(Transform old)
        {
            localPosition = old.localPosition;
            localRotation = old.localRotation;
            localScale = old.localScale;
            parentRef = old.parentRef;
            if (parentRef != null)
            {
                int i = parentRef.children.IndexOf(old);
                if (i >= 0) parentRef.children[i] = this;
            }
            children.AddRange(old.children);
            foreach (var c in children) c.parentRef = this;
            old.children.Clear();
        }

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get => parentRef == null ? localPosition : parentRef.TransformPoint(localPosition);
            set => localPosition = parentRef == null ? value : parentRef.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentRef == null ? localRotation : parentRef.rotation * localRotation;
            set => localRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value;
        }

        /// <summary>Parent scale times local scale, component by component (exact for the 2D cases here).</summary>
        public Vector3 lossyScale => parentRef == null ? localScale : Vector3.Scale(parentRef.lossyScale, localScale);

        public Vector3 right => rotation * Vector3.right;

        public Vector3 up => rotation * Vector3.up;

        /// <summary>
        /// This is read-only in this stub. In Unity, assigning parent works like SetParent with
        /// worldPositionStays true.
        /// </summary>
        public Transform parent => parentRef;

        public Transform root
        {
            get
            {
                var t = this;
                while (t.parentRef != null) t = t.parentRef;
                return t;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
            return children[index];
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentRef || destroyed) return;
            for (var t = p; t != null; t = t.parentRef)
            {
                if (t == this)
                {
                    Debug.LogError("SetParent: a transform cannot be parented under itself or its children");
                    return;
                }
            }
            if ((object)p != null && p.destroyed) p = null;
            bool wasActive = go.activeInHierarchy;
            bool keep = root.go.keepOnReset;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            parentRef?.children.Remove(this);
            parentRef = p;
            p?.children.Add(this);
            if (p == null && keep) go.keepOnReset = true;
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                if (p != null)
                {
                    Vector3 ps = p.lossyScale;
                    localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
                }
                else localScale = ws;
            }
            World.ActiveChanged(go, wasActive);
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentRef == null ? v : parentRef.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = parentRef == null ? p : parentRef.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (q - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }

        /// <summary>A direct child by name, or a path of names separated by '/'; inactive children included.</summary>
        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform found = null;
                foreach (var c in t.children)
                {
                    if (!c.destroyed && c.go.name == part)
                    {
                        found = c;
                        break;
                    }
                }
                if (found == null) return null;
                t = found;
            }
            return t;
        }
    }

    /// <summary>UI placement as data: a size around the centre (anchors and pivot at the centre).</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Rect rect => new Rect(-0.5f * sizeDelta.x, -0.5f * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}
