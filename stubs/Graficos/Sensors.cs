// Stand-in for the maker's graphics library (Solribex.Apresentacao.Graficos.MapaShape): the readings
// of one shape, one per column.
namespace Solribex.Apresentacao.Graficos.MapaShape;

public class Sensors
{
	public Sensors(params float[] values)
	{
		SensorsValue = values;
	}

	public float[] SensorsValue { get; }
}
