// Replacement for the maker's mathematics library (Solribex.Mathematics.Model.Geometry): 2D points
// in single and double precision.
namespace Solribex.Mathematics.Model.Geometry.DoublePrecision
{
	public readonly struct Point2D
	{
		public Point2D(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double X { get; }

		public double Y { get; }
	}
}

namespace Solribex.Mathematics.Model.Geometry.SinglePrecision
{
	public readonly struct Point2D
	{
		public Point2D(float x, float y)
		{
			X = x;
			Y = y;
		}

		public float X { get; }

		public float Y { get; }
	}
}

namespace Solribex.Mathematics.Model.Geometry
{
	public static class Point2DConversion
	{
		public static SinglePrecision.Point2D ToSinglePrecision(this in DoublePrecision.Point2D point) => new((float)point.X, (float)point.Y);
	}
}
