/*
 * Copies MES accounts from a single factory's poly database into the group's login credentials.
 * The constructor returns without work when the profile name contains "dormedex", when there is
 * not exactly one factory, or when either the MES or poly key is empty. The four-argument Sync
 * matches accounts to proofs by lower-cased user name. It then creates a user and proof for each
 * unmatched account, and replaces the proof when the stored value differs from the password.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using One.MesGroup.Account;
using One.MesGroup.Poly;
using Logger = Apewer.Logger;
using Service = One.MesGroup.Poly.Service;

namespace One.MesGroup.Cron
{
    using Account = One.MesFactory.Account;

    [Cron(60)]
    public class 账号
    {
        public 账号()
        {
            if (OneProgram.ProfileName.Contains("dormedex")) return;
            using (var poly = new Service())
            {
                Factory[] factories = poly.ListFactory();
                if (factories.Length != 1) return;
                Factory factory = factories[0];
                if (factory.MesDB.NotEmpty() && factory.PolyDB.NotEmpty())
                {
                    // The callback always returns null, so the object result of UsePolyDB is not
                    // used.
                    poly.UsePolyDB<object>(factory, (s) =>
                    {
                        Account[] accounts = s.List<Account>(1);
                        if (accounts.NotEmpty())
                        {
                            Proof[] groups = poly.Account.ListMesProof().FindAll(x => x.Profile == factory.Profile);
                            Sync(poly, factory, accounts, groups);
                        }
                        return null;
                    });
                }
            }
        }

        /// <summary>
        /// Does the same work as the constructor's callback, but with a client the caller has
        /// already opened.
        /// </summary>
        public void Sync(Service poly, Factory factory, IDbClient polyDB)
        {
            Account[] accounts = polyDB.List<Account>(1);
            if (accounts.NotEmpty())
            {
                Proof[] groups = poly.Account.ListMesProof();
                groups = groups.FindAll(x => x.Profile == factory.Profile);
                Sync(poly, factory, accounts, groups);
            }
        }

        public void Sync(Service poly, Factory factory, Account[] polyAccounts, Proof[] groupProofs)
        {
            // Lower-cases the names on the caller's Proof objects in place, so the change is
            // visible after Sync returns.
            groupProofs.ForEach(x => x.Name = x.Name.Lower());
            var newer = new List<Account>();
            var older = new List<Account>();
            foreach (var module in polyAccounts)
            {
                string username = module.UserName.Lower();
                var dest = groupProofs.Find(x => username == x.Name.Lower());
                // Names compare case-insensitively but passwords compare exactly. For example,
                // account "Admin"/"x1" against proof "admin"/"X1" lands in older.
                if (dest == null) newer.Add(module);
                else if (dest.Value != module.Password) older.Add(module);
            }
            var delete = new List<Proof>();
            foreach (var group in groupProofs)
            {
                string username = group.Name.Lower();
                if (polyAccounts.Find(x => x.UserName.Lower() == username) == null) delete.Add(group);
            }
            foreach (var module in newer)
            {
                string nickname = module.NickName;
                // The nickname is passed as both arguments. If user creation fails, no proof is
                // attempted for that account.
                User user = poly.Account.CreateUser(module.NickName, module.NickName);
                if (!user)
                {
                    Logger.Write(this, "无法创建用户【" + nickname + "】。");
                    continue;
                }
                string username = module.UserName.Lower();
                string password = module.Password;
                Proof proof = poly.Account.CreateProof(user.Key, 3L, username, password, factory.Profile);
                if (!proof)
                {
                    Logger.Write(this, "无法创建用户【" + nickname + "】的凭据。");
                    continue;
                }
                Logger.Write(this, "已添加【" + nickname + "】的账号，登录用户名为【" + username + "】。");
            }
            foreach (var module in older)
            {
                string nickname = module.NickName;
                string username = module.UserName.Lower();
                Proof oldProof = groupProofs.Find(x => username == x.Name.Lower());
                if (oldProof == null) continue;
                User user = poly.Account.GetUser(oldProof.User, false);
                if (!user) continue;
                string password = module.Password;
                // The delete and re-create run inside poly.InTransaction. An empty returned string
                // means success, and any other string is logged as the failure message.
                string message = poly.InTransaction(() =>
                {
                    poly.Account.DeleteProof(oldProof);
                    Proof proof = poly.Account.CreateProof(user.Key, 3L, username, password, factory.Profile);
                    if (!proof) return "无法创建用户【" + nickname + "】的凭据。";
                    return null;
                });
                if (message.IsEmpty()) Logger.Write(this, "已更新【" + nickname + "】的账号密码，登录用户名为【" + username + "】。");
                else Logger.Write(this, message);
            }
            foreach (var group in delete)
            {
                User user = poly.Account.GetUser(group.User, false);
                if (!user) continue;
                Proof[] proofs = poly.Account.ListUserProof(user);
                if (proofs.Length == 1 && proofs.First().Key == group.Key) continue;
            }
        }
    }
}
