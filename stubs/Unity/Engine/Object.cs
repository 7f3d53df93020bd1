// Part of the stand-in of the Unity engine: the base of every engine object.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Object
    {
        private string _name = "";
        internal bool destroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return _name;
        }

        internal virtual void SetName(string value)
        {
            _name = value;
        }

        public static Object Instantiate(Object original)
        {
            return Runtime.Instantiate(original, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Runtime.Instantiate(original, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Runtime.Instantiate(original, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Runtime.Instantiate(original, true, position, rotation);
        }

        // Takes effect at the end of the frame, or t seconds (scaled time) later.
        public static void Destroy(Object obj, float t = 0f)
        {
            Runtime.Destroy(obj, t);
        }

        public static void DestroyObject(Object obj)
        {
            Runtime.Destroy(obj, 0f);
        }

        public static void DestroyImmediate(Object obj)
        {
            Runtime.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if ((object)go != null)
            {
                // A child's root is kept here; Unity keeps only root objects, warning and doing
                // nothing for a child.
                go.transform.root.gameObject.keepOnLoad = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            List<Object> found = Live(type, true);
            return found.Count > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Live(typeof(T), false).ConvertAll(o => (T)o).ToArray();
        }

        // Objects of active scene objects, in creation order.
        private static List<Object> Live(Type type, bool first)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in Runtime.objects)
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                found.AddRange(go.components.FindAll(type.IsInstanceOfType));
                if (first && found.Count > 0)
                {
                    break;
                }
            }
            return found;
        }

        // A destroyed object equals null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object exists)
        {
            return exists != null;
        }

        // Equals(null) is true for a destroyed object too, as in the engine; otherwise an object equals
        // only itself (so lists of objects keep finding the very one), and its hash stays its own.
        public override bool Equals(object other)
        {
            return other == null ? destroyed : ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        internal Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.destroyed = false;
            copy._name = GetName() + "(Clone)";
            return copy;
        }
    }
}
