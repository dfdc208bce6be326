// Stand-in for the Halide library's StopWatch, written from the callers (Start, Stop, Reset, GetTime<T>).
using System;
using System.Diagnostics;
using System.Globalization;

namespace Halide
{
    public class StopWatch
    {
        private readonly Stopwatch watch = new();

        public void Start() => watch.Start();

        public void Stop() => watch.Stop();

        public void Reset() => watch.Reset();

        /// <summary>Elapsed milliseconds, converted to T (e.g. GetTime&lt;int&gt;()).</summary>
        public T GetTime<T>() => (T)Convert.ChangeType(watch.ElapsedMilliseconds, typeof(T), CultureInfo.InvariantCulture);
    }
}
