// Stand-in for the Unity engine's object model (UnityEngine): objects with Unity's "destroyed equals
// null", game objects with components, a transform hierarchy with real math, Instantiate that copies a
// hierarchy, and the engine's messages (Awake on AddComponent, OnDestroy on Destroy, SendMessage).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool _destroyed;
        private string _name = "";

        public virtual string name { get => _name; set => _name = value; }

        private static Object? Alive(Object? o) => o is null || o._destroyed ? null : o;

        public static bool operator ==(Object? a, Object? b) => ReferenceEquals(Alive(a), Alive(b));
        public static bool operator !=(Object? a, Object? b) => !(a == b);
        public static implicit operator bool(Object? o) => Alive(o) is not null;
        public override bool Equals(object? other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>A shallow copy; types holding their own data copy it here.</summary>
        protected virtual Object Copy() => (Object)MemberwiseClone();

        /// <summary>
        /// Copies an object. A game object is copied with its children and components, and every
        /// reference inside the copy to a part of the original points at that part's copy.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            // No Awake or OnEnable runs on the copied behaviours in this stub. Unity calls them at
            // once on copies that are active.
            Object copy = original is GameObject gameObject ? CopyTree(gameObject, null, map) : original.Copy();
            foreach (var component in map.Values.OfType<Component>())
            {
                for (var type = component.GetType(); type != typeof(Object); type = type.BaseType!)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(component) is Object target && map.TryGetValue(target, out var mapped))
                            field.SetValue(component, mapped);
                    }
                }
            }
            copy.name = original.name + "(Clone)";
            return (T)copy;
        }

        private static GameObject CopyTree(GameObject source, Transform? parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var component in source.Components.Where(c => c is not Transform))
            {
                var clone = (Component)component.Copy();
                map[component] = clone;
                copy.Attach(clone);
            }
            foreach (var child in source.transform.Children.ToList())
                CopyTree(child.gameObject, copy.transform, map);
            return copy;
        }

        /// <summary>The object compares equal to null from now on; a game object takes its children along.</summary>
        public static void Destroy(Object obj)
        {
            // Everything here takes effect at once. Unity's Destroy waits until after the current
            // frame's updates, so until then the object still compares unequal to null.
            if (obj == null)
                return;
            if (obj is GameObject gameObject)
            {
                foreach (var child in gameObject.transform.Children.ToList())
                    Destroy(child.gameObject);
                // OnDestroy is sent here even to an object that was never active. Unity sends it
                // only to objects that have been active.
                gameObject.SendMessage("OnDestroy");
                foreach (var component in gameObject.Components)
                    component._destroyed = true;
                gameObject.transform.SetParent(null, false);
                GameObject.All.Remove(gameObject);
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour)
                    component.Invoke("OnDestroy");
                component.gameObject.Components.Remove(component);
            }
            obj._destroyed = true;
        }

        internal void Invoke(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(this, null);
    }

    public sealed class GameObject : Object
    {
        /// <summary>Every live game object, prefabs included.</summary>
        internal static readonly List<GameObject> All = new();

        internal readonly List<Component> Components = new();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            All.Add(this);
        }

        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here. In Unity, activating an object also runs Awake the first
        /// time and OnEnable, and deactivating runs OnDisable, on its behaviours and on those of
        /// its children.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        internal void Attach(Component component)
        {
            component.gameObject = this;
            Components.Add(component);
        }

        /// <summary>Adds a component; a MonoBehaviour's Awake runs at once when the object is active.</summary>
        public T AddComponent<T>() where T : Component
        {
            // Only Awake runs here. Unity also calls OnEnable at once, and Start before the next
            // update.
            var component = Activator.CreateInstance<T>();
            Attach(component);
            if (component is MonoBehaviour && activeInHierarchy)
                component.Invoke("Awake");
            return component;
        }

        /// <summary>Calls the named method on every MonoBehaviour of this object, as the engine's messages do.</summary>
        public void SendMessage(string methodName)
        {
            // A method that no behaviour has is skipped silently here. With its default option,
            // Unity's SendMessage logs an error when nothing receives it.
            foreach (var behaviour in Components.OfType<MonoBehaviour>().ToList())
                behaviour.Invoke(methodName);
        }

        public T? GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        public T? GetComponentInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
                return Array.Empty<T>();
            return GetComponents<T>()
                .Concat(transform.Children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; } = null!;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T? GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public enum Space
    {
        World,
        Self
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new();

        public Transform? parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        /// <summary>With worldPositionStays the world position and rotation are kept, otherwise the local values.</summary>
        public void SetParent(Transform? newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parent?.Children.Remove(this);
            parent = newParent;
            parent?.Children.Add(this);
            if (worldPositionStays)
                SetPositionAndRotation(worldPosition, worldRotation);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent == null ? inParent : parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = parent == null ? point : parent.InverseTransformPoint(point);
            Vector3 unscaled = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(unscaled.x / localScale.x, unscaled.y / localScale.y, unscaled.z / localScale.z);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        /// <summary>
        /// This stub matches only direct children by exact name. Unity's Find also takes a path
        /// such as "a/b" to look deeper.
        /// </summary>
        public Transform? Find(string childName) => Children.FirstOrDefault(child => child.name == childName);

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.World)
                rotation = Quaternion.AngleAxis(angle, axis) * rotation;
            else
                localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        }
    }

    public static class Resources
    {
        /// <summary>Every live object of the type, inactive objects and prefabs included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            GameObject.All.SelectMany(g => g.Components.Prepend<Object>(g)).OfType<T>().ToArray();
    }

    public static class LayerMask
    {
        private static readonly string[] BuiltInLayers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>-1 when no layer has that name.</summary>
        public static int NameToLayer(string layerName) =>
            string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(BuiltInLayers, layerName);
    }
}
