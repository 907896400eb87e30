/*
 * Defines the branch record type, which inherits all fund fields and adds one validation rule: a
 * branch must have a parent organization.
 */
namespace TfomsBranches {
    using System;
    using System.Runtime.Serialization;
    using TfomsFunds;
    
    /// <summary>
    /// A branch is a fund record with the same fields and defaults, bound to the "GALMEMEX.TFOMS_BRANCH"
    /// data name.
    /// </summary>
    [Serializable()]
    public class TfomsBranchEntity : TfomsEntity {

        public TfomsBranchEntity() : 
                base("GALMEMEX.TFOMS_BRANCH") {
        }
        
        protected TfomsBranchEntity(string DataName) : 
                base(DataName) {
        }
        
        protected TfomsBranchEntity(ObjectDefinition od, Partition apartment, object pkValue) : 
                base(od, apartment, pkValue) {
        }
        
        protected TfomsBranchEntity(SerializationInfo info, StreamingContext context) : 
                base(info, context) {
        }
        
        /// <summary>
        /// Returns a branch, so records built through the factory keep the branch type and its
        /// parent check.
        /// </summary>
        protected override EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) {
            return new TfomsBranchEntity(od, apartment, pkValue);
        }
        
        protected override EntityLookup CloneEmpty() {
            return new TfomsBranchEntity(this.GetDataName());
        }
        
        protected override ObjectErrors ValidateRequired(ValidationContext context) {
            // The base checks run first and this rule extends their error list, so their errors
            // are kept. When Parent() returns null, an error is added against ParentKey, which is
            // the "ParentID" field.
            ObjectErrors result = base.ValidateRequired(context);
            if ((this.Parent() == null)) {
                result.AddError(this, ParentKey, "Обязательное поле");
            }
            return result;
        }
    }
}
