/*
 * Times a scope with a static Stopwatch and, when the scope ends, logs the message with the
 * elapsed time at the chosen level.
 */
namespace NorvoNor
{
	using System;
	using System.Diagnostics;

	public class LoggerMetric : ScopedLifetimeBase
	{
		private LogLevel logLevel = LogLevel.Debug;
		private string message;
		/// <summary>
		/// The stopwatch is static, so all instances share one, and each constructor replaces it
		/// with a newly started stopwatch.
		/// </summary>
		private static Stopwatch stopwatch;
		private static int m_iRefCount = 0;

		public LoggerMetric(string sMessage, LogLevel level = LogLevel.Debug) : base()
		{
			this.message = sMessage;
			this.logLevel = level;

			stopwatch = Stopwatch.StartNew();

			Increment_CallFromDerivedCtor();
		}

		#region Overrides
		protected override void OnScopeStart()
		{
			stopwatch.Reset();
			stopwatch.Start();
		}

		protected override void OnScopeEnd()
		{
			stopwatch.Stop();
			// The hh:mm:ss format drops fractions of a second, so a scope of 1.4 s logs as
			// 00:00:01.
			Logger.Log(String.Format("{0} Time taken :{1:hh\\:mm\\:ss} ", message, stopwatch.Elapsed), logLevel);
		}

		protected override int iRefCount
		{
			get
			{
				return m_iRefCount;
			}
			set
			{
				m_iRefCount = value;
			}
		}
		#endregion
	}
}
