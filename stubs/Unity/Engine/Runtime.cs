// Part of the stand-in of the Unity engine: the object registry, the life cycle and message dispatch.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    internal static partial class Runtime
    {
        // Live scene objects and behaviours in creation order; destroyed ones are dropped at the end of a frame.
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

        // While above zero, new objects are prefab assets: outside the scene and without a life cycle.
        internal static int assetDepth;

        // While above zero, Awake and OnEnable wait in pending until the outermost EndBuild.
        private static int buildDepth;
        private static List<MonoBehaviour> pending = new List<MonoBehaviour>();

        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
        private static readonly Dictionary<(Type, string, Type, bool), MethodInfo> methodCache = new Dictionary<(Type, string, Type, bool), MethodInfo>();

        // The engine messages a behaviour type defines, found once per type.
        internal sealed class Messages
        {
            internal MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;
        }

        internal static void Register(GameObject go)
        {
            if (assetDepth > 0)
            {
                go.isAsset = true;
            }
            else
            {
                objects.Add(go);
            }
        }

        internal static T Attach<T>(GameObject go, T component) where T : Component
        {
            component.owner = go;
            go.components.Add(component);
            if (!(component is MonoBehaviour behaviour))
            {
                return component;
            }
            behaviour.messages = MessagesOf(behaviour.GetType());
            if (go.isAsset)
            {
                return component;
            }
            behaviours.Add(behaviour);
            if (buildDepth > 0)
            {
                pending.Add(behaviour);
            }
            else if (go.activeInHierarchy)
            {
                Wake(behaviour);
            }
            return component;
        }

        // Adds the component after the ones its [RequireComponent] attributes ask for.
        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (require.required != null && (object)go.GetComponent(require.required) == null)
                {
                    AddComponent(go, require.required);
                }
            }
            return Attach(go, (Component)Activator.CreateInstance(type, true));
        }

        internal static void BeginBuild()
        {
            buildDepth++;
        }

        internal static void EndBuild()
        {
            if (buildDepth == 0 || --buildDepth > 0)
            {
                return;
            }
            List<MonoBehaviour> woken = pending;
            pending = new List<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in woken)
            {
                if (!behaviour.destroyed && behaviour.owner.activeInHierarchy)
                {
                    Wake(behaviour);
                }
            }
        }

        // Awake once, then OnEnable if the behaviour is on and its object active.
        private static void Wake(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, behaviour.messages.Awake);
            }
            if (behaviour.enabledField && !behaviour.enabledState && !behaviour.destroyed && behaviour.owner.activeInHierarchy)
            {
                behaviour.enabledState = true;
                Call(behaviour, behaviour.messages.OnEnable);
            }
        }

        private static void Disable(MonoBehaviour behaviour)
        {
            if (behaviour.enabledState)
            {
                behaviour.enabledState = false;
                Call(behaviour, behaviour.messages.OnDisable);
            }
        }

        internal static void EnabledChanged(MonoBehaviour behaviour)
        {
            if ((object)behaviour.owner == null || behaviour.owner.isAsset || !behaviour.awoken || behaviour.destroyed)
            {
                return;
            }
            if (!behaviour.enabledField)
            {
                Disable(behaviour);
            }
            else if (behaviour.owner.activeInHierarchy)
            {
                Wake(behaviour);
            }
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.activeSelfField == value || go.destroyed)
            {
                return;
            }
            bool wasActive = go.activeInHierarchy;
            go.activeSelfField = value;
            if (go.activeInHierarchy != wasActive)
            {
                HierarchyChanged(go, !wasActive);
            }
        }

        // The object (and those of its descendants that are active themselves) went active or inactive.
        internal static void HierarchyChanged(GameObject root, bool active)
        {
            if (root.isAsset)
            {
                return;
            }
            List<GameObject> tree = new List<GameObject>();
            AddTree(root, false, tree);
            foreach (GameObject go in tree)
            {
                foreach (MonoBehaviour behaviour in BehavioursOf(go))
                {
                    if (!active)
                    {
                        Disable(behaviour);
                        StopCoroutines(behaviour, co => true);
                    }
                    else if (buildDepth > 0)
                    {
                        pending.Add(behaviour);
                    }
                    else if (!behaviour.destroyed && go.activeInHierarchy)
                    {
                        Wake(behaviour);
                    }
                }
            }
        }

        // The object and its descendants, depth first; inactive ones (with their subtrees) left out unless asked.
        internal static List<GameObject> Tree(GameObject root, bool includeInactive)
        {
            List<GameObject> found = new List<GameObject>();
            if (includeInactive || root.activeInHierarchy)
            {
                AddTree(root, includeInactive, found);
            }
            return found;
        }

        // The object itself, then its descendants that are active themselves (or all of them).
        private static void AddTree(GameObject go, bool includeInactive, List<GameObject> found)
        {
            found.Add(go);
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (includeInactive || child.gameObject.activeSelfField)
                {
                    AddTree(child.gameObject, includeInactive, found);
                }
            }
        }

        internal static List<MonoBehaviour> BehavioursOf(GameObject go)
        {
            List<MonoBehaviour> found = new List<MonoBehaviour>();
            foreach (Component c in go.components)
            {
                if (c is MonoBehaviour behaviour)
                {
                    found.Add(behaviour);
                }
            }
            return found;
        }

        internal static void Destroy(Object obj, float delay)
        {
            if ((object)obj != null)
            {
                destroyQueue.Add((obj, Time.now + delay));
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. Destroy the game object instead.");
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour)
                {
                    Disable(behaviour);
                    if (behaviour.awoken)
                    {
                        Call(behaviour, behaviour.messages.OnDestroy);
                    }
                    Unschedule(behaviour);
                }
                component.destroyed = true;
                component.owner.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        // OnDisable, then OnDestroy, for the object and all its descendants; then they are gone.
        private static void DestroyGameObject(GameObject root)
        {
            if (root.destroying)
            {
                return;
            }
            List<GameObject> tree = Tree(root, true);
            tree.ForEach(go => go.destroying = true);
            foreach (GameObject go in tree)
            {
                BehavioursOf(go).ForEach(Disable);
            }
            foreach (GameObject go in tree)
            {
                foreach (MonoBehaviour behaviour in BehavioursOf(go))
                {
                    if (behaviour.awoken && !behaviour.destroyed)
                    {
                        Call(behaviour, behaviour.messages.OnDestroy);
                    }
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components)
                {
                    if (c is MonoBehaviour behaviour)
                    {
                        Unschedule(behaviour);
                    }
                    c.destroyed = true;
                }
                go.destroyed = true;
            }
            Transform parent = root.transform.parentField;
            if ((object)parent != null)
            {
                parent.children.Remove(root.transform);
                root.transform.parentField = null;
            }
        }

        internal static Messages MessagesOf(Type type)
        {
            if (!messageCache.TryGetValue(type, out Messages m))
            {
                m = new Messages
                {
                    Awake = FindMethod(type, "Awake", false, null),
                    OnEnable = FindMethod(type, "OnEnable", false, null),
                    Start = FindMethod(type, "Start", false, null),
                    FixedUpdate = FindMethod(type, "FixedUpdate", false, null),
                    Update = FindMethod(type, "Update", false, null),
                    LateUpdate = FindMethod(type, "LateUpdate", false, null),
                    OnDisable = FindMethod(type, "OnDisable", false, null),
                    OnDestroy = FindMethod(type, "OnDestroy", false, null),
                    OnApplicationQuit = FindMethod(type, "OnApplicationQuit", false, null),
                };
                messageCache[type] = m;
            }
            return m;
        }

        // The method a message by name reaches: private or public, declared on the type or a base of it.
        // With an argument, a one-parameter method that accepts it comes first, else a parameterless one.
        internal static MethodInfo FindMethod(Type type, string name, bool hasArgument, object argument)
        {
            Type argumentType = argument?.GetType();
            var key = (type, name, argumentType, hasArgument);
            if (methodCache.TryGetValue(key, out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo withArgument = null;
            MethodInfo without = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(Declared))
                {
                    if (method.Name != name || method.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length == 0)
                    {
                        without = without ?? method;
                    }
                    else if (hasArgument && parameters.Length == 1 && withArgument == null && Accepts(parameters[0].ParameterType, argumentType))
                    {
                        withArgument = method;
                    }
                }
            }
            MethodInfo found = withArgument ?? without;
            methodCache[key] = found;
            return found;
        }

        private static bool Accepts(Type parameter, Type argument)
        {
            if (argument == null)
            {
                return !parameter.IsValueType || Nullable.GetUnderlyingType(parameter) != null;
            }
            return parameter.IsAssignableFrom(argument);
        }

        // Calls a game method; an exception is logged and does not stop the caller, as in the engine.
        internal static object Call(MonoBehaviour target, MethodInfo method, params object[] arguments)
        {
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, arguments.Length == 0 ? null : arguments);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        // SendMessage: every behaviour of an active object, enabled or not, that has the method.
        internal static void SendMessage(GameObject go, string name, bool hasArgument, object argument, SendMessageOptions options)
        {
            if (go.destroyed || !go.activeInHierarchy)
            {
                return;
            }
            bool received = false;
            foreach (MonoBehaviour behaviour in BehavioursOf(go))
            {
                MethodInfo method = FindMethod(behaviour.GetType(), name, hasArgument, argument);
                if (method != null && !behaviour.destroyed)
                {
                    received = true;
                    Call(behaviour, method, method.GetParameters().Length == 0 ? Array.Empty<object>() : new[] { argument });
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + name + " has no receiver!");
            }
        }
    }
}
