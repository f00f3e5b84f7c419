using cliext;
using System;

namespace xClientAPI
{
    public class eEvents : IDisposable
    {
        private readonly ClientEventVector items;

        public virtual ulong Count()
        {
            return (ulong)((EventVector)items)._Mysize;
        }

        public virtual void Add(eClientEvent item)
        {
            EventVector vector = (EventVector)items;
            // Inserting one copy at the current size appends, so items keep the order in which
            // they were added.
            vector.insert_n(vector._Mysize, 1, item);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ((IDisposable)items).Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
