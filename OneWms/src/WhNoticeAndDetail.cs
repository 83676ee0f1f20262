/*
 * Groups a document key and number with its arrival detail lines, and exposes the creation stamp
 * as readable text.
 */
using System;
using System.Collections.Generic;

namespace One.Wms
{
    public class WhNoticeAndDetail
    {
        public string Key { get; set; }

        public string DocumentNo { get; set; }

        public long Created { get; set; }

        public string CreatedDate 
        {
            get 
            {
                // Computed on every read from Created through DateTime().Lucid(); it has no setter
                // and holds no state.
                return Created.DateTime().Lucid();
            }
        }

        /// <summary>
        /// Starts empty, so a document without details still lists zero lines.
        /// </summary>
        public List<RmNoticeOfArrivalDetail> BatchInfos { get; set; } = new List<RmNoticeOfArrivalDetail>();
    }
}
