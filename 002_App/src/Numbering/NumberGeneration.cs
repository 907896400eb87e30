/*
 * Runs a named process that produces an integer number for an entity, taking either the entity's
 * ID or an alias that is looked up first.
 */
using VCLib.Common;
using VCLib.Entities;
using VCLib.Expressions;

namespace Numbering
{
	public static class NumberGeneration
	{
		public static int GenerateNumber(int assignmentID, string numberName)
        {
            Process p = new Process("GenerateNumberProcess");

            p.SetParameterValue("EntityID", assignmentID);
            p.SetParameterValue("NumberName", numberName);
            // Unboxing to int throws unless the result is a boxed int.
            return (int)p.Run()[p];
		}

        public static int GenerateNumberForEntityCode(string entityAlias, string numberName)
        {
            // Converts the alias into an ID, then reuses GenerateNumber.
            return GenerateNumber(EntityNamespace.EntityLookup.GetInstanceByAlias(entityAlias).GetID(), numberName);
        }
    }
}
