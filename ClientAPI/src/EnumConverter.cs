/*
 * Maps values from one type to another through lookup tables. The two-parameter form finds a
 * target by key, and the three-parameter form returns the first key whose predicate accepts both
 * given conditions. A failed lookup in either form is rethrown as an InvalidCastException that
 * names the types involved and wraps the original exception.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace ClientAPI
{
    public class EnumConverter<T1, T2>
    {
        protected readonly Dictionary<T1, T2> values;

        public EnumConverter(Dictionary<T1, T2> values)
        {
            this.values = values;
        }

        public T2 Convert(T1 sourceValue)
        {
            try
            {
                return values[sourceValue];
            }
            catch (Exception ex)
            {
                throw new InvalidCastException($"Cannot cast value from '{typeof(T1).Name}.{sourceValue}' to type '{typeof(T2).Name}'", ex);
            }
        }
    }

    public class EnumConverter<T1, T2, T3> : EnumConverter<T2, Func<T1, T3, bool>>
    {
        public EnumConverter(Dictionary<T2, Func<T1, T3, bool>> values)
            : base(values)
        {
        }

        public T2 Convert(T1 condition1, T3 condition2)
        {
            try
            {
                Func<KeyValuePair<T2, Func<T1, T3, bool>>, bool> lambda = v => v.Value(condition1, condition2);
                // First follows the dictionary's enumeration order, so if several predicates
                // accept the conditions, that order decides which key wins. If none accepts, First
                // throws and the catch block rewraps the error.
                var result = values.First(lambda);
                return result.Key;
            }
            catch (Exception ex)
            {
                throw new InvalidCastException($"Cannot get value of type '{typeof(T2).Name}' by conditions: ({typeof(T1).Name}.{condition1}, {typeof(T3).Name}.{condition2})", ex);
            }
        }
    }
}
