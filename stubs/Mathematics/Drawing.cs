// Replacement for the maker's mathematics library (Solribex.Mathematics.Model.Drawing): legends
// that turn a value into the paint (size and colour) of the range holding it.
namespace Solribex.Mathematics.Model.Drawing;

public class Color
{
	public Color(int red, int green, int blue, int alpha)
	{
		Red = red;
		Green = green;
		Blue = blue;
		Alpha = alpha;
	}

	public int Red { get; }

	public int Green { get; }

	public int Blue { get; }

	public int Alpha { get; }
}

public class Paint
{
	public Paint(float size, Color color)
	{
		Size = size;
		Color = color;
	}

	public float Size { get; }

	public Color Color { get; }
}

public class ColorRange
{
	public ColorRange(float startRange, float endRange, Paint paint)
	{
		StartRange = startRange;
		EndRange = endRange;
		Paint = paint;
	}

	public float StartRange { get; }

	public float EndRange { get; }

	public Paint Paint { get; }

	public Color Color => Paint.Color;
}

/// <summary>
/// Ranges are given in ascending order. A value below the first range takes the first paint and
/// one above the last range the last paint.
/// </summary>
public class LegendWithPaint
{
	private readonly ColorRange[] ranges;

	public LegendWithPaint(params ColorRange[] ranges) => this.ranges = ranges;

	public IEnumerable<ColorRange> GetRanges() => ranges;

	public Paint GetPaint(float value) => (ranges.FirstOrDefault(r => value <= r.EndRange) ?? ranges[^1]).Paint;
}
