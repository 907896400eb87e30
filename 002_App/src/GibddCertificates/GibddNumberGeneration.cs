/*
 * Runs a named process with an entity ID, a number name and a start and end series, and returns
 * the process's result as a string.
 */
using VCLib.Common;
using VCLib.Entities;
using VCLib.Expressions;

namespace GibddCertificates
{
	public static class GibddNumberGeneration
	{
		public static string GenerateGibddCertificateNumbers(int buildingEntityID, string numberName, string startSeria, string endSeria)
		{
			Process p = new Process("GenerateSpravkaGibddNumberProcess");

			p.SetParameterValue("EntityID", buildingEntityID);
			p.SetParameterValue("NumberName", numberName);
			p.SetParameterValue("StartSeriaNumber", startSeria);
			p.SetParameterValue("EndSeriaNumber", endSeria);

			// The result is read by indexing Run's output with the process itself.
			return (string)p.Run()[p];
		}
	}
}
