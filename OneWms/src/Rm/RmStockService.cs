/*
 * Wraps RmStockAccessor calls for raw-material warehouse records: option lists, paged listings,
 * and add, edit, status change and delete. Each method opens its own accessor for the given
 * profile and disposes it before returning, so no accessor is shared between calls. Write methods
 * return null on success and a localized message from Lang.First otherwise, so callers test for a
 * non-null string. Factory data comes from LoginService.ListFactory, and area descriptions come
 * from a PolyAccessor opened on the factory's profile.
 */
using One.MesGroup;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms.Rm
{
    public class RmStockService : ServiceBase
    {
        /// <summary>
        /// Maps each stock from acc.GetAll into a label/value pair: Name becomes Label and Key
        /// becomes Value.
        /// </summary>
        public List<SelectItem> GetAll(string profile,string type,string stockrole)
        {
            List<SelectItem> result = new List<SelectItem>();
            using (var acc = new RmStockAccessor(profile,Lang))
            {
                acc.GetAll(type, stockrole).ForEach(x => result.Add(new SelectItem
                {
                    Label = x.Name,
                    Value = x.Key
                }));
            }
            return result;
        }
        /// <summary>
        /// Same mapping as GetAll, with the stock's Code carried as well.
        /// </summary>
        public List<SelectCodeItem> GetAllCode(string profile, string type, string stockrole)
        {
            List<SelectCodeItem> result = new List<SelectCodeItem>();
            using (var acc = new RmStockAccessor(profile, Lang))
            {
                acc.GetAll(type, stockrole).ForEach(x => result.Add(new SelectCodeItem
                {
                    Label = x.Name,
                    Value = x.Key,
                    Code = x.Code
                }));
            }
            return result;
        }
        /// <summary>
        /// Pages the factory list in memory: Total counts all factories before slicing, and each
        /// entry on the page holds Key as Id and Alias as Name.
        /// </summary>
        public One.Wms.PageItem<FactoryRes> GetFactoryList(string profile,int page,int pagesize)
        {
            using (var acc = new RmStockAccessor(profile, Lang))
            {
                PageItem<FactoryRes> result = new PageItem<FactoryRes>();
                using (var biz = new LoginService())
                {
                    var facs = biz.ListFactory();
                    result.Total = facs.Count();
                    // Page is 1-based: page 2 with pagesize 10 skips 10 and takes 10; a page of 0
                    // or less gives a skip of zero or below, which Skip treats as zero.
                    facs = facs.Skip((page - 1) * pagesize).Take(pagesize).ToArray();
                    List<FactoryRes> item = new List<FactoryRes>();
                    foreach (var fac in facs)
                    {
                        item.Add(new FactoryRes
                        {
                            Id = fac.Key,
                            Name = fac.Alias
                        });
                    }
                    result.DataList = item;
                    result.Page = page;
                    result.PageSize = pagesize;
                }
                return result;
            }
        }
        /// <summary>
        /// Looks up the factory's profile by id and returns that profile's area list, or null when
        /// the id matches no factory.
        /// </summary>
        public List<RDfAreasModel> GetAreaByFactory(string facId)
        {
            var profile = string.Empty;
            using (var biz = new LoginService())
            {
                // ToDictionary throws if ListFactory returns two factories with the same Key.
                var dic = biz.ListFactory().ToDictionary(a => a.Key);
                if (!dic.ContainsKey(facId)) return null;
                profile = dic[facId].Profile;
            }
            using (var poly = new PolyAccessor(profile))
            {
                return poly.GetDfAreasList("");
            }
        }
        public One.Wms.PageItem<RStockRes> GetStockPage(string profile, int page,int pagesize,string role= "false")
        {
            using (var acc = new RmStockAccessor(profile, Lang))
            {
                PageItem<RStockRes> result = new PageItem<RStockRes>();
                int total = 0;
                // The accessor fills total by reference with the overall row count while returning
                // only the requested page.
                var data = acc.GetStockList(page,pagesize, role,ref total);
                using (var biz = new LoginService())
                {
                    var facs = biz.ListFactory();
                    var areas = new List<RDfAreasModel>();
                    var finds = GetFactoriesList().ToList().Where(x => x.Profile == profile).ToList();
                    // Factory names and area descriptions are filled only when a factory with this
                    // profile exists and has a PolyDB setting; otherwise the rows are returned as
                    // read.
                    if(finds.Count>0 && finds.First(null).PolyDB.NotEmpty())
                    {
                        using (var poly = new PolyAccessor(profile))
                        {
                            areas.AddRange(poly.GetDfAreasList(""));
                        }
                            data.ForEach(item =>
                            {
                                // FactoryName stays null when no factory key matches.
                                item.FactoryName = facs.FirstOrDefault(a => a.Key == item.Factory)?.Alias;
                                // Only rows whose OptionsName equals this fixed label get an
                                // AreaDesc, found by matching Area to area_code.
                                if ("线边仓".Equals(item.OptionsName))
                                    item.AreaDesc = areas.FirstOrDefault(a => a.area_code == item.Area)?.descriptions;
                            });
                    }
                }
                result.DataList = data;
                result.Page = page;
                result.PageSize = pagesize;
                result.Total = total;
                return result;
            }
        }

        /// <summary>
        /// Refuses a duplicate code before inserting; AddStock signals failure with a non-empty
        /// return and passes the new stock key back through err.
        /// </summary>
        public string AddStock(string profile,EditRStockModel model,string userId, string stockrole)
        {
            var err = string.Empty;
            using (var acc = new RmStockAccessor(profile, Lang))
            {
                if (acc.CheckCode(model.Code))
                    return Lang.First(320477, "当前仓库编码{0}重复，请确认",model.Code);
                else if(acc.AddStock(model, ref err).NotEmpty())
                    return Lang.First(320478, "原料仓仓库保存失败");
            }
            // When stockrole is anything but the string "false", a StockAudit with Flag 1 ties the
            // new stock to the user and goes to SaveStockRole, after the accessor is disposed.
            if (stockrole != "false")
            {
                var obj = new StockAudit();
                obj.Flag = 1;
                obj.UserKey = userId;
                obj.StockKey = err;
                obj.Profile = profile;
                obj.Created = DateTime.Now.Lucid();
                SaveStockRole(obj);
            }
            return null;
        }
        public string UpdateStock(string profile,EditRStockModel model,string userId)
        {
            using (var acc = new RmStockAccessor(profile,Lang))
            {
                var stock = acc.GetById(model.Id);
                // Editing is blocked only when the stored stock and the incoming model both have
                // Status 1; a change that sets another status goes through.
                if (stock.Status == 1 && model.Status == 1)
                {
                    return Lang.First(320480, "该仓库正在使用，无法编辑");
                }
                // This check takes the id as well as the code, unlike the one in AddStock.
                if (acc.CheckCode(model.Code, model.Id))
                {
                    return Lang.First(320477,"当前仓库编码{0}重复，请确认",model.Code);
                }
                if (acc.UpdateStock(model, stock).NotEmpty())
                    return Lang.First(320481, "原料仓仓库修改失败");
            }
            return null;
        }
        public string ChangeStockStatus(string profile,string Id,int status)
        {
                using (var acc = new RmStockAccessor(profile, Lang))
                {
                    if (acc.UpdateStock(Id,status).NotEmpty())
                        return Lang.First(320485, "仓库状态修改失败");
                }
            return null;
        }
        public string DeleteStock(string profile,string id)
        {
                using (var acc = new RmStockAccessor(profile, Lang))
                {
                    // A stock whose stored Status is 1 cannot be deleted; otherwise a non-empty
                    // result from DeleteById becomes the delete-failure message.
                    if (acc.GetById(id).Status == 1)
                    {
                        return Lang.First(320486,"该仓库正在使用，无法删除");
                    }
                    if (acc.DeleteById(id).NotEmpty())
                        return Lang.First(320487,"原料仓仓库删除失败");
                }
            return null;
        }
    }
}
