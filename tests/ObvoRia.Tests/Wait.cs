using System;
using System.Threading;

namespace ObvoRia.Tests
{
    /// <summary>
    /// The value an event delivers, waited for with a time limit.
    /// </summary>
    public class Wait<T>
    {
        private readonly ManualResetEvent done = new ManualResetEvent(false);
        private T value;

        public void Set(T v)
        {
            value = v;
            done.Set();
        }

        public T Get(int seconds = 30)
        {
            if (!done.WaitOne(seconds * 1000)) throw new TimeoutException("no completion within " + seconds + " s");
            return value;
        }
    }
}
