/*
 * Debug endpoints on the Apewer bridge. "routes" exports the registered routes, "gc" reports the
 * working set around a forced collection, and "throw" raises an exception.
 */
using System;
using Warehouse;
using Apewer;
using Apewer.AspNetBridge;

namespace Warehouse
{
    public class Root : ApiController
    {
        #region Debug.

        [HttpGet]
        [Route("routes")]
        public string Routes()
        {
            return BridgeController.ExportRoutes().ToString(true);
        }

        [HttpGet]
        [Route("gc")]
        public string Collect()
        {
            var now = DateTime.Now;
            var result = Apewer.Json.NewObject();
            result.SetProperty("before", System.Environment.WorkingSet);
            // WorkingSet is read before and after the collection, so the two byte counts show the
            // change across GC.Collect.
            GC.Collect();
            result.SetProperty("after", System.Environment.WorkingSet);
            result.SetProperty("duration", (DateTime.Now - now).TotalSeconds);
            return result.ToString(true);
        }

        [HttpGet]
        [Route("throw")]
        public string Throw()
        {
            // Throwing a null reference raises a NullReferenceException.
            throw null;
        }

        #endregion
    }
}
