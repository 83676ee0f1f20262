/*
 * Manages raw-material warehouse locations: listing, paging, adding, importing, editing, enabling
 * or disabling, and deleting them, plus listing users for a profile. Each location method opens a
 * RmLocationAccessoer bound to the caller's profile and this.Lang inside a using block, delegates
 * to it, and disposes it before returning. Add, update and status changes return null on success
 * and a localized message from this.Lang on failure, so callers test the result for null.
 * CheckName runs before every insert or update, and deletion first reloads the row to check that
 * it exists and is not in use.
 */
using Apewer;
using Newtonsoft.Json;
using One;
using One.MesGroup;
using One.MesGroup.Account;
using One.Wms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms.Rm
{
    /// <summary>
    /// 原料仓库位关系
    /// </summary>
    public class RmLocationService : ServiceBase
    {
        /// <summary>
        /// 获取原料仓下所有的库位数
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public List<RLocationPageModel> GetLocation(string profile, string stockrole)
        {
            // The accessor lives only for this call and is disposed as soon as the list is
            // returned.
            using (var accessoer = new RmLocationAccessoer(profile, this.Lang))
            {
                return accessoer.GetLocationPage(stockrole);
            }
        }

        /// <summary>
        /// 用户信息
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public List<UseInfo> ListGetUser(string profile)
        {
            List<UseInfo> res = new List<UseInfo>();
            // Users come from LoginService rather than the location accessor; each returned record
            // is copied into a UseInfo, with the record's Key becoming Id.
            using (var lgs = new LoginService())
            {
                lgs.GetUserInfoByprofile(profile).ForEach(x =>
                {
                    res.Add(new UseInfo
                    {
                        Name = x.Name,
                        Nick = x.Nick,
                        Id = x.Key,
                        Company = x.Company
                    });
                });
            }
            return res;
        }

        /// <summary>
        /// 根据仓库和库位搜索
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="stockName"></param>
        /// <param name="locationName"></param>
        /// <returns></returns>
        public PageItem<RLocationPageModel> GetLocationPage(string profile, string stockName, string locationName, int page, int pagesize, string role = "false")
        {
            using (var accessoer = new RmLocationAccessoer(profile, this.Lang))
            {
                PageItem<RLocationPageModel> pi = new PageItem<RLocationPageModel>();
                int total = 0;
                // The accessor fills total through ref with the full match count, not the count on
                // this page; page and pagesize are echoed back unchanged, so a total of 45 with
                // pagesize 20 spans three pages, of which DataList holds at most one.
                var data = accessoer.GetLocationPage(stockName, locationName, page, pagesize, role, ref total);
                pi.DataList = data;
                pi.Page = page;
                pi.PageSize = pagesize;
                pi.Total = total;
                return pi;
            }
        }

        /// <summary>
        ///  条件获取库位
        /// </summary>
        /// <param name="type"></param>
        /// <param name="profile"></param>
        /// <returns></returns>
        public List<LocationInfo> GetLocation(string type, string profile, string stockrole, string source = "")
        {
            using (var accessoer = new RmLocationAccessoer(profile, this.Lang))
            {
                // source defaults to an empty string and is passed through unchanged.
                return accessoer.GetLocation(type, stockrole, source);
            }
               
        }

        /// <summary>
        /// 新增原料仓库位
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public string AddLocation(string profile, EditRLocationModel model)
        {
            using (var accessoer = new RmLocationAccessoer(profile, this.Lang))
            {
                // The duplicate-name check runs first, so a name already present in the same stock
                // returns message 320140 without attempting an insert.
                if (accessoer.CheckName(model.LocationName, model.StockId))
                {
                    return this.Lang.First(320140L, "存在相同的库位名");
                }
                // A non-empty result from the accessor is treated as failure, and its text is
                // replaced by the generic localized message.
                if (accessoer.AddLocation(model).NotEmpty())
                {
                    return this.Lang.First(320141L, "原料仓库位新增失败");
                }
            }
            return null;
        }

        /// <summary>
        /// 导入原料仓库位
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public string ImportLocations(string profile, List<EditRLocationModel> list)
        {
            string result = string.Empty;
            using (var acc = new RmLocationAccessoer(profile, this.Lang))
            {
                // One accessor serves every row, and a null list throws here. Rows are handled
                // independently: a duplicate or failed row appends its name and message to result
                // and the loop continues, so rows inserted earlier are kept. The result stays
                // empty when every row succeeds or the list has no rows.
                foreach (var m in list)
                {
                    if (acc.CheckName(m.LocationName, m.StockId))
                    {
                        result += m.LocationName + ":" + this.Lang.First(320140L, "存在相同的库位名");
                    }
                    else if (acc.AddLocation(m).NotEmpty())
                    {
                        result += m.LocationName + ":" + this.Lang.First(320141L, "原料仓库位新增失败");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 修改原料仓库位
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public string UpdateLocation(string profile, EditRLocationModel model)
        {
            using (var accessoer = new RmLocationAccessoer(profile, this.Lang))
            {
                // Unlike AddLocation, this check also receives model.Id.
                if (accessoer.CheckName(model.LocationName, model.StockId, model.Id))
                {
                    return this.Lang.First(320140L, "存在相同的库位名");
                }
                // An update failure reports its own message, 320499, rather than the insert
                // message.
                if (accessoer.UpdateLocation(model).NotEmpty())
                {
                    return this.Lang.First(320499L, "原料仓库位修改失败");
                }
            }
            return null;
        }

        /// <summary>
        /// 启用/禁用仓库位
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="Id"></param>
        /// <param name="Status"></param>
        /// <returns></returns>
        public String ChaneLocationStatic(string profile, string Id, int Status)
        {
            using (var accessoer = new RmLocationAccessoer(profile, this.Lang))
            {
                // This UpdateLocation overload takes the status and id instead of a model, and no
                // name check runs here.
                if (accessoer.UpdateLocation(Status, Id).NotEmpty())
                {
                    return this.Lang.First(320500L, "原料仓库位状态修改失败");
                }
            }
            return null;
        }

        /// <summary>
        /// 删除仓库位
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public string DeleteLocation(string profile, string id)
        {
            using (var accessoer = new RmLocationAccessoer(profile, this.Lang))
            {
                // The row is reloaded so that the decision uses its current status.
                var location = accessoer.GetById(id);
                if (location == null)
                {
                    return this.Lang.First(320501L, "该库位不存在或已经删除");
                }
                else
                {
                    // A location whose Status equals Status.Using is refused; any other status
                    // goes on to deletion.
                    if (location.Status == (int)Status.Using)
                    {
                        return this.Lang.First(320502L, "库位已被使用，无法删除");
                    }
                    else
                    {
                        // The accessor's return value is passed back as-is, not mapped to a
                        // localized message as in the other methods.
                        return accessoer.DeleteLocation(id);
                    }
                }
            }
        }
    }
}
