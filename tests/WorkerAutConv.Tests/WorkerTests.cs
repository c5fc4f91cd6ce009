/*
 * Runs the built WorkerAutConv.dll as a child dotnet process, configured through command-line keys
 * to launch stubs/envio-requisicao.sh. It then reads the process's standard output until expected
 * fragments appear in order. CaminhoStandIn locates the script for the arguments.
 */
using System.Diagnostics;
using Xunit;

namespace WorkerAutConv.Tests
{
    public class WorkerTests
    {
        /// <summary>
        /// Caminho do stand-in em stubs/, procurado a partir da pasta de saída dos testes.
        /// </summary>
        internal static string CaminhoStandIn()
        {
            var pasta = new DirectoryInfo(AppContext.BaseDirectory);
            // Climbs parent folders from the output folder until one holds
            // stubs/envio-requisicao.sh; past the root, Parent is null and the next check throws.
            while (!File.Exists(Path.Combine(pasta.FullName, "stubs", "envio-requisicao.sh")))
                pasta = pasta.Parent!;
            return Path.Combine(pasta.FullName, "stubs", "envio-requisicao.sh");
        }

        [Fact]
        public async Task ServicoIniciaEncerraEReiniciaOExecutavel()
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory };
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "WorkerAutConv.dll"),
                "--AutConv:IntervaloExecucaoEmSegundos=1", "--AutConv:IntervaloEncerrarExecucaoEmSegundos=2",
                "--AutConv:CaminhoExecutavel=" + CaminhoStandIn(), "--AutConv:ArgumentosExecutavel=30",
                "--AutConv:DescricaoAplicacao=Teste" })
                info.ArgumentList.Add(arg);

            using var servico = Process.Start(info)!;
            // The two pid lines on either side of the success message show the executable
            // starting, stopping and starting again. Lines that don't match the head of the queue
            // are skipped.
            var esperado = new Queue<string>(new[] { "Worker Teste executando...", "envio-requisicao: pid",
                "Processo encerrado com sucesso.", "envio-requisicao: pid" });
            // One 60-second budget is shared by all reads, so a stalled service cancels the read
            // instead of hanging.
            using var prazo = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            try
            {
                while (esperado.Count > 0)
                {
                    var linha = await servico.StandardOutput.ReadLineAsync(prazo.Token);
                    // Null means the service closed its output before every expected line
                    // appeared.
                    Assert.NotNull(linha);
                    if (linha.Contains(esperado.Peek()))
                        esperado.Dequeue();
                }
            }
            finally
            {
                // Kills the service and its children whether the test passed or failed.
                servico.Kill(entireProcessTree: true);
            }
        }
    }
}
