/*
 * Ordered collection of client events that callers fill with Add and read back by zero-based
 * index, with the count reported as unsigned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace xClientAPI
{
    public class eEvents : IDisposable
    {
        private readonly List<eClientEvent> items = new List<eClientEvent>();

        public virtual ulong Count()
        {
            return (ulong)items.Count;
        }

        public virtual void Add(eClientEvent item)
        {
            // Appending keeps the items in the order in which they were added.
            items.Add(item);
        }

        public virtual eClientEvent Get(uint index)
        {
            // The uint index is cast to int, and an index at or past Count makes the list throw
            // ArgumentOutOfRangeException.
            return items[(int)index];
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                items.Clear();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
