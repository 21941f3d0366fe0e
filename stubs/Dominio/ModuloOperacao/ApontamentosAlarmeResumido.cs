// Stand-in for the maker's domain messages
// (Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados): a summarized alarm
// message with one value at one position.
using Solribex.Mathematics.Model.Geographic;
using Solribex.Maquina.Mensagens.ModuloOperacao.Apontamentos.Dados;

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;

public class ApontamentoAlarmeResumido
{
	public required IdentidadeApontamento Identidade { get; set; }

	public float Valor { get; set; }

	public Position2D Geometria { get; set; }
}
