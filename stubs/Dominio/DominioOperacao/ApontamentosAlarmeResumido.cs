// Stand-in for the maker's domain messages
// (Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido): a device's
// summarized alarms, as a map layer.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;

public class ColecaoApontamentoAlarmeResumido : INotifyPropertyChanged
{
	public event PropertyChangedEventHandler? PropertyChanged;

	public required IdentidadeDispositivoAplicando Identidade { get; set; }

	public bool Visivel
	{
		get;
		set
		{
			field = value;
			OnPropertyChanged();
		}
	}

	public LegendWithPaint? Legenda
	{
		get;
		set
		{
			field = value;
			OnPropertyChanged();
		}
	}

	public IdentidadeSensor? IdentidadeSensor
	{
		get;
		set
		{
			field = value;
			OnPropertyChanged();
		}
	}

	public ObservableCollection<ApontamentoAlarmeResumido> Alarmes { get; } = [];

	private void OnPropertyChanged([CallerMemberName] string? propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
