using System;
using System.Threading;

namespace garvafen.Tests
{
    static class Wait
    {
        /// <summary>Polls the condition until it holds or the time is up; returns its last value.</summary>
        public static bool For(Func<bool> condition, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
