/*
 * Holds GraphQL request documents for the motion library, organizations, team carts, orders, item
 * entitlements and team balances as strings, built once from shared field-selection constants.
 * Queries and mutations declare typed variables such as $team_id and $cart_id, so callers send
 * argument values separately from the document text. Subscriptions are built per call instead,
 * with the team id written into the document itself. The cart query and every cart mutation reuse
 * cartFields, so a field added there changes the shape of all their responses at once.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.schemas {
    internal class MotionLibrarySchema {
        /// <summary>
        /// Bare field list with no enclosing braces; each document wraps it in its own selection
        /// set, so it serves both the list query and the single-organization query.
        /// </summary>
        private const string organizationFields = @"
                        id
                        name
                        website
                        email
                        locations
                        imdb
                        verified
                        services
                        short_description
                        preferred_partner
                        short_name";

        /// <summary>
        /// Only the nested objects, organization and price_category, carry their own braces; every
        /// other line is a plain field.
        /// </summary>
        private const string motionAssetFields = @"
                        id
                        basic_motions
                        categories
                        sub_categories
                        emotions
                        terrains
                        title
                        original_title
                        description
                        organization{
                            id
                            name
                        }
                        duration_seconds
                        frame_count
                        fps
                        is_looping
                        loop_frame_start
                        loop_frame_end
                        start_frame
                        end_frame
                        price_category{
                            id
                            price_usd
                        }
                        updated_at
                        actor_gender";

        /// <summary>
        /// The item_lines block repeats the motionAssetFields list by hand rather than
        /// interpolating it, so a field added to one must be added to the other to keep cart items
        /// and fetched assets the same shape.
        /// </summary>
        private const string cartFields = @"
                        user_id
                        cart_id
                        order_id
                        created_at
                        item_lines {
                            id
                            basic_motions
                            categories
                            sub_categories
                            emotions
                            terrains
                            title
                            original_title
                            description
                            organization{
                                id
                                name
                            }
                            duration_seconds
                            frame_count
                            fps
                            is_looping
                            loop_frame_start
                            loop_frame_end
                            start_frame
                            end_frame
                            price_category{
                                id
                                price_usd
                            }
                            updated_at
                            actor_gender
                        }
                        updated_at
                        active";

        /// <summary>
        /// Orders select only the ids of their item lines, not the full asset fields that carts
        /// return.
        /// </summary>
        private const string orderFields = @"
                        user_id
                        team_id
                        order_id
                        invoice_no
                        created_at
                        updated_at
                        status
                        item_lines {
                          id
                        }";

        private const string itemEntitlementFields = @"
                        user_id
                        team_id
                        item_id
                        order_id
                        created_at
                        updated_at
                        status";

        /// <summary>
        /// Unlike the other lists, this one nests the top-up record under top_up and adds
        /// client_secret and new_balance_usd beside it; OnTeamBalanceTopUp is its only user here.
        /// </summary>
        private const string teamBalancetopUpFields = @"
            top_up {
                team_id
                payment_intent
                amount_usd
                status
                created_at
            }
            client_secret
            new_balance_usd
        ";

        public static class Queries {


            /// <summary>
            /// The plain prefix opens the operation brace; in the interpolated verbatim part, {{
            /// yields one brace, {organizationFields} inserts the list, and }}}} yields two braces
            /// that close the selection set and then the operation.
            /// </summary>
            public static readonly string ListOrganizations = "query{" +
                $@"
                listOrganizations{{{organizationFields}}}}}";


            /// <summary>
            /// $ids is a required list, so callers pass all the wanted asset ids in one request.
            /// </summary>
            public static readonly string GetMotionAssets = "query($ids: [ID]!){" +
                $@"
                getMotionAssets(ids: $ids){{{motionAssetFields}}}}}";


            /// <summary>
            /// No selection set follows the field, so the trailing }} only closes the operation
            /// brace opened in the prefix; GetTeamAccountBalance and DownloadTeamMotionAsset are
            /// built the same way.
            /// </summary>
            public static readonly string DownloadFreeMotionAsset = "query($id: ID!){" +
                $@"
              downloadFreeMotionAsset(id: $id)}}";


            public static readonly string ListTeamItemEntitlements = "query($team_id: ID!){" +
                $@"
              listTeamItemEntitlements(team_id: $team_id){{{itemEntitlementFields}}}}}";


            public static readonly string GetTeamAccountBalance = "query($team_id: ID!){" +
                $@"
              getTeamAccountBalance(team_id: $team_id)}}";

            public static readonly string GetUserTeamCart = "query($team_id: ID!){" +
                $@"
              getUserTeamCart(team_id: $team_id){{{cartFields}}}}}";


            public static readonly string GetOrganization = "query($id: ID!){" +
               $@"
              getOrganization(id: $id){{{organizationFields}}}}}";


            public static readonly string DownloadTeamMotionAsset = "query($team_id: ID!, $id: ID!){" +
                $@"
              downloadTeamMotionAsset(team_id: $team_id, id: $id)}}";
        }

        public static class Mutations {

            /// <summary>
            /// DeleteCart and EmptyCart take the same single variable and both return the full cart
            /// selection.
            /// </summary>
            public static readonly string DeleteCart = "mutation($cart_id: ID!){" +
                $@"
                deleteCart(cart_id: $cart_id){{{cartFields}}}}}";
            public static readonly string EmptyCart = "mutation($cart_id: ID!){" +
                $@"
                emptyCart(cart_id: $cart_id){{{cartFields}}}}}";

            /// <summary>
            /// Adding an item needs the team id as well as the cart and product ids, while
            /// RemoveCartItem needs only the cart and product.
            /// </summary>
            public static readonly string AddTeamCartItem = "mutation($cart_id: ID!, $product_id: ID!, $team_id: ID!){" +
                $@"
                addTeamCartItem(cart_id: $cart_id, product_id: $product_id, team_id: $team_id){{{cartFields}}}}}";

            public static readonly string RemoveCartItem = "mutation($cart_id: ID!, $product_id: ID!){" +
                $@"
                removeCartItem(cart_id: $cart_id, product_id: $product_id){{{cartFields}}}}}";

            /// <summary>
            /// Checkout passes one structured $input object rather than separate arguments and
            /// returns order fields instead of cart fields.
            /// </summary>
            public static readonly string CheckoutV2 = "mutation($input: CheckoutInput!){" +
                $@"
                checkoutV2(input: $input){{{orderFields}}}}}";

            public static readonly string CreateTeamCart = "mutation($team_id: ID!){" +
            $@"
                createTeamCart(team_id: $team_id){{{cartFields}}}}}";
        }

        public static class Subscriptions {
            /// <summary>
            /// These are plain strings, not interpolated, so each brace is written once: the
            /// trailing }} closes the selection set and then the subscription. The team id's string
            /// form is placed between escaped quotes as a string literal, so an id abc gives
            /// onCheckoutTeamCart(team_id: "abc").
            /// </summary>
            public static string OnCheckoutTeamCart(TeamId teamId) {
                return "subscription { onCheckoutTeamCart(team_id: \"" + teamId + "\"){ " +
                    orderFields + " }} ";
            }

            /// <summary>
            /// Same layout as OnCheckoutTeamCart; the schema field it targets is named
            /// onTopUpTeamAccount.
            /// </summary>
            public static string OnTeamBalanceTopUp(TeamId teamId) {
                return "subscription { onTopUpTeamAccount(team_id: \"" + teamId + "\"){ " +
                    teamBalancetopUpFields + " }} ";
            }
        }
    }
}
