// Part of the stand-in of the Unity engine: position, rotation, scale and the object tree.
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 position
        {
            get { return (object)parentField == null ? _localPosition : parentField.TransformPoint(_localPosition); }
            set { _localPosition = (object)parentField == null ? value : parentField.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return (object)parentField == null ? _localRotation : parentField.rotation * _localRotation; }
            set { _localRotation = (object)parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return (object)parentField == null ? _localScale : Vector3.Scale(parentField.lossyScale, _localScale); }
        }

        // Setting the parent keeps the world position, rotation and scale.
        public Transform parent
        {
            get { return parentField; }
            set { SetParent(value, true); }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        /// <summary>
        /// Internal in this stub, while Unity's Transform.root is public.
        /// </summary>
        internal Transform root
        {
            get { return (object)parentField == null ? this : parentField.root; }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if ((object)parent == parentField)
            {
                return;
            }
            for (Transform t = parent; (object)t != null; t = t.parentField)
            {
                if (t == this)
                {
                    Debug.LogError("Cannot make '" + name + "' a child of itself or of its own child.");
                    return;
                }
            }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            if ((object)parentField != null)
            {
                parentField.children.Remove(this);
            }
            parentField = parent;
            if ((object)parent != null)
            {
                parent.children.Add(this);
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                _localScale = (object)parent == null ? worldScale : Vector3.Divide(worldScale, parent.lossyScale);
            }
            if (gameObject.activeInHierarchy != wasActive)
            {
                Runtime.HierarchyChanged(gameObject, !wasActive);
            }
        }

        // A child by name, or a descendant by a path such as "Panel/Label"; inactive ones included.
        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                current = current.children.Find(child => child.gameObject.name == part);
                if ((object)current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, where Unity
        /// throws its own exception for a child out of bounds.
        /// </summary>
        public Transform GetChild(int index)
        {
            return children[index];
        }

        public int GetSiblingIndex()
        {
            if ((object)parentField != null)
            {
                return parentField.children.IndexOf(this);
            }
            int index = 0;
            foreach (GameObject go in Runtime.objects)
            {
                if (go == gameObject)
                {
                    break;
                }
                if (!go.destroyed && (object)go.transform.parentField == null)
                {
                    index++;
                }
            }
            return index;
        }

        public void Translate(Vector3 translation)
        {
            Translate(translation, Space.Self);
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : rotation * translation;
        }

        public void Rotate(Vector3 axis, float angle)
        {
            _localRotation = _localRotation * Quaternion.AngleAxis(angle, axis);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }

        // Enumerates the children as they are when the loop starts.
        public IEnumerator GetEnumerator()
        {
            // Unity's enumerator instead reads the live children by index, so there a child that
            // moves to another parent during the loop can make it skip the next one.
            return children.ToArray().GetEnumerator();
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = _localPosition + _localRotation * Vector3.Scale(_localScale, point);
            return (object)parentField == null ? inParent : parentField.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = (object)parentField == null ? point : parentField.InverseTransformPoint(point);
            return Vector3.Divide(Quaternion.Inverse(_localRotation) * (inParent - _localPosition), _localScale);
        }
    }
}
