/*
 * Thrown by the level commands when the project has too few levels; they return its message with a
 * Failed result.
 */
using System;

namespace LevelManager
{
	/// <summary>
	/// NotEnoughLevelsException class
	/// </summary>
	public class NotEnoughLevelsException : Exception
	{
		public NotEnoughLevelsException() { }
		public NotEnoughLevelsException(string message) : base(message) { }
		public NotEnoughLevelsException(string message, Exception inner) : base(message, inner) { }
	}
}
