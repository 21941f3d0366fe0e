// Stand-in for the maker's domain messages
// (Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados): the identity of an
// applying device.
namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;

public record IdentidadeDispositivoAplicando
{
	public int Codigo { get; init; }
}
