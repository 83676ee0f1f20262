/*
 * Exception type that only passes its message to the base Exception.
 */
using System;

namespace One.MesGroup.Open
{

    /// <summary>MES 中不存在指定的物料。</summary>
    public class MissingMaterialException : Exception
    {

        public MissingMaterialException(string message) : base(message) { }

    }

}
