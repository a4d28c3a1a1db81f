// Plain stand-in for the installer host's system-validation contract: the members that the host
// calls and that a validation item overrides or uses, not a rebuilt installer.
using System;
using System.Globalization;

namespace Xeam.VisualInstaller.SystemValidation
{
	public enum ValidationState
	{
		None,
		Required
	}

	public enum HelpActionResult
	{
		Success
	}

	/// <summary>
	/// The MEF contract under which the host imports its validation items.
	/// </summary>
	public interface ISystemValidationItem
	{
		string Text { get; }

		string Detail { get; }

		ValidationModel Model { get; set; }

		event Action<ValidationState> Completed;

		event Action<int> HelpActionProgressChanged;

		event Action<HelpActionResult, string> HelpActionCompleted;

		void Initialize();

		void Execute();

		void ExecuteHelpAction();
	}

	/// <summary>
	/// The host's localized strings.
	/// </summary>
	public interface ILocalization
	{
		CultureInfo Culture { get; }

		string GetString( string id );
	}

	/// <summary>
	/// The host's log: each message goes to the console.
	/// </summary>
	public class ValidationLogger
	{
		public void Log( string message )
		{
			Console.WriteLine( message );
		}
	}

	/// <summary>
	/// What the host hands each item.
	/// </summary>
	public class ValidationModel
	{
		public ValidationModel()
		{
			Logger = new ValidationLogger();
		}

		public ValidationLogger Logger { get; private set; }
	}

	/// <summary>
	/// Base of a validation item; each Raise... raises the event that the host subscribes to.
	/// </summary>
	public abstract class SystemValidationBase : ISystemValidationItem
	{
		public event Action<ValidationState> Completed;

		public event Action<int> HelpActionProgressChanged;

		public event Action<HelpActionResult, string> HelpActionCompleted;

		public abstract string ValidationItemNodeName { get; }

		public abstract bool ShowHelpActionButton { get; set; }

		public abstract bool ShowProgressOnHelpAction { get; set; }

		public abstract bool ShowProgressRingOnHelpAction { get; set; }

		public abstract string HelpActionExecuteText { get; set; }

		public abstract string HelpActionButtonText { get; set; }

		public string Text { get; set; }

		public string Detail { get; set; }

		public ILocalization Localization { get; set; }

		public ValidationModel Model { get; set; }

		public abstract void Initialize();

		public abstract void Execute();

		public abstract void ExecuteHelpAction();

		protected void RaiseCompleted( ValidationState state )
		{
			if ( Completed != null )
			{
				Completed( state );
			}
		}

		protected void RaiseHelpActionProgressChanged( int progress )
		{
			if ( HelpActionProgressChanged != null )
			{
				HelpActionProgressChanged( progress );
			}
		}

		protected void RaiseHelpActionCompleted( HelpActionResult result, string text )
		{
			if ( HelpActionCompleted != null )
			{
				HelpActionCompleted( result, text );
			}
		}
	}
}
