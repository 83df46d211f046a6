/*
 * Wraps the motion-library GraphQL operations of MotionLibrarySchema. Each method sends one query,
 * mutation or subscription through the AppSyncFieldClient base, naming the response field and
 * packing its arguments into an anonymous object. MotionLibraryManager calls it for organizations,
 * entitlements, the cart, the balance, checkout and top-ups.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using GarmeDor.schemas;
using Serilog;

namespace GarmeDor
{
    /// <summary>The motion-library API: publishers, assets, the team's cart, balance, purchases and entitlements.</summary>
    public class MotionLibraryApi : AppSyncFieldClient
    {
        /// <summary>
        /// Tags the logger with this type as context.
        /// </summary>
        public MotionLibraryApi(ILogger logger, string endPoint, ResiliencePolicy policy = null)
            : base(logger.ForContext<MotionLibraryApi>(), endPoint, policy)
        {
        }

        public Task<List<RmpOrganization>> ListOrganizations()
        {
            return QueryField<List<RmpOrganization>>(MotionLibrarySchema.Queries.ListOrganizations, "listOrganizations", null);
        }

        public Task<List<RmpMotionAsset>> GetMotionAssets(string[] ids)
        {
            // The asset ids go as a single array argument named ids.
            return QueryField<List<RmpMotionAsset>>(MotionLibrarySchema.Queries.GetMotionAssets, "getMotionAssets", new { ids });
        }

        public Task<List<RmpItemEntitlement>> ListTeamItemEntitlements(TeamId teamId)
        {
            return QueryField<List<RmpItemEntitlement>>(MotionLibrarySchema.Queries.ListTeamItemEntitlements, "listTeamItemEntitlements", new { team_id = teamId });
        }

        public Task<float> GetTeamAccountBalance(TeamId teamId)
        {
            return QueryField<float>(MotionLibrarySchema.Queries.GetTeamAccountBalance, "getTeamAccountBalance", new { team_id = teamId });
        }

        /// <summary>
        /// MotionLibraryManager treats a null cart here as none yet and then calls CreateTeamCart.
        /// </summary>
        public Task<RmpCart> GetUserTeamCart(TeamId teamId)
        {
            return QueryField<RmpCart>(MotionLibrarySchema.Queries.GetUserTeamCart, "getUserTeamCart", new { team_id = teamId });
        }

        public Task<RmpCart> CreateTeamCart(TeamId teamId)
        {
            return MutateField<RmpCart>(MotionLibrarySchema.Mutations.CreateTeamCart, "createTeamCart", new { team_id = teamId });
        }

        /// <summary>
        /// productId is the asset id the manager passes; the answer is the whole updated cart.
        /// </summary>
        public Task<RmpCart> AddTeamCartItem(string cartId, string productId, TeamId teamId)
        {
            return MutateField<RmpCart>(MotionLibrarySchema.Mutations.AddTeamCartItem, "addTeamCartItem", new { cart_id = cartId, product_id = productId, team_id = teamId });
        }

        public Task<RmpCart> RemoveCartItem(string cartId, string productId)
        {
            return MutateField<RmpCart>(MotionLibrarySchema.Mutations.RemoveCartItem, "removeCartItem", new { cart_id = cartId, product_id = productId });
        }

        public Task<RmpCart> EmptyCart(string cartId)
        {
            return MutateField<RmpCart>(MotionLibrarySchema.Mutations.EmptyCart, "emptyCart", new { cart_id = cartId });
        }

        public Task<RmpOrder> Checkout(string cartId, TeamId teamId)
        {
            // Unlike the other calls, cart and team are nested under a single input argument of
            // the checkoutV2 mutation.
            return MutateField<RmpOrder>(MotionLibrarySchema.Mutations.CheckoutV2, "checkoutV2", new { input = new { cart_id = cartId, team_id = teamId } });
        }

        public Task<bool> SubscribeToTeamBalanceTopUp(TeamId teamId, Action handler)
        {
            // The message payload is ignored; the handler is only told that a top-up happened.
            return Subscribe<object>(MotionLibrarySchema.Subscriptions.OnTeamBalanceTopUp(teamId), _ => handler());
        }

        public void UnsubscribeToTeamBalanceTopUp(TeamId teamId)
        {
            // Builds the subscription from the team id the same way SubscribeToTeamBalanceTopUp
            // does, so both name the same subscription.
            Unsubscribe(MotionLibrarySchema.Subscriptions.OnTeamBalanceTopUp(teamId));
        }
    }
}
