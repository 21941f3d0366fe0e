/*
 * Headless test that sets PontoA, PontoB and Bandeira on a shown map and checks where the MarkA,
 * MarkB and Flag entities land. It also checks that SetFlagVisible hides the flag without a frame
 * and that nulling the points leaves nothing drawn.
 */
using System.Numerics;
using Avalonia.Headless.XUnit;
using Solribex.Apresentacao.Engine3D.SceneComponents.Systems;
using Solribex.Maquina.Cadastro.Mapas3D.Avalonia;
using Xunit;

namespace Mapas3D.Tests;

public class MarkTests
{
	[AvaloniaFact]
	public void MarksAndFlagArePlacedShownAndCleared()
	{
		var map = new Mapa3DComponent();
		Host.Show(map);
		var (a, b, flag) = (Read.Named("MarkA").Single(), Read.Named("MarkB").Single(), Read.Named("Flag").Single());

		map.PontoA = Data.Origin;
		map.PontoB = Data.At(10, 5);
		map.Bandeira = Data.At(-5);
		Host.Frame();

		Near.Equal(Vector3.Zero, Read.Position(a));
		// With PontoA at the origin, a point 10 metres north and 5 east lands at (-3, 0, -1.5),
		// and 5 metres south lands at (1.5, 0, 0): 0.3 units per metre, with north along -x and
		// east along -z.
		Near.Equal(new Vector3(-3, 0, -1.5f), Read.Position(b), 0.1f);
		Near.Equal(new Vector3(1.5f, 0, 0), Read.Position(flag), 0.1f);
		Assert.Equal([a, b, flag], RenderSystem.DrawnEntities);

		map.SetFlagVisible(false);
		Assert.False(Read.Visible(flag));

		map.PontoA = null;
		map.PontoB = null;
		// After PontoA, PontoB and Bandeiras are set to null and a frame runs, none of the three
		// entities is drawn.
		map.Bandeiras = null;
		Host.Frame();
		Assert.Empty(RenderSystem.DrawnEntities);
	}
}
