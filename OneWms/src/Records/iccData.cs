/*
 * Holds one stock document parsed from an NCC reply. The header has its id and bill code, and each
 * body line has its id and two more text fields, ninvoicenum and nassistnum.
 */
using System;
using System.Collections.Generic;

/// <summary>NCC 库存单据接口返回的一张单据：表头和表体（各类单据的 VO 名先替换为 icMaterialOut 再解析）。</summary>
public class iccData
{
    public HeadVO icMaterialOutHeadVO { get; set; }

    /// <summary>
    /// Body lines come as a list, one entry per document line.
    /// </summary>
    public List<BodyVO> icMaterialOutBodyVO { get; set; }

    public class HeadVO
    {
        public string cgeneralhid { get; set; }

        public string vbillcode { get; set; }
    }

    public class BodyVO
    {
        public string cgeneralbid { get; set; }

        public string ninvoicenum { get; set; }

        public string nassistnum { get; set; }
    }
}
