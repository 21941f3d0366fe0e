// Stand-in for the maker's domain messages
// (Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida): a device's
// summarized continuous telemetry, as a map layer.
using System.Collections.ObjectModel;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados;

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;

public class ColecaoTelemetriaContinuaResumida : ColecaoApontamento
{
	public ObservableCollection<TelemetriaContinuaResumidaGeometria> Telemetrias { get; } = [];
}
