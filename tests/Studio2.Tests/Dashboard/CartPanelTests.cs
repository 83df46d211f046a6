using System;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard.MotionLibrary;
using Assets.Studio2.Scripts.Views.LibraryView.CartView;
using GarmeDor.models.ValueObjects;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Tests.Team;
using Studio2.Tests.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Studio2.Tests.Dashboard.DashboardTests;

namespace Studio2.Tests.Dashboard
{
    [Collection(TeamBackendCollection.NAME)]
    public class CartPanelTests
    {
        // B6: the cart panel, in a scene loaded after the sign-in (told the user's role when it opens), lists the cart with its total against the team's balance (the
        // balance text in the error colour while it does not cover the total, the purchase button off); a top-up made on the
        // backend reaches the open cart through the team's subscription; the owner's role lets the button buy on the second click, a purchase the backend refuses (the balance spent meanwhile) is shown as an
        // error. In a team where the user is a member, the button stays off and its tooltip names the role. Clicks come in
        // frames, so the purchase resumes on the main thread and the bought state is always reached.
        /// <summary>A team switch as the header's team list makes it, in a frame, the frames going on until the team is loaded.</summary>
        private static void SwitchTeam(TeamId teamId)
        {
            // Stays null until the frame runs the request; the wait below reads it only after that
            // frame.
            Task switching = null;
            UnityHost.InFrame(() => switching = StudioRuntimeUnity.RequestTeamChange(teamId));
            RunFramesUntil(() => switching.IsCompleted);
        }

