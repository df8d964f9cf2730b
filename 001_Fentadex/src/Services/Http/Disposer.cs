/*
 * Holds at most one IDisposable and disposes it when the holder is disposed. Interlocked
 * operations let Set and Dispose run on different threads without a lock. After disposal, a
 * private sentinel occupies the slot, so any later Set disposes its argument at once instead of
 * storing it.
 */
using System;
using System.Threading;

namespace Fentadex.Services.Http
{
    public class Disposer : IDisposable
    {
        private static readonly object _disposedSentinel = new object();

        private Object _disposable;

        public Disposer()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Swapping in the sentinel means disposal happens once. A second call gets the
                // sentinel back, which is not IDisposable, so nothing is disposed again.
                var disposable = Interlocked.Exchange(ref _disposable, _disposedSentinel) as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        public void Set(IDisposable disposable)
        {
            if (disposable == null) throw new ArgumentNullException("disposable");

            // Stores only into an empty slot; while one is held, a new value is refused.
            var original = Interlocked.CompareExchange(ref _disposable, disposable, null);
            if (original == null)
            {
                return;
            }
            if (original == _disposedSentinel)
            {
                disposable.Dispose();
            }
            else
            {
                throw new InvalidOperationException("A disposable is already held.");
            }
        }
    }
}
