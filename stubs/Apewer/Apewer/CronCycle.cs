// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
namespace Apewer
{

    /// <summary>The cycle of a [Cron] job that runs at a fixed offset into each day or hour.</summary>
    public enum CronCycle
    {
        /// <summary>Once a day, the given seconds after midnight.</summary>
        Daily,
        /// <summary>Once an hour, the given seconds after the hour.</summary>
        Hourly,
        /// <summary>Once an hour, the given seconds after the hour.</summary>
        Hour
    }

}
