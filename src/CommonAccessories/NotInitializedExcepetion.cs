using System;

namespace Briteza.CommonAccessories
{
	/// <summary>
	/// Thrown by a device call made before Initialize succeeds or after Uninitialize.
	/// </summary>
	public class NotInitializedExcepetion : Exception
	{
	}
}
