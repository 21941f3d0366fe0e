// Stand-in for the maker's domain messages
// (Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontual): a device's punctual
// telemetry, as a map layer.
using System.Collections.ObjectModel;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontual.Dados;

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontual;

public class ColecaoTelemetriaPontual : ColecaoApontamento
{
	public ObservableCollection<TelemetriaPontual> Telemetrias { get; } = [];
}
