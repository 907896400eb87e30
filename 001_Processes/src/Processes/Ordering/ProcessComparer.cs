using System.Collections.Generic;

namespace Processes.Ordering
{
	/// <summary>
	/// Класс для сравнения сообщений в очереди
	/// </summary>
	class ProcessComparer : IComparer<ProcessItem>
	{
		/// <summary>
		/// Выполнить сравнение двух сообщений
		/// </summary>
		/// <returns>
		/// Значение, определяющее относительный порядок в сравнении <paramref name="x" />, и <paramref name="y" />:
		/// Менее 0 = <paramref name="x" /> меньше <paramref name="y" />.
		/// 
		/// 0 = <paramref name="x" /> равно <paramref name="y" />.
		/// 
		/// Больше 0 = <paramref name="x" /> больше <paramref name="y" />.
		/// </returns>
		/// <param name="x">Первый сравниваемый объект.</param><param name="y">Второй сравниваемый объект.</param>
		public int Compare(ProcessItem x, ProcessItem y)
		{
			if (!x.GetInfo().IsEmpty() &&
				   !y.GetInfo().IsEmpty())
			{
				// Earlier times sort first; equal times return 0.
				if (x.GetInfo().GetTime() >= y.GetInfo().GetTime())
					return x.GetInfo().GetTime() <= y.GetInfo().GetTime() ? 0 : 1;
				return -1;
			}
			else if (!x.GetSourceInfo().IsEmpty() &&
				   !string.IsNullOrEmpty(x.GetSourceInfo().GetName()) &&
				   !y.GetSourceInfo().IsEmpty() &&
				   !string.IsNullOrEmpty(y.GetSourceInfo().GetName()))
				return string.Compare(x.GetSourceInfo().GetName(),
					   y.GetSourceInfo().GetName());
			// Any other mix of empty info counts as equal, so such items keep no defined order
			// relative to each other.
			return 0;
		}
	}
}
