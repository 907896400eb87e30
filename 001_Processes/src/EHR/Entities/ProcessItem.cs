using System;
using EntityNamespace;
using VCLib.Entities;

namespace EHR.Entities
{
    /// <summary>
    /// An item of a loaded refbook (EHR.EHR_RUS_ITEM and the data names under it). Items are ordered
    /// by their source info, which is named by the item's code.
    /// </summary>
    public class ProcessItem : EntityLookup
    {
        public ProcessItem() : base("EHR.EHR_RUS_ITEM") { }
        protected ProcessItem(string DataName) : base(DataName) { }
        protected ProcessItem(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }

        protected override EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) => new ProcessItem(od, apartment, pkValue);
        protected override EntityLookup CloneEmpty() => new ProcessItem(GetDataName());

        public TextValue ItemCode() => (TextValue)Fields()["ItemCode"];

        public void SetOwner(RefbookEntity refbook) => Fields()["Refbook"].SetValue(refbook);

        /// <summary>An item carries no time stamp of its own.</summary>
        public ProcessInfo GetInfo() => new ProcessInfo(null, null);

        public ProcessInfo GetSourceInfo() => new ProcessInfo(ItemCode().AsString(), null);
    }

    /// <summary>A name and a time; empty when it has neither.</summary>
    public class ProcessInfo
    {
        readonly string name;
        readonly DateTime? time;
        public ProcessInfo(string name, DateTime? time) { this.name = name; this.time = time; }
        public bool IsEmpty() => name == null && time == null;
        public string GetName() => name;
        public DateTime? GetTime() => time;
    }

    /// <summary>An item of a tree refbook (EHR.EHR_RUS_TREE): its parent's code and the link to the parent.</summary>
    public class TreeNode : ProcessItem
    {
        public TreeNode() : base("EHR.EHR_RUS_TREE") { }
        protected TreeNode(string DataName) : base(DataName) { }
        protected TreeNode(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }

        protected override EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) => new TreeNode(od, apartment, pkValue);
        protected override EntityLookup CloneEmpty() => new TreeNode(GetDataName());

        public TextValue ParentCode() => (TextValue)Fields()["ParentCode"];

        public void SetParentNode(TreeNode parent) => Fields()["Parent"].SetValue(parent);
    }
}
