// Stand-in for the maker's domain messages
// (Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados): sensor identities and readings.
namespace Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;

public record IdentidadeSensor
{
	public int Codigo { get; init; }
}

public class ValorSensor
{
	public required IdentidadeSensor IdentidadeSensor { get; set; }

	public float Valor { get; set; }
}

public class ColecaoValorSensor
{
	public List<ValorSensor> ListaSensores { get; } = [];
}
