/*
 * Runs the app's recurring background work on up to three loops that share one
 * CancellationTokenSource. The first loop dismisses the top modal page, loads the alarm list with
 * retries, then sleeps. The second refreshes screen status, and the third, started unless the
 * screen mode is Selfmonitoring, re-fetches the user config. Start does nothing while a token
 * source exists, and Stop cancels and clears it, optionally sending a restart message. Each loop
 * checks the token only at the top of an iteration, so it exits after its current sleep.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using JalreNor.API;
using JalreNor.Models;
using JalreNor.DataBases;
using static JalreNor.Models.ProductionsModel;

namespace JalreNor
{
    public static class LifeCycleTimer
    {
        /// <summary>
        /// Variável de controle das threads de rodagem da aplicação do JalreNor.
        /// Leitura
        /// https://learn.microsoft.com/en-us/dotnet/standard/threading/monitor
        /// </summary>
        public static Semaphore SemafaroThreads = new Semaphore(1, 1);
        /// <summary>
        /// Null means no loops are running; Start sets it and Stop disposes and clears it.
        /// </summary>
        private static CancellationTokenSource _tokenSource;

        public static void Start()
        {
            // This guard makes repeated Start calls harmless; after Stop clears the source, Start
            // creates fresh loops.
            if (_tokenSource == null)
            {

                // Start task
                _tokenSource = new CancellationTokenSource();
                var token = _tokenSource.Token;

                //Trigger de Coleta de alarmes é necessário pela capacidade de resposta emergencial -> adicionado também atualização de status de tela
                JalreNorSupport.Log("Class Update", "Background Timers Started!");
                
                // Each loop holds its thread for its whole life because it waits with
                // Thread.Sleep.
                _ = Task.Factory.StartNew(() =>
                {
                    while (!token.IsCancellationRequested)
                    {
                        // Navigation must run on the main thread, so the modal pop is posted there
                        // and this loop does not wait for it.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                                    await Application.Current.MainPage.Navigation.PopModalAsync();
                            }
                            catch (Exception ex)
                            {
                                JalreNorSupport.Log("LifeCycleTimer", ex.Message);
                            }
                        });

                        // .Result blocks this background thread until the alarm load reports
                        // success or failure as a bool.
                        var trigger = Task.Run(Alarms.LoadAlarmListAsync).Result;

                        // On failure it retries every 500 ms and leaves the loop as soon as a
                        // retry returns true.
                        while (!trigger)
                        {
                            Thread.Sleep(500);
                            var retrying = Task.Run(Alarms.LoadAlarmListAsync).Result;

                            if (retrying)
                            {
                                JalreNorSupport.Log("LifeCycleTimer","Erro após falhar mais de 50 tentativas: " + retrying);
                                break;
                            }
                        }


                        // The interval is in seconds; for example, 30 gives a 30000 ms sleep.
                        Thread.Sleep(UserConfigs.AlarmCheckInterval * 1000);
                    }
                });

                _ = Task.Factory.StartNew(() =>
                {
                    while (!token.IsCancellationRequested)
                    {
                        // For example, 30 s gives 30000, which is not over 36000, so the loop
                        // sleeps 60 s. A value of 40 gives 40000 and sleeps 40 s.
                        if ((UserConfigs.TimeUpdateCheck * 1000) > 36000)
                        {
                            Thread.Sleep(UserConfigs.TimeUpdateCheck * 1000);
                            UpdateScreenStatus();
                        }
                        else
                        {
                            Thread.Sleep(60000);
                            UpdateScreenStatus();
                        }
                    }
                });

                // ScreeMode is read once here, so a later change only matters after Stop and
                // Start.
                if (UserConfigs.ScreeMode != "Selfmonitoring")
                {
                    _ = Task.Factory.StartNew(() =>
                    {
                        while (!token.IsCancellationRequested)
                        {
                            try
                            {
                                /// 
                                /// Comando para atualizar 
                                /// 
                                UserConfigsAPI.GetUserConfig();
                                // The value is in minutes, less one; for example, 5 gives 4
                                // minutes (240000 ms), and 1 gives no wait between fetches.
                                Thread.Sleep((UserConfigs.EndPausedWithoutAlert - 1) * 1000 * 60);
                            }
                            catch (Exception ex)
                            {
                                JalreNorSupport.Log("LifeCycleTimer", ex.Message);
                            }
                        }
                    });
                }               
            }
        }
        /// <summary>
        /// NO LIFECYCLE TIMER NÃO EXISTE THREAD COM MAIS DE UM LOOP
        /// </summary>
        public static void Stop(bool applicationIsInBackground = false, bool mustRestart = false)
        {
            JalreNorSupport.Log("ConnectAWS-LifeCycleTimer", "Stop-------------------->");
            if (_tokenSource != null)
            {
                _tokenSource.Cancel();
                _tokenSource.Dispose();
                _tokenSource = null;

                // Start reactivation on background
                if (mustRestart && applicationIsInBackground)
                {
                    JalreNorSupport.Log("ConnectAWS-LifeCycleTimer", "MustRestart-------------------->");
                    MessagingCenter.Send(new BackgroundSyncTask(), BackgroundSyncTask.BackgroundSyncRestartTaskMessageName);
                }
            }
        }

        /// <summary>
        /// Blocks the caller while RefreshBlockApp is true. It polls every 30 s, so it can return
        /// up to 30 s after the flag clears.
        /// </summary>
        public static void LoadingApp()
        {
            while(JalreNorSupport.RefreshBlockApp == true)
            {
                Thread.Sleep(30000);
            }
        }
    }
}
