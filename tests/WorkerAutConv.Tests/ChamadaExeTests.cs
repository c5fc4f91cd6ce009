/*
 * Exercises ChamadaExe's shared single-run state through ProcessExe and GetExecutionTime, using
 * the executable path from WorkerTests.CaminhoStandIn. Each test calls ProcessExe in sequence,
 * with sleeps between calls, and reads the elapsed time to tell whether the run continued, was
 * ended or was replaced.
 */
using WorkerAutConv.Services;
using Xunit;

namespace WorkerAutConv.Tests
{
    /// <summary>
    /// ChamadaExe guarda a execução num campo estático: estes testes ficam numa só classe, que
    /// o xunit roda em sequência, e cada um encerra a execução que deixou.
    /// </summary>
    public class ChamadaExeTests : IDisposable
    {
        private static AutConvSettings Configuracao(string caminho, int encerrarEmSegundos) => new()
        {
            IntervaloExecucaoEmSegundos = 1,
            IntervaloEncerrarExecucaoEmSegundos = encerrarEmSegundos,
            CaminhoExecutavel = caminho,
            ArgumentosExecutavel = "30",
            DescricaoAplicacao = "Teste"
        };

        /// <summary>
        /// xunit disposes one instance per test, so every test ends without a run.
        /// </summary>
        public void Dispose() => ChamadaExe.KillCurrentProcess();

        [Fact]
        public void ExecucaoAtivaNaoIniciaOutra()
        {
            var configuracao = Configuracao(WorkerTests.CaminhoStandIn(), 60);
            Assert.True(ChamadaExe.ProcessExe(configuracao));
            // After 1.5 s the 60 s limit is not reached, so the next call keeps the running
            // process and still returns true.
            Thread.Sleep(1500);
            Assert.True(ChamadaExe.ProcessExe(configuracao));
            // Uma nova execução teria menos de um segundo.
            Assert.True(ChamadaExe.GetExecutionTime() >= 1.4);
        }

        [Fact]
        public void ExecucaoAlemDoLimiteEEncerradaEAProximaIniciaOutra()
        {
            var configuracao = Configuracao(WorkerTests.CaminhoStandIn(), 1);
            Assert.True(ChamadaExe.ProcessExe(configuracao));
            // With a 1 s limit, the 1.5 s sleep puts the run past it, so the next call ends it
            // without starting another.
            Thread.Sleep(1500);
            Assert.True(ChamadaExe.ProcessExe(configuracao));
            Assert.Null(ChamadaExe.GetExecutionTime());
            Assert.True(ChamadaExe.ProcessExe(configuracao));
            Assert.True(ChamadaExe.GetExecutionTime() < 1);
        }

        [Fact]
        public void FalhaAoIniciarRetornaFalsoEAChamadaSeguinteInicia()
        {
            // A failed start returns false and leaves no run recorded, so the next call starts
            // one.
            Assert.False(ChamadaExe.ProcessExe(Configuracao("/caminho/inexistente", 60)));
            Assert.True(ChamadaExe.ProcessExe(Configuracao(WorkerTests.CaminhoStandIn(), 60)));
            Assert.NotNull(ChamadaExe.GetExecutionTime());
        }
    }
}
