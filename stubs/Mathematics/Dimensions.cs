// Replacement for the maker's mathematics library (Solribex.Mathematics.Model.Dimensions): plane
// angles and lengths.
namespace Solribex.Mathematics.Model.Dimensions.PlaneAngle
{
	public readonly struct ArcDegree
	{
		public ArcDegree(double value) => Value = value;

		public double Value { get; }
	}

	public readonly struct ArcRadian
	{
		public ArcRadian(double value) => Value = value;

		public double Value { get; }
	}

	public static class Conversion
	{
		public static ArcRadian ToRadian(ArcDegree angle) => new(angle.Value * Math.PI / 180.0);
	}
}

namespace Solribex.Mathematics.Model.Dimensions.Length
{
	public readonly struct Metre
	{
		public Metre(double value) => Value = value;

		public double Value { get; }
	}
}
