namespace TaldeNor.Debug
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	///   Sistema de Debug
	/// </summary>
	public static class AlleTroDebug
	{

		#region Delegates

		///	<summary>
		///		Delegado para eventos cuando hay una nueva entrada en el Debug Log
		/// </summary>
		public delegate void NewLogEntryEventHandler(LogEntry logEntry);

		/// <summary>
		///		Delegado para eventos cuando hay un Assert
		/// </summary>
		public delegate void AssertEventHandler(string message);

		#endregion


		#region Events

		/// <summary>
		///   Evento para notificaciones de nuevas entradas en el Log
		///   El evento se invoca con la entrada nueva
		/// </summary>
		public static event NewLogEntryEventHandler OnNewLogEntry;

		/// <summary>
		///   Evento para notificaciones de que existe un nuevo assert
		///   El evento se invoca con un mensaje describiendo el assert
		/// </summary>
		public static event AssertEventHandler OnAssert;

		#endregion

		
		#region Public members

		/// <summary>
		///   Canal por defecto.
		/// </summary>
		public const string ChnDefault = "DEFAULT";

		/// <summary>
		///   Canal para asserts.
		/// </summary>
		public const string ChnAssert = "ASSERT";

		/// <summary>
		///   Canal para mensajes relacionados con Core (Bundles, Devices, etc)
		/// </summary>
		public const string ChnCore = "CORE";

		/// <summary>
		///   Canal de mensajes de entrada por red
		/// </summary>
		public const string ChnNetworkIn = "NETWORKIN";

		/// <summary>
		///   Canal de mensajes de salida por red
		/// </summary>
		public const string ChnNetworkOut = "NETWORKOUT";

		/// <summary>
		///   Canal para mensajes sobre el manejo de pantallas (efectos, cambios de escenas, etc)
		/// </summary>
		public const string ChnScreen = "SCREEN";

		/// <summary>
		///   Canal para mensajes sobre el manejo de Input (Events)
		/// </summary>
		public const string ChnInput = "INPUT";

		#endregion


		#region Properties

		/// <summary>
		///   Todas las entradas del Debug log, de solo lectura
		/// </summary>
		public static IList<LogEntry> Entries
		{
			get
			{
				// The wrapper reads the live list, so later entries show through it, but callers
				// cannot add or remove entries.
				return s_logEntries.AsReadOnly();
			}
		}

		#endregion


		#region Private members
		/// <summary>
		/// Los canales y sus colores asociados
		/// </summary>
		private static Dictionary<string, Color> s_channels = new Dictionary<string, Color>();

		/// <summary>
		///  Todas las entradas agregadas al Debug log.
		/// </summary>
		private static List<LogEntry> s_logEntries = new List<LogEntry>();

		/// <summary>
		///  Cantidad de Logs pendientes que llegaron de Unity
		/// </summary>
		private static int s_pendingUnityLogs = 0;

		#endregion


		#region Public methods
		/// <summary>
		///    Inicializar el Debug
		/// </summary>
		[System.Diagnostics.Conditional("ALLETRO_CONSOLE")]
		[System.Diagnostics.Conditional("ALLETRO_LOG")]
		public static void Init()
		{
			// Re-running Init drops all registered channels and stored entries. Channels start
			// empty, so nothing is logged until RegisterChannel adds at least one.
			s_channels = new Dictionary<string, Color>();
			s_logEntries = new List<LogEntry>();
			// Removing before adding keeps exactly one subscription when Init runs more than once.
			Application.logMessageReceived -= OnNewUnityLog;
			Application.logMessageReceived += OnNewUnityLog;
		}

		/// <summary>
		///   Registrar un Channel
		/// </summary>
		[System.Diagnostics.Conditional("ALLETRO_CONSOLE")]
		[System.Diagnostics.Conditional("ALLETRO_LOG")]
		public static void RegisterChannel(string channel, Color color)
		{
			// Registering an existing name only replaces its color.
			if (s_channels.ContainsKey(channel))
				s_channels[channel] = color;
			else
				s_channels.Add(channel, color);
		}

		/// <summary>
		///		Comprueba si el Debug log esta inicializado
		/// </summary>
		/// <returns>cierto o falso</returns>
		public static bool IsInitialized()
		{
			// True only once a channel is registered; Init alone leaves this false.
			return s_channels?.Count > 0;
		}

		/// <summary>
		///   Enviar un mensaje de Log indicando una expresion Booleana
		/// </summary>
		/// <param name="test">Expresion Booleana o Lambda que quiere probarse como true</param>
		/// <param name="message">Mensaje cuando falla la prueba</param>
		[System.Diagnostics.Conditional("ALLETRO_CONSOLE")]
		[System.Diagnostics.Conditional("ALLETRO_LOG")]
		[System.Diagnostics.Conditional("ALLETRO_ASSERTS")]
		public static void Assert(bool test, string message)
		{
			// NewLogMessage is compiled only under ALLETRO_CONSOLE or ALLETRO_LOG, so with
			// ALLETRO_ASSERTS alone a failing test records nothing.
			if (!test)
				NewLogMessage(ChnAssert, AlleTroDebug.GetCurrentClass(), message, LogType.Assert);
		}

		/// <summary>
		///   Enviar un mensaje de Log indicando una expresion Booleana
		/// </summary>
		/// <param name="test">Expresion Booleana o Lambda que quiere probarse como true</param>
		[System.Diagnostics.Conditional("ALLETRO_CONSOLE")]
		[System.Diagnostics.Conditional("ALLETRO_LOG")]
		[System.Diagnostics.Conditional("ALLETRO_ASSERTS")]
		public static void Assert(bool test)
		{
			if (!test)
				NewLogMessage(ChnAssert, AlleTroDebug.GetCurrentClass(), string.Empty, LogType.Assert);
		}

		/// <summary>
		///   Enviar un mensaje al Debug log
		/// </summary>
		/// <param name="channel">Canal. Solo los mensajes que esten en canales seleccionados seran reportados</param>
		/// <param name="msg">Mensaje a reportar</param>
		[System.Diagnostics.Conditional("ALLETRO_CONSOLE")]
		[System.Diagnostics.Conditional("ALLETRO_LOG")]
		public static void Log(string msg, string channel = ChnDefault)
		{
			NewLogMessage(channel, AlleTroDebug.GetCurrentClass(), msg, LogType.Log);
		}

		/// <summary>
		///   Enviar un mensaje de aviso al Debug log
		/// </summary>
		/// <param name="channel">Canal. Solo los mensajes que esten en canales seleccionados seran reportados</param>
		/// <param name="msg">Mensaje a reportar</param>
		[System.Diagnostics.Conditional("ALLETRO_CONSOLE")]
		[System.Diagnostics.Conditional("ALLETRO_LOG")]
		public static void LogWarning(string msg, string channel = ChnDefault)
		{
			NewLogMessage(channel, AlleTroDebug.GetCurrentClass(), msg, LogType.Warning);
		}

		/// <summary>
		///   Enviar un mensaje de error al Debug log
		/// </summary>
		/// <param name="channel">Canal. Solo los mensajes que esten en canales seleccionados seran reportados</param>
		/// <param name="msg">Mensaje a reportar</param>
		[System.Diagnostics.Conditional("ALLETRO_CONSOLE")]
		[System.Diagnostics.Conditional("ALLETRO_LOG")]
		public static void LogError(string msg, string channel = ChnDefault)
		{
			NewLogMessage(channel, AlleTroDebug.GetCurrentClass(), msg, LogType.Error);
		}

		/// <summary>
		///		Numero de entradas en el Debug Log
		/// </summary>
		/// <returns>entero Numero de entradas</returns>
		public static int GetLogEntryCount()
		{
			if (s_logEntries == null)
				return 0;

			return s_logEntries.Count;
		}

		/// <summary>
		///   Da acceso a una entrada del log
		/// </summary>
		/// <param name="index">Entrada a retornar</param>
		/// <returns>Entrada en el log</returns>
		public static LogEntry GetLogEntry(int index)
		{
			// Out-of-range indexes give null rather than throwing.
			if (index >= 0 && index < s_logEntries.Count)
				return s_logEntries[index];

			return null;		
		}

		/// <summary>
		///		Limpiar la lista del Debug Log
		/// </summary>
		[System.Diagnostics.Conditional("ALLETRO_CONSOLE")]
		[System.Diagnostics.Conditional("ALLETRO_LOG")]
		public static void ClearLog()
		{
			if (s_logEntries != null)
				s_logEntries.Clear();
		}

		/// <summary>
		///   Acceso al registro
		/// </summary>
		/// <param name="indexStart">Indice de donde comienza a retornar entradas</param>
		/// <param name="includeNormal">Bandera que indica que se incluyen mensajes normales</param>
		/// <param name="includeWarnings">Bandera que indica que se incluyen mensajes de aviso</param>
		/// <param name="includeErrors">Bandera que indica que se incluyen mensajes de error</param>
		/// <param name="includeAsserts">Bandera que indica que se incluyen mensajes de assert</param>
		/// <param name="includeExceptions">Bandera que indica que se incluyen mensajes de excepcion</param>
		/// <param name="channels">Diccionario con los canales donde se publicaron mensajes en esta iteracion</param>
		/// <param name="excludeChannels">Lista de canales excluidos</param>
		/// <returns>Lista de entradas al Debug Log</returns>
		public static List<LogEntry> GetLogEntries(
				int indexStart, 
				int indexEnd, 
				bool includeNormal, 
				bool includeWarnings, 
				bool includeErrors, 
				bool includeAsserts, 
				bool includeExceptions, 
				ref Dictionary<string, Color> channels,
				params string[] excludeChannels)
		{
			// A null dictionary from the caller is replaced, hence the ref parameter; existing
			// contents are kept and added to.
			channels = channels ?? new Dictionary<string, Color>();
			List<LogEntry> res = new List<LogEntry>();
			if (s_channels.Count <= 0)
			{
				UnityEngine.Debug.LogError("AlleTroDebug no inicializado. Llame a Init() al comienzo del programa.");
				return res;
			}

			// index counts only entries that pass the type and channel filters, so indexStart
			// skips matches, while indexEnd is a raw, inclusive position in the log. Example:
			// indexStart 2, indexEnd 9 returns the matches among positions 0 to 9 after the first
			// two.
			int index = 0;
			for (int i = 0; i < s_logEntries.Count && i <= indexEnd; ++i)
			{
				if ((s_logEntries[i].LogType == LogType.Log && includeNormal) ||
					(s_logEntries[i].LogType == LogType.Warning && includeWarnings) ||
					(s_logEntries[i].LogType == LogType.Error && includeErrors) ||
					(s_logEntries[i].LogType == LogType.Assert && includeAsserts) ||
					(s_logEntries[i].LogType == LogType.Exception && includeExceptions))
				{
					// Ver que el canal realmente sea inclusivo
					bool channelLocked = false;
					for (int j = 0; j < excludeChannels.Length; ++j)
						if (s_logEntries[i].Channel == excludeChannels[j])
							channelLocked = true;

					if (!channelLocked)
					{
						index++;
						if (index > indexStart)
						{
							res.Add(s_logEntries[i]);

							// Only registered channels get a color here; entries on unknown
							// channels are still returned but leave channels unchanged.
							if (!channels.ContainsKey(s_logEntries[i].Channel) && s_channels.ContainsKey(s_logEntries[i].Channel))
								channels.Add(s_logEntries[i].Channel, s_channels[s_logEntries[i].Channel]);
						}
					}
				}
			}

			return res;
		}

		/// <summary>
		///   Retornar el numero de Channels registrados
		/// </summary>
		public static int GetChannelCount()
		{
			return s_channels.Count;
		}

		/// <summary>
		///   Retornar el nombre de un canal
		/// </summary>
		public static string GetChannelName(int i)
		{
			// Positions follow the dictionary's enumeration order; an index past the end returns
			// null.
			int j = 0;
			foreach (KeyValuePair<string, Color> item in s_channels)
			{
				if (i == j)
					return item.Key;
				j++;
			}

			return null;
		}

		/// <summary>
		///   Retornar el color de un canal
		/// </summary>
		public static Color GetChannelColor(string channel)
		{
			Color ret;
			// Unregistered channels read as white.
			return s_channels.TryGetValue(channel, out ret) ? ret : Color.white;
		}
		#endregion


		#region Private methods
		/// <summary>
		///   Callback cuando llega un nuevo mensaje de Unity
		/// </summary>
		private static void OnNewUnityLog(string logString, string stackTrace, LogType logType)
		{
			if (s_channels.Count <= 0)
			{
				// El error llega de vuelta a este callback: se reporta sin escucharlo
				Application.logMessageReceived -= OnNewUnityLog;
				UnityEngine.Debug.LogError("AlleTroDebug no inicializado. Llame a Init() al comienzo del programa.");
				Application.logMessageReceived += OnNewUnityLog;
				return;
			}

			// This counter marks messages NewLogMessage already stored; their echo from Unity is
			// skipped so they are not recorded twice.
			if (s_pendingUnityLogs > 0)
			{
				s_pendingUnityLogs--;
				return;
			}

			System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
			int traceFrame = trace.FrameCount - 1;
			string className = "NoClass";
			string filename = string.Empty;
			int line = 0;
			if (traceFrame >= 0)
			{
				className = trace.GetFrame(traceFrame).GetMethod().ReflectedType.Name + "." +
							trace.GetFrame(traceFrame).GetMethod().Name;
				filename = trace.GetFrame(traceFrame).GetFileName();
				line = trace.GetFrame(traceFrame).GetFileLineNumber();
			}

			// Messages from Unity or other code land on the default channel.
			LogEntry logEntry = new LogEntry(s_logEntries.Count, logType, AlleTroDebug.ChnDefault, logString, className, filename, line, stackTrace);
			s_logEntries.Add(logEntry);
			if (OnNewLogEntry != null)
				OnNewLogEntry(logEntry);
		}

		/// <summary>
		///   Crear una nueva entrada al log y reportarlo a Unity
		/// </summary>
		[System.Diagnostics.Conditional("ALLETRO_CONSOLE")]
		[System.Diagnostics.Conditional("ALLETRO_LOG")]
		private static void NewLogMessage(string channel, string currentClass, string msg, LogType logType)
		{
			if (s_channels.Count <= 0)
			{
				UnityEngine.Debug.LogError("AlleTroDebug no inicializado. Llame a Init() al comienzo del programa.");
				return;
			}
		
			string filename = string.Empty;
			int line = 0;
			System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace(true);
			// Frame 0 is this method, frame 1 the public Log, LogWarning, LogError or Assert,
			// frame 2 the code that called it; shorter stacks fall back to the last frame.
			int traceFrame = Mathf.Min(trace.FrameCount -1, 2);
			if (traceFrame >= 0)
			{
				System.Diagnostics.StackFrame frame = trace.GetFrame(traceFrame);
				filename = frame.GetFileName();
				line = frame.GetFileLineNumber();
			}
			string stackTrace = string.Empty;
			// The recorded trace starts at the caller frame and leaves out this class's own
			// frames.
			for (int i = traceFrame; i < trace.FrameCount; ++i)
			{
				System.Diagnostics.StackFrame f = trace.GetFrame(i);
				stackTrace += f.ToString() + "\n";
			}

			// The first argument is the position the entry will take in s_logEntries; after
			// ClearLog numbering restarts at 0.
			LogEntry logEntry = new LogEntry(s_logEntries.Count, logType, channel, msg, currentClass, filename, line, stackTrace);
			string formattedLog = FormatLog(logEntry);
			// Raised before the Unity call because the echo reaches OnNewUnityLog while that call
			// runs and must find the counter already set.
			s_pendingUnityLogs++;
			switch (logType)
			{
				case LogType.Warning:
					UnityEngine.Debug.LogWarning(formattedLog);
					break;
				case LogType.Error:
					UnityEngine.Debug.LogError(formattedLog);
					break;
				// Asserts go to Unity as errors.
				case LogType.Assert:
					UnityEngine.Debug.LogError(formattedLog);
					break;
				default:
					UnityEngine.Debug.Log(formattedLog);
					break;
			}
			// Stored after the Unity call, so OnNewLogEntry runs once Unity has the message;
			// OnAssert follows OnNewLogEntry.
			s_logEntries.Add(logEntry);
			if (OnNewLogEntry != null)
				OnNewLogEntry(logEntry);
			if (logType == LogType.Assert && OnAssert != null)
				OnAssert(msg);
		}

		/// <summary>
		///   Formatea para reportar en la consola de Unity
		/// </summary>
		private static string FormatLog(LogEntry logEntry)
		{
			Color c = Color.black;
			// On a miss TryGetValue writes default(Color), whose RGB matches black, so
			// unregistered channels render as #000000.
			s_channels.TryGetValue(logEntry.Channel, out c);
			return FormatLog(logEntry, c);
		}


		/// <summary>
		///   Formatea para reportar en la consola de Unity
		/// </summary>
		private static string FormatLog(LogEntry logEntry, Color color)
		{
			// Example: "[time] <color=#FF0000>[CORE]</color> [Class.Method] text"; the Unity
			// console rich-text tag tints only the channel name.
			return string.Format("[{0}] <color={4}>[{1}]</color> [{2}] {3}", 
				logEntry.Time, logEntry.Channel, logEntry.ClassName, logEntry.Text, ColorToHex(color));
		}

		/// <summary>
		///   Convierte un color en texto RGB
		/// </summary>
		private static string ColorToHex(Color color)
		{
			// Conversion scales each 0–1 component to 0–255 and alpha is dropped. Example:
			// Color.red gives "#FF0000", Color.cyan "#00FFFF".
			Color32 color32 = color;
			return "#" + color32.r.ToString("X2") + color32.g.ToString("X2") + color32.b.ToString("X2");
		}

		/// <summary>
		///   Extraer el nombre de la clase y el método hacia atrás en la jerarquía de métodos llamados
		/// </summary>
		private static string GetCurrentClass()
		{
			System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
			// Frame 0 is this method, frame 1 the public logging method, frame 2 its caller.
			int traceFrame = Mathf.Min(trace.FrameCount -1, 2);
			if (traceFrame < 0)
				return "NoClass";

			return trace.GetFrame(traceFrame).GetMethod().ReflectedType.Name + "." +
					trace.GetFrame(traceFrame).GetMethod().Name;
		}
		#endregion
	}
}
