// Stand-in for the maker's domain messages
// (Solribex.Maquina.Mensagens.ModuloOperacao.Apontamentos.Dados): the identity every telemetry and
// alarm message carries.
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;

namespace Solribex.Maquina.Mensagens.ModuloOperacao.Apontamentos.Dados;

public record IdentidadeApontamento
{
	public required IdentidadeDispositivoAplicando IdentidadeDispositivoAplicando { get; init; }
}
