/*
 * Validates user names and passwords, hashes a password with a salt, builds a time-based UniPass,
 * and limits repeated failures per client IP. The limiter keeps one JSON record per action and IP
 * in the Redis account store, holding a date and a deny count. ClientDeny adds to that count after
 * a failure, and ClientCan refuses once today's count reaches the configured threshold, so a new
 * day lifts the limit.
 */
using Apewer;
using One.MesGroup.Server;
using System;
using System.Security.Cryptography;
using System.Text;

namespace One.MesGroup.Account
{
    internal sealed class Security
    {
        /// <summary>用户名格式无效。</summary>
        public const string InvalidUser = "用户名格式无效。";

        /// <summary>密码格式无效。</summary>
        public const string InvalidPass = "密码格式无效。";

        /// <summary>检查用户名是否可用。</summary>
        public static bool CheckUserFormat(string user)
        {
            if (user.IsEmpty()) return false;

            var oneTrim = TrimUser(user);
            var oneName = OneProgram.ProfileName;

            // For these two profiles a name passes only if it is already trimmed and lowercase;
            // the length and character rules are skipped, so " bob" and "Bob" both fail.
            if (oneName == "旭合100" || oneName == "旭合测试")
            {
                return oneTrim == user;
            }

            // Other profiles check the trimmed, lowercased form, so "Bob" passes as "bob"; it must
            // be 1 to 32 characters from a-z, 0-9, '-' and '_'.
            if (oneTrim.Length < 1 || oneTrim.Length > 32) return false;

            var oneChars = "abcdefghijklmnopqrstuvwxyz0123456789-_";
            if (oneChars.IndexOf(oneTrim[0]) < 0) return false;
            for (int i = 1; i < oneTrim.Length; i++)
            {
                if (oneChars.IndexOf(oneTrim[i]) < 0) return false;
            }
            return true;
        }

        /// <summary>检查密码是否可用。</summary>
        public static bool CheckPassFormat(string pass)
        {
            var onePass = pass;
            // A null or empty password is rejected; otherwise any characters are allowed, up to
            // 255.
            if (onePass.IsEmpty()) return false;
            if (onePass.Length < 1 || onePass.Length > 255) return false;
            return true;
        }

        /// <summary>去除用户名首尾的空白字符。</summary>
        public static string TrimUser(string user)
        {
            return user.ToTrim(false).Lower();
        }

        /// <summary>生成固定格式。</summary>
        public static string MaskPass(string plain, string salt)
        {
            // Hashes the UTF-8 bytes of the password followed by the salt with MD5 and returns the
            // digest as hex text; the same pair always gives the same value.
            return BytesUtility.MD5(TextUtility.Bytes(plain + salt, Encoding.UTF8)).X2(true);
        }

        #region 客户端低频请求

        /// <summary>
        /// An empty IP is refused. Otherwise this returns true unless the stored record is dated
        /// today and its count has reached the threshold: with threshold 5, today and deny 5
        /// blocks, while yesterday and deny 9 does not.
        /// </summary>
        private static bool ClientCan(string action, string ip, int threshold)
        {
            if (string.IsNullOrEmpty(ip)) return false;
            var oneKey = "client-" + action + "-" + ip;

            var oneText = Redis.Account[oneKey];
            var oneObject = Apewer.Json.From(oneText);

            if (oneObject.Available())
            {
                var oneDate = oneObject["date"];
                var oneCount = oneObject["deny"].Int32();
                if (oneDate == ClockUtility.LucidDate && oneCount >= threshold) return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the record with count 1, adds one to today's count, or resets the count to 1
        /// when the stored date is not today; an empty IP records nothing.
        /// </summary>
        private static void ClientDeny(string action, string ip)
        {
            if (string.IsNullOrEmpty(ip)) return;
            var oneKey = "client-" + action + "-" + ip;
            var oneDate = ClockUtility.LucidDate;

            var oneText = Redis.Account[oneKey];
            var oneObject = Apewer.Json.From(oneText);

            if (oneObject.Available())
            {
                if (oneObject["date"] == oneDate)
                {
                    oneObject["deny"] = (oneObject["deny"].Int32() + 1).ToString();
                }
                else
                {
                    oneObject["date"] = oneDate;
                    oneObject["deny"] = "1";
                }
            }
            else
            {
                oneObject = Apewer.Json.NewObject();
                oneObject["date"] = oneDate;
                oneObject["deny"] = "1";
            }

            Redis.Account[oneKey] = oneObject.ToString();
        }

        public static bool ClientCanPass(string ip)
        {
            return ClientCan("pass", ip, Config.DenyPassThreshold);
        }

        public static void ClientDenyPass(string ip)
        {
            ClientDeny("pass", ip);
        }

        public static bool ClientCanTicket(string ip)
        {
            return ClientCan("ticket", ip, Config.DenyTicketThreshold);
        }

        public static void ClientDenyTicket(string ip)
        {
            ClientDeny("ticket", ip);
        }

        #endregion

        /// <summary>生成一个 UniPass。</summary>
        public static string GenUniPass()
        {
            // Takes the four characters from index 4 of the compact current time and replaces each
            // digit with a symbol, so "2317" becomes "@#!&" and the result is "0519@#!&".
            var pass = DateTime.Now.Compact(true, true, true, true).Substring(4, 4);
            pass = pass.Replace("1", "!");
            pass = pass.Replace("2", "@");
            pass = pass.Replace("3", "#");
            pass = pass.Replace("4", "$");
            pass = pass.Replace("5", "%");
            pass = pass.Replace("6", "^");
            pass = pass.Replace("7", "&");
            pass = pass.Replace("8", "*");
            pass = pass.Replace("9", "(");
            pass = pass.Replace("0", ")");
            return "0519" + pass;
        }

        /// <summary>
        /// Allowed only when this IP has reached neither the password limit nor the ticket limit
        /// for today.
        /// </summary>
        public static bool ClientCanDo(string clientIP)
        {
            if (!ClientCanPass(clientIP)) return false;
            if (!ClientCanTicket(clientIP)) return false;
            return true;
        }
    }
}
