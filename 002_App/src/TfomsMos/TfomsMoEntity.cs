/*
 * Defines a record that derives directly from EntityBase, so it has none of the organization
 * fields. It holds its own id and two references: a fund in the field "Tfoms" and an MoEntity in
 * "Mo". Getters read each field's Value and cast it, setters write the same field, and the keys
 * below repeat these names.
 */
namespace TfomsMos {
    using System;
    using System.Runtime.Serialization;
    using Entities;
    
    [Serializable()]
    public class TfomsMoEntity : EntityBase {
        
        public TfomsMoEntity() : 
                base("GALMEMEX.TFOMS_MO") {
        }
        
        protected TfomsMoEntity(string DataName) : 
                base(DataName) {
        }
        
        protected TfomsMoEntity(ObjectDefinition od, Partition apartment, object pkValue) : 
                base(od, apartment, pkValue) {
        }
        
        protected TfomsMoEntity(SerializationInfo info, StreamingContext context) : 
                base(info, context) {
        }
        
        protected override EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) {
            return new TfomsMoEntity(od, apartment, pkValue);
        }
        
        protected override EntityLookup CloneEmpty() {
            return new TfomsMoEntity(this.GetDataName());
        }
        
        public EntityId TfomsMoId() {
            return ((EntityId)(this.Fields()["TfomsMoID"]));
        }
        
        /// <summary>
        /// The value is cast to TfomsEntity, so a TfomsBranchEntity also passes the cast; a null
        /// value returns null.
        /// </summary>
        public TfomsFunds.TfomsEntity ParentFund() {
            return ((TfomsFunds.TfomsEntity)(this.Fields()["Tfoms"].Value));
        }
        
        public void SetParentFund(TfomsFunds.TfomsEntity value) {
            this.Fields()["Tfoms"].SetValue(value);
        }
        
        public MoEntity Mo() {
            return ((MoEntity)(this.Fields()["Mo"].Value));
        }
        
        public void SetMo(MoEntity value) {
            this.Fields()["Mo"].SetValue(value);
        }
        
        public static readonly EntityKey TfomsMoIdKey = new EntityKey("TfomsMoID");

        /// <summary>
        /// Named ParentFundKey but keyed by "Tfoms", which is the field that ParentFund() and
        /// SetParentFund() use.
        /// </summary>
        public static readonly EntityKey ParentFundKey = new EntityKey("Tfoms");

        public static readonly EntityKey MoKey = new EntityKey("Mo");
    }
}
