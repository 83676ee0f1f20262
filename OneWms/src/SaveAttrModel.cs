/*
 * Batch of attribute changes, where each SaveAttrSingle sets a new value and value code for one
 * attribute code on a part and lot.
 */
using System;
using System.Collections.Generic;

namespace One.Wms
{
    [Serializable]
    public class SaveAttrModel
    {

        /// <summary>
        /// Starts as an empty list, so an unfilled request holds zero items rather than null.
        /// </summary>
        public List<SaveAttrSingle> AttrList { get; set; } = new List<SaveAttrSingle>();
    }

    [Serializable]
    public class SaveAttrSingle
    {
        public string PartNbr { get; set; }
        public string PartType { get; set; }
        public string AttrCode { get; set; }
        public string NewAttrValue { get; set; }
        public string NewAttrValueCode { get; set; }
        public string LotNbr { get; set; }
    }
}
