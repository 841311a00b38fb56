// Stand-in for Unity's UnityEngine object model (Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour, ScriptableObject): plain C# objects in a small simulated scene.
// Nothing is drawn; the loop that sends the MonoBehaviour messages lives in World.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objName = "";
        internal bool destroyed;

        public string name { get => GetName(); set => SetName(value ?? ""); }
        internal virtual string GetName() => objName;
        internal virtual void SetName(string value) => objName = value;
        internal Object ShallowCopy() => (Object)MemberwiseClone();

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aLive = a, bLive = b;
            if (!aLive || !bLive) return aLive == bLive;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static T Instantiate<T>(T original) where T : Object => (T)Copier.Activate(Copier.Copy(original, null));

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)Copier.Activate(Copier.Copy(original, parent));

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var copy = Copier.Copy(original, null);
            var t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return (T)Copier.Activate(copy);
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            World.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() { destroyed = true; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            so.name = "";
            return so;
        }
    }

    public enum PrimitiveType { Sphere }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        /// <summary>False for assets (prefabs loaded or built as content): they get no messages.</summary>
        internal bool inScene = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObjectRef = this });
            World.Register(this);
        }

        internal GameObject(string name, bool scene)
        {
            this.name = name;
            inScene = scene;
            components.Add(new Transform { gameObjectRef = this });
            if (scene) World.Register(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelfFlag) return false;
                var p = transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        internal bool Live => inScene && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool before = activeInHierarchy;
            activeSelfFlag = value;
            bool after = activeInHierarchy;
            if (!inScene || before == after) return;
            foreach (var b in GetComponentsInChildren<MonoBehaviour>(true).ToList())
            {
                if (after) World.Wake(b);
                else if (b.enabled && b.awoken) World.Send(b, "OnDisable");
            }
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<SphereCollider>();
            return go;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = AttachNew(type);
            if (c is ParticleSystem && GetComponent<ParticleSystemRenderer>() == null)
                AttachNew(typeof(ParticleSystemRenderer));
            if (c is MonoBehaviour mb && Live) World.Wake(mb);
            return c;
        }

        /// <summary>Builds and attaches a component without sending messages (used by AddComponent and the copier).</summary>
        internal Component AttachNew(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectRef = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (go.destroyed || (!includeInactive && !go.activeSelfFlag)) return;
            foreach (var c in go.components) if (!c.destroyed && c is T t) list.Add(t);
            foreach (var child in go.transform.children.ToList()) Collect(child.gameObject, includeInactive, list);
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToList()) child.gameObject.DestroyNow();
            bool live = Live;
            foreach (var c in components.ToList())
            {
                if (live && c is MonoBehaviour mb && mb.awoken)
                {
                    if (mb.enabled) World.Send(mb, "OnDisable");
                    World.Send(mb, "OnDestroy");
                }
                c.destroyed = true;
            }
            transform.parent?.children.Remove(transform);
            destroyed = true;
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectRef;
        public GameObject gameObject => gameObjectRef;
        internal override string GetName() => gameObjectRef is null ? base.GetName() : gameObjectRef.name;
        internal override void SetName(string value) { if (!(gameObjectRef is null)) gameObjectRef.name = value; }
        public Transform transform => gameObjectRef?.transform;
        public T GetComponent<T>() => gameObjectRef.GetComponent<T>();
        public Component GetComponent(Type type) => gameObjectRef.GetComponent(type);
        public T[] GetComponents<T>() => gameObjectRef.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObjectRef.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObjectRef.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentsInChildren<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Transform) { gameObjectRef.DestroyNow(); return; }
            if (this is MonoBehaviour mb && mb.awoken && gameObjectRef.Live)
            {
                if (mb.enabled) World.Send(mb, "OnDisable");
                World.Send(mb, "OnDestroy");
            }
            destroyed = true;
            gameObjectRef.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        private bool enabledFlag = true;
        internal bool awoken;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb && awoken && gameObject.Live)
                    World.Send(mb, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
