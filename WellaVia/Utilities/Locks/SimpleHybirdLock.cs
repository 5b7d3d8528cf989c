/*
 * Wraps a SemaphoreSlim of count one; Enter blocks until free, and Leave without a held Enter
 * throws.
 */
namespace WellaVia.Utilities.Locks
{
    /// <summary>
    /// 不可重入的互斥锁，用于保护一次完整的报文交互
    /// </summary>
    public class SimpleHybirdLock
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public void Enter() => _semaphore.Wait();

        public void Leave() => _semaphore.Release();
    }
}
