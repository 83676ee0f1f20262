/*
 * Request and response model for checking whether a batch is valid: it carries the batch
 * identifiers and grade fields, and result holds the outcome.
 */
using System;

namespace One.Wms
{
    [Serializable]
    public class BatchIsValidModel
    {
        public string profile { get; set; }
        public string batchId { get; set; }
        public int status { get; set; }
        public int seq { get; set; }
        public string subNumber { get; set; }
        public string appearancegarde { get; set; }
        public string elgarde { get; set; }
        public string grade { get; set; }
        public bool result { get; set; }
    }
}
