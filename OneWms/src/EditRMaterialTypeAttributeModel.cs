/*
 * Edit payload for a material type attribute, holding its owning type id and name, plus a name, a
 * code and a status.
 */
using System;

namespace One.Wms
{
    [Serializable]
    public class EditRMaterialTypeAttributeModel
    {
        public string profile { get; set; }
        public string Id { get; set; }

        public string MaterialTypeId { get; set; }
        public string MaterialTypeName { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public int Status { get; set; }
    }
}
