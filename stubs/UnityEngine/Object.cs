// Stand-in for the Unity engine: UnityEngine.Object with Unity's null rule, Instantiate (whole hierarchy, serialized
// fields copied, references into the clone remapped), Destroy (deferred to the end of the frame, or after a delay) and Find*.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None }

    public class Object
    {
        static int s_NextId = 1;
        internal static readonly List<Object> s_All = new List<Object>();

        [NonSerialized] internal int m_InstanceID;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] internal bool m_DestroyPending;
        [NonSerialized] string m_Name = "";

        public Object()
        {
            m_InstanceID = s_NextId++;
            s_All.Add(this);
        }

        public virtual string name { get => m_Name; set => m_Name = value ?? ""; }
        public override string ToString() => $"{name} ({GetType().FullName})";
        public override int GetHashCode() => m_InstanceID;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        // ---------------- Destroy ----------------
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            PlayerLoop.ScheduleDestroy(obj, t);
        }
        /// <summary>
        /// This has an empty body in this stub. In Unity it moves the object to a scene that
        /// survives scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        internal virtual void DestroyNow()
        {
            m_Destroyed = true;
            s_All.Remove(this);
        }

        // ---------------- Find ----------------
        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object
        {
            foreach (var o in SceneObjects(typeof(T), inactive == FindObjectsInactive.Include)) return (T)o;
            return null;
        }
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object
        {
            var list = new List<T>();
            foreach (var o in SceneObjects(typeof(T), inactive == FindObjectsInactive.Include)) list.Add((T)o);
            return list.ToArray();
        }

        /// <summary>
        /// Scene objects of a type (assets and destroyed objects left out), in creation order.
        /// </summary>
        internal static IEnumerable<Object> SceneObjects(Type type, bool includeInactive)
        {
            foreach (var o in s_All.ToArray())
            {
                if (o.m_Destroyed || !type.IsInstanceOfType(o)) continue;
                if (o is Component c)
                {
                    if (c.gameObject.IsAsset) continue;
                    if (!includeInactive && !c.gameObject.activeInHierarchy) continue;
                    yield return c;
                }
                else if (o is GameObject g)
                {
                    if (g.IsAsset || (!includeInactive && !g.activeInHierarchy)) continue;
                    yield return g;
                }
                else if (!(o is ScriptableObject)) yield return o;
            }
        }

        // ---------------- Instantiate ----------------
        public static T Instantiate<T>(T original) where T : Object => (T)CloneObject(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)CloneObject(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)CloneObject(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)CloneObject(original, parent, true, position, rotation);

        static Object CloneObject(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopySerializedFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                (copy as ScriptableObject)?.SendAwakeAndEnable();
                return copy;
            }
            GameObject sourceGo = original is GameObject g ? g : ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var cloneRoot = CloneHierarchy(sourceGo, map);
            foreach (var pair in map)
                if (pair.Key is Component src && !(src is Transform)) CopySerializedFields(src, pair.Value, map);
            cloneRoot.name = sourceGo.name + "(Clone)";
            var t = cloneRoot.transform;
            var srcT = sourceGo.transform;
            if (position.HasValue)
            {
                if (parent != null) t.SetParent(parent, true);
                t.SetPositionAndRotation(position.Value, rotation.Value);
            }
            else if (parent != null)
            {
                if (worldSpace)
                {
                    t.SetParent(parent, false);
                    t.SetPositionAndRotation(srcT.position, srcT.rotation);
                }
                else t.SetParent(parent, false);
            }
            // The clone comes to life only now that it is parented and placed.
            cloneRoot.SetAliveRecursive();
            return original is GameObject ? (Object)cloneRoot : map[original];
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name, source.transform is RectTransform);
            clone.m_Dormant = true;
            clone.m_ActiveSelf = source.activeSelf;
            clone.tag = source.tag;
            clone.layer = source.layer;
            map[source] = clone;
            map[source.transform] = clone.transform;
            var st = source.transform;
            clone.transform.SetLocalTRS(st.localPosition, st.localRotation, st.localScale);
            if (st is RectTransform) CopySerializedFields(st, clone.transform, map);
            foreach (var c in source.m_Components)
            {
                if (c is Transform) continue;
                map[c] = clone.AddComponentInternal(c.GetType(), false);
            }
            for (int i = 0; i < st.childCount; i++)
            {
                var child = CloneHierarchy(st.GetChild(i).gameObject, map);
                child.transform.SetParentInternal(clone.transform);
            }
            return clone;
        }

        static readonly Dictionary<Type, FieldInfo[]> s_FieldCache = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] CopiedFields(Type type)
        {
            if (s_FieldCache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            bool engine = false;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    // Engine types keep their state in private fields; game types copy what Unity serializes.
                    if (engine || f.IsPublic || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
                }
            }
            fields = list.ToArray();
            s_FieldCache[type] = fields;
            return fields;
        }

        internal static void CopySerializedFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in CopiedFields(src.GetType()))
            {
                if (f.DeclaringType == typeof(Object) || f.DeclaringType == typeof(Component)) continue;
                var v = CopyValue(f.GetValue(src), map, f.DeclaringType.Assembly == typeof(Object).Assembly);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        static readonly object Skip = new object();

        /// <summary>
        /// The value a clone gets, or Skip where Unity would not serialize it (the clone keeps its
        /// own default).
        /// </summary>
        static object CopyValue(object value, Dictionary<Object, Object> map, bool engineField)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Events.UnityEventBase ev: return ev.CloneForInstantiate();
                case Array arr:
                {
                    var copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                    for (int i = 0; i < arr.Length; i++) { var v = CopyValue(arr.GetValue(i), map, engineField); if (v != Skip) copy.SetValue(v, i); }
                    return copy;
                }
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) { var v = CopyValue(item, map, engineField); copy.Add(v == Skip ? null : v); }
                    return copy;
                }
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false))
            {
                if (type.Assembly == typeof(Object).Assembly && type.IsValueType) return value;
                object copy = type.IsValueType ? value : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                if (!type.IsValueType)
                {
                    var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    if (ctor != null) copy = ctor.Invoke(null);
                }
                foreach (var f in CopiedFields(type))
                {
                    var v = CopyValue(f.GetValue(value), map, engineField);
                    if (v != Skip) f.SetValue(copy, v);
                }
                return copy;
            }
            return engineField ? value : Skip;
        }
    }
}
