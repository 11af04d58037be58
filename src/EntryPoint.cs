/*
 * Plugin entry point for the iiko Front host. The constructor sets up Serilog, then
 * SailPlay.PluginContext, then ViewSession, and then calls Main.Run with the shared subscriptions
 * stack. Dispose undoes this in reverse: it stops Main, disposes the subscriptions, shuts down
 * ViewSession and flushes Serilog. Startup failures are written to the host log and not rethrown,
 * so the plugin stays loaded even if startup stopped partway.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Awesome.Iiko.ViewSession;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Sentry;
using Serilog;
using Plugin.Extensions;
using Plugin.SailPlay;
using Sentry.Serilog;
using PluginContext = Resto.Front.Api.PluginContext;

namespace Plugin
{
    /// <summary>
    /// Главный класс, формирующий входную точку плагина.
    /// </summary>
    [PluginLicenseModuleId(Consts.PluginLicenseModuleId)]
    public sealed class EntryPoint : IFrontPlugin
    {
        //  Хранилище подписок событий.
        private readonly Stack<IDisposable> subscriptions;


        public EntryPoint()
        {
            // The stack is created outside the try, so Dispose can still drain it if startup
            // fails.
            subscriptions = new Stack<IDisposable>();

            try
            {
                // The logger is configured first so the later steps and the start message can log
                // through Serilog.
                InitializeComponents();
                ViewSession.Initialize();

                Main.Run(subscriptions, Consts.ProjectName, Consts.ReleaseType, Consts.ReleaseVersion);
                // Warning level is used so the start message is sent to Sentry as an event,
                // because MinimumEventLevel is Warning.
                Log.Warning("Start project:{ProjectName}, version:{ReleaseVersion}, env:{ReleaseType}", Consts.ProjectName, Consts.ReleaseVersion, Consts.ReleaseType);
            }
            // ReSharper disable once CatchAllClause
            catch (Exception exc)
            {
                // The error goes straight to the host log, because Serilog may not be configured
                // if InitializeLogger itself threw.
                PluginContext.Log.Error(exc.Message, exc);
            }
        }

        private void InitializeComponents()
        {
            InitializeLogger();
            SailPlay.PluginContext.Initialize();
        }


        /// <summary> Конфигурация Serilog </summary>
        private static void InitializeLogger()
        {
            Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty("ProjectName", Consts.ProjectName)
                .Enrich.WithProperty("SourceName", Consts.SourceName)
                .Enrich.WithProperty("ReleaseVersion", Consts.ReleaseVersion)
                .Enrich.WithProperty("ReleaseType", Consts.ReleaseType)
                .WriteTo.Sentry(item =>
                {
                    item.Dsn = Consts.SentryDsn;
                    item.SendDefaultPii = true;
                    item.StackTraceMode = StackTraceMode.Enhanced;
                    item.MaxBreadcrumbs = 100;
                    item.Environment = Consts.ReleaseType;
                    item.Release = Consts.ReleaseVersion;
                    // Information and higher entries are kept only as breadcrumbs. Warning and
                    // higher entries are sent as events. For example, an Information entry
                    // followed by an Error gives one Sentry event that carries the Information
                    // entry as a breadcrumb.
                    item.MinimumBreadcrumbLevel = Serilog.Events.LogEventLevel.Information;
                    item.MinimumEventLevel = Serilog.Events.LogEventLevel.Warning;
                    item.DefaultTags.Add("ProjectName", Consts.ProjectName);
                    item.DefaultTags.Add("SourceName", Consts.SourceName);
                    item.DefaultTags.Add("ReleaseVersion", Consts.ReleaseVersion);
                    item.DefaultTags.Add("ReleaseType", Consts.ReleaseType);
                    // This reads the host terminal and restaurant during logger setup. If those
                    // calls throw, no logger is created, the constructor's catch runs, and
                    // Main.Run is skipped.
                    AddIikoTags(item);
                })
                .WriteTo.IikoSink()
                .CreateLogger();
        }

        /// <summary> Добавляем дополнительные метки для сервера iiko </summary>
        private static void AddIikoTags(SentrySerilogOptions item)
        {
            var terminal = PluginContext.Operations.GetHostTerminal();
            item.DefaultTags.Add("TerminalId", terminal.Id.ToString());
            item.DefaultTags.Add("TerminalName", terminal.Name);

            var restaurant = PluginContext.Operations.GetHostRestaurant();
            item.DefaultTags.Add("RestaurantName", restaurant.Name);
            item.DefaultTags.Add("DepartmentCode", restaurant.DepartmentCode);
        }


        /// <summary>
        /// Вызывается перед выгрузкой плагина из памяти в процессе выключения сервера или плановой выгрузке плагина по бездействию.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // InvalidComObjectException is ignored without logging here and below. Other
                // errors are logged and do not stop the remaining cleanup steps.
                Main.Stop();
            }
            catch (InvalidComObjectException)
            {
            }
            // ReSharper disable once CatchAllClause
            catch (Exception exc)
            {
                PluginContext.Log.Error(exc.Message, exc);
            }
            
            // Очистим подписки
            while (subscriptions.Any())
            {
                try
                {
                    // Pop disposes the most recently added subscription first. Each one has its
                    // own try, so a failing Dispose does not leave the rest undisposed.
                    subscriptions.Pop().Dispose();
                }
                catch (InvalidComObjectException)
                {
                }
                // ReSharper disable once CatchAllClause
                catch (Exception exc)
                {
                    PluginContext.Log.Error(exc.Message, exc);
                }
            }

            try
            {
                ViewSession.Shutdown();
            }
            // ReSharper disable once CatchAllClause
            catch (Exception exc)
            {
                PluginContext.Log.Error(exc.Message, exc);
            }

            // Flushing comes last so pending Sentry events are sent. The final message uses the
            // host log directly because Serilog is closed by then.
            Log.CloseAndFlush();
            PluginContext.Log.Info("Plugin stopped.");
        }
    }
}
