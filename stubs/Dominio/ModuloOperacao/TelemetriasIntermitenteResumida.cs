// Stand-in for the maker's domain messages
// (Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitenteResumida.Dados): a summarized
// intermittent-telemetry message with readings along several edges.
using Solribex.Mathematics.Model.Geographic;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.Apontamentos.Dados;

namespace Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitenteResumida.Dados;

public class TelemetriaIntermitenteResumida
{
	public required IdentidadeApontamento Identidade { get; set; }

	public ColecaoValorSensor ColecaoValorSensor { get; set; } = new();

	public List<GeoEdge2D> Geometria { get; } = [];
}
