/*
 * Department requests and responses: detail and delete requests by code, an add-or-update request,
 * and a list response of DepartPart records. DealDepartResponse is a wider department record, and
 * DepartInfoWithUser extends it with a Child list of DepUserInfo. This DepUserInfo has the same
 * properties as WmsUser.DepUserInfo but is a separate type, so values must be copied property by
 * property to move between them.
 */
using System.Collections.Generic;

namespace One.MesGroup.Open.Models.WmsDepart
{
    #region 请求模型


    class Request
    {

    }



    public class WmsdepartmentDetailRequest
    {
        public string Code { get; set; }
    }

    public class WmsDeletedepartmentRequset
    {
        public string Code { get; set; }
    }

    public class WmsAddorUpdateDepartmentRequest
    {
        public string Code { get; set; }

        /// <summary>
        /// Status defaults to 1 when the caller does not set it.
        /// </summary>
        public int Status { get; set; } = 1;

        public string ParentCode { get; set; }

        public string Name { get; set; }
    }
    #endregion

    #region 响应模型
    class Response
    {

    }

    public class WmsDepartmentResponse : ResponseBase {  
        public List<DepartPart> Records { get; set; }


    }

    public class DepartPart
    {
        public string Key { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string CreateTime { get; set; }

        /// <summary>
        /// Status is int here but long on DealDepartResponse, so converting from that record needs
        /// an explicit cast.
        /// </summary>
        public int Status { get; set; }

        public string ParentCode { get; set; }
    }



    public class DealDepartResponse
    {
        public string Key { get; set; }
        public string Departmentname { get; set; }
        public string Departmentmark { get; set; }
        public string Canceled { get; set; }
        public string Departmentcode { get; set; }
        public string Id { get; set; }
        public string Supdepid { get; set; }
        public string Subcompanyid1 { get; set; }
        public long Status { get; set; }
        public string Created { get; set; }
        public string Updated { get; set; }
        public long Flag { get; set; }
        public string Profile { get; set; }
    }

    public class DepartInfoWithUser : DealDepartResponse
    {
        /// <summary>
        /// Child is null unless assigned, so readers need a null check before iterating.
        /// </summary>
        public List<DepUserInfo> Child { get; set; }
        
    }
    public class DepUserInfo 
    {
        public string Key { get; set; }

        public string DepKey { get; set; }

        public string DepName { get; set; }

        public string DepCode { get; set; }

        public string AccountName { get; set; }

        public string Name { get; set; }

        public string ErpCode { get; set; }

        public int Status { get; set; }
    }
    #endregion




}
