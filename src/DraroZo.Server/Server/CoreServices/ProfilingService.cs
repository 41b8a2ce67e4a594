/*
 * Logs Mono heap and total reserved memory figures every two minutes from a coroutine that
 * Initialize hands to the main thread, and GoOffline ends that loop by raising a flag. GoOnline
 * does nothing, so once offline the logging does not restart.
 */
namespace DraroZo.Server.CoreServices
{
    using System.Collections;

    using DraroZo.Services;
    using DraroZo.Services.Utils;

    using UnityEngine;
    using UnityEngine.Profiling;

    /// <summary>
    /// Basic management service for logging memory consumption to output.
    /// </summary>
    public class ProfilingService : BaseService, ICoreService
    {
        private static LanroraLogger _logger = new LanroraLogger(typeof(ProfilingService));

        private bool _quitting = false;

        private IEnumerator LogMemoryUsage()
        {
            var waiting = new WaitForSeconds(120);
            // The flag is checked only after each wait and log, so going offline mid-wait still
            // produces one more log line before the loop ends.
            while (!_quitting)
            {
                yield return waiting;
                // Each figure is integer-divided by 1024*1024, so it is reported in whole
                // megabytes rounded down.
                _logger.InfoFormat("MonoHeapSize: {0}MB, MonoHeapUsed: {1}MB, Allocated: {2}MB, Reserved: {3}MB, Unused: {4}MB", Profiler.GetMonoHeapSizeLong() / (1024 * 1024), Profiler.GetMonoUsedSizeLong() / (1024 * 1024), Profiler.GetTotalAllocatedMemoryLong() / (1024 * 1024), Profiler.GetTotalReservedMemoryLong() / (1024 * 1024), Profiler.GetTotalUnusedReservedMemoryLong() / (1024 * 1024));
            }
        }

        public override void Initialize()
        {
            ThreadDispatcher.ExecuteCoroutineOnMainThread(this.LogMemoryUsage());
        }

        public override void GoOnline()
        {
        }

        public override void GoOffline()
        {
            this._quitting = true;
        }

        public override System.Type GetIType()
        {
            return typeof(ProfilingService);
        }
    }
}
