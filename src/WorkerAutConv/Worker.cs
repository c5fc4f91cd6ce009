/*
 * Defines the AutConv settings and a background worker that passes them to ChamadaExe.ProcessExe
 * on a timer, which starts the external program or kills a run that has gone on too long. The
 * timer first fires after five seconds and then every IntervaloExecucaoEmSegundos seconds.
 * Failures are only written to the console or the log.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using WorkerAutConv.Services;

namespace WorkerAutConv
{
    public class AutConvSettings
    {
        public int IntervaloExecucaoEmSegundos { get; set; }
        /// <summary>
        /// ProcessExe kills a tracked run once the wall-clock time since its start exceeds this
        /// many seconds.
        /// </summary>
        public int IntervaloEncerrarExecucaoEmSegundos { get; set; }
        public required string CaminhoExecutavel { get; set; }
        public required string ArgumentosExecutavel { get; set; }
        public required string DescricaoAplicacao { get; set; }
    }


    public class Worker : BackgroundService
    {
        private readonly ILogger<Worker> _logger;
        private readonly AutConvSettings _appSettings;
        /// <summary>
        /// Kept in a field so the running timer stays referenced after ExecuteAsync returns.
        /// </summary>
        private System.Threading.Timer? _timer;


        public Worker(ILogger<Worker> logger, IOptions<AutConvSettings> appSettings)
        {
            _logger = logger;
            _appSettings = appSettings.Value;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation($"Worker {_appSettings.DescricaoAplicacao} executando...");
            
            // If IntervaloExecucaoEmSegundos is 0, the callback runs only once, after the
            // five-second delay.
            _timer = new System.Threading.Timer(DoWork, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds( _appSettings.IntervaloExecucaoEmSegundos));
        }

        private void DoWork(object? state) {
            Console.WriteLine("DoWork Chamando execução powerbuilder...");
            RunPowerBuilderExe();
            _logger.LogInformation($"DoWork executando {_appSettings.DescricaoAplicacao}..."+ _appSettings.IntervaloExecucaoEmSegundos);
        }


        private void RunPowerBuilderExe()
        {
            try
            {
                bool res = ChamadaExe.ProcessExe(_appSettings);
                if ( !res ) {
                    Console.WriteLine($" Erro");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"DoWork {_appSettings.DescricaoAplicacao} Erro:" + ex);
                _logger.LogInformation($"Falha ao executar {_appSettings.DescricaoAplicacao}..."+ex);
            }
        }
    }
}
