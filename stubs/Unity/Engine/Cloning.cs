// Part of the stand-in of the Unity engine: Instantiate, which copies an object tree and its serialized state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    internal static partial class Runtime
    {
        private static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();

        // A copy in the scene; the copy's behaviours get Awake and OnEnable top-down once it is complete.
        internal static Object Instantiate(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            if ((object)original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if ((object)source == null)
            {
                return original.CloneAsset();
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            BeginBuild();
            try
            {
                copy = CopyTree(source, null, map);
                copy.name = source.name + "(Clone)";
                if (place)
                {
                    copy.transform.localPosition = position;
                    copy.transform.localRotation = rotation;
                }
                foreach (KeyValuePair<Object, Object> pair in map)
                {
                    if (pair.Key is Component from && !(from is Transform))
                    {
                        CopyFields(from, pair.Value, from.GetType(), map, 0);
                    }
                }
            }
            finally
            {
                EndBuild();
            }
            return original is GameObject ? copy : map[original];
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.activeSelfField = source.activeSelfField;
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            if ((object)parent != null)
            {
                copy.transform.parentField = parent;
                parent.children.Add(copy.transform);
            }
            foreach (Component component in source.components.ToArray())
            {
                if (component is Transform)
                {
                    continue;
                }
                Component made = (Component)Activator.CreateInstance(component.GetType(), true);
                if (component is Behaviour behaviour)
                {
                    ((Behaviour)made).enabledField = behaviour.enabledField;
                }
                map[component] = Attach(copy, made);
            }
            foreach (Transform child in source.transform.children.ToArray())
            {
                CopyTree(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        // The fields the engine would serialize: public ones not [NonSerialized], and [SerializeField] ones.
        private static FieldInfo[] SerializedFields(Type type)
        {
            if (!serializedFields.TryGetValue(type, out FieldInfo[] fields))
            {
                List<FieldInfo> found = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(Declared))
                    {
                        bool marked = field.IsPublic ? !field.IsDefined(typeof(NonSerializedAttribute), false) : field.IsDefined(typeof(SerializeField), true);
                        if (marked && !field.IsInitOnly && !field.IsLiteral && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                        {
                            found.Add(field);
                        }
                    }
                }
                fields = found.ToArray();
                serializedFields[type] = fields;
            }
            return fields;
        }

        private static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo field in SerializedFields(type))
            {
                if (TryCopy(field.GetValue(from), map, depth, out object value))
                {
                    field.SetValue(to, value);
                }
            }
        }

        // Engine objects inside the copied tree map to their copies, others stay; lists and arrays are new;
        // [Serializable] classes are copied field by field; nulls and what the engine does not serialize are left
        // as the copy's own field initializers made them.
        private static bool TryCopy(object value, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = value;
            // Unity's serializer has no null for a serialized list, array or [Serializable] class
            // field and gives the copy a new empty one instead.
            if (value == null)
            {
                return false;
            }
            // Every struct is copied here, including one without [Serializable] that Unity's
            // serializer would skip.
            if (value is string || value.GetType().IsValueType)
            {
                return true;
            }
            // Any engine object is mapped or kept, even when the field is declared as object or as
            // an interface, which Unity's serializer leaves out.
            if (value is Object obj)
            {
                copy = map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                return true;
            }
            Type type = value.GetType();
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                Array source = (Array)value;
                Array array = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    TryCopy(source.GetValue(i), map, depth, out object element);
                    array.SetValue(element, i);
                }
                copy = array;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    TryCopy(item, map, depth, out object element);
                    list.Add(element);
                }
                copy = list;
                return true;
            }
            // Nesting ends after seven levels here; Unity's serializer goes ten deep.
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly && !type.IsGenericType && depth < 7)
            {
                ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
                copy = constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, type, map, depth + 1);
                return true;
            }
            return false;
        }
    }
}
