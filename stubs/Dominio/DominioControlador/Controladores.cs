// Stand-in for the maker's domain messages
// (Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores): controllers
// and their sections.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;

public class Controlador
{
	public required IdentidadeDispositivoControlando Identidade { get; set; }

	public ObservableCollection<ControladorSecao> Secoes { get; } = [];

	public ConfiguracaoControlador ConfiguracaoControlador { get; set; } = new();
}

public class ConfiguracaoControlador
{
	public SessaoDeTrabalho SessaoDeTrabalho { get; set; } = new();
}

public class ControladorSecao : INotifyPropertyChanged
{
	public event PropertyChangedEventHandler? PropertyChanged;

	public bool Status
	{
		get;
		set
		{
			field = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// The section's four corners in the implement body, as (x, z) pairs: x0, z0, x1, z1, x2, z2, x3, z3.
	/// </summary>
	public float[] PosicoesCorpo { get; set; } = new float[8];

	/// <summary>
	/// Which of the four corners (0 to 3) is attached to the body.
	/// </summary>
	public int PontoDeLigacaoReferenciadoNoCorpo { get; set; }

	private void OnPropertyChanged([CallerMemberName] string? propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
