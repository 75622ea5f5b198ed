using System;
using System.Collections.Generic;
using System.Linq;
using MobileTimesheet.Commons.Extensions;
using ReactiveUI;
using Splat;

namespace MobileTimesheet.Converters
{
    /// <summary>
    /// A binding type converter used for converting enumerable object types to an upper case list of string.
    /// <para>Usually used for populating data into a picker</para>
    /// </summary>
    public class EnumerableObjectsToUpperStringConverter : IBindingTypeConverter, IEnableLogger
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            // Only the exact non-generic IEnumerable type gets affinity; a concrete type such as
            // List<string> scores 0 here.
            if (fromType == typeof(System.Collections.IEnumerable))
            {
                return 1;
            }

            return 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            // A non-enumerable value fails the conversion rather than being wrapped as a single
            // item.
            if (from == null || !(from is System.Collections.IEnumerable enumerable))
            {
                result = null;
                return false;
            }


            var items = new List<string>();
            foreach(var item in enumerable)
            {
                // A null element would throw here, so input lists must not contain nulls. An empty
                // list yields an empty result and still succeeds.
                items.Add(item.ToString().ToUpperInvariant());
            }

            result = items;
            return true;
        }
    }
}
