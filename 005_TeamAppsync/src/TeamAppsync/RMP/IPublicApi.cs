/*
 * Groups the calls of the public API. Incident and maintenance lists take a throwOnError flag that
 * defaults to false. The token-change subscription is keyed by a request id and is removed by that
 * same id, and each subscribe call takes a handler for the pushed item and returns a task of bool.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeDor.models;
using GarmeDor.models.inputs;

namespace GarmeDor
{
    /// <summary>
    /// The backend's public API: service status, sign-in requests and usage tracking, usable without a signed-in user.
    /// </summary>
    public interface IPublicApi
    {
        Task<List<RmpIncident>> ListIncidents(bool throwOnError = false);
        Task<List<RmpMaintenance>> ListMaintenances(bool throwOnError = false);
        Task<RmpRequestTokenInfo> CreateRequestToken(string clientId);
        Task<bool> TrackEvents(RmpBatchEventInput input);
        Task<bool> TrackInMixpanelIL2CPP(RmpMixpanelInput input);
        Task<bool> SubscribeToTokenChange(string requestId, Action<RmpRequestTokenInfo> handler);
        void UnsubscribeToTokenChange(string requestId);
        Task<bool> SubscribeToIncidentEvents(Action<RmpIncident> handler);
        void UnsubscribeToIncidentEvents();
        Task<bool> SubscribeToMaintenanceEvents(Action<RmpMaintenance> handler);
    }
}
