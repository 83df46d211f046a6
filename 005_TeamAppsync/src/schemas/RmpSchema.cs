/*
 * Holds GraphQL documents for team licenses and details, device access, request tokens, incidents,
 * maintenance windows and event tracking. Unlike the motion library schema, the field constants
 * here include their own outer braces, so each document inserts one right after the field call and
 * adds only the brace that closes the operation. Queries and mutations use declared variables,
 * while subscriptions are built per call and embed user, device or request ids as quoted literals.
 * USER_DEVICES_FIELDS is shared by ListUserDevices, both device-access mutations and
 * OnChangedDeviceAccess, so changing it alters all of their responses.
 */
using GarmeDor.models.ValueObjects;
using System;

namespace GarmeDor.schemas {
    internal class RmpSchema {
        /// <summary>
        /// One record per user and team: device_limit beside the devices list, each device carrying
        /// its id, name and time_invoked.
        /// </summary>
        private const string USER_DEVICES_FIELDS =
            @"{
                        user_id
                        team_id
                        device_limit
                        devices {
                            device_id
                            device_name
                            time_invoked
                        }
                    }";

        /// <summary>
        /// The tabs in the indentation are ignored like any other GraphQL whitespace.
        /// </summary>
        private const string REVOKE_DEVICE_REQUEST_FIELDS =
            @"{
                        user_id
	                    team_id
	                    device_id
	                    time
                    }";

        private const string TEAM_FIELDS =
            @"{
                        type
                        name
                        team_id
                        rmp_billing_admins
                        rmp_owners
                        rmp_members
                        rmp_creators
                        rmp_viewers
                        deleted
                        description
                        created_at
                        created_by
                    }";

        /// <summary>
        /// Nests the license and its entitlements under the team fields; ListMyTeamsWithLicenses
        /// writes this same selection out inline, so the two must be edited together.
        /// </summary>
        private const string TEAM_WITH_LICENSE_AND_ENTITLEMENT_FIELDS =
            @"{
                        type
                        name
                        team_id
                        rmp_billing_admins
                        rmp_owners
                        rmp_members
                        rmp_creators
                        rmp_viewers
                        deleted
                        description
                        created_at
                        created_by
                        license {
                            team_id
                            role
                            plan
                            entitlements {
                               plan
                               access_command_api_advanced_commands
                               access_export_advanced_file_formats
                               access_export_advanced_options
                               access_export_skeleton_preset_overrides
                               access_face_capture
                               access_import_character
                               access_livestreaming
                               access_recording_trigger_messages
                               access_retargeting
                               actor_presets_limit
                               creator_seats_limit
                               offline_days
                               skip_asset_sync
                            }
                        }
                    }";

        /// <summary>
        /// Selects only a team's member list, with each user's role and names.
        /// </summary>
        private const string TEAM_USER_FIELDS =
            @"{
                        users {
                          user_id
                          email
                          role
                          given_name
                          family_name
                        }
                    }";

        /// <summary>
        /// Shared by CreateRequestToken and OnTokenChange, so the subscription delivers the same
        /// token record the mutation returns.
        /// </summary>
        private const string REQUEST_TOKEN_FIELDS =
            @"{
            request_id
            access_token
            refresh_token
            id_token
            client_id
            created_at
            last_modified
            username
            email
            given_name
            family_name
        }";

        /// <summary>
        /// Incident and maintenance records share id, title, message and time-window fields;
        /// incidents add severity and state, while maintenances add notify_at.
        /// </summary>
        private const string INCIDENT_FIELDS =
            @"{
            created_at
            id
            last_modified
            message
            severity
            state
            time_end
            time_start
            title
        }";

        private const string MAINTENANCE_FIELDS =
            @"{
            created_at
            id
            last_modified
            message
            notify_at
            time_end
            time_start
            title
        }";

        /// <summary>
        /// Result record for StartS2TrialSubscriptions: a result value plus error_message.
        /// </summary>
        private const string FC_TRIAL_SUBSCRIPTION_FIELDS =
            @"{
            result
            error_message
        }";

        public static class Queries {
            /// <summary>
            /// A plain verbatim string, not interpolated, so the final }} is literally two braces,
            /// closing the selection set and then the operation.
            /// </summary>
            public static readonly string GetTeamLicense =
                @"query($team_id: ID!) {
                        getTeamLicense(team_id: $team_id) {
                            team_id
                            role
                            plan
                            fc_seat
                            livestream_available
                            creator_limit
                            offline_duration_days
                            character_import_available  
                        }}";

            /// <summary>
            /// A named operation with no variables; the team and license selection is written
            /// inline rather than taken from a constant.
            /// </summary>
            public static readonly string ListMyTeamsWithLicenses =
                @"query ListMyTeamsWithLicenses {
                    listMyTeamsWithLicenses {
                        type
                        name
                        team_id
                        rmp_billing_admins
                        rmp_owners
                        rmp_members
                        rmp_creators
                        rmp_viewers
                        deleted
                        description
                        created_at
                        created_by
                        license {
                            team_id
                            role
                            plan
                            entitlements {
                               plan
                               access_command_api_advanced_commands
                               access_export_advanced_file_formats
                               access_export_advanced_options
                               access_export_skeleton_preset_overrides
                               access_face_capture
                               access_import_character
                               access_livestreaming
                               access_recording_trigger_messages
                               access_retargeting
                               actor_presets_limit
                               creator_seats_limit
                               offline_days
                               skip_asset_sync
                            }
                        }
                    }}";

            /// <summary>
            /// With interpolation, {{ after the variables becomes one brace, {TEAM_USER_FIELDS}
            /// inserts the braced users selection, and }} closes the operation, giving query(...) {
            /// getTeamDetails(team_id: $team_id) { users {...} } }.
            /// </summary>
            public static readonly string GetTeamDetails =
            $@"query($team_id: ID!) {{
                    getTeamDetails(team_id: $team_id) {TEAM_USER_FIELDS}}}";

            /// <summary>
            /// $team_id is declared as ID without !, so here it is optional, unlike in the other
            /// team queries.
            /// </summary>
            public static readonly string ListUserDevices =
            $@"query ListUserDevices($team_id: ID) {{
                    listUserDevices(team_id: $team_id){USER_DEVICES_FIELDS}}}";

            public static readonly string GetUsedTrials =
                    "query {getUsedTrials}";

            /// <summary>
            /// Joins a regular string to a verbatim one; the lone } closes the operation, since
            /// getUsedTeamTrials has no selection set.
            /// </summary>
            public static readonly string GetUsedTeamTrials =
                    "query($team_id: ID!) {" +
                        @"
                      getUsedTeamTrials(team_id: $team_id)}";

            /// <summary>
            /// A named operation with no arguments; INCIDENT_FIELDS supplies the braced selection,
            /// and the trailing }} becomes the one brace that closes the operation.
            /// </summary>
            public static readonly string ListIncidents =
                $@"query ListIncidents {{
                    listIncidents {INCIDENT_FIELDS}}}";

            public static readonly string ListMaintenances =
                $@"query ListMaintenances {{
                    listMaintenances {MAINTENANCE_FIELDS}}}";

        }

        public static class Mutations {
            /// <summary>
            /// Variables and arguments are separated only by newlines, which works because GraphQL
            /// treats commas as optional. The result is the updated user-devices record.
            /// </summary>
            public static readonly string InvokeDeviceAccess =
            $@"mutation InvokeDeviceAccess(
                    $team_id: ID!
                    $device_id: ID!
                    $device_name: String!) {{
                    invokeDeviceAccess(
                        team_id: $team_id
                        device_id: $device_id
                        device_name: $device_name
                        ) {USER_DEVICES_FIELDS}}}";

            public static readonly string RevokeDeviceAccess =
            $@"mutation RevokeDeviceAccess(
                    $team_id: ID!
                    $device_id: ID!) {{
                    revokeDeviceAccess(
                        team_id: $team_id
                        device_id: $device_id
                        ) {USER_DEVICES_FIELDS}}}";

            /// <summary>
            /// Same arguments as RevokeDeviceAccess, but it returns the request record (user, team,
            /// device and time) instead of the device list.
            /// </summary>
            public static readonly string RevokeDeviceRequest =
            $@"mutation RevokeDeviceRequest(
                    $team_id: ID!
                    $device_id: ID!) {{
                    revokeDeviceRequest(
                        team_id: $team_id
                        device_id: $device_id
                        ) {REVOKE_DEVICE_REQUEST_FIELDS}}}";

            /// <summary>
            /// Both tracking mutations send all their data through one input object and select
            /// nothing back.
            /// </summary>
            public static readonly string TrackEvents =
                    "mutation($input: EventInput!){" +
                        @"
                        trackEvents(input: $input)}";

            public static string TrackInMixpanel =
                    "mutation($input: MixpanelInput!){" +
                        @"
                        trackInMixpanel(input: $input)}";

            public static readonly string CreateRequestToken =
            $@"mutation CreateRequestToken($client_id: ID!){{
                                                        createRequestToken(client_id: $client_id){REQUEST_TOKEN_FIELDS}}}";

            public static readonly string StartS2TrialSubscriptions =
            $@"mutation StartS2TrialSubscriptions($team_id: ID!){{
                                                                startS2TrialSubscriptions(team_id: $team_id){FC_TRIAL_SUBSCRIPTION_FIELDS}}}";
        }

        public static class Subscriptions {
            /// <summary>
            /// The first part is plain verbatim, where "" yields one quote. The second part is
            /// interpolated verbatim, so "") gives the closing quote and parenthesis,
            /// {USER_DEVICES_FIELDS} inserts the braced selection, and }} yields the single brace
            /// that closes the subscription. The user id's string form sits between the quotes.
            /// </summary>
            public static string OnChangedDeviceAccess(UserId userId) {
                return @"subscription { onChangedDeviceAccess(user_id: """ + userId + $@""") {USER_DEVICES_FIELDS} }} ";
            }
            /// <summary>
            /// The two arguments are separated only by a space, which GraphQL accepts; deviceId is
            /// inserted exactly as given.
            /// </summary>
            public static string OnRevokeDeviceRequest(UserId userId, string deviceId) {
                return @"subscription { onRevokeDeviceRequest(user_id: """ + userId + @""" device_id: """ + deviceId + $@""") {REVOKE_DEVICE_REQUEST_FIELDS} }} ";
            }

            /// <summary>
            /// Filters by request_id, a field that REQUEST_TOKEN_FIELDS also returns.
            /// </summary>
            public static string OnTokenChange(string requestId) {
                return @"subscription { onTokenChange(request_id: """ + requestId + $@""") {REQUEST_TOKEN_FIELDS} }} ";
            }

            /// <summary>
            /// Takes no arguments; {{ and }} become the single braces of the subscription, so every
            /// call returns the same text.
            /// </summary>
            public static string OnIncidentEvents() {
                return $@"subscription {{ onIncidentEvents {INCIDENT_FIELDS} }} ";
            }

            public static string OnMaintenanceEvents() {
                return $@"subscription {{ onMaintenanceEvents {MAINTENANCE_FIELDS} }} ";
            }

        }
    }
}
