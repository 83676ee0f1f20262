/*
 * Handles raw material warehouse option types and option entries, and each method opens its own
 * RmOptionsAccessor for the profile. Write methods return null on success and a message on
 * failure. Checks for a duplicate name or code, for usage or for enabled status run before the
 * write. Paged queries get the total through a ref count and wrap rows in a PageItem.
 * GetOptionsPage also fills in creator names from the users LoginService returns for the profile.
 */
using One;
using One.MesGroup.Account;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms.Rm
{
    public class RmOptionsService : ServiceBase
    {
        public PageItem<ROptionsTypeRes> GetOptionTypeList(string profile, string name, int page)
        {
            using var accessor = new RmOptionsAccessor(profile, Lang);
            PageItem<ROptionsTypeRes> pageItem = new();
            int count = 0;
            // Only the page number reaches the accessor, and count is filled with the total by
            // ref; PageSize is then reported as a fixed 20.
            var list = accessor.GetTypePage(name, page, ref count);
            pageItem.DataList = list;
            pageItem.Page = page;
            pageItem.PageSize = 20;
            pageItem.Total = count;
            return pageItem;
        }
        /// <summary>
        /// 新增类型
        /// </summary>
        /// <param name="profile">库别名称</param>
        /// <param name="name">类型名称</param>
        /// <param name="userId">用户key</param>
        public string AddOptionType(string profile, string name, string userId)
        {
            using var accessor = new RmOptionsAccessor(profile, Lang);
            // A true result means the name is already taken, and nothing is inserted.
            if (accessor.CheckTypeName(name))
            {
                return "存在相同的类型名称，无法添加";
            }
            return accessor.AddOptionType(name);
        }

        /// <summary>
        /// 删除类型
        /// </summary>
        /// <param name="profile">库别名称</param>
        /// <param name="id">类型id</param>
        /// <param name="userId">用户key</param>
        public string DeleteOptionType(string profile, List<string> id, string userId)
        {
            using var accessor = new RmOptionsAccessor(profile, Lang);
            // If any id in the list is still in use, the whole batch is refused and nothing is
            // deleted.
            if (accessor.GetCountByTypeId(id) > 0)
            {
                return "改类型已被使用，无法进行删除";
            }
            // Any non-empty result from the accessor is replaced by a fixed failure text, and the
            // accessor's own message is not passed on.
            if (accessor.DeleteById(id).NotEmpty())
            {
                return "原料仓数据类型删除失败";
            }
            return null;
        }
        public string UpdateOptionType(string profile, string id, string name, string userId)
        {
            using var accessor = new RmOptionsAccessor(profile, Lang);
            // The update is refused with the same duplicate-name text that AddOptionType uses.
            if (accessor.CheckTypeName(name))
            {
                return "存在相同的类型名称，无法添加";
            }
            if (accessor.UpdateType(name, id).NotEmpty())
            {
                return "原料仓数据类型修改失败";
            }
            return null;
        }

        public string UpdateOptionStatus(string profile, string id, string status)
        {
            using var accessor = new RmOptionsAccessor(profile, Lang);
            // The accessor's result string is returned as is, with no checks added here.
            return accessor.Updatestatus(id,status);
        }

        /// <summary>
        /// 获取下拉
        /// </summary>
        /// <param name="profile">库别</param>
        public List<SelectItem> GetSelect(string profile)
        {
            List<SelectItem> result = new();
            using (var accessor = new RmOptionsAccessor(profile, Lang))
            {
                // Each type becomes a SelectItem with its Key as Value and its Name as Label, in
                // the order GetAll returns them.
                accessor.GetAll().ForEach(type =>
                {
                    result.Add(new SelectItem() { Value = type.Key, Label = type.Name });
                });
            }
            return result;
        }

        public PageItem<ROptionPageModel> GetOptionsPage(string profile, string key,string status, int page, int pagesize)
        {
            using var accessor = new RmOptionsAccessor(profile, Lang);
            PageItem<ROptionPageModel> result = new();
            int count = 0;
            var dataItems = accessor.GetOptionsList(key , status, page, pagesize,ref count);
            using (LoginService loginService = new())
            {
                // Users are keyed by Key; ToDictionary throws if two users share a Key.
                var users = loginService.GetUserInfoByprofile(profile).ToDictionary(a=>a.Key);
         
                dataItems.ForEach(a =>
                {
                    // A creator id that matches no user of this profile gets an empty name instead
                    // of failing.
                    a.CreateUserName = users.ContainsKey(a.CreateUserId) ? users[a.CreateUserId].Name : "";
                });
            }
            result.DataList = dataItems;
            result.Page = page;
            result.PageSize = pagesize;
            result.Total = count;
            return result;
        }

        /// <summary>
        /// 添加原料仓下拉
        /// </summary>
        public string AddDirectOption(string profile, EditROptionModel model)
        {
            using var accessor = new RmOptionsAccessor(profile, Lang);
            if(accessor.CheckName(model.Code))
            {
                return Lang.First(320470, "存在同名代码，无法添加");
            } 
            // Type is taken from the first entry of the full options list; ?. only covers a null
            // first element, so the list must hold at least one entry.
            var typedata = accessor.GetOptionsList();
            model.Type = typedata[0]?.Id;
            // New entries start with Status 1, the value DeleteOptions treats as enabled.
            model.Status = 1;
            if (accessor.AddOption(model).NotEmpty())
            {
                return Lang.First(320471, "原料仓下拉数据新增失败");
            }
            return null;
        }

        /// <summary>
        /// 添加原料仓下拉
        /// </summary>
        public string AddOption(string profile, EditROptionModel model)
        {
            using var accessor = new RmOptionsAccessor(profile, Lang);
            if (accessor.CheckName(model.Code))
            {
                return Lang.First(320470, "存在同名代码，无法添加");
            }
            // Unlike AddDirectOption, this keeps the caller's Type and Status and only sets
            // CreateTime.
            model.CreateTime = DateTime.Now.Lucid();
            if (accessor.AddOption(model).NotEmpty())
            {
                return Lang.First(320471, "原料仓下拉数据新增失败");
            }
            return null;
        }

        public string UpdateOptions(string profile, EditROptionModel model)
        {
            using var accessor = new RmOptionsAccessor(profile, Lang);
            // CheckName is also given model.Id here, which the add methods do not pass.
            if(accessor.CheckName(model.Code, model.Id))
            {
                return Lang.First(320470, "存在同名代码，无法添加");
            }
            // CreateTime is overwritten on every update as well.
            model.CreateTime = DateTime.Now.Lucid();
            if (accessor.UpdateOptions(model).NotEmpty())
            {
                return Lang.First(320471, "原料仓下拉数据新增失败");
            }
            return null;
        }

        /// <summary>
        /// 删除原料仓下拉
        /// </summary>
        public string DeleteOptions(string profile, string id)
        {
            using var accessor = new RmOptionsAccessor(profile, Lang);
            // A missing record and a failed delete both return the same message, 320512.
            var model = accessor.GetById(id);
            if (model == null)
            {
                return Lang.First(320512, "原料仓下拉数据删除失败");
            }
            // Entries with Status 1 cannot be deleted; UpdateStatus must change the status first.
            if(model.Status == 1)
            {
                return Lang.First(320511, "该数据源已被启用，无法删除");
            }
            if (accessor.DeleteById(model).NotEmpty())
            {
                return Lang.First(320512, "原料仓下拉数据删除失败");
            }
            return null;
        }

        public string UpdateStatus(string profile, string id,string status)
        {
            using var accessor = new RmOptionsAccessor(profile, Lang);
            // The status change is passed straight to the accessor, and its result is returned
            // unchanged.
            return accessor.UpdateStatus(id, status);
        }
    }
}