        [Fact]
        public async Task TheCartShowsTotalAgainstBalanceAndIsBoughtOnTheSecondClickOnlyByARoleAllowedToSpend()
        {
            using var backend = new TeamBackendFixture();
            backend.Library.AddOrganization("org-1", "Mocap House");
            backend.Library.AddMotionAsset("salsa", "Salsa", "org-1", "Standard", 10, new DateTime(2024, 1, 1), new[] { "Dance" });
            backend.Library.AddMotionAsset("tango", "Tango", "org-1", "Standard", 12, new DateTime(2024, 1, 2), new[] { "Dance" });
            // The tracking dummy is registered before the sign-in and before the panel is built.
            DependencySolver.Register(StudioInjectionKey.IMixPanelTrackingManager, new StudioMixPanelTrackingManagerDummy());
            await backend.SignIn();
            var theme = new ColorTheme();
            // The balance state is read from the text colour, so the error and success colours
            // must differ.
            theme.uiColors[UIColorTags.SignalErrorPrimary] = Color.red;
            theme.uiColors[UIColorTags.SignalSuccessPrimary] = Color.green;
            // Everything hangs under an inactive root that is activated last, so the components
            // wake with the fields set below already in place.
            var root = UnityHost.NewInactive("DashboardCanvas");
            UnityHost.SetField(root.AddComponent<StudioColorManager>(), "_config", new StudioColorManager.StudioColorManagerConfig { currentTheme = theme });
            var errorPopup = UnityHost.NewInactive("ErrorPopup", root.transform).AddComponent<ErrorPopupPanel>();
            errorPopup.gameObject.SetActive(true);
            // The entry prefab is outside the root, so the finally block destroys it separately.
            var entryPrefab = new GameObject("CartItemEntry");
            entryPrefab.AddComponent<CartItemEntry>();
            var cartObject = UnityHost.NewInactive("CartPanel", root.transform);
            var items = UnityHost.NewInactive("Items", cartObject.transform).AddComponent<CartItemsManager>();
            UnityHost.SetField(items, "prefabSource", entryPrefab);
            items.gameObject.SetActive(true);
            var cart = cartObject.AddComponent<CartViewFloatingPanel>();
            UnityHost.SetField(cart, "cartItemsManager", items);
            var balanceText = UnityHost.NewInactive("Balance", cartObject.transform);
            var balanceColour = balanceText.AddComponent<TextMeshProUGUI>();
            balanceText.AddComponent<UIPropertyBehaviourTextColor>().path = nameof(CartViewFloatingPanel.TeamBalanceColor);
            balanceText.SetActive(true);
            var purchase = UnityHost.NewInactive("Purchase", cartObject.transform).AddComponent<Button>();
            purchase.gameObject.AddComponent<UIPropertyBehaviourSelectableInteractable>().path = nameof(CartViewFloatingPanel.IsPurchaseButtonInteractable);
            purchase.onClick.AddListener(cart.PurchaseItems);
            purchase.gameObject.SetActive(true);
            cartObject.SetActive(true);
            root.SetActive(true);
            try
            {
                var library = StudioRuntimeUnity.motionLibraryManager;
                // The empty query lists both assets, so the cart total is 10 + 12 = $22.
                foreach (var asset in (await library.SearchMotionLibraryAsync("")).assets)
                {
                    await library.AddAssetToCartAsync(asset);
                }
                cart.OpenFloatingPanel();
                // With a $0 balance below the $22 total, the balance text turns red once the
                // entries are listed.
                RunFramesUntil(() => items.GetComponentsInChildren<CartItemEntry>().Length == 2 && balanceColour.color == Color.red);
                Assert.Equal(new[] { "Salsa $10", "Tango $12" }, items.GetComponentsInChildren<CartItemEntry>().Select(e => $"{e.Title} {e.Price}"));
                Assert.Equal("$22", cart.TotalPriceString);
                Assert.Equal("$0", cart.TeamBalanceString);
                Assert.False(purchase.interactable);

                var teamId = StudioRuntimeUnity.selectedTeamId.Value;
                // Tops up only after the cart's subscription exists, or the top-up event would
                // reach no one and the balance would never change.
                RunFramesUntil(() => backend.Server.SubscriberCount("onTopUpTeamAccount") == 1);
                backend.Library.TopUpTeamAccount(teamId, 30);
                // $30 covers the $22 total, so the text turns green and the button is on.
                RunFramesUntil(() => cart.TeamBalanceString == "$30" && balanceColour.color == Color.green && purchase.interactable);
                Assert.Null(cart.UseTeamBalanceTooltipText);
                // The backend balance drops to $5 without an event, so the cart still shows $30
                // and lets the purchase go to the backend, which refuses it (5 < 22).
                backend.Library.SetTeamBalance(teamId, 5);
                // The first click only asks for confirmation.
                UnityHost.InFrame(() => purchase.OnSubmit(null));
                Assert.Equal("Confirm purchase", cart.CartButtonText);
                UnityHost.InFrame(() => purchase.OnSubmit(null));
                RunFramesUntil(() => errorPopup.IsVisible);
                // The popup shows the code as its integer text.
                Assert.Equal(((int)ErrorCode.MOTION_LIBRARY_CHECKOUT_CART_FAILED).ToString(), errorPopup.ErrorCode);
                Assert.False(cart.PurchaseCompleted);

                // After this purchase, 30 - 22 = 8 is left.
                backend.Library.SetTeamBalance(teamId, 30);
                UnityHost.InFrame(() => purchase.OnSubmit(null));
                RunFramesUntil(() => cart.PurchaseCompleted && items.GetComponentsInChildren<CartItemEntry>().Length == 0 && cart.TeamBalanceString == "$8");
                Assert.Equal("2 assets successfully purchased", cart.ItemsPurchasedText);

                var team = backend.Teams.CreateTeam("Studio B");
                backend.Teams.AddTeamMember(team.id, TeamBackendFixture.LOCAL_USER_ID, "member");
                backend.Library.SetTeamBalance(team.id, 100);
                // In this team the user is only a member.
                SwitchTeam(new TeamId(team.id));
                await library.AddAssetToCartAsync((await library.SearchMotionLibraryAsync("salsa")).assets.Single());
                // Closing and reopening tells the panel the new team's role.
                cart.CloseFloatingPanel();
                cart.OpenFloatingPanel();
                RunFramesUntil(() => cart.TeamBalanceString == "$100" && items.GetComponentsInChildren<CartItemEntry>().Length == 1);
                Assert.False(purchase.interactable);
                Assert.Equal("Your team role '<b>member</b>' is not allowed to purchase", cart.UseTeamBalanceTooltipText);
                Assert.Equal("Your team role '<b>member</b>' is not allowed to top-up your team balance", cart.AddToTeamBalanceTooltipText);
                // For a member the click leaves the button text unchanged.
                UnityHost.InFrame(() => purchase.OnSubmit(null));
                Assert.Equal("Purchase", cart.CartButtonText);
            }
            finally
            {
                // Destroyed at once rather than at the end of a frame, so later tests find none of
                // these objects.
                UnityEngine.Object.DestroyImmediate(root);
                UnityEngine.Object.DestroyImmediate(entryPrefab);
            }
        }
    }
}
