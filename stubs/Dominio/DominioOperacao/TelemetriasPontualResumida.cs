// Stand-in for the maker's domain messages
// (Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida): a device's
// summarized punctual telemetry, as a map layer.
using System.Collections.ObjectModel;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados;

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida;

public class ColecaoTelemetriaPontualResumida : ColecaoApontamento
{
	public ObservableCollection<TelemetriaPontualResumida> Telemetrias { get; } = [];
}
