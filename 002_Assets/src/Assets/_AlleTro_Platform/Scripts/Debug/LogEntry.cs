using System;
using UnityEngine;

namespace TaldeNor.Debug
{
    /// <summary>
    /// Data holder class for the log entry.
    /// </summary>
    public class LogEntry
    {
        #region Private members

        private int _index;
        private LogType _logType;
        private string _channel;
        private string _text;
        private string _file;
        private string _className;
        private int _line;
        /// <summary>
        /// The time is formatted once, at construction, rather than on each read.
        /// </summary>
        private string _time;
        private string _stackTrace;

        #endregion

        #region Basic methods

        /// <summary>
        /// Main constructor.
        /// </summary>
        /// <param name="index">The index of the log entry.</param>
        /// <param name="logType">The log type.</param>
        /// <param name="channel">The channel where the log entry was sent.</param>
        /// <param name="text">The log entry.</param>
        /// <param name="className">The class name.</param>
        /// <param name="file">The file name.</param>
        /// <param name="line">The line number.</param>
        /// <param name="stackTrace">The stack trace.</param>
        public LogEntry(int index, LogType logType, string channel, string text, string className, string file, int line, string stackTrace)
        {
            // The index is supplied by the caller; nothing here makes it unique.
            _index = index;
            _logType = logType;
            _channel = channel;
            _text = text;
            _className = className;
            _file = file;
            _line = line;
            _stackTrace = stackTrace;

            // Time.time is scaled game time in seconds, floored to whole milliseconds. For
            // example, 3725.5 s becomes 3725500 ms.
            TimeSpan time = new TimeSpan(0, 0, 0, 0, Mathf.FloorToInt(UnityEngine.Time.time * 1000.0f));
            // The example above reads "01:02:05:500 #0000042" at frame 42. Hours wrap after 24,
            // because only the Hours component is shown, and the frame count is padded to seven
            // digits.
            _time = string.Format("{0:00}:{1:00}:{2:00}:{3:000} #{4:0000000}", time.Hours, time.Minutes, time.Seconds, time.Milliseconds, UnityEngine.Time.frameCount);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets the index.
        /// </summary>
        public int Index
        {
            get { return _index; }
        }

        /// <summary>
        /// Gets the log type.
        /// </summary>
        public LogType LogType
        {
            get { return _logType; }
        }

        /// <summary>
        /// Gets the channel of the log entry.
        /// </summary>
        public string Channel
        {
            get { return _channel; }
        }

        /// <summary>
        /// Gets the text of the log entry.
        /// </summary>
        public string Text
        {
            get { return _text; }
        }

        /// <summary>
        /// Gets the script class name where the log was requested from.
        /// </summary>
        public string ClassName
        {
            get { return _className; }
        }

        /// <summary>
        /// Gets the script file name where the log was requested from.
        /// </summary>
        public string File
        {
            get { return _file; }
        }

        /// <summary>
        /// Gets the line number where the log was requested from.
        /// </summary>
        public int Line
        {
            get { return _line; }
        }

        /// <summary>
        /// Gets the time the log was requested.
        /// </summary>
        public string Time
        {
            get { return _time; }
        }

        /// <summary>
        /// Gets the stack trace of the log entry.
        /// </summary>
        public string StackTrace
        {
            get { return _stackTrace; }
        }
        #endregion
    }
}
