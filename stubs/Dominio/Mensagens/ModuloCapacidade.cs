// Stand-in for the maker's domain messages (Solribex.Dominio.Mensagens.ModuloCapacidade.Dados): the
// identity of a device.
namespace Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;

public record IdentidadeDispositivo
{
	public int Codigo { get; init; }
}
