// Stand-in for the maker's domain messages
// (Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme): a device's alarms, as a
// map layer.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;

public class ColecaoApontamentoAlarme : INotifyPropertyChanged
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

	/// <summary>
	/// The sensor whose reading colours the map.
	/// </summary>
	public IdentidadeSensor? IdentidadeSensor
	{
		get;
		set
		{
			field = value;
			OnPropertyChanged();
		}
	}

	public ObservableCollection<ApontamentoAlarme> Alarmes { get; } = [];

	private void OnPropertyChanged([CallerMemberName] string? propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
