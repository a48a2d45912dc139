namespace Elravo.Utils.StaticUtils
{
    #region Namespace Imports

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    #endregion

    /// <summary>
    /// Reflection helpers.
    /// </summary>
    public static class ReflectUtils
    {
        #region Constants

        private const BindingFlags cAllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        #endregion

        #region Public Methods

        /// <summary>
        /// Removes every handler of every field-backed event of the object, those declared by its
        /// base classes included.
        /// </summary>
        public static void UnregisterAllEvents(object aTarget)
        {
            for (Type lType = aTarget.GetType(); lType != null; lType = lType.BaseType)
            {
                foreach (EventInfo lEvent in lType.GetEvents(cAllInstance | BindingFlags.DeclaredOnly))
                {
                    FieldInfo lField = lType.GetField(lEvent.Name, cAllInstance | BindingFlags.DeclaredOnly);
                    if (lField != null && typeof(Delegate).IsAssignableFrom(lField.FieldType))
                    {
                        lField.SetValue(aTarget, null);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the types of the loaded assemblies that derive from T (abstract ones included).
        /// </summary>
        public static IEnumerable<Type> FindTypesDerivedFromClass<T>()
        {
            return GetLoadedTypes().Where(t => t != typeof(T) && typeof(T).IsAssignableFrom(t)).ToList();
        }

        /// <summary>
        /// Finds the types of the loaded assemblies that carry the attribute.
        /// </summary>
        public static IEnumerable<Type> FindTypesWithAttribute(Type aAttributeType)
        {
            return GetLoadedTypes().Where(t => t.IsDefined(aAttributeType, false)).ToList();
        }

        /// <summary>
        /// Creates an object through its parameterless constructor, non-public ones included.
        /// </summary>
        public static object FastCreateObject(Type aType)
        {
            return Activator.CreateInstance(aType, true);
        }

        /// <summary>
        /// Creates an object through the constructor with the given parameter types, non-public
        /// ones included.
        /// </summary>
        public static object FastCreateObject(Type aType, Type[] aParameterTypes, params object[] aArgs)
        {
            ConstructorInfo lConstructor = aType.GetConstructor(cAllInstance, null, aParameterTypes, null);
            if (lConstructor == null)
            {
                throw new MissingMethodException(aType.FullName, ".ctor");
            }
            return lConstructor.Invoke(aArgs);
        }

        /// <summary>
        /// Gets the public instance properties of the type.
        /// </summary>
        public static PropertyInfo[] GetProperties(Type aType)
        {
            return aType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
        }

        /// <summary>
        /// Gets the public instance property of that name (the most derived one); null when absent.
        /// </summary>
        public static PropertyInfo GetProperty(Type aType, string aName)
        {
            return GetProperties(aType).FirstOrDefault(p => p.Name == aName);
        }

        #endregion

        #region Private Methods

        private static IEnumerable<Type> GetLoadedTypes()
        {
            foreach (Assembly lAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] lTypes;
                try
                {
                    lTypes = lAssembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    lTypes = e.Types.Where(t => t != null).ToArray();
                }

                foreach (Type lType in lTypes)
                {
                    yield return lType;
                }
            }
        }

        #endregion
    }
}
