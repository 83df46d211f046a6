/*
 * Builds the web, GraphQL API, CDN and studio-manifest URLs, plus real-time API ids, for a given
 * AuthEnvironment. Lookup tables map each environment or user platform to a host prefix, domain or
 * path segment. Small private helpers index those tables, and the public methods splice the
 * results into fixed URL templates. Instance methods use the environment captured by the
 * constructor, while static methods take it on each call. An environment or platform missing from
 * a table throws KeyNotFoundException from the dictionary indexer, and the real-time id switches
 * throw NotImplementedException for values outside their four cases.
 */
using System;
using System.Collections.Generic;
using GarmeDor.models;
using GarmeDor.models.auth;

namespace GarmeDor
{
    public class JalvorixUrls
    {
        readonly AuthEnvironment _authEnvironment;
        
        /// <summary>
        /// Host prefix that GetEnvironmentUrl places before ".corp.example"; Production uses the
        /// bare "id" host.
        /// </summary>
        static readonly Dictionary<AuthEnvironment, string> s_environmentToUrlDictionary = new Dictionary<AuthEnvironment, string>()
        {
            { AuthEnvironment.Development, "dev-id" },
            { AuthEnvironment.DevRelease, "devrelease-id" },
            { AuthEnvironment.Staging, "stage-id" },
            { AuthEnvironment.Production, "id" }
        };

        /// <summary>
        /// Domain suffix shared by the GraphQL API hosts and the team CDN host.
        /// </summary>
        static readonly Dictionary<AuthEnvironment, string> s_envToDomainDict = new Dictionary<AuthEnvironment, string>()
        {
            { AuthEnvironment.Development, "corp-dev.example" },
            { AuthEnvironment.DevRelease, "corp-devrelease.example" },
            { AuthEnvironment.Staging, "corp-staging.example" },
            { AuthEnvironment.Production, "corp.example" }
        };

        /// <summary>
        /// Domain suffix for the motion-library CDN hosts; DevRelease has the same entry as in the
        /// main domain table, while the other environments use separate asset domains.
        /// </summary>
        static readonly Dictionary<AuthEnvironment, string> s_moLibEnvToDomainDict = new Dictionary<AuthEnvironment, string>()
        {
            { AuthEnvironment.Development, "assets-a.example" },
            { AuthEnvironment.DevRelease, "corp-devrelease.example" },
            { AuthEnvironment.Staging, "assets-b.example" },
            { AuthEnvironment.Production, "assets.example" }
        };

        /// <summary>
        /// Only MacOS and Windows are mapped, so any other platform throws inside
        /// GetStudioVersionUrl.
        /// </summary>
        static readonly Dictionary<RmpUserPlatform, string> s_userPlatformDict = new Dictionary<RmpUserPlatform, string>()
        {
            { RmpUserPlatform.MacOS, "Mac" },
            { RmpUserPlatform.Windows, "Win" }
        };

        /// <summary>
        /// Channel folder used in the studio manifest path; Production maps to "release", not
        /// "production".
        /// </summary>
        static readonly Dictionary<AuthEnvironment, string> s_studioEnvDict = new Dictionary<AuthEnvironment, string>()
        {
            { AuthEnvironment.Development, "development" },
            { AuthEnvironment.DevRelease, "development-release" },
            { AuthEnvironment.Staging, "staging" },
            { AuthEnvironment.Production, "release" }
        };

        static string GetJalvorixDomain(AuthEnvironment authEnvironment) => s_envToDomainDict[authEnvironment];
        static string GetMotionLibraryDomain(AuthEnvironment authEnvironment) => s_moLibEnvToDomainDict[authEnvironment];
        static string GetStudioPlatform(RmpUserPlatform platform) => s_userPlatformDict[platform];
        static string GetStudioEnv(AuthEnvironment env) => s_studioEnvDict[env];
        /// <summary>
        /// Binds the stored environment to the static builder so every instance URL method starts
        /// from the same base.
        /// </summary>
        string GetEnvironmentUrl() => GetEnvironmentUrl(_authEnvironment);

        public JalvorixUrls(AuthEnvironment authEnvironment)
        {
            _authEnvironment = authEnvironment;
        }

        public static string GetEnvironmentUrl(AuthEnvironment authEnvironment)
        {
            return $"https://{s_environmentToUrlDictionary[authEnvironment]}.corp.example";
        }

        public string GetCreateTeamUrl()
        {
            return $"{GetEnvironmentUrl()}/en/teams/create";
        }

