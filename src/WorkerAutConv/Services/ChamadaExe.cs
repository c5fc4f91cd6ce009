 using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace WorkerAutConv.Services
{
    internal static class ChamadaExe
    {
        /// <summary>
        /// Shared by every tick. 0 means no run is tracked.
        /// </summary>
        private static int _currentProcessId = 0;

        /// <summary>
        /// The tracked run itself. A lookup by ID could, once the run has ended, find another
        /// process that the OS gave the same ID.
        /// </summary>
        private static Process? _currentProcess = null;

        /// <summary>
        /// Starts the program when no tracked run is alive. Otherwise it kills the run once it
        /// exceeds IntervaloEncerrarExecucaoEmSegundos, and the next tick starts a new one. Returns
        /// false only when the start fails or an exception is thrown. Timer ticks that overlap
        /// run here one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool ProcessExe(AutConvSettings AppSettings)
        {
            try
            {
                Process? process = null;

                if (_currentProcessId > 0)
                {
                    try
                    {
                        // The run started by this class, so an ended run shows HasExited below
                        // and leads to a fresh start.
                        process = _currentProcess;
                    }
                    catch (ArgumentException)
                    {
                        // O processo com o ID armazenado não existe mais
                        process = null;
                    } catch (InvalidOperationException) {
                        process= null; 
                    }
                }

                if ( process==null || process.HasExited)
                {
	                // When Process.Start returns null, the stored ID is left unchanged and the
	                // tick reports failure.
	                process = Process.Start(AppSettings.CaminhoExecutavel, AppSettings.ArgumentosExecutavel);

				// Verifica se o processo está com problemas antes de atribuir o ID.
				if (process == null)
				{
                    Console.WriteLine("Failed to start the process.");
                    return false;
				}

				_currentProcessId = process.Id;
				_currentProcess?.Dispose();
				_currentProcess = process;
                }
                else if ( process!=null && !process.HasExited){

                    // For example, with a limit of 600 and a run started 650 s ago, exec is 650
                    // and the run is killed. Null skips the kill.
                    var exec = GetExecutionTime();
                    if ( exec != null && exec > AppSettings.IntervaloEncerrarExecucaoEmSegundos ) { // verificar nível de execução e Fechar o processo caso esteja com execução maior que IntervaloEncerrarExecucaoEmSegundos
                       Console.WriteLine($"O processo está sendo executado por mais de {AppSettings.IntervaloEncerrarExecucaoEmSegundos.ToString()} segundos. Encerrando o processo.");
                       KillCurrentProcess();
                    }
                }
				return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro na chamada do Executável de envio de requisição: " + ex.Message);
                Console.WriteLine(ex);
                return false;
            }
        }

        public static bool KillCurrentProcess()
        {
            try
            {
                if (_currentProcessId > 0)
                {
                    Process? process = _currentProcess;
                    if (process != null && !process.HasExited)
                    {
                        process.Kill();
                        // Blocks the timer thread until the process has ended, so the ID is
                        // cleared only afterwards.
                        process.WaitForExit();
                        _currentProcessId = 0;
                        Console.WriteLine("Processo encerrado com sucesso.");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("O processo já foi encerrado.");
                        _currentProcessId = 0;
                    }
                }
                else
                {
                    Console.WriteLine("Nenhum processo está ativo para ser encerrado.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro ao tentar matar o processo: " + ex.Message);
                return false;
            }
            // Also reached when nothing was tracked or the run had already ended.
            return false;
        }

        /// <summary>
        /// Obtém o tempo de execução do processo em execução.
        /// </summary>
        /// <returns>O tempo de execução do processo em segundos, or null se o processo não estiver mais em execução.</returns>
        public static double? GetExecutionTime()
        {
            try
            {
                if (_currentProcessId > 0)
                {
                    Process? process = _currentProcess;
                    if (process != null && !process.HasExited)
                    {
                        // StartTime is local time, matching DateTime.Now. A start at 10:00:00 and
                        // a current time of 10:02:30 give 150 s.
                        TimeSpan executionTime = DateTime.Now - process.StartTime;
                        double executionTimeInSeconds = executionTime.TotalSeconds;
                        Console.WriteLine($"Tempo de execução: {executionTimeInSeconds} segundos");
                        return executionTimeInSeconds;
                    }
                    else
                    {
                        Console.WriteLine("O processo já foi encerrado.");
                    }
                }
                else
                {
                    Console.WriteLine("Nenhum processo está ativo.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro ao obter o tempo de execução: " + ex.Message);
            }
            // Null covers no tracked ID, an ended process, and any error.
            return null;
        }

    }
}
