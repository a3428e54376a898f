// Stand-in for Xamarin.Essentials.Permissions: the phone's runtime permissions. Every permission
// is granted unless the head or a test sets another answer with SetStatus.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Permissions
    {
        private static readonly object gate = new object();
        private static readonly Dictionary<Type, PermissionStatus> statuses = new Dictionary<Type, PermissionStatus>();

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>()
            where TPermission : BasePermission, new()
        {
            return new TPermission().CheckStatusAsync();
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : BasePermission, new()
        {
            return new TPermission().RequestAsync();
        }

        /// <summary>
        /// Hook for the head and tests: what checking and requesting TPermission answer from now
        /// on (Granted until set).
        /// </summary>
        public static void SetStatus<TPermission>(PermissionStatus status)
            where TPermission : BasePermission
        {
            lock (gate)
            {
                statuses[typeof(TPermission)] = status;
            }
        }

        /// <summary>
        /// Test hook: every permission granted again.
        /// </summary>
        internal static void Reset()
        {
            lock (gate)
            {
                statuses.Clear();
            }
        }

        private static PermissionStatus StatusOf(Type permission)
        {
            lock (gate)
            {
                return statuses.TryGetValue(permission, out PermissionStatus status) ? status : PermissionStatus.Granted;
            }
        }

        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync()
            {
                return Task.FromResult(StatusOf(GetType()));
            }

            // The user is never asked here: a request answers what a check answers.
            public virtual Task<PermissionStatus> RequestAsync()
            {
                return Task.FromResult(StatusOf(GetType()));
            }
        }

        public class LocationWhenInUse : BasePermission
        {
        }
    }
}
