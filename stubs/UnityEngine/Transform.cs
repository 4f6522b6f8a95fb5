// Stand-in for the Unity engine (UnityEngine): the transform hierarchy and RectTransform.
// Not Unity's code; written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized]
        Transform parent_;
        [NonSerialized]
        readonly List<Transform> children = new List<Transform>();
        Vector3 localPosition_;
        Quaternion localRotation_ = Quaternion.identity;
        Vector3 localScale_ = Vector3.one;

        public virtual Vector3 localPosition
        {
            get { return localPosition_; }
            set { localPosition_ = value; }
        }

        public Quaternion localRotation
        {
            get { return localRotation_; }
            set { localRotation_ = value; }
        }

        public Vector3 localScale
        {
            get { return localScale_; }
            set { localScale_ = value; }
        }

        public Vector3 lossyScale
        {
            get { return parent_ == null ? localScale_ : Vector3.Scale(parent_.lossyScale, localScale_); }
        }

        public Vector3 position
        {
            get { return parent_ == null ? localPosition : parent_.TransformPoint(localPosition); }
            set { localPosition = parent_ == null ? value : parent_.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parent_ == null ? localRotation_ : parent_.rotation * localRotation_; }
            set { localRotation_ = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
        }

        public Vector3 TransformPoint(Vector3 local)
        {
            return position + rotation * Vector3.Scale(lossyScale, local);
        }

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 s = lossyScale;
            Vector3 v = Quaternion.Inverse(rotation) * (world - position);
            return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
        }

        public Transform parent
        {
            get { return parent_; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get { return parent_ == null ? this : parent_.root; }
        }

        /// <summary>
        /// Keeps the world position and rotation where worldPositionStays is set; an object that
        /// becomes active or inactive through its new parent gets its messages.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (newParent == parent_)
            {
                return;
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Host.Change(gameObject, () =>
            {
                parent_?.children.Remove(this);
                parent_ = newParent;
                newParent?.children.Add(this);
            });
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
        }

        internal void Detach()
        {
            parent_?.children.Remove(this);
            parent_ = null;
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// A direct child by name, or a path of names split by '/'; inactive children too.
        /// </summary>
        public Transform Find(string name)
        {
            Transform found = this;
            foreach (string part in name.Split('/'))
            {
                found = found?.children.Find(c => c.name == part);
            }
            return found;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }

    /// <summary>
    /// A rect of sizeDelta centred on its position. Under another RectTransform it sits on a point
    /// anchor of the parent's rect (anchorMin, (0.5, 0.5) is the centre) and follows that point as
    /// the parent's size changes.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        Vector3 anchoredPosition_;

        Vector3 AnchorPoint
        {
            get
            {
                var p = parent as RectTransform;
                return p == null ? Vector3.zero : new Vector3((anchorMin.x - 0.5f) * p.sizeDelta.x, (anchorMin.y - 0.5f) * p.sizeDelta.y, 0);
            }
        }

        public override Vector3 localPosition
        {
            get { return AnchorPoint + anchoredPosition_; }
            set { anchoredPosition_ = value - AnchorPoint; }
        }

        /// <summary>
        /// Bottom left, top left, top right, bottom right, in world space.
        /// </summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            float x = sizeDelta.x / 2, y = sizeDelta.y / 2;
            fourCornersArray[0] = TransformPoint(new Vector3(-x, -y, 0));
            fourCornersArray[1] = TransformPoint(new Vector3(-x, y, 0));
            fourCornersArray[2] = TransformPoint(new Vector3(x, y, 0));
            fourCornersArray[3] = TransformPoint(new Vector3(x, -y, 0));
        }
    }
}
