// Stand-in for UnityEngine's small pieces: attributes, enums (KeyCode, Space), ScriptableObject,
// and the namespaces UnityEngine.SceneManagement and UnityEngine.SocialPlatforms.Impl that the game imports.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        /// <summary>
        /// Only the one-type constructor exists; Unity also has two- and three-type ones that fill
        /// m_Type1 and m_Type2.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public readonly string menuItem;
        public ContextMenu(string itemName) { menuItem = itemName; }
    }

    public enum Space { World, Self }

    /// <summary>
    /// Only five of Unity's KeyCode members are declared here.
    /// </summary>
    public enum KeyCode { Escape = 27, Plus = 43, Minus = 45, Equals = 61, P = 112 }

    public class ScriptableObject : Object { }
}

namespace UnityEngine.SceneManagement
{
    // imported (SpikeTrap.cs) but not called
    public static class SceneManager { }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    // imported (KeyCard.cs) but not called
    public class UserProfile { }
}
