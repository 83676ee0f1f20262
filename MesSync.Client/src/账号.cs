/*
 * Copies all user accounts from the MES auth database to the server through SaveAccount. Fetch
 * reads every df_user row and maps its columns onto Account records carrying the current profile
 * and one shared stamp, turning isactive into 1 or 0. Save skips an empty set and logs the count
 * before and after sending.
 */
using System;
using One.MesFactory;
using Apewer;
using Apewer.Source;

namespace One.MesSync
{
    public class 账号 : Base
    {
        public 账号()
        {
            Connect(() =>
            {
                var accounts = Fetch(MesDB);
                Save(accounts);
            });
        }

        Account[] Fetch(IDbClient mesDB)
        {
            if (mesDB == null)
            {
                Logger.Write(this, "参数 MesDB 无效。");
                return null;
            }

            using (var data = mesDB.Query("select u.* from mes_auth.dbo.df_user u"))
            {
                if (!data.Success) throw new SqlException(data);

                // The time is taken once before the loop, so every account in a run carries the
                // same Stamp.
                var time = DateTime.Now;
                var count = data.Rows;
                // The array is sized to the row count and every slot is filled in the loop.
                var accounts = new Account[count];
                for (var i = 0; i < count; i++)
                {
                    var enabled = data.Value(i, "isactive").Boolean();
                    var account = new Account
                    { 
                        Profile = Profile, 
                        Stamp = time.Stamp(), 
                        UserName = data.Text(i, "username"), 
                        NickName = data.Text(i, "nickname"), 
                        Password = data.Text(i, "pwd"), 
                        Enabled = enabled ? 1 : 0,
                        AreaCode = data.Text(i, "area_code"),
                        ProcessCode = data.Text(i, "station_code"),
                        WksId=data.Text(i,"wks_id")
                    };
                    accounts[i] = account;
                }

                return accounts;
            }
        }

        void Save(Account[] accounts)
        {
            if (accounts.IsEmpty()) return;
            Logger.Write(this, $"准备保存 {accounts.Length} 行记录。");
            this.Api.Poly.SaveAccount(accounts);
            Logger.Write(this, $"已保存 {accounts.Length} 项记录。");
        }
    }
}
