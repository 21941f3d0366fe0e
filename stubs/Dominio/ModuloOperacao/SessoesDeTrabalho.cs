// Stand-in for the maker's domain messages
// (Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados): a controller's work session
// and its sections.
using System.Collections.ObjectModel;
using Solribex.Mathematics.Model.Dimensions.Length;

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;

public class SessaoDeTrabalho
{
	public Deslocamento Deslocamento { get; set; } = new();

	public ObservableCollection<SessaoDeTrabalhoSecao> Secoes { get; } = [];
}

public class SessaoDeTrabalhoSecao
{
	public Metre Largura { get; set; }

	public Deslocamento Deslocamento { get; set; } = new();
}

public class Deslocamento
{
	public Metre X { get; set; }

	public Metre Y { get; set; }
}