        public string GetJalvorixIdUrl()
        {
            // Returns the environment base URL alone, with no path or trailing slash.
            return $"{GetEnvironmentUrl()}";
        }

        public string GetJalvorixSettingsUrl()
        {
            return $"{GetEnvironmentUrl()}/en/account/settings";
        }

        public string GetTeamUrl(int teamIndex)
        {
            return $"{GetEnvironmentUrl()}/en/teams/{teamIndex}/team-settings";
        }

        public static string GetStudioVersionUrl(AuthEnvironment env, RmpUserPlatform platform)
        {
            return $"https://cdn-studio.corp.example/{GetStudioEnv(env)}/Jalvorix Studio/{GetStudioPlatform(platform)}/version_manifest.json";
        }

        #region Static methods

        public static string GetRmpApiUrl(AuthEnvironment env) => $"https://rmp-gql.{GetJalvorixDomain(env)}/graphql";
        
        public static string GetPublicRmpApiUrl(AuthEnvironment env) => $"https://rmp-gql-public.{GetJalvorixDomain(env)}/graphql";

        public static string GetMlApiUrl(AuthEnvironment env) => $"https://rmp-ml-gql.{GetJalvorixDomain(env)}/graphql";

        public static string GetTeamApiUrl(AuthEnvironment env) => $"https://rmp-team-gql.{GetJalvorixDomain(env)}/graphql";

        public static string GetTeamCdnUrl(AuthEnvironment env) => $"https://cdn-team.{GetJalvorixDomain(env)}";
        
        public static string GetMotionLibraryPublisherCdnUrl(AuthEnvironment env) => $"https://cdn-maya-org.{GetMotionLibraryDomain(env)}";
        
        public static string GetMotionLibraryThumbnailCdnUrl(AuthEnvironment env) => $"https://cdn-entities-thumb.{GetMotionLibraryDomain(env)}";
        
        public static string GetMotionLibraryPreviewCdnUrl(AuthEnvironment env) => $"https://cdn-entities-preview.{GetMotionLibraryDomain(env)}";


        /// <summary>
        /// Real-time ids come from a switch rather than a table, so an unmapped value throws
        /// NotImplementedException carrying the enum name instead of KeyNotFoundException.
        /// </summary>
        public static string GetRmpApiRealTimeId(AuthEnvironment env) => env switch {
            AuthEnvironment.Development =>  "YOUR_RMP_API_ID_DEVELOPMENT",
            AuthEnvironment.DevRelease =>   "YOUR_RMP_API_ID_DEVRELEASE",
            AuthEnvironment.Staging =>      "YOUR_RMP_API_ID_STAGING",
            AuthEnvironment.Production =>   "YOUR_RMP_API_ID_PRODUCTION",
            _ => 
                throw new NotImplementedException(env.ToString())
        };

        public static string GetRmpPublicApiRealTimeId(AuthEnvironment env) => env switch {
            AuthEnvironment.Development =>  "YOUR_RMP_PUBLIC_API_ID_DEVELOPMENT",
            AuthEnvironment.DevRelease =>   "YOUR_RMP_PUBLIC_API_ID_DEVRELEASE",
            AuthEnvironment.Staging =>      "YOUR_RMP_PUBLIC_API_ID_STAGING",
            AuthEnvironment.Production =>   "YOUR_RMP_PUBLIC_API_ID_PRODUCTION",
            _ => 
                throw new NotImplementedException(env.ToString())
        };
        
        public static string GetTeamApiRealTimeId(AuthEnvironment env) => env switch {
            AuthEnvironment.Development =>  "YOUR_TEAM_API_ID_DEVELOPMENT",
            AuthEnvironment.DevRelease =>   "YOUR_TEAM_API_ID_DEVRELEASE",
            AuthEnvironment.Staging =>      "YOUR_TEAM_API_ID_STAGING",
            AuthEnvironment.Production =>   "YOUR_TEAM_API_ID_PRODUCTION",
            _ => 
                throw new NotImplementedException(env.ToString())
        };

        public static string GetMoLibApiRealTimeId(AuthEnvironment env) => env switch {
            AuthEnvironment.Development =>  "YOUR_MOLIB_API_ID_DEVELOPMENT",
            AuthEnvironment.DevRelease =>   "YOUR_MOLIB_API_ID_DEVRELEASE",
            AuthEnvironment.Staging =>      "YOUR_MOLIB_API_ID_STAGING",
            AuthEnvironment.Production =>   "YOUR_MOLIB_API_ID_PRODUCTION",
            _ => 
                throw new NotImplementedException(env.ToString())
        };

        #endregion
    }
}
