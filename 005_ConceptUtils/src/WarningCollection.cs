/*
 * Collects warnings, each with a sender, message, severity and optional callback, and hands them
 * back ordered from highest to lowest severity.
 */
using System;
using System.Collections.Generic;

namespace Concept.Utils
{
	public class WarningItem
	{

		public WarningItem(string sender, string message, WarningSeverity severity, EventHandler resolutionCallBack)
		{
			_sender = sender;
			_message = message;
			_severity = severity;
			_resolutionCallBack = resolutionCallBack;
		}

		#region Private Instance Fields

		private string _sender;
		private string _message;
		private WarningSeverity _severity;
		private EventHandler _resolutionCallBack;

		#endregion

		#region Public Instance Properties

		public string Sender { get { return _sender; } }
		public string Message { get { return _message; } }
		public WarningSeverity Severity { get { return _severity; } }
		public EventHandler ResolutionCallBack { get { return _resolutionCallBack; } }

		public void SetCallBack(EventHandler callBack)
		{
			_resolutionCallBack = callBack;
		}
		
		/// <summary>
		/// Also false when the callback was dropped because GoToErrorEnabled was off at the time
		/// the warning was added.
		/// </summary>
		public bool HasCallBack { get { return _resolutionCallBack != null; } }
		#endregion
	}

	public class WarningCollection : List<WarningItem>, IWarningCollector
	{
		/// <summary>
		/// Static, so the setting applies to every collection; it is read at each Add.
		/// </summary>
		public static bool GoToErrorEnabled {get; set;}
		
		void IWarningCollector.Add(string sender, string message, WarningSeverity severity, EventHandler callBack)
		{
			EventHandler effectiveCallBack;
			if (GoToErrorEnabled)
				effectiveCallBack = callBack;
			else
				effectiveCallBack = null;
			Add(new WarningItem(sender, message, severity, effectiveCallBack));
		}

		IEnumerable<WarningItem> IWarningCollector.Warnings
		{
			get 
			{
				// Sorts the list itself in place on every read, highest severity first; List.Sort
				// is not stable, so warnings of equal severity may change order.
				Sort((w1, w2) => w2.Severity.CompareTo(w1.Severity));
				return this;
			}
		}
	}

}
