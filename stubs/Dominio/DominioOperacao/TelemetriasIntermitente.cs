// Stand-in for the maker's domain messages
// (Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitente): a device's
// intermittent telemetry, as a map layer.
using System.Collections.ObjectModel;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitente.Dados;

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitente;

public class ColecaoTelemetriaIntermitente : ColecaoApontamento
{
	public ObservableCollection<TelemetriaIntermitente> Telemetrias { get; } = [];
}
