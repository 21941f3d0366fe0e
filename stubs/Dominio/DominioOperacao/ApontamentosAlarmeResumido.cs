// Stand-in for the maker's domain messages
// (Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido): a device's
// summarized alarms, as a map layer.
using System.Collections.ObjectModel;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;

public class ColecaoApontamentoAlarmeResumido : ColecaoApontamento
{
	public ObservableCollection<ApontamentoAlarmeResumido> Alarmes { get; } = [];
}
