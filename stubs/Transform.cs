// Stand-in for Unity's Transform and RectTransform (UnityEngine), written for this project.
using System.Collections;
using System.Collections.Generic;
using N = System.Numerics;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos;
        N.Quaternion localRot = N.Quaternion.Identity;
        Vector3 scale = new Vector3(1, 1, 1);

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Vector3 localScale { get { return scale; } set { scale = value; } }

        internal N.Matrix4x4 WorldMatrix
        {
            get
            {
                N.Matrix4x4 m = N.Matrix4x4.CreateScale(scale.N) * N.Matrix4x4.CreateFromQuaternion(localRot) * N.Matrix4x4.CreateTranslation(localPos.N);
                return _parent == null ? m : m * _parent.WorldMatrix;
            }
        }

        N.Quaternion WorldRotation => _parent == null ? localRot : _parent.WorldRotation * localRot;

        public Vector3 position
        {
            get { return TransformPoint(Vector3.zero); }
            set
            {
                if (_parent == null)
                {
                    localPos = value;
                    return;
                }
                N.Matrix4x4.Invert(_parent.WorldMatrix, out N.Matrix4x4 inverse);
                localPos = Vector3.From(N.Vector3.Transform(value.N, inverse));
            }
        }

        public Quaternion rotation
        {
            get { return new Quaternion(WorldRotation); }
            set { localRot = _parent == null ? value.N : N.Quaternion.Inverse(_parent.WorldRotation) * value.N; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        // Setting the parent keeps the world position and rotation.
        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            if (_parent != null) _parent.children.Remove(this);
            else Engine.roots.Remove(gameObject);
            _parent = p;
            if (p != null) p.children.Add(this);
            else Engine.roots.Add(gameObject);
            // World scale is not kept here; Unity also adjusts localScale so the world scale
            // stays.
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
        }

        internal virtual void CopyFrom(Transform t)
        {
            localPos = t.localPos;
            localRot = t.localRot;
            scale = t.scale;
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Transform Find(string n)
        {
            // Only direct children are matched, by exact name; Unity's Find also follows paths
            // such as a/b.
            foreach (Transform child in children)
            {
                if (child.name == n) return child;
            }
            return null;
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Vector3 TransformPoint(Vector3 p) => Vector3.From(N.Vector3.Transform(p.N, WorldMatrix));
        public Vector3 TransformDirection(Vector3 d) => Vector3.From(N.Vector3.Transform(d.N, WorldRotation));

        public void Translate(Vector3 v, Space space)
        {
            position = position + (space == Space.Self ? TransformDirection(v) : v);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            N.Quaternion q = Quaternion.AngleAxis(angle, axis).N;
            position = point + Vector3.From(N.Vector3.Transform((position - point).N, q));
            rotation = new Quaternion(q * WorldRotation);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        public Vector2 anchoredPosition
        {
            // The same as localPosition here, while in Unity the anchored position depends on the
            // anchors and pivot.
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        internal override void CopyFrom(Transform t)
        {
            base.CopyFrom(t);
            sizeDelta = ((RectTransform)t).sizeDelta;
        }
    }
}
