/*
 * Exception signalling that an account does not exist, with a fixed message.
 */
using System;
namespace One.MesGroup.Account
{
    /// <summary>账号不存在。</summary>
    [Serializable]
    public sealed class MissingUserException : Exception
    {
        public MissingUserException() : base("账号不存在。") { }
    }
}
