/*
 * ParsePublicKey turns DER bytes into RSAParameters. Use loads those parameters into a new
 * RSACryptoServiceProvider for a single call of func and disposes the provider afterwards.
 */
using System;
using System.Security.Cryptography;

namespace One.MesGroup
{

    /// <summary>OA 流程接口的 RSA 加密：解析 OA 下发的公钥，并以之加密。</summary>
    internal static class MeltezaRsa
    {

        /// <summary>解析 DER 编码（SubjectPublicKeyInfo）的公钥。</summary>
        public static RSAParameters ParsePublicKey(byte[] der)
        {
            using (var rsa = RSA.Create())
            {
                rsa.ImportSubjectPublicKeyInfo(der, out _);
                // Exports the public part only.
                return rsa.ExportParameters(false);
            }
        }

        /// <summary>以密钥创建 RSA 实例并执行 func。</summary>
        public static T Use<T>(RSAParameters key, Func<RSACryptoServiceProvider, T> func)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(key);
                // Keep no reference to the provider, because it is disposed when Use returns.
                return func(rsa);
            }
        }

    }

}
