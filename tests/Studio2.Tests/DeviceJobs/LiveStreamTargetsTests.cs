/*
 * Tests the live-streaming targets: their default connections in the prefs, the rows and cards
 * that show them, and the way edits are saved. Each test opens a PrefsFolder for its whole body
 * and loads the prefs after it. Where persistence matters, the test loads the prefs again and
 * reads the values back. Rows and cards are hosted from inactive objects whose serialized fields
 * are injected with UnityHost.SetField before activation. List changes take effect only after a
 * player-loop frame, which is why the tests belong to the UnityPlayerLoop collection.
 */
using System.Linq;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Assets.Studio2.Scripts.Views.LiveStreamingView.UI;
using Assets.Studio2.Scripts.Views.UI.LiveStreamingView;
using Studio.LiveStreamFrames.Structs;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.UI;
using Studio2.Tests.Preferences;
using Studio2.Tests.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.DeviceJobs
{
    [Collection("UnityPlayerLoop")]
    public class LiveStreamTargetsTests
    {
        [Fact]
        public void ConnectionEditedInItsEntryIsShownOnTheTargetCardAndKeptInThePrefsAcrossARestart()
        {
            using var folder = new PrefsFolder();
            StudioRuntimeUnity.LoadPlayerPrefs();
            // The runtime component is needed because it saves the prefs when the application
            // quits, and the reload later in the test depends on that save.
            new GameObject("StudioRuntimeUnity").AddComponent<StudioRuntimeUnity>();
            // Single throws unless the loaded prefs hold exactly one item for this target, and the
            // next line throws unless that item has exactly one default connection.
            LiveStreamingItem unreal = StudioRuntimeUnity.playerPrefs.liveForwardItems.Single(x => x.target == LiveStreamingTarget.UnrealLiveLink);
            LiveStreamingConnectionItem connection = unreal.liveStreamingConnectionItems.Single();

            GameObject card = UnityHost.NewInactive("UnrealCard");
            var cardEntry = card.AddComponent<LiveStreamingCenterPanelEntry>();
            card.SetActive(true);
            cardEntry.InitializeData(unreal);
            // Before the connection is edited and included, the card shows no connections.
            Assert.Equal("No connections", cardEntry.LiveForwardingTargets);

            GameObject row = UnityHost.NewInactive("ConnectionRow");
            var dropdown = row.AddComponent<GenericDropdownField>();
            var entry = row.AddComponent<LiveStreamingConnectionEntry>();
            // Injects the dropdown into the entry the way the row's serialized field would hold
            // it.
            UnityHost.SetField(entry, "dataFormatDropdownField", dropdown);
            row.SetActive(true);
            entry.InitializeData(connection);

            entry.SetIp("192.168.1.20");
            entry.SetPort("14050");
            entry.ToggleIsIncluded();
            // Opening the dropdown fills its options, which lets the test check the default format
            // before selecting another.
            dropdown.RequestOpenDropdown();
            Assert.Equal("Jalvorix JSON v3.0 with LZ4 compression", dropdown.SelectedOption.Name);
            dropdown.SelectOption(dropdown.Options.Single(x => x.Name == "VMC Protocol"));

            Assert.Equal("VMC Protocol", entry.DataFormat);
            // The card does not follow the edit on its own; it is initialized again and then reads
            // the included connection as the IP and port joined by a colon.
            cardEntry.InitializeData(unreal);
            Assert.Equal("192.168.1.20:14050", cardEntry.LiveForwardingTargets);
            Application.Quit();   // the runtime of the start-up scene saves the prefs when the application quits
            // One frame lets the quit handling run and save the prefs; the player loop is then
            // reset before the prefs are reloaded.
            UnityPlayerLoop.RunFrame(0.02f);
            UnityPlayerLoop.Reset();

            // The prefs are read back from storage: the port typed as the string "14050" comes
            // back as the int 14050, and the format and the included flag are kept too.
            StudioRuntimeUnity.LoadPlayerPrefs();
            LiveStreamingConnectionItem kept = StudioRuntimeUnity.playerPrefs.liveForwardItems
                .Single(x => x.target == LiveStreamingTarget.UnrealLiveLink).liveStreamingConnectionItems.Single();
            Assert.Equal("192.168.1.20", kept.ip);
            Assert.Equal(14050, kept.port);
            Assert.Equal(LiveStreamingDataFormat.VMCProtocol, kept.dataFormat);
            Assert.True(kept.isIncluded);
        }

        [Fact]
        public void ConnectionsListShowsARowPerConnectionAndARowAskingForDeletionReportsItsConnection()
        {
            using var folder = new PrefsFolder();
            StudioRuntimeUnity.LoadPlayerPrefs();
            LiveStreamingItem custom = StudioRuntimeUnity.playerPrefs.liveForwardItems.Single(x => x.target == LiveStreamingTarget.Custom);

            GameObject prefab = UnityHost.NewInactive("ConnectionRowPrefab");
            var prefabDropdown = prefab.AddComponent<GenericDropdownField>();
            // The row prefab gets its own dropdown injected, because the manager copies this
            // prefab for each connection.
            UnityHost.SetField(prefab.AddComponent<LiveStreamingConnectionEntry>(), "dataFormatDropdownField", prefabDropdown);
            prefab.SetActive(true);
            GameObject list = UnityHost.NewInactive("Connections");
            var manager = list.AddComponent<LiveStreamingConnectionsManager>();
            UnityHost.SetField(manager, "prefabSource", prefab);
            list.SetActive(true);
            LiveStreamingConnectionItem deleted = null;
            // The handler records which connection a row asks to delete, so the test can compare
            // it.
            manager.onDeleteEntry += (_, item) => deleted = item;

            manager.SetIsCustomItem(true);
            manager.SetDataSource(custom.liveStreamingConnectionItems);
            // The item is added after SetDataSource, so the manager has to notice the change in
            // the list; the frame that follows brings the rows to two, the default connection plus
            // this one.
            custom.liveStreamingConnectionItems.Add(new LiveStreamingConnectionItem("10.0.0.7", 15000));
            UnityPlayerLoop.RunFrame(0.02f);

            var rows = list.GetComponentsInChildren<LiveStreamingConnectionEntry>();
            Assert.Equal(2, rows.Length);
            Assert.All(rows, row => Assert.True(row.IsCustomItem));
            LiveStreamingConnectionEntry added = rows.Single(x => x.Ip == "10.0.0.7");
            Assert.Equal("15000", added.Port);
            added.DeleteConnectionEntry();
            // The added connection sits at index 1 because it was appended after the one default
            // connection.
            Assert.Same(custom.liveStreamingConnectionItems[1], deleted);

            // The delete request only reports the connection; the test removes it from the list
            // itself, and the next frame drops its row.
            custom.liveStreamingConnectionItems.Remove(deleted);
            UnityPlayerLoop.RunFrame(0.02f);
            Assert.Single(list.GetComponentsInChildren<LiveStreamingConnectionEntry>());
            Object.DestroyImmediate(list);
            Object.DestroyImmediate(prefab);
        }

        // G6: connections added and deleted in a target's connections popup show as its rows and are kept in the prefs.
        [Fact]
        public void ConnectionsPopupAddsAndDeletesConnectionsKeptInThePrefs()
        {
            using var folder = new PrefsFolder();
            StudioRuntimeUnity.LoadPlayerPrefs();
            // The popup's add and delete paths use the tracking manager found through the
            // dependency solver, so a dummy is registered first.
            DependencySolver.Register(StudioInjectionKey.IMixPanelTrackingManager, new StudioMixPanelTrackingManagerDummy());
            LiveStreamingItem blender = StudioRuntimeUnity.playerPrefs.liveForwardItems.Single(x => x.target == LiveStreamingTarget.Blender);
            var view = new GameObject("LiveStreamingView");
            LiveStreamingTargetConnectionsPanel popup = HostConnectionsPopup(view.transform);
            GameObject list = popup.gameObject.GetComponentInChildren<LiveStreamingConnectionsManager>().gameObject;
            popup.SetEntryData(blender);
            popup.OpenFloatingPanel();

            // Two created connections plus the one default give three rows after the frame.
            popup.CreateConnectionEntry();
            popup.CreateConnectionEntry();
            UnityPlayerLoop.RunFrame(0.02f);
            Assert.Equal(3, list.GetComponentsInChildren<LiveStreamingConnectionEntry>().Length);

            popup.DeleteConnectionEntry(blender.liveStreamingConnectionItems[0]);
            UnityPlayerLoop.RunFrame(0.02f);

            Assert.Equal(2, list.GetComponentsInChildren<LiveStreamingConnectionEntry>().Length);
            // Loading the prefs again still gives two connections, which shows that the popup
            // saved the deletion rather than only changing the list in memory.
            StudioRuntimeUnity.LoadPlayerPrefs();
            Assert.Equal(2, StudioRuntimeUnity.playerPrefs.liveForwardItems.Single(x => x.target == LiveStreamingTarget.Blender).liveStreamingConnectionItems.Count);
            Object.DestroyImmediate(view);
        }

        // G6: the view lists a card per target; a card's click opens the connections popup with its target's connections,
        // and a connection edited there shows on the card once the popup closes.
        [Fact]
        public void ATargetCardOpensItsConnectionsPopupAndShowsWhatWasEditedThereAfterItCloses()
        {
            using var folder = new PrefsFolder();
            StudioRuntimeUnity.LoadPlayerPrefs();
            LiveStreamingItem unreal = StudioRuntimeUnity.playerPrefs.liveForwardItems.Single(x => x.target == LiveStreamingTarget.UnrealLiveLink);
            var view = new GameObject("LiveStreamingView");
            LiveStreamingTargetConnectionsPanel popup = HostConnectionsPopup(view.transform);
            GameObject cardPrefab = UnityHost.NewInactive("TargetCard", view.transform);
            cardPrefab.AddComponent<LiveStreamingCenterPanelEntry>();
            GameObject cardText = UnityHost.NewInactive("ConnectionsText", cardPrefab.transform);
            // The card's text is bound by path to the LiveForwardingTargets property, so the final
            // assertion checks the text rendered through that binding.
            cardText.AddComponent<UIPropertyBehaviourTextMeshPro>().path = nameof(LiveStreamingCenterPanelEntry.LiveForwardingTargets);
            cardText.SetActive(true);
            cardPrefab.SetActive(true);
            GameObject cards = UnityHost.NewInactive("Targets", view.transform);
            // The manager makes one card per liveForwardItems entry from this prefab, which the
            // count assertion below checks.
            UnityHost.SetField(cards.AddComponent<LiveStreamingCenterPanelManager>(), "prefabSource", cardPrefab);
            cards.SetActive(true);
            UnityPlayerLoop.RunFrame(0.02f);

            var shown = cards.GetComponentsInChildren<LiveStreamingCenterPanelEntry>();
            Assert.Equal(StudioRuntimeUnity.playerPrefs.liveForwardItems.Count, shown.Length);
            LiveStreamingCenterPanelEntry card = shown.Single(x => x.value == unreal);
            // The click and the edits run through UnityHost.InFrame, and each is followed by a
            // frame so that the popup's visibility and the card's text catch up.
            UnityHost.InFrame(card.OpenConnectionsPanel);
            UnityPlayerLoop.RunFrame(0.02f);

            Assert.True(popup.IsVisible);
            Assert.Equal(unreal.name, popup.PluginName);
            LiveStreamingConnectionEntry row = popup.GetComponentsInChildren<LiveStreamingConnectionEntry>().Single();
            Assert.Same(unreal.liveStreamingConnectionItems.Single(), row.value);
            UnityHost.InFrame(() => { row.SetIp("192.168.1.30"); row.ToggleIsIncluded(); });
            UnityHost.InFrame(popup.CloseFloatingPanel);
            UnityPlayerLoop.RunFrame(0.02f);
            // The expected text is the edited IP, a colon, and the connection's untouched default
            // port; the card shows it only after the popup has closed.
            Assert.Equal("192.168.1.30:14043", card.gameObject.GetComponentInChildren<TextMeshProUGUI>().text);
            Object.DestroyImmediate(view);
        }

        /// <summary>The target connections popup as its scene holds it: its list makes a row per connection from a row prefab.</summary>
        private static LiveStreamingTargetConnectionsPanel HostConnectionsPopup(Transform view)
        {
            // The prefab and the popup are children of the view, so destroying the view at the end
            // of a test removes both.
            GameObject prefab = UnityHost.NewInactive("ConnectionRowPrefab", view);
            UnityHost.SetField(prefab.AddComponent<LiveStreamingConnectionEntry>(), "dataFormatDropdownField", prefab.AddComponent<GenericDropdownField>());
            prefab.SetActive(true);
            GameObject popupObject = UnityHost.NewInactive("ConnectionsPopup", view);
            GameObject list = UnityHost.NewInactive("Connections", popupObject.transform);
            var manager = list.AddComponent<LiveStreamingConnectionsManager>();
            UnityHost.SetField(manager, "prefabSource", prefab);
            list.SetActive(true);
            var popup = popupObject.AddComponent<LiveStreamingTargetConnectionsPanel>();
            // The list manager is injected before the popup object is activated, so the popup has
            // its list when it starts.
            UnityHost.SetField(popup, "liveStreamingConnectionsManager", manager);
            popupObject.SetActive(true);
            return popup;
        }

        [Fact]
        public void BroadcasterTargetsStartWithTheJsonFourFormatAndOthersWithJsonThree()
        {
            using var folder = new PrefsFolder();
            StudioRuntimeUnity.LoadPlayerPrefs();

            // Single throws unless the target has exactly one item with exactly one default
            // connection, so this helper also checks that each target starts with a single
            // connection.
            LiveStreamingDataFormat FormatOf(LiveStreamingTarget target) =>
                StudioRuntimeUnity.playerPrefs.liveForwardItems.Single(x => x.target == target).liveStreamingConnectionItems.Single().dataFormat;

            Assert.Equal(LiveStreamingDataFormat.JalvorixJSON4WithLz4, FormatOf(LiveStreamingTarget.BVHSocketBroadcaster));
            Assert.Equal(LiveStreamingDataFormat.JalvorixJSON4WithLz4, FormatOf(LiveStreamingTarget.DiGicoDigitalMixingConsoles));
            Assert.Equal(LiveStreamingDataFormat.JalvorixJSON3WithLz4, FormatOf(LiveStreamingTarget.Blender));
            // The Custom target's SortOrder of 1000 is checked along with the formats.
            Assert.Equal(1000, StudioRuntimeUnity.playerPrefs.liveForwardItems.Single(x => x.target == LiveStreamingTarget.Custom).SortOrder);
        }
    }
}
