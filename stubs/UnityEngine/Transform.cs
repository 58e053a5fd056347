// Stand-in for the Unity engine (UnityEngine): Transform hierarchy and RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Local position, rotation and scale under a parent; world values are composed up the chain.</summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 localPos;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = Vector3.one;

        public bool hasChanged { get; set; }

        internal void CopyPlacement(Transform old)
        {
            localPos = old.localPos;
            localRot = old.localRot;
            localScl = old.localScl;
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

        public Vector3 localPosition
        {
            get => localPos;
            set
            {
                localPos = value;
                hasChanged = true;
            }
        }

        public Quaternion localRotation
        {
            get => localRot;
            set
            {
                localRot = value;
                hasChanged = true;
            }
        }

        public Vector3 localScale
        {
            get => localScl;
            set
            {
                localScl = value;
                hasChanged = true;
            }
        }

        public Vector3 position
        {
            get => parentRef == null ? localPos : parentRef.TransformPoint(localPos);
            set => localPosition = parentRef == null ? value : parentRef.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentRef == null ? localRot : parentRef.rotation * localRot;
            set => localRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        /// <summary>Parent scale times local scale, component by component (exact for the 2D cases here).</summary>
        public Vector3 lossyScale => parentRef == null ? localScl : Vector3.Scale(parentRef.lossyScale, localScl);

        public Vector3 right
        {
            get => rotation * Vector3.right;
            set => rotation = Quaternion.FromToRotation(Vector3.right, value);
        }

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public Transform parent
        {
            get => parentRef;
            set => SetParent(value, true);
        }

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
            hasChanged = true;
            World.ActiveChanged(go, wasActive);
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPos + localRot * Vector3.Scale(localScl, p);
            return parentRef == null ? v : parentRef.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = parentRef == null ? p : parentRef.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRot) * (q - localPos);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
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

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    /// <summary>UI placement as data: anchors, pivot, size; rect is derived from them and the parent rect.</summary>
    public class RectTransform : Transform
    {

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (parent is RectTransform p)
                {
                    Rect pr = p.rect;
                    size += new Vector2(pr.width * (anchorMax.x - anchorMin.x), pr.height * (anchorMax.y - anchorMin.y));
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }
}
