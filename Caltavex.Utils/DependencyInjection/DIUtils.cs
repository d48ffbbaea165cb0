using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Caltavex.Utils.DependencyInjection
{
    /// <summary>
    /// The process-wide component container. Components are registered under a key (by custom
    /// the name of the interface they serve) either as ready instances or as types that the
    /// container builds when first asked for. A type is built through its public constructor with
    /// the most parameters that the container can all supply; a parameter is supplied by the
    /// component registered under its type's name, else by the first registered component of a
    /// matching type. A key may also be forwarded to another key, so that two interfaces reach one
    /// component.
    /// </summary>
    public static class DIUtils
    {
        private sealed class Registration
        {
            public Type Type;
            public ComponentLifestyle Lifestyle;
            public object Instance;
            public bool External;
        }

        private static readonly object sync_ = new object();
        private static List<KeyValuePair<string, Registration>> components_ = new List<KeyValuePair<string, Registration>>();
        private static Dictionary<string, string> forwards_ = new Dictionary<string, string>();
        private static readonly HashSet<string> building_ = new HashSet<string>();

        /// <summary>Starts an empty container; a container that was open is closed first.</summary>
        public static void InitializeContainer()
        {
            CloseContainer();
        }

        /// <summary>Disposes the singletons the container built and forgets every registration.</summary>
        public static void CloseContainer()
        {
            List<KeyValuePair<string, Registration>> old;
            lock (sync_)
            {
                old = components_;
                components_ = new List<KeyValuePair<string, Registration>>();
                forwards_ = new Dictionary<string, string>();
            }
            foreach (Registration registration in old.Select(pair => pair.Value).Reverse())
            {
                IDisposable disposable = registration.Instance as IDisposable;
                if (!registration.External && disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        /// <summary>Registers an instance made by the caller; the container does not dispose it.</summary>
        public static void AddDependencyInstance<T>(string key, T instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }
            Register_(key, new Registration { Type = instance.GetType(), Lifestyle = ComponentLifestyle.Singleton, Instance = instance, External = true });
        }

        public static void AddComponent<T>(string key, ComponentLifestyle lifestyle)
        {
            AddComponent(typeof(T), key, lifestyle);
        }

        public static void AddComponent(Type type, string key, ComponentLifestyle lifestyle)
        {
            if (type.IsAbstract || type.IsInterface)
            {
                throw new ArgumentException(string.Format("{0} cannot be built by the container", type), "type");
            }
            Register_(key, new Registration { Type = type, Lifestyle = lifestyle });
        }

        /// <summary>
        /// Makes the component registered under the first interface's name serve the second one
        /// too; the forward is taken before any component registered under the second name.
        /// </summary>
        public static void AddComponentInterface(Type registeredInterface, Type forwardedInterface)
        {
            lock (sync_)
            {
                forwards_[forwardedInterface.Name] = registeredInterface.Name;
            }
        }

        public static bool HasCompenent(string key)
        {
            lock (sync_)
            {
                return Find_(key) != null;
            }
        }

        /// <summary>The component registered under the name of T.</summary>
        public static T GetComponent<T>()
        {
            return GetComponent<T>(typeof(T).Name);
        }

        public static T GetComponent<T>(string key)
        {
            return (T)GetComponent(key);
        }

        public static object GetComponent(string key)
        {
            lock (sync_)
            {
                Registration registration = Find_(key);
                if (registration == null)
                {
                    throw new KeyNotFoundException(string.Format("No component is registered under '{0}'", key));
                }
                return Resolve_(key, registration);
            }
        }

        private static void Register_(string key, Registration registration)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("A component needs a key", "key");
            }
            lock (sync_)
            {
                components_.RemoveAll(pair => pair.Key == key);
                components_.Add(new KeyValuePair<string, Registration>(key, registration));
            }
        }

        private static Registration Find_(string key)
        {
            string target;
            for (int hops = 0; forwards_.TryGetValue(key, out target) && hops <= forwards_.Count; hops++)
            {
                key = target;
            }
            return components_.Where(pair => pair.Key == key).Select(pair => pair.Value).FirstOrDefault();
        }

        private static object Resolve_(string key, Registration registration)
        {
            if (registration.Instance != null)
            {
                return registration.Instance;
            }
            if (!building_.Add(key))
            {
                throw new InvalidOperationException(string.Format("The component '{0}' depends on itself", key));
            }
            try
            {
                object instance = Build_(registration.Type);
                if (registration.Lifestyle == ComponentLifestyle.Singleton)
                {
                    registration.Instance = instance;
                }
                return instance;
            }
            finally
            {
                building_.Remove(key);
            }
        }

        private static object Build_(Type type)
        {
            foreach (ConstructorInfo ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                ParameterInfo[] parameters = ctor.GetParameters();
                KeyValuePair<string, Registration>?[] suppliers = parameters.Select(p => Supplier_(p.ParameterType)).ToArray();
                if (suppliers.All(s => s != null))
                {
                    object[] args = suppliers.Select(s => Resolve_(s.Value.Key, s.Value.Value)).ToArray();
                    try
                    {
                        return ctor.Invoke(args);
                    }
                    catch (TargetInvocationException e)
                    {
                        throw new InvalidOperationException(string.Format("Building {0} failed: {1}", type, e.InnerException.Message), e.InnerException);
                    }
                }
            }
            throw new InvalidOperationException(string.Format("No constructor of {0} has parameters that the container can supply", type));
        }

        private static KeyValuePair<string, Registration>? Supplier_(Type parameterType)
        {
            Registration byName = Find_(parameterType.Name);
            if (byName != null && parameterType.IsAssignableFrom(byName.Type))
            {
                return new KeyValuePair<string, Registration>(parameterType.Name, byName);
            }
            foreach (KeyValuePair<string, Registration> pair in components_)
            {
                if (parameterType.IsAssignableFrom(pair.Value.Type))
                {
                    return pair;
                }
            }
            return null;
        }
    }
}
