// Stand-in for UnityEngine.Transform: a position, rotation and scale within a parent hierarchy.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only position and rotation are kept when worldPositionStays is true; Unity also adjusts
    /// localScale so the world scale stays the same, which this stub does not.
    /// </summary>
    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get; private set; }

        public Transform root
        {
            get { return parent == null ? this : parent.root; }
        }

        /// <summary>World position, through the parents.</summary>
        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.LocalToWorld().MultiplyPoint3x4(localPosition); }
            set { localPosition = parent == null ? value : parent.LocalToWorld().inverse.MultiplyPoint3x4(value); }
        }

        /// <summary>World rotation, through the parents.</summary>
        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        /// <summary>
        /// Read-only here; Unity's eulerAngles can also be set.
        /// </summary>
        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        internal Matrix4x4 LocalToWorld()
        {
            Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
            return parent == null ? local : parent.LocalToWorld() * local;
        }

        /// <summary>The scale through the parents, ignoring their rotation.</summary>
        internal Vector3 LossyScale()
        {
            return parent == null ? localScale : Vector3.Scale(parent.LossyScale(), localScale);
        }
    }
}
