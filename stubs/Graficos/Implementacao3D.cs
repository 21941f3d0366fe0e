// Stand-in for the maker's graphics library (Solribex.Apresentacao.Graficos.Implementacao3D): builds
// an implement as a pivot entity with one section entity per LineData.
using System.Numerics;
using Arch.Core;
using Arch.Core.Extensions;
using Solribex.Apresentacao.Engine3D;
using Solribex.Apresentacao.Engine3D.SceneComponents.Components;

namespace Solribex.Apresentacao.Graficos.Implementacao3D;

public class LineData
{
	public Vector3[] LineCorners { get; set; } = [];

	// The index in LineCorners of the corner attached to the body.
	public int Ligacao { get; set; }
}

public class PersistentDrawer
{
}

public class PersistentDrawerConfig
{
}

public class Device
{
}

public class DefaultImplement3D
{
	private readonly Scene scene;

	public DefaultImplement3D(Scene scene, PersistentDrawer drawer, PersistentDrawerConfig config, bool flag)
	{
		this.scene = scene;
	}

	// The pivot has no parent yet; each section sits at the centre of its corners.
	public Entity GetEntityPivot(List<LineData> lines, Device device)
	{
		var pivot = Scene.NewEntity("Pivot");

		for (var i = 0; i < lines.Count; i++)
		{
			var corners = lines[i].LineCorners;
			var section = Scene.NewEntity($"Section {i}");
			section.Add(new MaterialComponent { Albedo = Vector4.One });
			section.Get<TransformComponent>().localTransform.Position = corners.Aggregate(Vector3.Zero, (sum, corner) => sum + corner) / corners.Length;
			scene.MakeParent(pivot, section);
		}

		return pivot;
	}
}
