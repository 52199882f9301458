// Stand-in for Unity's Transform and RectTransform: the hierarchy (parent, children, sibling order) and
// position/rotation/scale as plain state with the usual local/world maths; RectTransform keeps anchors, pivot,
// sizeDelta and anchoredPosition and computes rect and the offsets from them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        // ---- hierarchy ----

        public Transform parent
        {
            get { return parentRef; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get { Transform t = this; while (t.parentRef != null) t = t.parentRef; return t; }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            SetParentInternal(p, worldPositionStays, true);
        }

        internal void SetParentInternal(Transform p, bool worldPositionStays, bool notify)
        {
            if (p == parentRef || (p != null && p.destroyed)) return;
            for (Transform t = p; t != null; t = t.parentRef)
                if (t == (object)this) { Debug.LogError("Cannot make a transform a child of itself."); return; }
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool wasActive = gameObject != null && gameObject.activeInHierarchy;
            parentRef?.children.Remove(this);
            parentRef = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            if (!notify || gameObject == null) return;
            bool nowActive = gameObject.activeInHierarchy;
            if (!wasActive && nowActive) gameObject.ActivateTree();
            else if (wasActive && !nowActive) gameObject.DeactivateTree();
        }

        static float Div(float a, float b) { return b == 0f ? a : a / b; }

        /// <summary>
        /// Root transforms answer 0 here, unlike Unity, where a root's sibling index is its place
        /// among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() { return parentRef != null ? parentRef.children.IndexOf(this) : 0; }

        public void SetSiblingIndex(int index)
        {
            // With no parent this stub does nothing, while Unity reorders the transform among the
            // scene's root objects; SetAsFirstSibling and SetAsLastSibling inherit this.
            if (parentRef == null) return;
            var list = parentRef.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { if (parentRef != null) SetSiblingIndex(parentRef.children.Count); }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentRef) if (t == (object)p) return true;
            return false;
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        // ---- local state ----

        public virtual Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }
        public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

        // ---- world state ----

        public Quaternion rotation
        {
            get { return parentRef != null ? parentRef.rotation * localRot : localRot; }
            set { localRot = parentRef != null ? Quaternion.Inverse(parentRef.rotation) * value : value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 lossyScale
        {
            get { return parentRef != null ? Vector3.Scale(parentRef.lossyScale, localScl) : localScl; }
        }

        public Vector3 position
        {
            get { return parentRef != null ? parentRef.TransformPoint(localPosition) : localPosition; }
            set { localPosition = parentRef != null ? parentRef.InverseTransformPoint(value) : value; }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localRot * Vector3.Scale(localScl, p) + localPosition;
            return parentRef != null ? parentRef.TransformPoint(local) : local;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = parentRef != null ? parentRef.InverseTransformPoint(p) : p;
            Vector3 v = Quaternion.Inverse(localRot) * (local - localPosition);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
        }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion r = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRot = localRot * r;
            else rotation = r * rotation;
        }

        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        // ---- engine internals ----

        internal virtual void CopyLocalState(Transform source)
        {
            localPos = source.localPos;
            localRot = source.localRot;
            localScl = source.localScl;
        }

        internal void TakeOver(Transform old)
        {
            CopyLocalState(old);
            parentRef = old.parentRef;
            if (parentRef != null) parentRef.children[parentRef.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (var c in children) c.parentRef = this;
            old.children.Clear();
            old.parentRef = null;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        Vector2 anchoredPos;
        Vector2 sizeDeltaValue = new Vector2(100f, 100f);
        Vector2 pivotValue = new Vector2(0.5f, 0.5f);

        public RectTransform() { }

        public Vector2 anchorMin { get { return anchorMinValue; } set { anchorMinValue = value; } }
        public Vector2 anchorMax { get { return anchorMaxValue; } set { anchorMaxValue = value; } }
        public Vector2 anchoredPosition { get { return anchoredPos; } set { anchoredPos = value; } }
        public Vector2 sizeDelta { get { return sizeDeltaValue; } set { sizeDeltaValue = value; } }
        public Vector2 pivot { get { return pivotValue; } set { pivotValue = value; } }

        RectTransform ParentRect { get { return parentRef as RectTransform; } }

        // A root rect (a canvas) spans the screen when it carries a Canvas, else its sizeDelta.
        Vector2 ParentSize()
        {
            var p = ParentRect;
            return p != null ? p.rect.size : Vector2.zero;
        }

        public Rect rect
        {
            get
            {
                Vector2 size;
                // Any root carrying a Canvas takes the screen size here whatever its render mode,
                // while in Unity a world-space canvas keeps the size set by its sizeDelta.
                if (ParentRect == null && gameObject != null && gameObject.GetComponent<Canvas>() != null)
                    size = new Vector2(Screen.width, Screen.height);
                else
                {
                    Vector2 ps = ParentSize();
                    size = new Vector2(ps.x * (anchorMaxValue.x - anchorMinValue.x) + sizeDeltaValue.x,
                                       ps.y * (anchorMaxValue.y - anchorMinValue.y) + sizeDeltaValue.y);
                }
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        // The point in the parent's space that anchoredPosition is measured from.
        Vector2 AnchorReference()
        {
            var p = ParentRect;
            if (p == null) return Vector2.zero;
            Rect pr = p.rect;
            float ax = anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x;
            float ay = anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y;
            return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
        }

        // An overlay canvas sits on the screen: its root rect is centred so that world space is pixels.
        bool IsOverlayCanvasRoot
        {
            get
            {
                if (parentRef != null || gameObject == null) return false;
                var c = gameObject.GetComponent<Canvas>();
                return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay;
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                if (IsOverlayCanvasRoot) return new Vector3(Screen.width * pivotValue.x, Screen.height * pivotValue.y, 0f);
                Vector2 r = AnchorReference();
                return new Vector3(r.x + anchoredPos.x, r.y + anchoredPos.y, localPos.z);
            }
            set { Vector2 r = AnchorReference(); anchoredPos = new Vector2(value.x - r.x, value.y - r.y); localPos.z = value.z; }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPos - Vector2.Scale(sizeDeltaValue, pivotValue); }
            set
            {
                Vector2 d = value - offsetMin;
                sizeDeltaValue -= d;
                anchoredPos += Vector2.Scale(d, Vector2.one - pivotValue);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPos + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue); }
            set
            {
                Vector2 d = value - offsetMax;
                sizeDeltaValue += d;
                anchoredPos += Vector2.Scale(d, pivotValue);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 ps = ParentSize();
            Vector2 sd = sizeDeltaValue;
            sd[i] = size - ps[i] * (anchorMaxValue[i] - anchorMinValue[i]);
            sizeDeltaValue = sd;
        }

        // Corners in world space: bottom-left, top-left, top-right, bottom-right.
        public void GetWorldCorners(Vector3[] corners)
        {
            // The array is not checked: one shorter than four throws IndexOutOfRangeException
            // here, whereas Unity logs an error and returns without filling it.
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        void GetLocalCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0);
            corners[1] = new Vector3(r.xMin, r.yMax, 0);
            corners[2] = new Vector3(r.xMax, r.yMax, 0);
            corners[3] = new Vector3(r.xMax, r.yMin, 0);
        }

        internal override void CopyLocalState(Transform source)
        {
            base.CopyLocalState(source);
            if (source is RectTransform r)
            {
                anchorMinValue = r.anchorMinValue; anchorMaxValue = r.anchorMaxValue; anchoredPos = r.anchoredPos;
                sizeDeltaValue = r.sizeDeltaValue; pivotValue = r.pivotValue;
            }
            else anchoredPos = new Vector2(source.localPos.x, source.localPos.y);
        }
    }
}
