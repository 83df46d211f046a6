/*
 * Client for the public RMP GraphQL API that authenticates each request with a per-environment API
 * key. The constructor resolves the endpoint URL and real-time id through JalvorixUrls and then
 * sets the key header. After that, the query, mutation and subscription helpers inherited from
 * AppSyncClient send every request with that key. Status lists are cached for an hour, and request
 * tokens and event tracking go through mutations. Token, incident and maintenance changes arrive
 * by subscription, and each handler receives the unwrapped payload rather than the response
 * envelope.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GraphQL;
using Newtonsoft.Json.Linq;
using GarmeDor.models;
using GarmeDor.models.auth;
using GarmeDor.models.inputs;
using GarmeDor.models.responses;
using GarmeDor.schemas;
using GarmeDor.util;
using Jalvorix.Configuration;
using Serilog;

namespace GarmeDor
{
    public class RmpPublicApi : AppSyncClient, IPublicApi
    {
        public RmpPublicApi(ILogger logger, AuthEnvironment env = AuthEnvironment.Production, ResiliencePolicy policy = null) :
            base(logger.ForContext<RmpPublicApi>(), JalvorixUrls.GetPublicRmpApiUrl(env), JalvorixUrls.GetRmpPublicApiRealTimeId(env), policy)
        {
            // Runs after the base constructor, so the endpoint is set before the key header; an
            // environment without a key throws NotSupportedException here.
            SetApiKeyHeader(GetApiKey(env));
        }

        /// <summary>
        /// Overload that fills in the shared resilience policy from ResiliencePolicyProvider.
        /// </summary>
        public RmpPublicApi(ILogger logger, AuthEnvironment env = AuthEnvironment.Production) :
            this(logger, env , ResiliencePolicyProvider.GetSharedAppSyncPolicy())
        {}

        public async Task<List<RmpIncident>> ListIncidents(bool throwOnError = false)
        {
            // No variables are sent and the result is cached for one hour; the null-conditional
            // chain returns null when the response or its data is missing.
            var data = await Query<ListIncidentsResponse>(
                  RmpSchema.Queries.ListIncidents, null, throwOnError: throwOnError,
                  cacheTtl: TimeSpan.FromHours(1));

            return data?.Data?.ListIncidents;
        }
        
        public async Task<List<RmpMaintenance>> ListMaintenances(bool throwOnError = false)
        {
            var data = await Query<ListMaintenancesResponse>(
                  RmpSchema.Queries.ListMaintenances, null, throwOnError: throwOnError,
                  cacheTtl: TimeSpan.FromHours(1));

            return data?.Data?.ListMaintenances;
        }
        
        public async Task<RmpRequestTokenInfo> CreateRequestToken(string clientId)
        {
            // The anonymous object becomes the client_id variable of the mutation; throwOnError is
            // left at the base default.
            var q = new { client_id = clientId };
    
            var data = await Mutation<CreateRequestTokenResponse>(
                RmpSchema.Mutations.CreateRequestToken, q);

            return data?.Data?.CreateRequestToken;
        }

        public async Task<bool> TrackEvents(RmpBatchEventInput input)
        {
            var q = new { input = input };
            
            // Throws on error here, unlike the other calls; a null response yields false.
            var data = await Mutation<TrackEventsResponse>(
                    RmpSchema.Mutations.TrackEvents, q, throwOnError:true);

            return data?.Data.TrackEvents ?? false;
        }

        public async Task<bool> TrackInMixpanelIL2CPP(RmpMixpanelInput input)
        {
            // Fallback chain for the tracking id: the caller's value, then the device MAC address,
            // then a new GUID; the chosen id is written back into the caller's input object.
            if (string.IsNullOrWhiteSpace(input.distinct_id))
            {
                input.distinct_id = MacAddress.GetMostReliableMAC();
            }

            // Set the distinct_id to a guid if all else fails
            if (string.IsNullOrEmpty(input.distinct_id))
            {
                input.distinct_id = Guid.NewGuid().ToString();
            }
            
            // Variables are built as an explicit JObject, copying each field by name under
            // "input", rather than serializing the input object itself.
            var q = new JObject
            {
                ["input"] = new JObject()
            };
            
            q["input"]["distinct_id"] = input.distinct_id;
            q["input"]["client_id"] = input.client_id;
            q["input"]["event_name"] = input.event_name;
            q["input"]["event_properties"] = input.event_properties;
            q["input"]["is_lpm"] = input.is_lpm;

            var data = await Mutation<TrackInMixpanelResponse>(
                    RmpSchema.Mutations.TrackInMixpanel, q);

            return data?.Data.TrackInMixpanel ?? false;
        }

        public Task<bool> SubscribeToTokenChange(string requestId, Action<RmpRequestTokenInfo> handler)
        {
            // UnsubscribeToTokenChange rebuilds the same subscription from requestId, so the same
            // id must be passed to stop it.
            return Subscribe<OnTokenChangeResponse>(
                  RmpSchema.Subscriptions.OnTokenChange(requestId), response => handler(response.Data.OnTokenChange));
        }

        public void UnsubscribeToTokenChange(string requestId)
        {
            Unsubscribe(RmpSchema.Subscriptions.OnTokenChange(requestId));
        }
        
        public Task<bool> SubscribeToIncidentEvents(Action<RmpIncident> handler)
        {
            return Subscribe<OnIncidentEventsResponse>(
                  RmpSchema.Subscriptions.OnIncidentEvents(), response => handler(response.Data.OnIncidentEvents));
        }

        public void UnsubscribeToIncidentEvents()
        {
            // Rebuilds the parameterless incident subscription so that the matching one is
            // cancelled.
            Unsubscribe(RmpSchema.Subscriptions.OnIncidentEvents());
        }
        
        public Task<bool> SubscribeToMaintenanceEvents(Action<RmpMaintenance> handler)
        {
            return Subscribe<OnMaintenanceEventsResponse>(
                  RmpSchema.Subscriptions.OnMaintenanceEvents(), response => handler(response.Data.OnMaintenanceEvents));
        }

        private string GetApiKey(AuthEnvironment env)
        {
            // Each environment pairs its own string with its own offset for Authentication.Trans,
            // so the two must always change together.
            return env switch {
                AuthEnvironment.Development =>  Authentication.Trans("ƉƆŗŒƔŘƓƓƏƘƏśŜƗƍƛƇƋƍƒƛƋśƟƐƗƘƛƝƖ", -293),
                AuthEnvironment.DevRelease =>   Authentication.Trans("ήΫͼͷ\u0380τ\u0380;ηͿάβήμέζθΫςλοηοͼηθέ\u0380ρο", -842),
                AuthEnvironment.Staging =>      Authentication.Trans("ɫɨȹȴȼɴɾɷɩɰɫɭɯɭɩɽɻɮȼɯȻȽȾɬɳɳɳʁɲɸ", -519),
                AuthEnvironment.Production =>   Authentication.Trans("ɇɄȕȐɓɄȚɗɏɐɓɑəɅɆɓɇɋɈȚɏȗșɔȖɈɒɇəɘ", -483),
                _ => throw new NotSupportedException()
            };
        }
    }
}
