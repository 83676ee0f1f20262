/*
 * Serves material and material-category requests by reading query parameters or a JSON body,
 * handing the work to one shared Service field, and returning results through Response.SetData.
 * The code-based lookup is also used to decide whether a material is added or updated. For
 * categories, a non-empty Key selects an update instead. Every action returns null, so the payload
 * set on Response is the only output.
 */
using Apewer;
using One.MesGroup.Business;
using System;

namespace One.MesGroup.Web.Business {
    [Caption("物料管理控制器")]
    [Api("Material")]
    public class MaterialController : ControllerBase {

        #region 外观页面

        /// <summary>
        /// Created once for each controller instance and used by every action in it.
        /// </summary>
        Service service = new Service();

        /// <summary>
        /// 获取物料列表
        /// </summary>
        /// <returns></returns>
        [Caption("获取物料列表")]
        public  string GetmaterialList() {
            // 查询全部物料
            BizMaterial[] materialList = service.GetMaterialAll();


            Response.SetData(materialList);
            // The data travels through Response.SetData, and the returned string is always null.
            return null;


        }

        /// <summary>
        /// 根据物料编码查询
        /// </summary>
        /// <returns></returns>
        [Caption("根据物料编码获取物料列表")]
        public string GetMaterialByCode() {
            // 按物料编码查询物料列表
            string code = Request.Parameter("code");

            BizMaterial[] materialList = service.GetMaterialByCode(code);


            Response.SetData(materialList);
            return null;


        }

        /// <summary>
        /// 根据物料编码删除物料
        /// </summary>
        /// <returns></returns>
        [Caption("删除指定物料编码")]
        public string DeleteMaterialByCode() {

            string code = Request.Parameter("code");
            // The service's result string is passed back unchanged, so callers see whatever status
            // text the service produces.
            string result = service.DeleteMaterialCode(code);
            Response.SetData(result);
            return null;


        }


        /// <summary>
        /// 新增或修改物料信息
        /// </summary>
        /// <remarks>
        /// 新增或修改物料信息
        /// </remarks>
        /// <returns></returns>
        [Caption("新增或修改物料信息")]
        public string AddOrEditMaterialInfo() {

            var bizMaterial = Request.Data.Object<BizMaterial>(true);
            // Any existing row with the same code sends the body to UpdateMaterialInfo, while an
            // empty array sends it to AddMaterialInfo.
            BizMaterial[] materialInfo = service.GetMaterialByCode(bizMaterial.Code);
            // This placeholder is always replaced by one of the two branches below.
            BizMaterial data = new BizMaterial();
            if (materialInfo.Length>0)
            {
                data = service.UpdateMaterialInfo(bizMaterial);
            }
            else
            {
                data = service.AddMaterialInfo(bizMaterial);
            }
            Response.SetData(data);
            return null;


        }

        /// <summary>
        /// 获取物料分类列表
        /// </summary>
        /// <returns></returns>
        [Caption("获取物料分类列表")]
        public string GetmaterialTypeList() {
            // 按 profile 查询物料分类列表
            var profile = Request.Parameter("profile");

            // The profile parameter is passed to the service without checks.
            MaterialTypeCorrelation[] records = service.GetMaterialTypeAll(profile);


            Response.SetData(records);
            return null;


        }

        /// <summary>
        /// 新增或修改物料分类信息
        /// </summary>
        /// <remarks>
        /// 新增或修改物料分类信息
        /// </remarks>
        /// <returns></returns>
        [Caption("新增或修改物料信息")]
        public string AddOrEditMaterialTypeInfo() {

            var bizMaterial = Request.Data.Object<MaterialTypeCorrelation>(true);
            MaterialTypeCorrelation data = new MaterialTypeCorrelation();
            // A key that is not empty is treated as an existing category to update, and an empty
            // key creates a new one.
            if (bizMaterial.Key.NotEmpty())
            {
                data = service.UpdateMaterialTypeInfo(bizMaterial);
            }
            else
            {
                data = service.AddMaterialTypeInfo(bizMaterial);
            }
            Response.SetData(data);
            return null;


        }

        /// <summary>
        /// 根据key删除物料分类
        /// </summary>
        /// <returns></returns>
        [Caption("删除指定物料")]
        public string DeleteMaterialTypeByKey() {

            string key = Request.Parameter("key");
            string result = service.DeleteMaterialType(key);
            Response.SetData(result);
            return null;


        }

        #endregion
    }
}
