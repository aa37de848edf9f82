/*
 * SafeInvoke calls a delegate only when it is not null, so optional callbacks can be fired without
 * null checks. ToObservable copies a sequence into a new ObservableCollection.
 */
namespace MelnoRia.JunctionManager.Core
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public static class Extensions
    {
        public static void SafeInvoke<T>(this Action<T> func, T o)
        {
            func?.Invoke(o);
        }

        public static void SafeInvoke(this Action func)
        {
            func?.Invoke();
        }

        public static ObservableCollection<T> ToObservable<T>(this IEnumerable<T> observable)
        {
            return new ObservableCollection<T>(observable);
        }
    }
}
