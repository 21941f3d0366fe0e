// Stand-in for the maker's domain messages
// (Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando): a
// working device (vehicle) and its position status.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;

public class DispositivoTrabalhando : INotifyPropertyChanged
{
	public event PropertyChangedEventHandler? PropertyChanged;

	public required IdentidadeDispositivo Identidade { get; set; }

	public StatusDispositivoTrabalhando Status
	{
		get;
		set
		{
			field = value;
			OnPropertyChanged();
		}
	} = new();

	private void OnPropertyChanged([CallerMemberName] string? propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}

public class StatusDispositivoTrabalhando
{
	public StatusSensorPosicao StatusSensorPosicao { get; set; } = new();
}

public class StatusSensorPosicao
{
	public Position2D Posicao { get; set; }

	public ArcDegree Heading { get; set; }
}
