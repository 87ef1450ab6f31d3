// Stand-in for the Unity engine (UnityEngine): a plain stand-in holding only what the plug-in,
// its other stand-ins and the host example use. It renders, plays and simulates nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name = "";

        private static readonly MethodInfo MemberwiseCloneMethod =
            typeof(object).GetMethod(nameof(MemberwiseClone), BindingFlags.Instance | BindingFlags.NonPublic)!;

        /// <summary>
        /// Copies the object with copies of its components; as in the engine, plain data held by a
        /// component (item data, effect lists, arrays) is copied too, while references to other
        /// objects (prefabs, materials, sprites) are kept.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            var copy = new GameObject(original.name + "(Clone)");
            foreach (var component in original.components)
            {
                var componentCopy = (Component)CopyData(component, true)!;
                componentCopy.gameObject = copy;
                copy.components.Add(componentCopy);
            }

            return copy;
        }

        private static object? CopyData(object? value, bool owned)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum || (value is Object && !owned))
            {
                return value;
            }

            if (value is Array array)
            {
                var arrayCopy = (Array)array.Clone();
                for (int i = 0; i < array.Length; i++)
                {
                    arrayCopy.SetValue(CopyData(array.GetValue(i), false), i);
                }

                return arrayCopy;
            }

            var copy = MemberwiseCloneMethod.Invoke(value, null)!;
            for (var type = value.GetType(); type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(copy, CopyData(field.GetValue(value), false));
                }
            }

            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault()!;

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        // Child objects are not kept, so the object's own components are all there is to search.
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => components.OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject = null!;
    }

    public class MonoBehaviour : Component
    {
    }

    public class Renderer : Component
    {
        public Material sharedMaterial = null!;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class Material : Object
    {
        public Material(string name)
        {
            this.name = name;
        }
    }

    public class AudioSource : Component
    {
        public float volume = 1f;
    }

    public class Sprite : Object
    {
        public int width;
        public int height;
    }

    public static class Mathf
    {
        public static int RoundToInt(float value) => (int)Math.Round(value);
    }
}
