// Part of the stand-in of the Unity engine: components and behaviours.
using System.Collections;
using StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Component, this one has no tag, CompareTag, GetComponents or
    /// GetComponent(Type).
    /// </summary>
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner.transform; }
        }

        internal override string GetName()
        {
            return (object)owner == null ? base.GetName() : owner.name;
        }

        internal override void SetName(string value)
        {
            if ((object)owner == null)
            {
                base.SetName(value);
            }
            else
            {
                owner.name = value;
            }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return owner.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return owner.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return owner.GetComponentInParent<T>();
        }

        public void SendMessage(string methodName)
        {
            owner.SendMessage(methodName);
        }

        public void SendMessage(string methodName, object value)
        {
            owner.SendMessage(methodName, value);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            owner.SendMessage(methodName, value, options);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;

        // Turning a behaviour on or off calls its OnEnable or OnDisable.
        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField != value)
                {
                    enabledField = value;
                    if (this is MonoBehaviour behaviour)
                    {
                        Runtime.EnabledChanged(behaviour);
                    }
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool enabledState;
        internal Runtime.Messages messages;

        public static void print(object message)
        {
            Debug.Log(message);
        }

        public void Invoke(string methodName, float time)
        {
            Runtime.Invoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Runtime.Invoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            Runtime.CancelInvoke(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            Runtime.CancelInvoke(this, methodName);
        }

        public bool IsInvoking()
        {
            return Runtime.IsInvoking(this, null);
        }

        public bool IsInvoking(string methodName)
        {
            return Runtime.IsInvoking(this, methodName);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Runtime.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return Runtime.StartCoroutine(this, methodName, false, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            return Runtime.StartCoroutine(this, methodName, true, value);
        }

        public void StopCoroutine(string methodName)
        {
            Runtime.StopCoroutines(this, co => co.methodName == methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Runtime.StopCoroutines(this, co => co.routine == routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Runtime.StopCoroutines(this, co => co == routine);
        }

        public void StopAllCoroutines()
        {
            Runtime.StopCoroutines(this, co => true);
        }
    }
}
