/*
 * Wraps material type and check rule operations, and each method opens its own
 * RmMaterialTypeAccessor for the given profile and the inherited Lang, which is disposed when the
 * method returns. GetTreeData turns the flat type list into a nested tree by matching parent keys,
 * starting from the root key "0". UpdateCheckRule compares the submitted rule details with the
 * stored ones. It sorts them into deletes, adds and updates, then applies them in that order
 * inside one InTransaction call and stops at the first non-empty message.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms.Rm
{
    public class RmMaterialTypeService : ServiceBase
    {
        public List<TreeData> GetTreeData(string name, string profile)
        {
            using var accessor = new RmMaterialTypeAccessor(profile, Lang);
            var typeList = accessor.GetAll(name);
            // Types whose ParentId is "0" become top-level nodes; a type whose ParentId matches no
            // listed Key is left out of the tree.
            return GenerateTree(typeList, "0");
        }
        public List<MaterialType> MaterialType(string profile)
        {
            using var accessor = new RmMaterialTypeAccessor(profile, Lang);
            
            return accessor.GetMaterialType();

        }
        /// <summary>
        /// Recursive: each call scans the whole list for the children of parentId and recurses on
        /// each child's Key, so leaves end with an empty Children list, not null. Example: A(Key
        /// "1", ParentId "0") and B(Key "2", ParentId "1") give [A{Children:[B{Children:[]}]}].
        /// </summary>
        private List<TreeData> GenerateTree(List<RMaterialType> list, string parentId)
        {
            List<TreeData> result = new();
            foreach (var item in list.FindAll(x => x.ParentId == parentId))
            {
                TreeData temp = new()
                {
                    Title = item.Name,
                    Key = item.Key,
                    Code = item.Code,
                    Children = GenerateTree(list, item.Key)
                };
                result.Add(temp);
            }
            return result;
        }

        public List<MaterialTypeTreedata> GetAllType(string profile)
        {
            using var accessor = new RmMaterialTypeAccessor(profile, Lang);
            return accessor.GetAllType();
        }

        /// <summary>
        /// page, size and type are passed through unchanged; without arguments this asks for page 1
        /// with up to 999 rows and type 0.
        /// </summary>
        public PageItem<RMaterialTypePageModel> GetPage(string profile, string status, string key,int page=1,int size = 999, int type=0)
        {
            using var accessor = new RmMaterialTypeAccessor(profile, Lang);
            return accessor.GetTypeList(key, status, page, size,type);
        }

        public List<UpdateMaterialCheckRuleDetailModel> GetByDataId(string profile, string id)
        {
            using var accessor = new RmMaterialTypeAccessor(profile, Lang);
            return accessor.GetRule(id);
        }

        public string AddMaterialType(string profile ,EditRMaterialTypeModel model, string userkey,string username)
        {
            using var accessor = new RmMaterialTypeAccessor(profile, Lang);
            return accessor.AddMaterialType(model, userkey, username);
        }

        public string DeleteMaterialType(string profile , string ids)
        {
            using var accessor = new RmMaterialTypeAccessor(profile, Lang);
            return accessor.DeleteMaterialType(ids);
        }

        public string SetStatus(string profile, string ids,string status)
        {
            using var accessor = new RmMaterialTypeAccessor(profile, Lang);
            return accessor.ChangeMaterialTypeStatus(ids,status);
        }


        public string UpdateCheckRule(UpdateMaterialCheckRuleModel model)
        {
            using var accessor = new RmMaterialTypeAccessor(model.profile, Lang);

            // GetRule runs once here, but the Select is deferred and is re-enumerated by each
            // Contains call and by Except below.
            var storeIds = accessor.GetRule(model.Id).Select(s => s.Id);

            //筛选出新增项目
            var addList = model.Detail.FindAll(x => x.Id == "" || x.Id == null);
            //筛选出修改项目
            var data = model.Detail.FindAll(x => x.Id != "" && x.Id != null);
            //筛选出修改项目
            var updateList = data.FindAll(x => storeIds.Contains(x.Id));
            // Example: stored ids {a,b,c}, submitted ids a, c, x and one empty id: one item is
            // added, a and c are updated, b is deleted, and x is neither updated nor added.
            var nowIds = data.Select(x => x.Id).ToList();
            //从数据库存储的ID中删除现有ID，剩余等于删除项目
            var deleteIdList = storeIds.Except(nowIds).ToList();

            // 开启事务
            return  accessor.InTransaction(() =>
            {
                // 删除项目
                if (deleteIdList.Any())
                {
                    // Ids are joined with "','" as separator, so b and c become "b','c".
                    var ids = string.Join("','", deleteIdList);
                    string Deletemassage = accessor.DeleteRules(ids);
                    if (!string.IsNullOrEmpty(Deletemassage))
                    {
                        // Returning a message ends the lambda at once, so any add or update steps
                        // are skipped and the message is what UpdateCheckRule returns.
                        return Deletemassage;
                    }
                }

                // 新增项目
                if (addList.Any())
                {
                    // Receives only the new items in addList.
                    string addmassage = accessor.AddRules(model.Id, addList, model.profile);
                    if (!string.IsNullOrEmpty(addmassage))
                    {
                        return addmassage;
                    }
                }

                // 修改项目
                if (updateList.Any())
                {
                    // Receives only the stored items in updateList.
                    string updatemassage = accessor.UpdateRules(updateList);
                    if (!string.IsNullOrEmpty(updatemassage))
                    {
                        return updatemassage;
                    }
                }
                // null means every step returned an empty message.
                return null;
            });
        }
    }
}
