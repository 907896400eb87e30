/*
 * Defines the fund record: an OrganizationEntity under its own data name with four extra fields
 * (two dates, a phone text and a collection), read through the same lookup-and-cast pattern as the
 * base. It does not override SetDefaults, so a new fund gets the organization defaults, and
 * TfomsBranchEntity builds on it in turn.
 */
namespace TfomsFunds {
    using System;
    using System.Runtime.Serialization;
    using Organizations;
    
    [Serializable()]
    public class TfomsEntity : OrganizationEntity {
        
        public TfomsEntity() : 
                base("GALMEMEX.TFOMS") {
        }
        
        /// <summary>
        /// Lets TfomsBranchEntity pass its own data name through to OrganizationEntity.
        /// </summary>
        protected TfomsEntity(string DataName) : 
                base(DataName) {
        }
        
        protected TfomsEntity(ObjectDefinition od, Partition apartment, object pkValue) : 
                base(od, apartment, pkValue) {
        }
        
        protected TfomsEntity(SerializationInfo info, StreamingContext context) : 
                base(info, context) {
        }
        
        protected override EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) {
            return new TfomsEntity(od, apartment, pkValue);
        }
        
        protected override EntityLookup CloneEmpty() {
            return new TfomsEntity(this.GetDataName());
        }
        
        public DateValue DateAdd() {
            return ((DateValue)(this.Fields()["DateAdd"]));
        }
        
        public DateValue DateRemove() {
            return ((DateValue)(this.Fields()["DateRemove"]));
        }
        
        public TextValue RegistryPhones() {
            return ((TextValue)(this.Fields()["RegistryPhones"]));
        }
        
        /// <summary>
        /// Returns the collection field object itself; a field of another type stored under this
        /// name throws on the cast.
        /// </summary>
        public EntityCollection TfomsMos() {
            return ((EntityCollection)(this.Fields()["TfomsMos"]));
        }
        
        public static readonly EntityKey DateAddKey = new EntityKey("DateAdd");

        public static readonly EntityKey DateRemoveKey = new EntityKey("DateRemove");

        public static readonly EntityKey RegistryPhonesKey = new EntityKey("RegistryPhones");

        public static readonly EntityKey TfomsMosKey = new EntityKey("TfomsMos");
    }
}
