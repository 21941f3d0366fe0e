// Stand-in for the maker's domain messages
// (Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida): a device's
// summarized intermittent telemetry, as a map layer.
using System.Collections.ObjectModel;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitenteResumida.Dados;

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida;

public class ColecaoTelemetriaIntermitenteResumida : ColecaoApontamento
{
	public ObservableCollection<TelemetriaIntermitenteResumida> Telemetrias { get; } = [];
}
