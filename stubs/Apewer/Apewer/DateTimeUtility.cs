// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer
{

    /// <summary>Date and time helpers under another name (see ClockUtility).</summary>
    public static class DateTimeUtility
    {

        public static DateTime DateTime(long stamp) => ClockUtility.DateTime(stamp);

    }

}
