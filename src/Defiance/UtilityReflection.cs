/*
 * Extension helpers over System.Reflection that read and write values through a MemberInfo, find
 * the element type of generic lists, build instances through parameterless constructors, turn text
 * into typed values and scan the loaded assemblies for types. GetFieldList builds on
 * GetFieldValueOrDefault, and both SetField overloads pass to SetFieldInternal. CanBeConstructed
 * and Construct look up constructors in the same way, with the shared ConstructorFlags constant.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace Defiance
{
	public static class UtilityReflection
	{
		/// <summary>
		/// Non-public constructors are included, so a class with only a private parameterless
		/// constructor still counts as constructible.
		/// </summary>
		private const BindingFlags ConstructorFlags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
		
		public static Type GetFieldType(this MemberInfo member)
		{
			// Methods report their return type and events their delegate type; constructors,
			// nested types and other kinds throw.
			switch(member.MemberType)
			{
				case MemberTypes.Event:
					return ((EventInfo)member).EventHandlerType;
				case MemberTypes.Field:
					return ((FieldInfo)member).FieldType;
				case MemberTypes.Method:
					return ((MethodInfo)member).ReturnType;
				case MemberTypes.Property:
					return ((PropertyInfo)member).PropertyType;
				default:
					throw new ArgumentException("Only supports MemberInfo that would have an underlying field type: EventInfo, FieldInfo, MethodInfo, and PropertyInfo.");
			}
		}
		
		public static object GetFieldValueOrDefault(this MemberInfo member, object source)
		{
			// A null source returns null before the member kind is checked, so even unsupported
			// members don't throw here.
			if (source == null)
				return null;
			
			switch(member.MemberType)
			{
				case MemberTypes.Field:
					return ((FieldInfo)member).GetValue(source);
				case MemberTypes.Property:
					return ((PropertyInfo)member).GetValue(source);
				default:
					throw new ArgumentException("Only supports MemberInfo that would have an underlying field value: FieldInfo and PropertyInfo.");
			}
		}
		
		public static T GetFieldValueOrDefault<T>(this MemberInfo member, object source)
		{
			if (source == null)
				return default(T);
			
			var fieldInfo = member as FieldInfo;
			if (fieldInfo != null)
			{
				// The cast throws when the stored value isn't a T.
				return (T)fieldInfo.GetValue(source);
			}
			
			var propertyInfo = member as PropertyInfo;
			if (propertyInfo != null)
			{
				return (T)propertyInfo.GetValue(source);
			}
			
			throw new ArgumentException("Only supports MemberInfo that would have an underlying field value: FieldInfo and PropertyInfo.");
		}
		
		public static IList GetFieldList(this MemberInfo member, object source)
		{
			// The as-cast turns any non-list value into null, as does a null source.
			return GetFieldValueOrDefault(member, source) as IList;
		}
		
		public static void SetField<T>(this MemberInfo member, object source, T value)
		{
			SetFieldInternal(member, source, value);
		}
		
		public static void SetField(this MemberInfo member, object source, object value)
		{
			SetFieldInternal(member, source, value);
		}
		
		private static void SetFieldInternal(MemberInfo member, object source, object value)
		{
			var fieldInfo = member as FieldInfo;
			if (fieldInfo != null)
			{
				fieldInfo.SetValue(source, value);
				return;
			}
			
			var propertyInfo = member as PropertyInfo;
			if (propertyInfo != null)
			{
				propertyInfo.SetValue(source, value);
				return;
			}
			
			// The member name is put in the message so the failing member can be identified.
			throw new ArgumentException("Doesn't support " + member.Name + ". Only supports MemberInfo that would have an underlying field value: FieldInfo and PropertyInfo.");
		}
		
		public static bool IsIList(this Type type, out Type listType)
		{
			// Only implemented interfaces are searched; for List<int> or int[] the match is
			// IList<int>, giving listType int.
			Type[] types = type.GetInterfaces();
			
			foreach(Type t in types)
			{
				// The first IList<T> match is returned, so a type implementing it for two element
				// types yields whichever GetInterfaces lists first.
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IList<>))
				{
					listType = t.GetGenericArguments()[0];
					return true;
				}
			}
			
			listType = null;
			return false;
		}
		
		public static bool IsIList(this Type type)
		{
			return type.IsIList(out _);
		}
		
		public static bool CanBeConstructed(this Type type)
		{
			// Interfaces and static classes are abstract too, so they are rejected here.
			if (type.IsAbstract == true)
				return false;
			
			// HasThis with Type.EmptyTypes picks an instance constructor that takes no arguments.
			return type.GetConstructor(ConstructorFlags, null, CallingConventions.HasThis, Type.EmptyTypes, null) != null;
		}
		
		public static object Construct(this Type type)
		{
			// Unconstructible types give null rather than an exception, so callers must check the
			// result.
			if (type.CanBeConstructed() == false)
				return null;
			
			return type.GetConstructor(ConstructorFlags, null, CallingConventions.HasThis, Type.EmptyTypes, null).Invoke(null);
		}
		
		public static object ParseToValueType(this string text, Type type)
		{
			// The literal "null" returns null for every type, value types included.
			if (text == "null")
				return null;
			
			if (type == typeof(string))
				return text;
			
			if (type == typeof(int))
				return utility.ParseIntSafely(text, false);
			if (type == typeof(uint))
				return utility.ParseUIntSafely(text);
			if (type == typeof(float))
				return utility.ParseFloatSafely(text);
			if (type == typeof(double))
				return utility.ParseDoubleSafely(text);
			if (type == typeof(long))
				return utility.ParseLongSafely(text);
			if (type == typeof(ulong))
				return utility.ParseULongSafely(text);
			if (type == typeof(short))
				return utility.ParseShortSafely(text);
			if (type == typeof(ushort))
				return utility.ParseUShortSafely(text);
			if (type == typeof(byte))
				return utility.ParseByteSafely(text);
			if (type == typeof(sbyte))
				return utility.ParseSByteSafely(text);
			
			if (type == typeof(bool))
				return text.ToBool();
			
			// Enum.Parse accepts member names or numeric text and throws on anything else.
			if (type.IsEnum == true)
				return Enum.Parse(type, text);
			
			// Other types fall through to the raw string, so the result may not match the
			// requested type.
			return text;
		}
		
		public static List<Type> GetAllTypesInNamespace(string namespaceName, string assemblyName = null)
		{
			var namespaceTypes = new List<Type>();
			List<Assembly> targetAssemblies = new List<Assembly>();
			Assembly[] allAssemblies = AppDomain.CurrentDomain.GetAssemblies();
			
			// NOTE: Filter assemblies by passed assemblyName argument, so it doesn't search the entire application domain. Can exclude external dlls this way.
			if (assemblyName != null)
			{
				foreach(Assembly assembly in allAssemblies)
				{
					// Matching is by simple assembly name, so several loaded assemblies with that
					// name are all searched.
					if (assembly.GetName().Name != assemblyName)
						continue;
					
					targetAssemblies.Add(assembly);
				}
			}
			else
			{
				targetAssemblies = allAssemblies.ToList();
			}
			
			foreach(Assembly assembly in targetAssemblies)
			{
				foreach(Type t in assembly.GetTypes())
				{
					// The comparison is exact: asking for "A" skips types in "A.B".
					if (t.Namespace != namespaceName)
						continue;
					
					namespaceTypes.Add(t);
				}
			}
			
			return namespaceTypes;
		}
		
		public static List<Type> GetAllInheritingTypes(Type checkType)
		{
			var inheritingTypes = new List<Type>();
			
			// NOTE: If you need to filter down the assemblies you're scanning, here's the place.
			foreach(Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			foreach(Type t in assembly.GetTypes())
			{
				// IsAssignableFrom also holds for checkType itself and for interface implementers,
				// so the list can include checkType and abstract types.
				if (checkType.IsAssignableFrom(t) == false)
					continue;
				
				inheritingTypes.Add(t);
			}
			
			return inheritingTypes;
		}
		
		public static Assembly GetAssemblyByName(string assemblyName)
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			// A null name skips the loop and returns null; otherwise the first assembly with that
			// name wins.
			if (assemblyName != null)
			foreach(Assembly assembly in assemblies)
			{
				if (assembly.GetName().Name != assemblyName)
					continue;
				
				return assembly;
			}
			
			return null;
		}
	}
}
