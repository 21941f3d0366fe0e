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

public class InformacaoShapeLinha : INotifyPropertyChanged
{
	public event PropertyChangedEventHandler? PropertyChanged;

	public ObservableCollection<ShapeLinha> Linhas { get; } = [];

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

public class InformacaoShapePonto : INotifyPropertyChanged
{
	public event PropertyChangedEventHandler? PropertyChanged;

	public ObservableCollection<ShapePonto> Pontos { get; } = [];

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

public class InformacaoShapePoligono : INotifyPropertyChanged
{
	public event PropertyChangedEventHandler? PropertyChanged;

	public ObservableCollection<ShapePoligono> Poligonos { get; } = [];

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

public class ShapeLinha
{
	public required GeoPolyLine2D Linha { get; set; }

	public float Coluna1 { get; set; }

	public float Coluna2 { get; set; }

	public float Coluna3 { get; set; }

	public float Coluna4 { get; set; }

	public float Coluna5 { get; set; }
}

public class ShapePonto
{
	public Position2D Ponto { get; set; }

	public float Coluna1 { get; set; }

	public float Coluna2 { get; set; }

	public float Coluna3 { get; set; }

	public float Coluna4 { get; set; }

	public float Coluna5 { get; set; }
}

public class ShapePoligono
{
	public required GeoPolygon2D Poligono { get; set; }

	public float Coluna1 { get; set; }

	public float Coluna2 { get; set; }

	public float Coluna3 { get; set; }

	public float Coluna4 { get; set; }

	public float Coluna5 { get; set; }
}
