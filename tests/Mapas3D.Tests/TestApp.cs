/*
 * Runs the map tests on Avalonia's headless platform and gives them helpers that advance
 * dispatcher jobs and render ticks by hand.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Threading;
using Solribex.Maquina.Cadastro.Mapas3D.Avalonia;

[assembly: AvaloniaTestApplication(typeof(Mapas3D.Tests.TestApp))]

namespace Mapas3D.Tests;

public class TestApp : Application
{
	public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

internal static class Host
{
	/// <summary>
	/// Each frame drains queued jobs, forces one render tick, then drains again to run the work the
	/// tick posted.
	/// </summary>
	public static void Frame(int count = 1)
	{
		for (var i = 0; i < count; i++)
		{
			Dispatcher.UIThread.RunJobs();
			AvaloniaHeadlessPlatform.ForceRenderTimerTick();
			Dispatcher.UIThread.RunJobs();
		}
	}

	public static Window Show(Mapa3DComponent map)
	{
		var window = new Window { Width = 800, Height = 600, Content = map };
		window.Show();
		Frame(3);
		return window;
	}
}
