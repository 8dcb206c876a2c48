using System.Reflection;

namespace CyvoDor.Tests
{
    /// <summary>
    /// Reaches the program's private controls and handlers, as a user reaches them on screen.
    /// </summary>
    internal static class Private
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        public static T Get<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, Any).GetValue(owner);
        }

        public static object Call(object owner, string name, params object[] arguments)
        {
            return owner.GetType().GetMethod(name, Any).Invoke(owner, arguments);
        }
    }
}
