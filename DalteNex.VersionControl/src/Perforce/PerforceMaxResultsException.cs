/*
 * Defines an exception type that carries no custom message, data or inner exception.
 */
using System;

namespace DalteNex.VersionControl.Perforce
{
	public class PerforceMaxResultsException : System.Exception
	{
		public PerforceMaxResultsException()
		{
		}
	}
}
