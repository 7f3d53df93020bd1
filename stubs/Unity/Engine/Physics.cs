// Part of the stand-in of the Unity engine: box colliders and rays cast along the z axis.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Tests only box colliders, each as a box aligned with the world axes whatever its rotation,
    /// and uses only the sign of the ray's z direction. Unity, by contrast, casts in any direction
    /// against every collider shape and honours layers.
    /// </summary>
    public static class Physics
    {
        // The nearest enabled box collider of an active object that the ray meets, the ray going along z.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            float direction = ray.direction.z < 0f ? -1f : 1f;
            float nearest = float.MaxValue;
            foreach (GameObject go in Runtime.objects)
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component component in go.components)
                {
                    if (!(component is BoxCollider box) || !box.enabled)
                    {
                        continue;
                    }
                    Vector3 center = box.transform.TransformPoint(box.center);
                    Vector3 scale = box.transform.lossyScale;
                    Vector3 half = new Vector3(Math.Abs(scale.x * box.size.x), Math.Abs(scale.y * box.size.y), Math.Abs(scale.z * box.size.z)) * 0.5f;
                    float along = (center.z - ray.origin.z) * direction;
                    if (Math.Abs(ray.origin.x - center.x) > half.x || Math.Abs(ray.origin.y - center.y) > half.y || along + half.z < 0f)
                    {
                        continue;
                    }
                    // A box around the ray's origin is hit at distance 0, whereas Unity reports no
                    // hit for a collider the ray starts inside.
                    float distance = Math.Max(0f, along - half.z);
                    if (distance < nearest)
                    {
                        nearest = distance;
                        hitInfo = new RaycastHit(box, ray.origin + new Vector3(0f, 0f, distance * direction));
                    }
                }
            }
            return nearest != float.MaxValue;
        }
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }

        public Vector3 origin { get; }

        public Vector3 direction { get; }
    }

    public struct RaycastHit
    {
        internal RaycastHit(Collider collider, Vector3 point)
        {
            this.collider = collider;
            this.point = point;
        }

        public Collider collider { get; }

        public Vector3 point { get; }

        public Transform transform
        {
            get { return (object)collider == null ? null : collider.transform; }
        }
    }

    public class Collider : Component
    {
        [SerializeField]
        private bool _enabled = true;

        [SerializeField]
        private bool _isTrigger;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public bool isTrigger
        {
            get { return _isTrigger; }
            set { _isTrigger = value; }
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField]
        private Vector3 _center;

        [SerializeField]
        private Vector3 _size = Vector3.one;

        public Vector3 center
        {
            get { return _center; }
            set { _center = value; }
        }

        public Vector3 size
        {
            get { return _size; }
            set { _size = value; }
        }
    }

    public struct LayerMask
    {
        private static readonly List<string> names = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
        };

        // The engine's built-in layers keep their numbers; other names get the next free one from 8 on.
        public static int NameToLayer(string layerName)
        {
            // Unity gives -1 for a name not set up in the project, where this stub hands out a new
            // layer.
            int index = names.IndexOf(layerName);
            if (index < 0 && !string.IsNullOrEmpty(layerName) && names.Count < 32)
            {
                names.Add(layerName);
                index = names.Count - 1;
            }
            return index;
        }
    }
}
