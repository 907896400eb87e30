using System;

namespace Extensions
{
	/// <summary>
	/// Методы расширения
	/// </summary>
	public static class EntityExtensions
	{
		/// <summary>
		/// Получение масштабированных данных
		/// </summary>
		/// <param name="data">Данные для масштабирования</param>
		/// <returns></returns>
		public static TResult ConvertTo<TResult>(this TResult data) where TResult : EntityNamespace.EntityLookup
		{
			// A scaled copy taken with no partition, cast back to the caller's type; ChangeType
			// throws if the copy is not a TResult.
			return (TResult)Convert.ChangeType(data.ScaleCopy((Partition)null), typeof(TResult));
		}
	}
}
