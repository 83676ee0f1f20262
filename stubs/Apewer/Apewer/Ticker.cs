// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Diagnostics;

namespace Apewer
{

    /// <summary>Measures the time of the steps of a task and logs them.</summary>
    public class Ticker
    {

        readonly string _name;
        readonly Stopwatch _total = Stopwatch.StartNew();
        readonly Stopwatch _step = Stopwatch.StartNew();

        public Ticker(string name = null) { _name = name; }

        /// <summary>The milliseconds since the last tick; with log, they are written to the log.</summary>
        public long Tick(string step = null, bool log = false)
        {
            var ms = _step.ElapsedMilliseconds;
            _step.Restart();
            if (log) Logger.Write(_name ?? "Ticker", step, ms + " ms");
            return ms;
        }

        /// <summary>Stops and returns the total milliseconds.</summary>
        public long Stop()
        {
            _total.Stop();
            _step.Stop();
            return _total.ElapsedMilliseconds;
        }

    }

}
