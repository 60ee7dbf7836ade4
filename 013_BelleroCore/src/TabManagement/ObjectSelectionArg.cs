using Domain.Core.Common;
using System;
using System.Collections.Generic;

namespace Bellero.Core.TabManagement
{
    /// <summary>
    /// 刷新對像。里麪包括：對像id、對像類型、變動類型、對像上一級（用於樹）。
    /// </summary>
    public class ObjectSelectionArg
    {
        /// <summary>
        /// 變動信息集合
        /// </summary>
        public ChangeInfoCollection ChangeInfoCollection { get; }

        /// <summary>
        /// 變動Id集合
        /// </summary>
        public ISet<Guid> ChangedIds { get; } = new HashSet<Guid>();

        /// <summary>
        /// 上級Id集合
        /// </summary>
        public ISet<Guid> ParentIds { get; } = new HashSet<Guid>();

        /// <summary>
        /// 屬性名集合
        /// </summary>
        public ISet<string> PropertyNames { get; } = new HashSet<string>();

        /// <summary>
        /// 對象
        /// </summary>
        public ObjectType ObjectType { get; set; }

        /// <summary>
        /// 變動類型
        /// </summary>
        public ChangeType ChangeType { get; set; }

        /// <summary>
        /// 是第一次執行，模塊沒有打開過
        /// </summary>
        public bool IsFirstTimeExecution { get; set; }

        /// <summary>
        /// 總是刷新
        /// </summary>
        public bool AlwaysRefresh { get; set; }

        /// <summary>
        /// The collection is stored as given, and null is not rejected.
        /// </summary>
        public ObjectSelectionArg(ChangeInfoCollection changeInfoCollection)
        {
            ChangeInfoCollection = changeInfoCollection;
        }
    }
}
