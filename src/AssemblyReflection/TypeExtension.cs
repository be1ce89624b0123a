/*
 * Extension methods that list a type's public instance properties and its public and non-public
 * instance methods. For a class or struct, one reflection call with FlattenHierarchy gives the
 * result. For an interface, that call returns only members declared on the interface itself and
 * not those of interfaces it extends. So both methods walk the interface inheritance graph
 * breadth-first and gather the members of every interface they reach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GrapeCity.Installers.EvteVexWebInstaller.AssemblyReflection
{
    public static class TypeExtension
    {
        public static PropertyInfo[] GetPublicProperties(this Type type)
        {
            if (type.IsInterface)
            {
                var propertyInfos = new List<PropertyInfo>();

                // Tracks the interfaces already queued, so an interface reachable through several
                // parents is read only once.
                var considered = new List<Type>();
                var queue = new Queue<Type>();
                considered.Add(type);
                queue.Enqueue(type);
                while (queue.Count > 0)
                {
                    var subType = queue.Dequeue();
                    foreach (var subInterface in subType.GetInterfaces())
                    {
                        if (considered.Contains(subInterface)) continue;

                        considered.Add(subInterface);
                        queue.Enqueue(subInterface);
                    }

                    var typeProperties = subType.GetProperties(
                        BindingFlags.FlattenHierarchy
                        | BindingFlags.Public
                        | BindingFlags.Instance);

                    // Filters out members already collected, so the array has no duplicates.
                    var newPropertyInfos = typeProperties
                        .Where(x => !propertyInfos.Contains(x));

                    // Inserting at the front puts later-visited interfaces first: for IB extending
                    // IA, IB's properties go in, then IA's are placed ahead, giving [IA...,
                    // IB...].
                    propertyInfos.InsertRange(0, newPropertyInfos);
                }

                return propertyInfos.ToArray();
            }

            // For non-interfaces, FlattenHierarchy with Instance adds inherited public instance
            // properties from base classes.
            return type.GetProperties(BindingFlags.FlattenHierarchy
                | BindingFlags.Public | BindingFlags.Instance);
        }

        public static MethodInfo[] GetAllMethods(this Type type)
        {
            if (type.IsInterface)
            {
                var methodInfos = new List<MethodInfo>();

                var considered = new List<Type>();
                var queue = new Queue<Type>();
                considered.Add(type);
                queue.Enqueue(type);
                while (queue.Count > 0)
                {
                    var subType = queue.Dequeue();
                    foreach (var subInterface in subType.GetInterfaces())
                    {
                        if (considered.Contains(subInterface)) continue;

                        considered.Add(subInterface);
                        queue.Enqueue(subInterface);
                    }

                    // NonPublic is included here, unlike for properties, and property accessor
                    // methods appear alongside ordinary methods.
                    var typeMethods = subType.GetMethods(
                        BindingFlags.FlattenHierarchy
                        | BindingFlags.Public
                        | BindingFlags.NonPublic
                        | BindingFlags.Instance);

                    var newMethodInfos = typeMethods
                        .Where(x => !methodInfos.Contains(x));

                    methodInfos.InsertRange(0, newMethodInfos);
                }
                return methodInfos.ToArray();
            }

            // Same flags as the interface branch, so both paths return public and non-public
            // instance methods.
            return type.GetMethods(BindingFlags.FlattenHierarchy
                | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        }
    }
}
