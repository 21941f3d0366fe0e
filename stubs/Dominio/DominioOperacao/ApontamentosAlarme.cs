// Stand-in for the maker's domain messages
// (Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme): a device's alarms, as a
// map layer.
using System.Collections.ObjectModel;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;

public class ColecaoApontamentoAlarme : ColecaoApontamento
{
	public ObservableCollection<ApontamentoAlarme> Alarmes { get; } = [];
}
