// Stand-in for the maker's domain messages
// (Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados): an alarm message with
// readings at one position.
using Solribex.Mathematics.Model.Geographic;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.Apontamentos.Dados;

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;

public class ApontamentoAlarme
{
	public required IdentidadeApontamento Identidade { get; set; }

	public ColecaoValorSensor ColecaoValorSensor { get; set; } = new();

	public Position2D Geometria { get; set; }
}
