// Stand-in for the maker's 3D engine (Solribex.Apresentacao.Engine3D): its sequence helpers.
namespace Solribex.Apresentacao.Engine3D;

public static class EnumerableExtensions
{
	public static IEnumerable<int> IndexesOf<T>(this IEnumerable<T> source, Func<T, bool> predicate) =>
		source.Select((item, index) => (item, index)).Where(e => predicate(e.item)).Select(e => e.index);

	public static IEnumerable<T> Flatten<T>(this IEnumerable<IEnumerable<T>> source) => source.SelectMany(e => e);
}
