using System.Collections.ObjectModel;
using System.Linq;

namespace Bralerio.AppServices.Exception
{
	public enum ErrorTypes
	{
		Validation
	}

	public enum SeverityTypes
	{
		Error
	}

	/// <summary>
	/// One error found by the data-access layer, such as a failed validation.
	/// </summary>
	public class Error
	{
		public Error(ErrorTypes errorType, SeverityTypes severity, int number, string key, string message)
		{
			Key = key;
			Message = message;
		}

		public string Key { get; }
		public string Message { get; }
	}

	public class ErrorCollection : Collection<Error>
	{
	}

	/// <summary>
	/// The project's exception: a failure wrapped with the method it came from, or a set of errors.
	/// </summary>
	public class Exception : System.Exception
	{
		public Exception(string message, System.Exception innerException) : base(message, innerException)
		{
		}

		public Exception(ErrorCollection errors) : base(string.Join(System.Environment.NewLine, errors.Select(error => error.Message)))
		{
			Errors = errors;
		}

		public ErrorCollection Errors { get; }
	}
}
