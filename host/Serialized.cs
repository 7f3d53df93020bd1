// Stands in for the scene file's links: fills the still-empty serialized references of the game's
// components after the host builds a scene object or a prefab.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host
{
    public static class Serialized
    {
        private const int MaxDepth = 4;

        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Component, HashSet<string>> _empty = new System.Runtime.CompilerServices.ConditionalWeakTable<Component, HashSet<string>>();

        /// <summary>Marks fields of COMPONENT that the scene or prefab file leaves empty (None): Fill skips them.</summary>
        public static void LeaveEmpty(Component component, params string[] fields)
        {
            _empty.GetOrCreateValue(component).UnionWith(fields);
        }

        /// <summary>
        /// Every serialized field of a game component under ROOT that holds a GameObject, Transform
        /// or component and is still null gets a blank child of that type named after the field; a
        /// component of the game's own types already in SCOPE is reused instead. Art and sound
        /// fields get blank placeholders. Lists and arrays are left to the tables.
        /// </summary>
        public static void Fill(GameObject root, IEnumerable<GameObject> scope)
        {
            List<GameObject> known = scope.ToList();
            Fill(root, known, 0);
        }

        private static void Fill(GameObject root, List<GameObject> scope, int depth)
        {
            // The array is taken before any child is made, so children that Make adds are not in
            // it; the recursive call in Make fills them instead. Inactive objects are included.
            foreach (MonoBehaviour component in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                // Only components from the assembly of Norveren.SceneController are filled; every
                // other behaviour is skipped.
                if (component.GetType().Assembly != typeof(Norveren.SceneController).Assembly)
                {
                    continue;
                }
                HashSet<string> empty;
                _empty.TryGetValue(component, out empty);
                foreach (FieldInfo field in SerializedFields(component.GetType()))
                {
                    if (empty != null && empty.Contains(field.Name))
                    {
                        continue;
                    }
                    object value = field.GetValue(component);
                    // A UnityEngine.Object is cast so that Unity's overloaded == also treats
                    // destroyed or missing references as null. Any other non-null value, such as a
                    // list or array, is left alone.
                    if (value is UnityEngine.Object && (UnityEngine.Object)value != null || value != null && !(value is UnityEngine.Object))
                    {
                        continue;
                    }
                    // When Make returns null (for example, a missing resource or the depth limit),
                    // the field stays empty.
                    object filled = Make(field, component, scope, depth);
                    if (filled != null)
                    {
                        field.SetValue(component, filled);
                    }
                }
            }
        }

        private static object Make(FieldInfo field, MonoBehaviour owner, List<GameObject> scope, int depth)
        {
            Type type = field.FieldType;
            // Art and sound are loaded from Resources by the field's name. If no such asset
            // exists, the field stays null.
            if (type == typeof(Texture) || type == typeof(Texture2D) || type == typeof(AudioClip) || type == typeof(Material))
            {
                return Resources.Load(field.Name, type);
            }
            // Types other than GameObject or a concrete component are not made. This includes the
            // base classes MonoBehaviour, Behaviour and Component, which name no component to add.
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type) || type == typeof(MonoBehaviour) || type == typeof(Behaviour) || type == typeof(Component))
            {
                return null;
            }
            // Transform is never reused, since each new child brings its own; only the owner's own
            // component types are searched for.
            if (typeof(Component).IsAssignableFrom(type) && type != typeof(Transform) && type.Assembly == owner.GetType().Assembly)
            {
                Component existing = Find(type, scope, owner.gameObject);
                if (existing != null)
                {
                    return existing;
                }
            }
            // Abstract types cannot be added to an object. The depth limit stops chains in which
            // each new component makes another. For example, with MaxDepth 4, a child made at
            // depth 3 gets its fields filled at depth 4, where Make returns null.
            if (type.IsAbstract || depth >= MaxDepth)
            {
                return null;
            }
            GameObject child = new GameObject(field.Name);
            // Parenting under the owner keeps the child inside the owner's hierarchy, so a later
            // Find can also reuse it.
            child.transform.parent = owner.transform;
            if (type == typeof(GameObject))
            {
                return child;
            }
            if (type == typeof(Transform))
            {
                return child.transform;
            }
            Component made = child.AddComponent(type);
            // The new component's own empty fields are filled one level deeper.
            Fill(child, scope, depth + 1);
            return made;
        }

        private static Component Find(Type type, List<GameObject> scope, GameObject owner)
        {
            // The owner's topmost ancestor is searched after the scope objects, so a match in
            // scope wins.
            Transform top = owner.transform;
            while (top.parent != null)
            {
                top = top.parent;
            }
            foreach (GameObject root in scope.Concat(new[] { top.gameObject }))
            {
                // Scope entries destroyed since Fill began compare equal to null and are skipped.
                if (root == null)
                {
                    continue;
                }
                Component found = root.GetComponentsInChildren<MonoBehaviour>(true).FirstOrDefault(c => type.IsInstanceOfType(c));
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            // Each class from the component's own type up to MonoBehaviour is read with
            // DeclaredOnly, so private fields of base classes are found once each.
            for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Readonly, NonSerialized and delegate fields are skipped. Of the rest, only
                    // public fields or fields marked SerializeField are kept.
                    if (field.IsInitOnly || field.IsNotSerialized || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    if (field.IsPublic || field.GetCustomAttribute<SerializeField>() != null)
                    {
                        yield return field;
                    }
                }
            }
        }
    }
}
