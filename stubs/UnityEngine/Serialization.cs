// Stand-in for the Unity engine's serialization as the game's code can see it: Instantiate copies the serialized
// fields of a hierarchy (public or [SerializeField], not [NonSerialized]), pointing references inside the copy at
// the copies; and the scenes and prefabs the host registers get the references the editor would have wired: each
// serialized reference still null after building becomes a blank object of its type (a blank of one of the game's
// own components is wired the same way, a few levels deep), strings become "" and lists empty, as Unity's
// serializer leaves them. Part of the plain .NET stand-in for Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialization
    {
        private static readonly Assembly s_engine = typeof(Object).Assembly;

        #region Which fields

        private static IEnumerable<FieldInfo> Fields(Type type, Type stopAt)
        {
            for (Type t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return field;
            }
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if ((field.Attributes & FieldAttributes.NotSerialized) != 0 || field.IsInitOnly || field.IsLiteral)
                return false;
            Type type = field.FieldType;
            if (type == typeof(object) || type.IsInterface || typeof(Delegate).IsAssignableFrom(type))
                return false;
            if (field.DeclaringType.Assembly == s_engine)
                return true;
            return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
        }

        private static bool IsSerializableClass(Type type)
        {
            return type.IsClass && !type.IsAbstract && (type.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Object).IsAssignableFrom(type)
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        private static bool IsList(Type type) { return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>); }

        #endregion

        #region Instantiate

        public static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var go = original as GameObject;
            var component = original as Component;
            if (go == null && component == null)
            {
                var asset = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, asset, map, typeof(object));
                asset.name = original.name + "(Clone)";
                return asset;
            }
            Host.CloneHierarchy(go ?? component.gameObject, parent, worldPositionStays, map);
            return go != null ? map[go] : map[component];
        }

        public static GameObject CopyHierarchy(GameObject original, Dictionary<Object, Object> map)
        {
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject copy = CopyObjects(original, map, pairs);
            foreach (var pair in pairs)
                CopyFields(pair.Key, pair.Value, map, typeof(Object));
            return copy;
        }

        private static GameObject CopyObjects(GameObject original, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var copy = new GameObject(original.name) { layer = original.layer, tag = original.tag };
            copy._activeSelf = original._activeSelf;
            map[original] = copy;
            map[original.transform] = copy.transform;
            pairs.Add(new KeyValuePair<Component, Component>(original.transform, copy.transform));
            foreach (Component component in original._components.Where(c => !(c is Transform)))
            {
                var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.AttachComponent(clone);
                Host.OnComponentAdded(clone);
                map[component] = clone;
                pairs.Add(new KeyValuePair<Component, Component>(component, clone));
            }
            foreach (Transform child in original.transform.Children)
                CopyObjects(child.gameObject, map, pairs).transform.SetParent(copy.transform, false);
            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, Type stopAt)
        {
            foreach (FieldInfo field in Fields(source.GetType(), stopAt).Where(IsSerialized))
            {
                object value;
                if (TryCopyValue(field.GetValue(source), field.FieldType, map, out value))
                    field.SetValue(target, value);
            }
        }

        private static bool TryCopyValue(object value, Type type, Dictionary<Object, Object> map, out object copy)
        {
            copy = value;
            if (value == null || type.IsValueType || value is string)
                return true;
            if (value is Object obj)
            {
                Object mapped;
                if (map.TryGetValue(obj, out mapped))
                    copy = mapped;
                return true;
            }
            if (value is Array array)
            {
                Type elementType = type.GetElementType();
                Array result = Array.CreateInstance(elementType, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object element;
                    if (TryCopyValue(array.GetValue(i), elementType, map, out element))
                        result.SetValue(element, i);
                }
                copy = result;
                return true;
            }
            if (IsList(value.GetType()))
            {
                Type elementType = value.GetType().GetGenericArguments()[0];
                var result = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in (IList)value)
                {
                    object element;
                    TryCopyValue(item, elementType, map, out element);
                    result.Add(element);
                }
                copy = result;
                return true;
            }
            if (IsSerializableClass(value.GetType()))
            {
                copy = Activator.CreateInstance(value.GetType(), true);
                CopyFields(value, copy, map, typeof(object));
                return true;
            }
            return false;
        }

        #endregion

        #region Wiring of registered scenes and prefabs

        /// <summary>Fills the serialized references of one of the game's components that are still null.</summary>
        public static void FillReferences(Component component)
        {
            if (component.GetType().Assembly == s_engine)
                return;
            FillFields(component, component.GetType(), component.gameObject, typeof(MonoBehaviour), 0);
        }

        private static void FillFields(object owner, Type type, GameObject holder, Type stopAt, int depth)
        {
            foreach (FieldInfo field in Fields(type, stopAt).Where(IsSerialized))
            {
                if (field.DeclaringType.Assembly == s_engine || field.GetValue(owner) != null)
                    continue;
                object value = Blank(field.FieldType, field.Name, holder, depth);
                if (value != null)
                    field.SetValue(owner, value);
            }
        }

        private static object Blank(Type type, string name, GameObject holder, int depth)
        {
            if (type == typeof(string))
                return string.Empty;
            if (type.IsArray)
                return Array.CreateInstance(type.GetElementType(), 0);
            if (IsList(type))
                return Activator.CreateInstance(type);
            if (typeof(Object).IsAssignableFrom(type))
                return BlankObject(type, name, holder, depth);
            if (IsSerializableClass(type) && depth < 4)
            {
                object value = Activator.CreateInstance(type, true);
                FillFields(value, type, holder, typeof(object), depth + 1);
                return value;
            }
            return null;
        }

        private static readonly Dictionary<Type, Type> s_concrete = new Dictionary<Type, Type>
        {
            { typeof(Collider), typeof(BoxCollider) },
            { typeof(Renderer), typeof(MeshRenderer) },
            { typeof(Texture), typeof(Texture2D) },
            { typeof(UI.Graphic), typeof(UI.Image) },
            { typeof(UI.MaskableGraphic), typeof(UI.Image) },
            { typeof(UI.Selectable), typeof(UI.Button) },
        };

        private static Object BlankObject(Type type, string name, GameObject holder, int depth)
        {
            Type concrete;
            if (type.IsAbstract && !s_concrete.TryGetValue(type, out concrete))
                return null;
            concrete = type.IsAbstract ? s_concrete[type] : type;
            if (concrete == typeof(GameObject) || typeof(Component).IsAssignableFrom(concrete))
            {
                var child = new GameObject(name.TrimStart('_'));
                child.transform.SetParent(holder.transform, false);
                if (concrete == typeof(GameObject))
                    return child;
                Component component = child.AddComponent(concrete);
                if (concrete.Assembly != s_engine && depth < 3)
                    FillFields(component, concrete, child, typeof(MonoBehaviour), depth + 1);
                return component;
            }
            var asset = (Object)Activator.CreateInstance(concrete, true);
            asset.name = name.TrimStart('_');
            return asset;
        }

        #endregion
    }
}
