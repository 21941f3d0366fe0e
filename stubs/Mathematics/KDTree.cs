// Replacement for the maker's mathematics library (Solribex.Mathematics.Infraestrutura.KDTree):
// a 2D index of elements that answers the k nearest to a point by a full search.
using Solribex.Mathematics.Model.Geometry.SinglePrecision;

namespace Solribex.Mathematics.Infraestrutura.KDTree.Constrained.SinglePrecision;

public abstract class Point2DIndexable
{
	protected Point2DIndexable(Point2D position) => Position = position;

	public Point2D Position { get; }
}

public class TreeNode2D<T> : IDisposable where T : Point2DIndexable
{
	private readonly List<T> elements;

	public TreeNode2D(int capacity) => elements = new List<T>(capacity);

	public void AddPoint(T element) => elements.Add(element);

	/// <summary>
	/// Nearest first; the key is the squared distance to the point.
	/// </summary>
	public IEnumerable<KeyValuePair<float, T>> NearestNeighbours(Point2D point, int count) =>
		elements
			.Select(e => new KeyValuePair<float, T>(SquaredDistance(e.Position, point), e))
			.OrderBy(e => e.Key)
			.Take(count)
			.ToList();

	public void Dispose() => elements.Clear();

	private static float SquaredDistance(Point2D a, Point2D b) => (a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y);
}
