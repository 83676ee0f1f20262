/*
 * Holds two material type models. RMaterialTypePageModel is for list rows and
 * EditRMaterialTypeModel is for edit requests.
 */
using Apewer.Source;
using System;
namespace One.Wms
{
    [Table(AllProperties = true)]
    [Serializable]
    public class RMaterialTypePageModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public int ValidPeriod { get; set; }

        public string CreateTime { get; set; }

        /// <summary>
        /// This is a string here, while EditRMaterialTypeModel declares CreateUserId as int, so
        /// converting between the two models needs a conversion step.
        /// </summary>
        public string CreateUserId { get; set; }

        public string CreateUserName { get; set; }

        public int Status { get; set; }

        public string ParentId { get; set; }
    }
    [Serializable]
    public class EditRMaterialTypeModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public int Status { get; set; }

        public string ParentId { get; set; }

        public int ValidPeriod { get; set; }

        /// <summary>
        /// An int flag carried with the edit request; only this edit model has it, not the page
        /// model.
        /// </summary>
        public int IsType { get; set; }

        public int CreateUserId { get; set; }

        public string Code { get; set; }

        public string CreateTime { get; set; }
    }
}
