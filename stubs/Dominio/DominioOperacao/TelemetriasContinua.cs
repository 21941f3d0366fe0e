// Stand-in for the maker's domain messages
// (Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua): a device's continuous
// telemetry, as a map layer.
using System.Collections.ObjectModel;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinua.Dados;

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua;

public class ColecaoTelemetriaContinua : ColecaoApontamento
{
	public LegendWithPaint? LegendaSecao
	{
		get;
		set
		{
			field = value;
			OnPropertyChanged();
		}
	}

	public ObservableCollection<TelemetriaContinuaGeometria> Telemetrias { get; } = [];
}
