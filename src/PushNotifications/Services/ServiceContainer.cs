/*
 * Maps each type to a lazily built instance: Register stores a factory, replacing any earlier one
 * for that type, and the first Resolve runs it once; later Resolves return that same object.
 */
using System;
using System.Collections.Generic;

namespace Galdelin.Valroren.Pro.Core.PushNotifications.Services
{
    public static class ServiceContainer
    {
        static readonly Dictionary<Type, Lazy<object>> services = new Dictionary<Type, Lazy<object>>();

        public static void Register<T>(Func<T> function) =>
            services[typeof(T)] = new Lazy<object>(() => function());

        public static T Resolve<T>() =>
            (T)Resolve(typeof(T));

        public static object Resolve(Type type)
        {
            if (services.TryGetValue(type, out Lazy<object> service))
                return service.Value;
            throw new KeyNotFoundException($"Service not found for type '{type}'");
        }
    }
}
