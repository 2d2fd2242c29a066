/*
 * Wraps a value with its declared type T; the non-generic interface returns the value as object.
 */
using System;

namespace PelleDor.Status
{
    public class StatusValue<T> : IStatusValue<T>
    {
        public StatusValue(T value)
        {
            Value = value;
            ValueType = typeof(T);
        }

        public T Value { get; }

        public Type ValueType { get; }

        object IStatusValue.Value => Value;
    }
}
