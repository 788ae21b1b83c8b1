using System.Collections.Generic;
using System.Data;

namespace Bralerio.Shared
{
	/// <summary>
	/// The parameters a caller hands to a lookup view, read back by position.
	/// </summary>
	public class DBParameters
	{
		private readonly List<IDbDataParameter> parameters = new List<IDbDataParameter>();

		public void Add(IDbDataParameter parameter)
		{
			parameters.Add(parameter);
		}

		public IDbDataParameter Item(int index)
		{
			return parameters[index];
		}
	}
}
