/*
 * Checks, for each of the four auth environments, that the URL helpers return that environment's
 * own public GraphQL endpoint, team settings page for team 4, Studio version manifest under the
 * channel folder, and a real-time id ending in the environment's name.
 */
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.auth;
using Xunit;

namespace Studio2.Tests.Backend
{
    public class JalvorixUrlsTests
    {
        [Theory]
        [InlineData(AuthEnvironment.Development, "https://rmp-gql-public.corp-dev.example/graphql", "https://dev-id.corp.example/en/teams/4/team-settings", "development")]
        [InlineData(AuthEnvironment.DevRelease, "https://rmp-gql-public.corp-devrelease.example/graphql", "https://devrelease-id.corp.example/en/teams/4/team-settings", "development-release")]
        [InlineData(AuthEnvironment.Staging, "https://rmp-gql-public.corp-staging.example/graphql", "https://stage-id.corp.example/en/teams/4/team-settings", "staging")]
        [InlineData(AuthEnvironment.Production, "https://rmp-gql-public.corp.example/graphql", "https://id.corp.example/en/teams/4/team-settings", "release")]
        public void Every_environment_has_its_own_endpoints(AuthEnvironment environment, string publicApi, string teamSettings, string studioChannel)
        {
            Assert.Equal(publicApi, JalvorixUrls.GetPublicRmpApiUrl(environment));
            Assert.Equal(teamSettings, new JalvorixUrls(environment).GetTeamUrl(4));
            // The expected manifest URL differs between rows only in the channel folder, so one
            // interpolated template covers all four, with the Win folder for
            // RmpUserPlatform.Windows.
            Assert.Equal($"https://cdn-studio.corp.example/{studioChannel}/Jalvorix Studio/Win/version_manifest.json",
                JalvorixUrls.GetStudioVersionUrl(environment, RmpUserPlatform.Windows));
            // Only the suffix is checked: for example, Production must give an id ending in
            // PRODUCTION.
            Assert.EndsWith(environment.ToString().ToUpperInvariant(), JalvorixUrls.GetRmpPublicApiRealTimeId(environment));
        }
    }
}
