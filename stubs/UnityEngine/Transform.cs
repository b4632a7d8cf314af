// Stands in for Unity's Transform: the parent/child hierarchy with local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        Vector3 localPositionValue = Vector3.zero;
        Quaternion localRotationValue = Quaternion.identity;
        Vector3 localScaleValue = Vector3.one;
        [System.NonSerialized] bool worldDirty = true;
        [System.NonSerialized] Vector3 worldPosition;
        [System.NonSerialized] Quaternion worldRotation;
        [System.NonSerialized] Vector3 worldScale;

        public Vector3 localPosition
        {
            get { return localPositionValue; }
            set { localPositionValue = value; Invalidate(); }
        }

        public Quaternion localRotation
        {
            get { return localRotationValue; }
            set { localRotationValue = value; Invalidate(); }
        }

        public Vector3 localScale
        {
            get { return localScaleValue; }
            set { localScaleValue = value; Invalidate(); }
        }

        /// <summary>The world values are cached; a change marks the whole subtree for recomputing.</summary>
        void Invalidate()
        {
            if (worldDirty) return;
            worldDirty = true;
            foreach (var child in children) child.Invalidate();
        }

        /// <summary>After Instantiate has written the local values straight into the fields.</summary>
        internal void InvalidateTree()
        {
            worldDirty = true;
            foreach (var child in children) child.InvalidateTree();
        }

        void Recompute()
        {
            if (!worldDirty) return;
            if (parentTransform == null)
            {
                worldPosition = localPositionValue;
                worldRotation = localRotationValue;
                worldScale = localScaleValue;
            }
            else
            {
                parentTransform.Recompute();
                worldPosition = parentTransform.worldPosition + parentTransform.worldRotation * Vector3.Scale(parentTransform.worldScale, localPositionValue);
                worldRotation = parentTransform.worldRotation * localRotationValue;
                worldScale = Vector3.Scale(parentTransform.worldScale, localScaleValue);
            }
            worldDirty = false;
        }

        internal void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
            foreach (var child in other.children.ToList()) child.SetParent(this, false);
            var oldParent = other.parentTransform;
            if (oldParent != null)
            {
                int index = oldParent.children.IndexOf(other);
                oldParent.children[index] = this;
                parentTransform = oldParent;
            }
            Invalidate();
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentTransform) return;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
            Invalidate();
            if (parent != null) gameObject.dontDestroyOnLoad = false;
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            Engine.Refresh(gameObject);
        }

        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place in this stub, while Unity's SetSiblingIndex reorders a
            // root object among the scene's root objects.
            if (parentTransform == null) return;
            var siblings = parentTransform.children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public Transform Find(string name)
        {
            Transform current = this;
            foreach (var part in name.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.gameObject.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Vector3 position
        {
            get { Recompute(); return worldPosition; }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { Recompute(); return worldRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { Recompute(); return worldScale; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 scale = lossyScale;
            return new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public void LookAt(Transform target) => LookAt(target.position);

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(direction);
        }

        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));

        static float Divide(float value, float by) => by == 0f ? 0f : value / by;
    }
}
