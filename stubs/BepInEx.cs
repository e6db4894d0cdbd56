// Plain stand-in for the BepInEx mod loader, and replacement for R2API's reflection utilities.
using System;
using System.Reflection;

namespace BepInEx
{
    public class BaseUnityPlugin
    {
    }

    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The arguments are dropped in this stub, unlike BepInEx, where the attribute keeps them
        /// as its GUID, Name and Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version)
        {
        }
    }

    public class BepInDependency : Attribute
    {
        public BepInDependency(string guid)
        {
        }
    }
}

namespace R2API.Utils
{
    public class R2APISubmoduleDependency : Attribute
    {
        public R2APISubmoduleDependency(params string[] submodules)
        {
        }
    }

    public static class Reflection
    {
        const BindingFlags any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static MethodInfo GetMethodCached(this Type type, string name) => type.GetMethod(name, any);

        public static T GetFieldValue<T>(this object instance, string name) => (T)instance.GetType().GetField(name, any).GetValue(instance);

        public static void SetFieldValue<T>(this object instance, string name, T value) => instance.GetType().GetField(name, any).SetValue(instance, value);
    }
}
