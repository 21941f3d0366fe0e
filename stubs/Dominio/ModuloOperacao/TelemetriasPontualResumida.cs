// Stand-in for the maker's domain messages
// (Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados): a summarized
// punctual-telemetry message with the same readings at several positions.
using Solribex.Mathematics.Model.Geographic;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.Apontamentos.Dados;

namespace Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados;

public class TelemetriaPontualResumida
{
	public required IdentidadeApontamento Identidade { get; set; }

	public ColecaoValorSensor ColecaoValorSensor { get; set; } = new();

	public List<Position2D> Geometria { get; } = [];
}
