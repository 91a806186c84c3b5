#region Using Directives

using System;
#endregion

namespace DalteNex.Data
{
	/// <summary>
	/// This exception is thrown when an invalid scalar value is loaded 
	/// from a database.  This typically occurs when a query returning more
	/// than one value is executed with <see cref="DatabaseConnection.ExecuteScalar"/>.
	/// </summary>
	public class NotScalarException : ApplicationException
	{
		/// <summary>
		/// Thrown by ExecuteScalar when the result has more than one row or more than one column.
		/// </summary>
		public NotScalarException() : base("Result of scalar operation not a scalar")
		{}
	}
}
