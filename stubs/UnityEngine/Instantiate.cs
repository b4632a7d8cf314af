// Stands in for Unity's Instantiate: clones a GameObject hierarchy with its components and serialized fields, or a ScriptableObject or Material field by field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class Engine
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)NewInstance(original.GetType());
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.destroyed = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            GameObject clone = null;
            Build(() =>
            {
                clone = CloneTree(source, map);
                foreach (var pair in map)
                {
                    if (pair.Key is Component from) CopyFields(from, pair.Value, map);
                }
                clone.transform.InvalidateTree();
                clone.name = source.name + "(Clone)";
                if (source.isPrefab) clone.active = true;
                if (parent != null) clone.transform.SetParent(parent, worldSpace);
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
                Refresh(clone);
            });
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name, false) { active = source.active, layer = source.layer, tag = source.tag };
            map[source] = clone;
            foreach (var component in source.components)
            {
                var copy = (Component)Activator.CreateInstance(component.GetType());
                clone.Attach(copy);
                map[component] = copy;
            }
            foreach (var child in source.transform.children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.parent = clone.transform;
            }
            return clone;
        }

        static readonly HashSet<string> engineFields = new HashSet<string> { "destroyed", "objectName", "awoken", "enableSent", "started", "destroyCancellation", "parentTransform", "children", "<gameObject>k__BackingField" };

        /// <summary>Copies serialized fields (every field of a stand-in type), pointing references into the cloned hierarchy at the clones.</summary>
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                bool standIn = type.Assembly == typeof(Engine).Assembly;
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || engineFields.Contains(field.Name)) continue;
                    if (!standIn && !field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) continue;
                    if (field.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    field.SetValue(to, CloneValue(field.GetValue(from), map, standIn, 0));
                }
            }
        }

        static object CloneValue(object value, Dictionary<Object, Object> map, bool standIn, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object obj: return map.TryGetValue(obj, out var mapped) ? mapped : obj;
                case string _: return value;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(CloneValue(array.GetValue(i), map, standIn, depth + 1), i);
                    return newArray;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || depth > 8) return value;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(CloneValue(item, map, standIn, depth + 1));
                return list;
            }
            if (!standIn && (type.IsDefined(typeof(SerializableAttribute), false) || value is Events.UnityEventBase) && !typeof(Delegate).IsAssignableFrom(type) && type.Namespace != "System.Collections.Generic")
            {
                // The copy keeps the value's runtime type and every field of it, so an object of a
                // derived class in a field declared as its base class stays derived here; Unity's
                // serializer, for a plain [Serializable] field without [SerializeReference],
                // rebuilds it as the declared field type.
                var copy = NewInstance(type);
                CopyFields(value, copy, map);
                return copy;
            }
            // Anything else, such as a Dictionary, a delegate or an instance of a class without
            // [Serializable] held in a public or [SerializeField] field, reaches the clone as the
            // very same object; Unity does not serialize such fields, so its clone keeps what its
            // own constructor and field initializers give.
            return value;
        }

        /// <summary>Fills null serialized fields as Unity's serializer does: empty strings, lists and arrays, new events and [Serializable] objects.</summary>
        internal static void InitSerialized(object target, int depth = 0)
        {
            for (var type = target.GetType(); type != null && type.Assembly != typeof(Engine).Assembly; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.GetValue(target) != null || (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false))
                        || field.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    var fieldType = field.FieldType;
                    object value = null;
                    if (fieldType == typeof(string)) value = "";
                    else if (fieldType.IsArray) value = Array.CreateInstance(fieldType.GetElementType(), 0);
                    else if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(fieldType);
                    else if (fieldType.IsClass && !fieldType.IsAbstract && !typeof(Object).IsAssignableFrom(fieldType) && !typeof(Delegate).IsAssignableFrom(fieldType)
                        && fieldType.IsDefined(typeof(SerializableAttribute), false) && depth < 7 && !fieldType.IsGenericTypeDefinition)
                    {
                        value = NewInstance(fieldType);
                        InitSerialized(value, depth + 1);
                    }
                    if (value != null) field.SetValue(target, value);
                }
            }
        }

        static object NewInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }
    }
}
