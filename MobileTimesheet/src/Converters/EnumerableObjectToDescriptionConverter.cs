using System;
using System.Collections.Generic;
using System.Linq;
using MobileTimesheet.Commons.Extensions;
using ReactiveUI;
using Splat;

namespace MobileTimesheet.Converters
{
    /// <summary>
    /// A binding type converter used for converting enumerable object types to a list of their descriptions.
    /// <para>Usually used for populating data into a picker</para>
    /// </summary>
    public class EnumerableObjectToDescriptionConverter : IBindingTypeConverter, IEnableLogger
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            // Affinity is 1 only for the exact IEnumerable type; other source types score 0.
            if (fromType == typeof(System.Collections.IEnumerable))
            {
                return 1;
            }

            return 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            if (from == null || !(from is System.Collections.IEnumerable enumerable))
            {
                result = null;
                return false;
            }


            var items = new List<string>();
            foreach (var item in enumerable)
            {
                // Enum values are IConvertible, so they pass; so do strings and numbers. Elements
                // that are not IConvertible, including nulls, are silently dropped, so the result
                // can be shorter than the input.
                if (item is IConvertible enumItem)
                    items.Add(enumItem.GetDescription());
            }

            result = items;
            return true;
        }
    }
}
