// Stand-in for the Unity engine: what Object.Instantiate does — clones a GameObject tree (or a ScriptableObject) with
// its serialized fields; references into the cloned tree point to the clone's own parts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly EngineAssembly = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                map[so] = copy;
                CopyFields(so, copy, map);
                copy.name = so.name + "(Clone)";
                Engine.Call(copy, "Awake");
                Engine.Call(copy, "OnEnable");
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            GameObject root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            if (parent != null) root.transform.SetParent(parent, false);
            else root.SetSceneRecursive(Engine.SceneForNewObject());
            if (position.HasValue) { root.transform.position = position.Value; root.transform.rotation = rotation.Value; }
            if (root._scene != null && root._scene.messagesOn) Engine.Activate(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform.GetType()) { layer = src.layer, tag = src.tag };
            go._activeSelf = false;
            map[src] = go;
            map[src.transform] = go.transform;
            Transform t = go.transform, st = src.transform;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            if (st.GetType() != typeof(Transform)) CopyFields(st, t, map, typeof(Transform));
            foreach (Component c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._gameObject = go;
                if (c is Behaviour b) ((Behaviour)copy)._enabled = b._enabled;
                go._components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform._children)
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform._parent = go.transform;
                go.transform._children.Add(cc.transform);
            }
            go._activeSelf = src.activeSelf;
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, Type stopAt = null)
        {
            for (Type t = from.GetType(); t != null && t != stopAt && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                 && t != typeof(Component) && t != typeof(Object) && t != typeof(object) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                bool engine = t.Assembly == EngineAssembly;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsLiteral || f.IsNotSerialized || !Serializable(f.FieldType, engine)) continue;
                    if (engine ? f.IsInitOnly : !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsInitOnly) continue;
                    f.SetValue(to, Map(f.GetValue(from), map, engine));
                }
            }
        }

        static bool Serializable(Type type, bool engine)
        {
            if (typeof(Delegate).IsAssignableFrom(type)) return false;
            if (engine) return true;
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            // The check recurses, so an array or list whose elements are themselves arrays or
            // lists passes and gets copied. Unity does not serialize such nested collections, so
            // its clone would not copy them.
            if (type.IsArray) return Serializable(type.GetElementType(), false);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(type.GetGenericArguments()[0], false);
            if (type.IsInterface || type.IsAbstract || type.IsGenericType) return false;
            return type.Assembly == EngineAssembly || type.IsSerializable;
        }

        static object Map(object value, Dictionary<Object, Object> map, bool engine)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case string _: return value;
                case Delegate _: return null;
                case Array a:
                {
                    Type et = a.GetType().GetElementType();
                    Array copy = Array.CreateInstance(et, a.Length);
                    if (!typeof(Delegate).IsAssignableFrom(et))
                        for (int i = 0; i < a.Length; i++) copy.SetValue(Map(a.GetValue(i), map, engine), i);
                    return copy;
                }
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    if (!typeof(Delegate).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
                        foreach (object e in list) copy.Add(Map(e, map, engine));
                    return copy;
                }
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (type.IsValueType && (type.Assembly == EngineAssembly || type.Assembly == typeof(int).Assembly)) return value;
            if (type.Assembly == typeof(int).Assembly || !type.IsValueType && !type.IsSerializable && type.Assembly != EngineAssembly) return value;
            object clone = type.IsValueType ? value : CreateInstance(type);
            CopyFields(value, clone, map);
            return clone;
        }

        static object CreateInstance(Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
