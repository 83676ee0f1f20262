/*
 * Update request carrying a profile, an id and a list of detail models for material check rules.
 */
using System;
using System.Collections.Generic;

namespace One.Wms
{
    [Serializable]
    public class UpdateMaterialCheckRuleModel
    {
        public string profile { get; set; }
        public string Id { get; set; }

        /// <summary>
        /// Detail is not initialized and stays null until it is assigned.
        /// </summary>
        public List<UpdateMaterialCheckRuleDetailModel> Detail { get; set; }
    }
}
