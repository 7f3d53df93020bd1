// Part of the stand-in of the Unity engine: attributes and small enums.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class SerializeField : System.Attribute
    {
    }

    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : System.Attribute
    {
        internal readonly System.Type required;

        // AddComponent adds the required component first when the object has none.
        public RequireComponent(System.Type requiredComponent)
        {
            required = requiredComponent;
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : System.Attribute
    {
    }

    public enum Space
    {
        World = 0,
        Self = 1,
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4,
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }
}
