// Stand-in for the platform's query expressions: the conditions a query keeps objects by.
using System.Configuration;
using EntityNamespace;
using VCLib.Entities;

namespace VCLib.Expressions
{
    public abstract class Expression : PathElement
    {
        public virtual bool Matches(EntityLookup entity) => true;
        public abstract object Evaluate(EntityLookup entity);
    }

    public class ConstantExpression : Expression
    {
        readonly object value;
        public ConstantExpression(object value) { this.value = value; }
        public override object Evaluate(EntityLookup entity) => value;
    }

    /// <summary>A server function's value; the stand-in reads it from the setting of that name.</summary>
    public class FunctionExpression : Expression
    {
        readonly EntityKey name;
        public FunctionExpression(EntityKey name) { this.name = name; }
        public override object Evaluate(EntityLookup entity) => ConfigurationManager.AppSettings[name.Name];
    }

    /// <summary>Keeps the objects whose field equals the value.</summary>
    public class EqualExpression : Expression
    {
        readonly EntityKey field;
        readonly Expression value;
        public EqualExpression(EntityKey field, Expression value) { this.field = field; this.value = value; }
        public override object Evaluate(EntityLookup entity) => entity.Fields()[field.Name].Value;
        public override bool Matches(EntityLookup entity)
        {
            var left = entity.RawValue(field.Name);
            var right = value.Evaluate(entity);
            return left != null && right != null && left.ToString() == right.ToString();
        }
    }
}
