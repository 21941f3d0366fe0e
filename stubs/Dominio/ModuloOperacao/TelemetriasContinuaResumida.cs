// Stand-in for the maker's domain messages
// (Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados): a summarized
// continuous-telemetry message with mean readings over one covered area.
using Solribex.Mathematics.Model.Geographic;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.Apontamentos.Dados;

namespace Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados;

public class TelemetriaContinuaResumidaGeometria
{
	public required IdentidadeApontamento Identidade { get; set; }

	public ColecaoValorSensor MediaSensoresSecao { get; set; } = new();

	public required GeoPolygon2D Geometria { get; set; }
}
