// Stand-in for the maker's domain messages
// (Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinua.Dados): a continuous-telemetry
// message, with a reading and a covered area per implement section.
using Solribex.Mathematics.Model.Geographic;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.Apontamentos.Dados;

namespace Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinua.Dados;

public class TelemetriaContinuaGeometria
{
	public required IdentidadeApontamento Identidade { get; set; }

	public List<SecaoTelemetriaContinua> Secoes { get; } = [];
}

public class SecaoTelemetriaContinua
{
	public bool Status { get; set; }

	public ColecaoValorSensor ColecaoValorSensor { get; set; } = new();

	public required GeoPolygon2D Geometria { get; set; }
}
