using System;
using System.Linq;
using ReactiveUI;
using Splat;

namespace MobileTimesheet.Converters
{
    /// <summary>
    /// A binding type converter used for converting an object to an upper case string.
    /// </summary>
    public class ToUpperConverter : IBindingTypeConverter, IEnableLogger
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            // Claims every type pair at the lowest affinity, so any converter scoring higher wins.
            return 1;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            // A null value fails the conversion instead of becoming an empty string.
            if(from == null)
            {
                result = null;
                return false;
            }
            result = from.ToString().ToUpperInvariant();
            return true;
        }
    }
}
