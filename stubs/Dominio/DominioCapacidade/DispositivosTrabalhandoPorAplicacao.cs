// Stand-in for the maker's domain messages
// (Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao):
// an applying device and its eight telemetry and alarm collections.
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitente;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontual;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;

/// <summary>
/// Every collection carries the device's Identidade.
/// </summary>
public class DispositivoTrabalhandoPorAplicacao
{
	public DispositivoTrabalhandoPorAplicacao(IdentidadeDispositivoAplicando identidade)
	{
		Identidade = identidade;
		ColecaoTelemetriaContinua = new() { Identidade = identidade };
		ColecaoTelemetriaContinuaResumida = new() { Identidade = identidade };
		ColecaoTelemetriaIntermitente = new() { Identidade = identidade };
		ColecaoTelemetriaIntermitenteResumida = new() { Identidade = identidade };
		ColecaoTelemetriaPontual = new() { Identidade = identidade };
		ColecaoTelemetriaPontualResumida = new() { Identidade = identidade };
		ColecaoApontamentoAlarme = new() { Identidade = identidade };
		ColecaoApontamentoAlarmeResumido = new() { Identidade = identidade };
	}

	public IdentidadeDispositivoAplicando Identidade { get; }

	public ColecaoTelemetriaContinua ColecaoTelemetriaContinua { get; }

	public ColecaoTelemetriaContinuaResumida ColecaoTelemetriaContinuaResumida { get; }

	public ColecaoTelemetriaIntermitente ColecaoTelemetriaIntermitente { get; }

	public ColecaoTelemetriaIntermitenteResumida ColecaoTelemetriaIntermitenteResumida { get; }

	public ColecaoTelemetriaPontual ColecaoTelemetriaPontual { get; }

	public ColecaoTelemetriaPontualResumida ColecaoTelemetriaPontualResumida { get; }

	public ColecaoApontamentoAlarme ColecaoApontamentoAlarme { get; }

	public ColecaoApontamentoAlarmeResumido ColecaoApontamentoAlarmeResumido { get; }
}
