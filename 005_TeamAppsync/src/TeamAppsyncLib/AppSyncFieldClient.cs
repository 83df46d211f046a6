using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using GraphQL;
using Serilog;

namespace GarmeDor
{
    /// <summary>An AppSync client whose operations each answer one root field, returned as that field's value.</summary>
    public abstract class AppSyncFieldClient : AppSyncClient
    {
        protected AppSyncFieldClient(ILogger logger, string endPoint, ResiliencePolicy policy)
            : base(logger, endPoint, null, policy)
        {
        }

        /// <summary>Whether the API's server answers at all; an error answer counts, the server was reached.</summary>
        public async Task<bool> IsReachable()
        {
            try
            {
                await graphQLclient.SendQueryAsync<object>(new GraphQLRequest { Query = "query { __typename }" }, TimeSpan.FromSeconds(5));
                return true;
            }
            catch (HttpRequestException e)
            {
                return e.StatusCode != null;
            }
            catch (TaskCanceledException)
            {
                return false;
            }
        }

        protected async Task<T> QueryField<T>(string query, string field, object variables)
        {
            var response = await Query<Dictionary<string, T>>(query, variables, throwOnError: true);
            return response.Data[field];
        }

        protected async Task<T> MutateField<T>(string mutation, string field, object variables)
        {
            var response = await Mutation<Dictionary<string, T>>(mutation, variables, throwOnError: true);
            return response.Data[field];
        }
    }
}
