/*
 * Reads and writes supplier records through a One.MesGroup.Business Service, where each supplier
 * points to a company row holding its code, name and contact data. Saving checks for a duplicate
 * code within the same supplier type, then writes the company before the supplier so the supplier
 * can reference it. Write methods pass back message strings, and a non-empty one means failure.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup.Business;
using Service = One.MesGroup.Business.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms.Rm
{
    public class RmSupplierService : IDisposable
    {
        /// <summary>
        /// Set only by the second constructor; when present the caller owns the connection.
        /// </summary>
        private IDbClient _source;
        private Service Biz;
        
        public RmSupplierService()
        {
            Biz = new Service();
        }

        public RmSupplierService(IDbClient source)
        {
            _source = source;
            Biz = new Service(source);
        }
        public void Dispose()
        {
            // Biz is disposed only when this service created it without a caller's source; with a
            // source passed in, disposal is left to the caller.
            if (_source is null) Biz.Dispose();
        }

        public List<RmSuppliers> GetPage(string profile)
        {
            return Biz.ListSupplier(true, true).ToRmSuppliers().ToList();
        }
        public PageItem<RmSuppliers> GetSuppliersList(string profile, string key, string status, string name, int page, int size)
        {
            var all = Biz.ListSupplier();
            // An empty status keeps every supplier; otherwise status is parsed to Int64 and
            // matched exactly against Status.
            all = status.IsEmpty() ? all.ToArray() : all.Where(x => x.Status == status.Int64()).ToArray();
            var result = all.ToRmSuppliers();
            // The name filter is a case-sensitive substring match on the converted Name.
            if (!name.IsNull())
                result = result.FindAll(s => s.Name.Contains(name));
            return result.Page(page, size);
        }
        public string SaveAbleSupplier(EditSupplierModel model, string userId, string userName)
        {
            if (model is null) throw new ArgumentNullException(nameof(model));

            // A supplier is a duplicate when another one of the same type has a company with the
            // same code; on edit the supplier being saved is not compared with itself.
            if (Biz.ListSupplier().Where(x => x.Key != model.Id && x.Type == model.Type && x.Company != null && x.Company.Code == model.Code).ToArray().NotEmpty())
            {
                return Biz.Lang.First(320598, "供应商【{0}】已经存在同类型信息", model.Name);
            }

            // An empty Id means a new supplier: the company is inserted first so its Key can be
            // stored as the supplier's CompanyKey.
            if (model.Id.IsEmpty())
            {
                //先保存在新增公司
                var comp = new Company
                {
                    Code = model.Code,
                    Name = model.Name,
                    Address = model.ContactAddress,
                    Debt = model.Debt.Double(),
                    Contact = model.Contact,
                    Telephone = model.Telephone,
                    CreatorId = userId,
                    CreatorName = userName,
                };
                //新增公司
                var msg = Biz.Insert(comp);
                if (msg.NotEmpty()) return msg;

                var supplier = new Supplier
                {
                    CompanyKey = comp.Key,
                    Status = model.Status,
                    Type = model.Type,
                    TypeDesc = model.TypeName
                };
                var msg1 = Biz.Insert(supplier);
                if (msg1.NotEmpty()) return msg1;
            }
            else
            {
                var sup = Biz.GetSupplier(model.Id, true);
                // sup tests false when no supplier exists for the id.
                if (!sup)
                    return Biz.Lang.First(320599, "记录不存在。");
                // An existing company is edited in place; CreatorId and CreatorName keep their
                // stored values.
                if (sup.Company)
                {
                    var comp = sup.Company;
                    comp.Code = model.Code;
                    comp.Name = model.Name;
                    comp.Address = model.ContactAddress;
                    comp.Debt = model.Debt.Double();
                    comp.Contact = model.Contact;
                    comp.Telephone = model.Telephone;
                    var msg = Biz.Update(comp);
                    if (msg.NotEmpty()) return msg;
                }
                else
                {
                    //先保存在新增公司
                    var comp = new Company
                    {
                        Code = model.Code,
                        Name = model.Name,
                        Address = model.ContactAddress,
                        Debt = model.Debt.Double(),
                        Contact = model.Contact,
                        Telephone = model.Telephone,
                        CreatorId = userId,
                        CreatorName = userName,
                    };
                    //新增公司
                    var msg = Biz.Insert(comp);
                    if (msg.NotEmpty()) return msg;
                    // A supplier without a company gets a newly inserted one, linked here before
                    // the supplier update below.
                    sup.CompanyKey = comp.Key;
                }
                sup.Status = model.Status;
                sup.Type = model.Type;
                sup.TypeDesc = model.TypeName;
                var msg1 = Biz.Update(sup);
                if (msg1.NotEmpty()) return msg1;
            }
            return null;
        }

        public string setStatus(string status, string id)
        {
            // The id is passed through SafeKey and refused when that leaves nothing; the status
            // text is parsed with Int64.
            if (id.SafeKey().IsEmpty())
                return Biz.Lang.First(320608, "主键无效。");
            return Biz.SetSupplierStatus(id, status.Int64());
        }
        public string DeleteById(string id)
        {
            // Returns the message from the generic delete of a Supplier by key.
            return Biz.Delete<MesGroup.Business.Supplier>(id);
        }
    }
}
