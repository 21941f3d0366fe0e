// Replacement for the maker's validation library (Solribex.Validation).
using System.Runtime.CompilerServices;

namespace Solribex.Validation;

public static class Requires
{
	public static void NotNull<T>(T value, [CallerArgumentExpression(nameof(value))] string? name = null)
	{
		if (value is null)
			throw new ArgumentNullException(name);
	}
}
