// Stand-in for the maker's domain messages (Solribex.Maquina.Cadastro.DominioOperacao.Mensagens):
// what the eight telemetry and alarm collections of a device have in common as map layers.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens;

public abstract class ColecaoApontamento : INotifyPropertyChanged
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

	protected void OnPropertyChanged([CallerMemberName] string? propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
