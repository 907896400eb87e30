/*
 * Supplies the current server date and time and the current MO's id. Outside local mode,
 * GetServerTime asks a server process for the time, then answers later calls under a lock from a
 * cached value moved forward by elapsed TickCount milliseconds. CurrentMoId runs its one-row query
 * only on first read.
 */
using System;

namespace ServerTime
{
	public static class ServerClock
	{
		/// <summary>
		/// Текущая дата/время сервера
		/// </summary>
		public static DateTime GetServerTime()
		{
			if (ModelContext.Instance.LocalMode)
				return DateTime.Now;

			lock (_syncObject)
			{
				var currTick = (uint)Environment.TickCount;
				// Refetches when no tick is stored yet, the uint tick has wrapped below the stored
				// one, or the projected time lands on another day; otherwise ticks 1000 then 3500
				// add 2500 ms.
				if ((_lastDateTimeTick == 0)
					|| (_lastDateTimeTick > currTick)
					|| (_lastDateTimeValue.Day != new DateTime(_lastDateTimeValue.Ticks + (currTick - _lastDateTimeTick) * TimeSpan.TicksPerMillisecond).Day))
				{
					var p = new VCLib.Common.Process("ServerConfigurationProcess", "GetDateTime");
					_lastDateTimeValue = (DateTime)p.Run()[p];
				}
				else
					_lastDateTimeValue = _lastDateTimeValue.AddMilliseconds((currTick - _lastDateTimeTick));

				_lastDateTimeTick = currTick;
				return _lastDateTimeValue;
			}
		}

		/// <summary>
		/// Код текущей МО
		/// </summary>
		public static Guid? CurrentMoId
		{
			get
			{
				return _currentMoId.Value;
			}
		}

		private static Lazy<Guid?> _currentMoId = new Lazy<Guid?>(delegate()
		{
			var query = new EntityQuery("GALMEMEX.MO", new EqualExpression(OrganizationEntity.CodeKey, new FunctionExpression(new EntityKey("CURRENT_MO"))));
			query.MaxRows = 1;
			query.OutputColumn = OrganizationEntity.OrganizationIdKey;
			var q = query.Execute();
			return q.Count > 0 ? (Guid?)(Guid)q.GetValue(0, 0) : null;
		});

		private static object _syncObject = new object();
		private static DateTime _lastDateTimeValue;
		private static long _lastDateTimeTick;
	}
}
