using System.Configuration;
using System.Diagnostics;
using System.Xml;
using VCLib.Common;

namespace EHR.Server
{
	/// <summary>
	/// Класс для чтения конфигурации сервиса
	/// </summary>
	public class Configuration : IConfigurationSectionHandler
	{
		#region Configuration variables
		// Обычные
		private static bool boStateDiagramEnabled;
		private static bool boCCEnabled;
		private static int nServerPollInterval;
		private static int nRetryCount;
		private static int nClientSendTimeout;
		private static int nClientAcceptTimeout;
		private static int nServerTotalTimeout;
		private static int nServerSendTimeout;
		private static int nServerAcceptTimeout;
		/// <summary>
		/// Trace switches are read from the diagnostics switch settings, not from this section, so
		/// Create never changes them.
		/// </summary>
		private static readonly BooleanSwitch tsTraceCallCenter = new BooleanSwitch("TraceCallCenter", "Записывает в лог сообщения Call-центра.");
		private static int nMessageTotalTimeout;
		private static int nMessageTimeout;
		private static int nMessageServiceInterval;
		private static readonly BooleanSwitch tsTraceMessageService = new BooleanSwitch("TraceMessageService", "Записывает в лог сообщения сервиса сообщений.");
		private static int nStartConnectAttempt;
		private static int nStartConnectTimeout;
		#endregion
		/// <summary>
		/// Конструктор
		/// </summary>
		static Configuration()
		{
			// Defaults applied once per AppDomain before Create runs; any key absent from the
			// config section keeps these values. Timeouts and intervals are in milliseconds.
			RetryCount = 10;
			ServerPollInterval = 3000;
			ClientSendTimeout = 30000;
			ClientAcceptTimeout = 60000;
			// 180000 ms is three minutes, longer than ClientAcceptTimeout (60000) plus
			// ClientSendTimeout (30000).
			ServerTotalTimeout = 180000;
			MessageTotalTimeout = 300000;
			ServerSendTimeout = 35000;
			ServerAcceptTimeout = 65000;
			// Three start-up attempts 5000 ms apart mean roughly 10 s of waiting between the first
			// and last attempt before giving up on the database.
			StartConnectAttempt = 3;
			StartConnectTimeout = 5000;
		}
		/// <summary>
		/// Создание объекта конфигурации
		/// </summary>
		/// <param name="parent">Наследуемый объект конфигурации</param>
		/// <param name="configContext">Контекст</param>
		/// <param name="section">Раздел конфигурации</param>
		public object Create(object parent, object configContext, XmlNode section)
		{
			// The two flags are read straight into their fields and start as false, so a missing
			// element leaves the feature off.
			ConfigReader.ReadXmlBool(section, "StateDiagramEnabled", ref boStateDiagramEnabled, "value");
			ConfigReader.ReadXmlBool(section, "CCEnabled", ref boCCEnabled, "value");
			// Each value is seeded with the current default so that ReadXml leaves it unchanged
			// when the element is missing; the local is needed because properties cannot be passed
			// by ref.
			int value = ServerPollInterval;
			ConfigReader.ReadXml(section, "ServerPollInterval", ref value);
			ServerPollInterval = value;
			value = ClientSendTimeout;
			ConfigReader.ReadXml(section, "ClientSendTimeout", ref value);
			ClientSendTimeout = value;
			value = ClientAcceptTimeout;
			ConfigReader.ReadXml(section, "ClientAcceptTimeout", ref value);
			ClientAcceptTimeout = value;
			value = ServerTotalTimeout;
			ConfigReader.ReadXml(section, "ServerTotalTimeout", ref value);
			ServerTotalTimeout = value;
			value = ServerSendTimeout;
			ConfigReader.ReadXml(section, "ServerSendTimeout", ref value);
			ServerSendTimeout = value;
			value = ServerAcceptTimeout;
			ConfigReader.ReadXml(section, "ServerAcceptTimeout", ref value);
			ServerAcceptTimeout = value;
			value = MessageTotalTimeout;
			ConfigReader.ReadXml(section, "MessageTotalTimeout", ref value);
			MessageTotalTimeout = value;
			// MessageTimeout and MessageServiceInterval get no default in the static constructor,
			// so without a config entry they stay 0.
			value = MessageTimeout;
			ConfigReader.ReadXml(section, "MessageTimeout", ref value);
			MessageTimeout = value;
			value = MessageServiceInterval;
			ConfigReader.ReadXml(section, "MessageServiceInterval", ref value);
			MessageServiceInterval = value;
			value = StartConnectAttempt;
			ConfigReader.ReadXml(section, "StartConnectAttempt", ref value);
			StartConnectAttempt = value;
			value = StartConnectTimeout;
			ConfigReader.ReadXml(section, "StartConnectTimeout", ref value);
			StartConnectTimeout = value;
			// Settings are kept in static fields rather than a returned object, so callers read
			// them through the static properties, not through GetSection.
			return null;
		}
		// Доступ к полям
		/// <summary>
		/// Включена ли диаграмма состояний
		/// </summary>
		public static bool StateDiagramEnabled
		{
			get { return boStateDiagramEnabled; }
		}
		/// <summary>
		/// Включен ли Call-центр
		/// </summary>
		public static bool CcEnabled
		{
			get { return boCCEnabled; }
		}
		/// <summary>
		/// Интервал опроса сервером источников пациентов
		/// </summary>
		public static int ServerPollInterval
		{
			get { return nServerPollInterval; }
			set { nServerPollInterval = value; }
		}
		/// <summary>
		/// Количество повторных попыток
		/// </summary>
		public static int RetryCount
		{
			get { return nRetryCount; }
			set { nRetryCount = value; }
		}
		/// <summary>
		/// Тайм-аут синхронного отправления данных с клиента. Сколько ждем ответной квитанции от сервера. мс
		/// </summary>
		public static int ClientSendTimeout
		{
			get { return nClientSendTimeout; }
			set { nClientSendTimeout = value; }
		}
		/// <summary>
		/// Тайм-аут синхроного ответа клиенту. Сколько ждем подтверждения от клиента, что клиент получил ответ. мс
		/// </summary>
		public static int ClientAcceptTimeout
		{
			get { return nClientAcceptTimeout; }
			set { nClientAcceptTimeout = value; }
		}
		/// <summary>
		/// Тайм-аут синхронного запроса к клиенту. Сколько ждем ответ. мс
		/// </summary>
		public static int ServerTotalTimeout
		{
			get { return nServerTotalTimeout; }
			set { nServerTotalTimeout = value; }
		}
		/// <summary>
		/// Максимальное время отправки данных клиенту. Если ответ не поступит за это время - считаем, что что-то не так. мс
		/// </summary>
		public static int ServerSendTimeout
		{
			get { return nServerSendTimeout; }
			set { nServerSendTimeout = value; }
		}
		/// <summary>
		/// Максимальное время, в течение которого ждем от клиента подтверждение получения ответа, мс
		/// </summary>
		public static int ServerAcceptTimeout
		{
			get { return nServerAcceptTimeout; }
			set { nServerAcceptTimeout = value; }
		}
		/// <summary>
		/// Trace switch Call-центра
		/// </summary>
		public static bool TraceCallCenter
		{
			// Evaluated on every call, so it reflects the switch's current Enabled state.
			get { return tsTraceCallCenter.Enabled; }
		}
		/// <summary>
		/// Время ожидания в очереди до передачи на исполнение
		/// </summary>
		public static int MessageTotalTimeout
		{
			get { return nMessageTotalTimeout; }
			set { nMessageTotalTimeout = value; }
		}
		/// <summary>
		/// Время выполнения сообщения
		/// </summary>
		public static int MessageTimeout
		{
			get { return nMessageTimeout; }
			set { nMessageTimeout = value; }
		}
		/// <summary>
		/// Интервал, через который сервис считывает неотправленные сообщения из БД
		/// </summary>
		public static int MessageServiceInterval
		{
			get { return nMessageServiceInterval; }
			set { nMessageServiceInterval = value; }
		}
		/// <summary>
		/// Trace switch службы сообщений
		/// </summary>
		public static bool TraceMessageService
		{
			get { return tsTraceMessageService.Enabled; }
		}
		/// <summary>
		/// Сколько раз пытаемся подключиться к БД на старте
		/// </summary>
		public static int StartConnectAttempt
		{
			get { return nStartConnectAttempt; }
			set { nStartConnectAttempt = value; }
		}
		/// <summary>
		/// Интервал попыток подключиться к БД на старте, мс
		/// </summary>
		public static int StartConnectTimeout
		{
			get { return nStartConnectTimeout; }
			set { nStartConnectTimeout = value; }
		}
	}
}
