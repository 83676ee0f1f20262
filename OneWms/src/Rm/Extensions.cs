/*
 * Adds helpers that page an in-memory sequence and map supplier and factory records into the Rm
 * models. Page walks the whole sequence once, so its Total is exact. The array mappers call the
 * single-record mappers element by element, and null input at either level comes back as null.
 */
using One.MesGroup;
using One.MesGroup.Business;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;

namespace One.Wms.Rm
{
    public static class Extensions
    {
        public static bool NotEmpty(string text) => !string.IsNullOrEmpty(text);

        /// <summary>
        /// True for a null sequence or for one whose enumerator yields no first element; only one
        /// step is taken, so a long sequence is not walked.
        /// </summary>
        public static bool IsEmpty<T>(IEnumerable<T> items) => items == null || !items.GetEnumerator().MoveNext();

        /// <summary>
        /// Returns one page plus the full count. For page 3 and size 10, the first 20 items are
        /// skipped, items 21 to 30 are kept, and every item still adds to Total. A page past the
        /// end gives an empty DataList with the true Total.
        /// </summary>
        public static PageItem<T> Page<T>(this IEnumerable<T> items, int page, int size)
                where T:class,new()
        {
            if (items == null) throw new ArgumentNullException("items");
            if (page < 1) throw new ArgumentOutOfRangeException("page");
            if (size < 1) throw new ArgumentOutOfRangeException("size");

            int number = (page - 1) * size;
            int skipped = 0;
            int taken = 0;

            List<T> pageItems = new List<T>(size);
            int total = 0;
            
            foreach (T item in items)
            {
                // Counted before the skip test, so Total covers items before, inside and after the
                // page.
                total++;

                if (skipped < number) { skipped++; }
                else if (taken < size)
                {
                    pageItems.Add(item);
                    taken++;
                }
              
            }

            return new PageItem<T>
            {
                Page = page,
                Total = total,
                PageSize = size,
                DataList = pageItems
            };
        }

        /// <summary>
        /// Keeps the array's length and order; a null element becomes null in the result through
        /// the single-record overload.
        /// </summary>
        public static RmSuppliers[] ToRmSuppliers(this Supplier[] records)
        {
            if (records == null) { return null; }
            int length = records.Length;
            RmSuppliers[] target = new RmSuppliers[length];
            for (int i = 0; i < length; i++)
                target[i] = records[i].ToRmSuppliers();
            return target;
        }

        public static Factories[] ToFactory(this Factory[] records)
        {
            if (records == null) { return null; }
            int length = records.Length;
            Factories[] target = new Factories[length];
            for (int i = 0; i < length; i++)
                target[i] = records[i].ToFactory();
            return target;
        }

        public static Factories ToFactory(this Factory record)
        {
            if (record == null) { return null; }
            return new Factories
            {
                Profile = record.Profile,
                oa_id= record.oa_id,
                oa_companycode=record.oa_companycode,
                oa_code=record.oa_code
            };
        }

        public static RmSuppliers ToRmSuppliers(this Supplier record)
        {
            if (record == null) { return null; }
            RmSuppliers model = new RmSuppliers();
            model.Id = record.Key;
            model.Status = record.Status;

            model.Type = record.Type;
            model.TypeName = record.TypeDesc;

            Company company = record.Company;
            // The Company's own conversion to bool decides whether the company fields are copied.
            // When it is false they keep their defaults, while Id, Status and the type fields stay
            // set.
            if (company)
            {
                model.Code = company.Code;
                model.Name = company.Name;
                model.Debt = company.Debt;
                model.Contact = company.Contact;
                model.Telephone = company.Telephone;
                model.ContactAddress = company.Address;
                model.CreateTime = company.Created;
                model.CreateUserName = company.CreatorName;
                model.OAId = company.OAId;
            }
            return model;
        }
    }
}
