/*
 * Builds each metric with the studio's default event properties and calls its Initiate before
 * returning it, so the caller receives a metric that is already measuring and only has to finish
 * it. The base metric keeps the dictionary it is given and copies it whenever it builds an event,
 * so properties added for one event don't carry into the next.
 */
using System;
using System.Collections.Generic;
using DorvaTix.Profilers;
using Entities.Persistence;
using Entities.Exporters;
using GarmeDor.models.ValueObjects;
using StudioRuntimes.Managers;

namespace Studio2.Scripts.LiveProductionMetrics
{
    /// <summary>Creates the live production metrics, started, each with the studio's default event properties.</summary>
    public static class LiveProductionMetricFactory
    {
        public static ExportClipMetric InitiateNewExportClipMetric(SceneId sceneId, World world, Guid exportContextGuid, params IExportOptions[] exportOptions)
        {
            var metric = new ExportClipMetric(GetBaseProperties());
            metric.Initiate(sceneId, world, exportContextGuid, exportOptions);
            return metric;
        }

        public static FinishRecordingMetric InitiateNewFinishRecordingMetric(SceneId sceneId)
        {
            var metric = new FinishRecordingMetric(GetBaseProperties());
            metric.Initiate(sceneId);
            return metric;
        }

        public static RecordingStatisticsMetric InitiateNewRecordingStatisticsMetric(SceneId sceneId, World world)
        {
            // Initiate subscribes to every live action in the world, so the caller must later call
            // CompleteAndPost or Abort to detach the handlers.
            var metric = new RecordingStatisticsMetric(GetBaseProperties());
            metric.Initiate(sceneId, world);
            return metric;
        }

        public static UpgradeFirmwareMetric InitiateNewUpgradeFirmwareMetric()
        {
            // Timed metrics start their stopwatch and begin watching for application exit here.
            // Succeeded or Failed posts the outcome, and if neither comes before exit, a cancelled
            // outcome is posted instead.
            var metric = new UpgradeFirmwareMetric(GetBaseProperties());
            metric.Initiate();
            return metric;
        }

        public static ApplyWiFiSettingsMetric InitiateNewApplyWiFiSettingsMetric()
        {
            var metric = new ApplyWiFiSettingsMetric(GetBaseProperties());
            metric.Initiate();
            return metric;
        }

        public static OpenApplicationMetric InitiateNewOpenApplicationMetric()
        {
            var metric = new OpenApplicationMetric(GetBaseProperties());
            metric.Initiate();
            return metric;
        }

        public static LogCountMetric InitiateNewLogCountMetric(ILogMessageReceiver logMessageReceiver)
        {
            var metric = new LogCountMetric(GetBaseProperties());
            metric.Initiate(logMessageReceiver);
            return metric;
        }

        public static InternetConnectivityMetric InitiateNewInternetConnectivityMetric(IInternetConnectivityManager internetConnectivityManager)
        {
            var metric = new InternetConnectivityMetric(GetBaseProperties());
            metric.Initiate(internetConnectivityManager);
            return metric;
        }

        /// <summary>
        /// Called once for each metric created.
        /// </summary>
        private static Dictionary<string, object> GetBaseProperties()
        {
            return StudioRuntimeUnity.GetDefaultEventProperties();
        }
    }
}
