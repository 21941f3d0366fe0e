/*
 * Starts an Avalonia desktop app with one window that shows a Mapa3DComponent filled with sample
 * data. The data is one vehicle, one applying device carrying five strips of continuous telemetry,
 * and one field polygon, all painted through a shared two-range legend. Every position is given as
 * metres north and east of a fixed reference point, and At turns those metres into latitude and
 * longitude. The map is built and returned before it is on screen. A one-second timer then sets
 * the two marks PontoA and PontoB.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.Mapas3D.Avalonia;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.Apontamentos.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinua.Dados;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;

namespace Mapas3D.Example;

public static class Program
{
	/// <summary>
	/// Configures the App class with platform detection and the Inter font, then runs the UI loop
	/// under the classic desktop lifetime until that lifetime shuts down.
	/// </summary>
	[STAThread]
	public static void Main(string[] args) => AppBuilder.Configure<App>().UsePlatformDetect().WithInterFont().StartWithClassicDesktopLifetime(args);
}

public class App : Application
{
	public override void Initialize() => Styles.Add(new FluentTheme());

	public override void OnFrameworkInitializationCompleted()
	{
		// Only the classic desktop lifetime gets a window. Under any other lifetime the app starts
		// with nothing shown.
		if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
			desktop.MainWindow = new Window { Title = "Mapa3DComponent", Width = 1024, Height = 768, Content = SampleMap() };

		base.OnFrameworkInitializationCompleted();
	}

	/// <summary>
	/// Divides metres by 110,800 per degree of latitude and 102,100 per degree of longitude, which
	/// is close to what Data.At in the tests computes at latitude -23.5. For example, At(-4, 3)
	/// gives about (-23.5000361, -47.4999706).
	/// </summary>
	private static Position2D At(double north, double east) => new(-23.5 + north / 110_800.0, -47.5 + east / 102_100.0);

	private static Mapa3DComponent SampleMap()
	{
		// The ranges are 0 to 5 (red, size 1) and 5 to 10 (green, size 2). The readings below take
		// the values 0, 2, 4, 6 and 8, so the first three fall in the red range and the last two
		// in the green range.
		var legend = new LegendWithPaint(
			new ColorRange(0, 5, new Paint(1, new Color(220, 60, 40, 255))),
			new ColorRange(5, 10, new Paint(2, new Color(60, 200, 60, 255))));
		var sensor = new IdentidadeSensor { Codigo = 1 };

		// The vehicle sits on the reference point with a heading of 90 degrees. Its nested
		// initializer fills the existing Status objects rather than assigning new ones.
		var vehicle = new DispositivoTrabalhando
		{
			Identidade = new IdentidadeDispositivo { Codigo = 1 },
			Status = { StatusSensorPosicao = { Posicao = At(0, 0), Heading = new ArcDegree(90) } },
		};

		var device = new DispositivoTrabalhandoPorAplicacao(new IdentidadeDispositivoAplicando { Codigo = 1 });
		device.ColecaoTelemetriaContinua.Legenda = legend;
		device.ColecaoTelemetriaContinuaResumida.Legenda = legend;
		// Only the continuous collection is given a sensor, and each reading's value uses that
		// same sensor.
		device.ColecaoTelemetriaContinua.IdentidadeSensor = sensor;
		device.ColecaoTelemetriaIntermitente.Legenda = legend;
		device.ColecaoTelemetriaIntermitenteResumida.Legenda = legend;
		device.ColecaoTelemetriaPontual.Legenda = legend;
		device.ColecaoTelemetriaPontualResumida.Legenda = legend;
		device.ColecaoApontamentoAlarme.Legenda = legend;
		device.ColecaoApontamentoAlarmeResumido.Legenda = legend;
		// Reading i is a section 6 m wide (east -3 to 3) covering 4*i to 4*i+4 metres south of the
		// reference. For example, i = 4 covers 16 to 20 m south, so the five readings form one
		// unbroken 20 m strip.
		for (var i = 0; i < 5; i++)
		{
			var reading = new TelemetriaContinuaGeometria { Identidade = new IdentidadeApontamento { IdentidadeDispositivoAplicando = device.Identidade } };
			reading.Secoes.Add(new SecaoTelemetriaContinua
			{
				Status = true,
				ColecaoValorSensor = { ListaSensores = { new ValorSensor { IdentidadeSensor = sensor, Valor = 2 * i } } },
				Geometria = new GeoPolygon2D(At(-4 * i, -3), At(-4 * i, 3), At(-4 * i - 4, 3), At(-4 * i - 4, -3)),
			});
			device.ColecaoTelemetriaContinua.Telemetrias.Add(reading);
		}

		// The field spans 40 m east-west and lies 10 to 40 m north. Its Coluna1 value of 8 is the
		// column selected for colouring, and 8 falls in the legend's second range.
		var field = new InformacaoShapePoligono { Visivel = true, Legenda = legend, Coluna = ColunaSelecionada.Coluna1 };
		field.Poligonos.Add(new ShapePoligono { Poligono = new GeoPolygon2D(At(10, -20), At(10, 20), At(40, 20), At(40, -20)), Coluna1 = 8 });

		// With SelectedVehicle set, drag and wheel leave the camera still, as CameraTests checks.
		var map = new Mapa3DComponent
		{
			GeometryCount = 100,
			Veiculos = [vehicle],
			DispositivosTrabalhandoPorAplicacao = [device],
			SelectedVehicle = vehicle,
			ColecaoDeInformacaoShapePoligonoMutable = [field],
		};

		// The marks are placed only once the scene exists.
		DispatcherTimer.RunOnce(() =>
		{
			// The two marks lie 30 m south and 30 m north of the reference, 60 m apart on one
			// north-south line.
			map.PontoA = At(-30, 0);
			map.PontoB = At(30, 0);
		}, TimeSpan.FromSeconds(1));

		return map;
	}
}
