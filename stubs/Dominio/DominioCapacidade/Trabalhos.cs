// Stand-in for the maker's domain messages
// (Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados): layers of
// lines, points and polygons with five value columns each.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;

/// <summary>
/// Which of a shape's five value columns a layer is coloured by.
/// </summary>
public enum ColunaSelecionada
{
	Coluna1,
	Coluna2,
	Coluna3,
	Coluna4,
	Coluna5,
}

/// <summary>
/// A layer of shapes, coloured by the legend from the selected column.
/// </summary>
public abstract class InformacaoShape : INotifyPropertyChanged
{
	public event PropertyChangedEventHandler? PropertyChanged;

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

	public ColunaSelecionada Coluna
	{
		get;
		set
		{
			field = value;
			OnPropertyChanged();
		}
	}

	private void OnPropertyChanged([CallerMemberName] string? propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}

/// <summary>
/// A shape with its five value columns.
/// </summary>
public abstract class Shape
{
	public float Coluna1 { get; set; }

	public float Coluna2 { get; set; }

	public float Coluna3 { get; set; }

	public float Coluna4 { get; set; }

	public float Coluna5 { get; set; }
}

public class InformacaoShapeLinha : InformacaoShape
{
	public ObservableCollection<ShapeLinha> Linhas { get; } = [];
}

public class InformacaoShapePonto : InformacaoShape
{
	public ObservableCollection<ShapePonto> Pontos { get; } = [];
}

public class InformacaoShapePoligono : InformacaoShape
{
	public ObservableCollection<ShapePoligono> Poligonos { get; } = [];
}

public class ShapeLinha : Shape
{
	public required GeoPolyLine2D Linha { get; set; }
}

public class ShapePonto : Shape
{
	public Position2D Ponto { get; set; }
}

public class ShapePoligono : Shape
{
	public required GeoPolygon2D Poligono { get; set; }
}
