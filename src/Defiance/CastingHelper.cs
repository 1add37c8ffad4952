using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Defiance
{
    /// <summary>
    /// Copies field values by name between related types using reflection, and lists the concrete
    /// subtypes of a base type.
    /// </summary>
    public class CastingHelper
    {
        public static CastingHelper instance;
        public static CastingHelper Instance
        {
            get
            {
                if (instance == null)
                    instance = new CastingHelper();

                return instance;
            }
        }

        /// <summary>
        /// FlattenHierarchy affects only static members; with Instance alone, private fields
        /// declared in base classes are not returned, so ConvertInstanceToInstance asks each base
        /// class for its own.
        /// </summary>
        BindingFlags flags =
            BindingFlags.Instance |
            BindingFlags.NonPublic |
            BindingFlags.Public |
            BindingFlags.FlattenHierarchy;

        /// <summary>
        /// Concrete types assignable to a base type, kept as parallel arrays of types and their
        /// short names.
        /// </summary>
        protected class CastingCache
        {
            public Type type;
            public string[] castableTypeNames;
            public Type[] castableTypes;

            /// <summary>
            /// Sets up the cache with the given type.
            /// </summary>
            /// <param name="type">The type to build on.  Eg, if this class holds all possible types of Move, then the Type is Move.  You'd do: CastingCache castingCache = new CastingCache(typeof(Move)); to construct a cache of all possible instances of class Move.</param>
            public CastingCache(Type type)
            {
                this.type = type;
                GetTypes();
            }

            public Type GetTypeByName(string name)
            {
                for (int i = 0; i < castableTypeNames.Length; i++)
                {
                    // Only the short name is matched, so same-named types in different namespaces
                    // return the first found.
                    if (name == castableTypeNames[i]) return castableTypes[i];
                }
                DLogger.Error(317, "Couldn't find a type matching that name.", ProcessTag.DesignData);
                return null;
            }

            protected void GetTypes()
            {
                List<Type> types = new List<Type>();
                foreach (var type in FindDerivedTypes(this.type))
                {
                    if (!type.IsAbstract)
                    {
                        types.Add(type);
                    }
                }
                castableTypes = types.ToArray();
                castableTypeNames = new string[castableTypes.Length];
                for (int i = 0; i < castableTypes.Length; i++)
                {
                    castableTypeNames[i] = castableTypes[i].Name;
                }
            }

            protected IEnumerable<Type> FindDerivedTypes(Type baseType)
            {
                // Only the base type's own assembly is searched, and the base type itself is
                // included when it is not abstract.
                return baseType.Assembly.GetTypes().Where(t => baseType.IsAssignableFrom(t));
            }
        }

        /// <summary>
        /// Not locked; concurrent first lookups of the same type can build the cache twice.
        /// </summary>
        Dictionary<Type, CastingCache> castableTypesCache = new Dictionary<Type, CastingCache>();

        public (object from, object to) Convert(object from, string typeToName)
        {
            // The target is resolved in the source object's own assembly and namespace.
            var typeTo = from.GetType().Assembly.GetType(from.GetType().Namespace + "." + typeToName);
            return Convert(from, typeTo);
        }

        /// <summary>
        /// Converts the given value to a derivitive of the given type.
        /// Will convert strings to the primitive value types the type supports.  Or if value does not derive from the given type, it will attempt to convert it.
        /// </summary>
        public T GetValueAsType<T>(object value)
        {
            return (T)GetValueAsType(value, typeof(T));
        }

        /// <summary>
        /// Converts the given value to a derivitive of the given type.
        /// Will convert strings to the primitive value types the type supports.  Or if value does not derive from the given type, it will attempt to convert it.
        /// </summary>
        public object GetValueAsType(object value, Type type)
        {
            // Null turns into the target type's default instance rather than null.
            if (value == null)
            {
                return type.GetDefaultInstance();
            }
            Type givenType = value.GetType();

            // Assignable values are returned as the same reference, not copied.
            if (type.IsAssignableFrom(givenType))
            {
                return value;
            }

            if (givenType == typeof(string))
            {
                return UtilityReflection.ParseToValueType((string)value, type);
            }

            if (type.IsEnum)
            {
                return Enum.Parse(type, value.ToString());
            }

            // Other class or array values are rebuilt field by field as the target type.
            if (givenType.IsClass || givenType.IsArray)
            {
                return Convert(value, type).to;
            }
            // Value types that reach here are returned unchanged, so the caller's cast may fail.
            return value;
        }

        /// <summary>
        /// Compares an object to its current type to a reference type.  Then, uses the reference type to create an instance of the class with closest matching fields and attempts to convert to match the types of the reference.
        /// </summary>
        /// <param name="from">Object to convert.</param>
        /// <param name="typeTo">Type to convert to.</param>
        /// <returns>Object from cast to type of typeTo.</returns>
        public (object from, object to) Convert(object from, Type typeTo)
        {
            Type typeFrom = from.GetType();

            (object from, object to) result = (from, null);

            if (typeFrom == typeTo)
            {
                result.to = from;
                return result;
            }

            // A fresh default instance is filled; target fields with no matching source field keep
            // their defaults.
            object toInstance = typeTo.GetDefaultInstance();

            IList listFrom = from as IList;
            if (listFrom != null)
            {
                // A list converts element by element only when the target instance is also a list;
                // otherwise it falls through to field copying.
                IList listTo = toInstance as IList;
                if (listTo != null)
                {
                    result.to = ConvertListToList(listFrom, listTo, typeTo);
                    return result;
                }
            }

            ConvertInstanceToInstance(from, toInstance, typeFrom, typeTo);
            result.to = toInstance;

            return result;
        }

        IList ConvertListToList(IList listFrom, IList listTo, Type typeList)
        {
            // The default implementation assumes the target list type is generic and reads its
            // first type argument.
            Type elementType = GetListElementTypeFromListType(listFrom, typeList);
            listTo.Clear();
            for (int i = 0, count = listFrom.Count; i < count; ++i)
            {
                object element = listFrom[i];
                if (element != null)
                {
                    Type typeFrom = element.GetType();
                    element = ConvertToClosestInstance(element, typeFrom, elementType);
                }
                listTo.Add(element);
            }
            return listTo;
        }

        object ConvertToClosestInstance(object from, Type typeFrom, Type typeTarget)
        {
            // Prefers a type of the same short name in the target's namespace, so each element
            // keeps its specific subtype across the conversion.
            Type closestType = typeTarget.Assembly.GetType(typeTarget.Namespace + "." + typeFrom.Name);
            if (closestType == null)
            {
                closestType = typeTarget;
            }
            return GetValueAsType(from, closestType);
        }

        void ConvertInstanceToInstance(object from, object to, Type typeFrom, Type typeTo)
        {
            var fields = typeFrom.GetFields(flags).ToList();
            for (Type baseType = typeFrom.BaseType; baseType != null; baseType = baseType.BaseType)
                fields.AddRange(baseType.GetFields(flags | BindingFlags.DeclaredOnly).Where(x => x.IsPrivate));

            foreach (var fieldFrom in fields)
            {
                // Fields match by name only; a renamed field is silently skipped. A private field of
                // a class the target derives from is hidden from the target's lookup, so it is set
                // as it is.
                var fieldTo = fieldFrom.IsPrivate && fieldFrom.DeclaringType.IsAssignableFrom(typeTo) ? fieldFrom : typeTo.GetField(fieldFrom.Name, flags);
                if (fieldTo == null)
                    //Field might hold methods or properties instead
                    continue;

                var fieldType = GetFieldType(fieldTo, fieldFrom, from);
                // Abstract field types are skipped because no instance of them could be made.
                if (fieldType == null || fieldType.IsAbstract)
                {
                    continue;
                }

                object value = fieldFrom.GetValue(from);
                object castValue = GetValueAsType(value, fieldType);

                fieldTo.SetValue(to, castValue);
            }
        }

        protected virtual Type GetListElementTypeFromListType(IList listFrom, Type typeTo)
        {
            return typeTo.GenericTypeArguments[0];
        }

        /// <summary>
        /// Subclasses can override this to choose the field type from the runtime value.
        /// </summary>
        protected virtual Type GetFieldType(FieldInfo fieldTo, FieldInfo fieldFrom, object from)
        {
            return fieldTo.FieldType;
        }

        CastingCache GetCastingCache(Type type)
        {
            if (!castableTypesCache.ContainsKey(type))
            {
                castableTypesCache[type] = new CastingCache(type);
            }
            return castableTypesCache[type];
        }

        public Type GetCastableTypeByName(Type type, string name)
        {
            return GetCastingCache(type).GetTypeByName(name);
        }

        public Type[] GetCastableTypes(Type type)
        {
            return GetCastingCache(type).castableTypes;
        }

        public string[] GetCastableTypeNames(Type type)
        {
            return GetCastingCache(type).castableTypeNames;
        }
    }
}
