// Stand-in for the maker's domain messages
// (Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados): the identity of a
// controller.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;

/// <summary>
/// A controller belongs to the device (vehicle) named by IdentidadeDispositivo.
/// </summary>
public record IdentidadeDispositivoControlando
{
	public required IdentidadeDispositivo IdentidadeDispositivo { get; init; }

	public int Codigo { get; init; }
}
