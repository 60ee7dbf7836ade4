using Bellero.Core.Controls;
using System.Collections.Generic;

namespace Bellero.Core.TabManagement
{
    /// <summary>
    /// 數據網狀表的視圖狀態
    /// </summary>
    public class ViewState
    {
        /// <summary>
        /// 保存的頁碼
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// Property 是 Metadata 中定義的屬性
        /// </summary>
        public IList<ColumnInfo> ApplicableColumns { get; set; }

        /// <summary>
        /// Property 是 Metadata 中定義的屬性
        /// </summary>
        public IList<ColumnInfo> UserSelectedColumns { get; set; }
    }
}
