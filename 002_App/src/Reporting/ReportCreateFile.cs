/*
 * Represents a lookup entity bound by default to the data name "GALMEMEX.REPORT_CREATE_FILE" and
 * exposes its fields through typed accessors that index Fields() by string name. The
 * CreateInstance and CloneEmpty overrides return this type.
 */
namespace Reporting
{
  using System;

  
  [Serializable()]
  public class ReportCreateFile : EntityLookup
  {
  public ReportCreateFile () : base ("GALMEMEX.REPORT_CREATE_FILE") {}
  protected ReportCreateFile (string DataName) : base(DataName) {}
  protected ReportCreateFile(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) {}
  protected ReportCreateFile(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context){}

  protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) { return new ReportCreateFile(od, apartment, pkValue); }
  /// <summary>
  /// Passing the current data name means a clone of an instance built with the protected string
  /// constructor keeps that name rather than the default one.
  /// </summary>
  protected override EntityNamespace.EntityLookup CloneEmpty() { return new ReportCreateFile(this.GetDataName()); }
  public ReportCreateHistoryEntity ReportCreateHistory()
    {
    // A stored value of another type makes this cast throw InvalidCastException, while a null
    // value comes back as null.
    return (ReportCreateHistoryEntity)this.Fields()["ReportCreateHistory"].Value;
    }
  public void SetReportCreateHistory(ReportCreateHistoryEntity value)
    {
    this.Fields()["ReportCreateHistory"].Value = value;
    }
          public static readonly EntityKey ReportCreateHistoryKey = new EntityKey("ReportCreateHistory");
  public static readonly EntityKey ContentKey = new EntityKey("Content");
  /// <summary>
  /// Unlike ReportCreateHistory, these accessors return the field object itself rather than its
  /// Value, so callers work with the field.
  /// </summary>
  public TextValue FileName() { return (TextValue)this.Fields()["FileName"]; }
  public BinaryField Content() { return (BinaryField)this.Fields()["Content"]; }
  public TextValue ServerPath() { return (TextValue)this.Fields()["ServerPath"]; }
  }
}
