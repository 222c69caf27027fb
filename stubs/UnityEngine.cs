// Stand-in for the Unity engine: only the members that Rested Brews, its Jotunn stand-in and the example host call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string m_objectName;

        public virtual string name { get { return m_objectName; } set { m_objectName = value; } }

        /// <summary>
        /// Copies keep the original's name and no Awake runs on them; Unity adds a (Clone) suffix
        /// to the name and wakes the clone's components.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            GameObject clone = new GameObject(original.name);
            foreach (Component component in original.Components)
            {
                Component copy = component.CloneFor(clone);
                clone.Components.Add(copy);
            }
            return clone;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Awake runs at once, as in Unity for an active object, but Start, OnEnable and Update are
        /// never called here.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            Components.Add(component);
            for (Type type = typeof(T); type != null; type = type.BaseType)
            {
                MethodInfo awake = type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (awake != null)
                {
                    awake.Invoke(component, null);
                    break;
                }
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return Components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// There is no hierarchy here, so only the object's own components are returned, whereas
        /// Unity also searches its children.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            return Components.OfType<T>().ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        internal virtual Component CloneFor(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color operator *(Color x, Color y)
        {
            return new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
        }

        public override string ToString()
        {
            return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    public struct Quaternion
    {
    }

    public static class Mathf
    {
        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            m_colors = new Dictionary<string, Color>(source.m_colors);
        }

        public Color color { get { return m_colors["_Color"]; } set { m_colors["_Color"] = value; } }

        public bool HasProperty(string propertyName)
        {
            return m_colors.ContainsKey(propertyName);
        }
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];

        internal override Component CloneFor(GameObject owner)
        {
            Renderer copy = (Renderer)base.CloneFor(owner);
            copy.sharedMaterials = (Material[])sharedMaterials.Clone();
            return copy;
        }
    }

    public class Sprite : Object
    {
    }
}
