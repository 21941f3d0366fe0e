// Stand-in for the maker's domain messages
// (Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitente.Dados): an
// intermittent-telemetry message with readings along one edge.
using Solribex.Mathematics.Model.Geographic;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.Apontamentos.Dados;

namespace Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitente.Dados;

public class TelemetriaIntermitente
{
	public required IdentidadeApontamento Identidade { get; set; }

	public ColecaoValorSensor ColecaoValorSensor { get; set; } = new();

	public required GeoEdge2D Geometria { get; set; }
}
