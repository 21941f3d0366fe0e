// Replacement for the maker's mathematics library (Solribex.Mathematics.Model.Geographic):
// geographic positions and shapes, and metres relative to a reference position in its UTM zone
// (the projection is ProjNET's).
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using DoublePrecision = Solribex.Mathematics.Model.Geometry.DoublePrecision;

namespace Solribex.Mathematics.Model.Geographic;

public readonly struct Position2D
{
	public Position2D(double latitude, double longitude)
	{
		Latitude = latitude;
		Longitude = longitude;
	}

	public double Latitude { get; }

	public double Longitude { get; }
}

public class GeoPolyLine2D
{
	private readonly Position2D[] points;

	public GeoPolyLine2D(params Position2D[] points) => this.points = points;

	public int Length => points.Length;

	public Position2D this[int index] => points[index];
}

public class GeoPolygon2D
{
	private readonly Position2D[] points;

	public GeoPolygon2D(params Position2D[] points) => this.points = points;

	public int Length => points.Length;

	public Position2D this[int index] => points[index];
}

public class GeoEdge2D
{
	public GeoEdge2D(Position2D startPoint, Position2D endPoint)
	{
		StartPoint = startPoint;
		EndPoint = endPoint;
	}

	public Position2D StartPoint { get; }

	public Position2D EndPoint { get; }
}

public class PositionUtm2D
{
	public PositionUtm2D(double east, double north)
	{
		East = east;
		North = north;
	}

	public double East { get; }

	public double North { get; }

	public DoublePrecision.Point2D ToMetrePoint() => new(East, North);
}

/// <summary>
/// Positions become metres east and north of the reference, projected in the reference's UTM
/// zone.
/// </summary>
public class UtmZoneRelative
{
	private readonly MathTransform toUtm;
	private readonly double referenceEast;
	private readonly double referenceNorth;

	public UtmZoneRelative(Position2D reference)
	{
		int zone = Math.Clamp((int)Math.Floor((reference.Longitude + 180) / 6) + 1, 1, 60);
		var utm = ProjectedCoordinateSystem.WGS84_UTM(zone, reference.Latitude >= 0);
		toUtm = new CoordinateTransformationFactory().CreateFromCoordinateSystems(GeographicCoordinateSystem.WGS84, utm).MathTransform;
		(referenceEast, referenceNorth) = toUtm.Transform(reference.Longitude, reference.Latitude);
	}

	public PositionUtm2D ConvertGeoToUtm(Position2D position)
	{
		var (east, north) = toUtm.Transform(position.Longitude, position.Latitude);
		return new PositionUtm2D(east - referenceEast, north - referenceNorth);
	}
}
