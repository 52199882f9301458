// Stand-in for SRDebugger (SRDebugger, SRF): the service registry, the options registry that keeps the game's
// option containers, the option attributes the game's own attributes derive from, and SROptions' change
// delegate. No debug panel is shown.
using System;
using System.Collections.Generic;

public delegate void SROptionsPropertyChanged(object sender, string propertyName);

namespace SRDebugger
{
    [AttributeUsage(AttributeTargets.Property)]
    public class IncrementAttribute : Attribute
    {
        readonly double increment;
        public IncrementAttribute(double increment) { this.increment = increment; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class NumberRangeAttribute : Attribute
    {
        readonly double min, max;
        public NumberRangeAttribute(double min, double max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public class SortAttribute : Attribute
    {
        readonly int priority;
        public SortAttribute(int priority) { this.priority = priority; }
    }
}

namespace SRDebugger.Internal
{
    // Keeps the objects whose properties and methods the options panel would list.
    public class InternalOptionsRegistry
    {
        readonly List<object> containers = new List<object>();

        public void AddOptionContainer(object obj)
        {
            if (obj != null && !containers.Contains(obj)) containers.Add(obj);
        }
    }
}

namespace SRF.Service
{
    // One instance of each service type, made on first request.
    public static class SRServiceManager
    {
        static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public static T GetService<T>() where T : class
        {
            if (!services.TryGetValue(typeof(T), out object service))
            {
                service = Activator.CreateInstance(typeof(T));
                services[typeof(T)] = service;
            }
            return (T)service;
        }
    }
}

// Named in a `using` only.
namespace SRF
{
    internal static class NamespaceMarker
    {
    }
}
