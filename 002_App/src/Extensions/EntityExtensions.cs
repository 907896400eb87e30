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
			// A scaled copy taken with no partition; the copy is of data's own class, so it is a TResult.
			return (TResult)data.ScaleCopy((Partition)null);
		}
	}
}
