// Stands in for Medallion.Threading.Sql.SqlDistributedSemaphore (package DistributedLock v1, not served by
// any registry): a semaphore of the given count, shared by every user of the same name and connection string
// in this process.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Medallion.Threading.Sql
{
    public sealed class SqlDistributedSemaphore
    {
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> _semaphores = new ConcurrentDictionary<string, SemaphoreSlim>();

        private readonly SemaphoreSlim _semaphore;

        public SqlDistributedSemaphore(string semaphoreName, int maxCount, string connectionString)
        {
            if (maxCount < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxCount));
            }
            _semaphore = _semaphores.GetOrAdd(connectionString + "\n" + semaphoreName, _ => new SemaphoreSlim(maxCount, maxCount));
        }

        /// <summary>
        /// Blocks until a ticket is free (or the timeout passes: TimeoutException); disposing the handle frees it.
        /// </summary>
        public IDisposable Acquire(TimeSpan? timeout = null, CancellationToken cancellationToken = default)
        {
            if (!_semaphore.Wait(timeout ?? Timeout.InfiniteTimeSpan, cancellationToken))
            {
                throw new TimeoutException("Timeout exceeded when trying to acquire the semaphore");
            }
            return new Handle(_semaphore);
        }

        private sealed class Handle : IDisposable
        {
            private SemaphoreSlim _semaphore;

            public Handle(SemaphoreSlim semaphore)
            {
                _semaphore = semaphore;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref _semaphore, null)?.Release();
            }
        }
    }
}
