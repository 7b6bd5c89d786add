/*
 * Drives the server window's Database panel through its catalog list, record editors and text
 * tools, against the server fixture's database. Each test opens the window under its own account
 * and clicks catalog buttons, list lines and editor buttons. After runs each action and waits for
 * the server's admin reply to a named op before any assertion reads the list, an editor's boxes or
 * the footer. Panel lookups come from WindowTestBase by type name, and Fields reads the panel's
 * private _fields by reflection. Steps depend on order: a catalog must be listed before a row
 * opens, and a row must be open before its editor buttons act.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Client.Admin;
using Client.MirControls;
using Xunit;

namespace Client.Tests
{
    /// <summary>The server window's Database panel and its record editors against the stand-in's database.</summary>
    public class DatabasePanelTests : WindowTestBase
    {
        public DatabasePanelTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// List and Editor search inside this panel, so controls elsewhere in the window are not
        /// matched.
        /// </summary>
        private MirControl Db() => Panel<MirControl>(_window, "ServerWindowDbPanel");

        private MirControl List() => Panel<MirControl>(Db(), "ScrollText");

        private MirControl Editor(string type) => Panel<MirControl>(Db(), type);

        /// <summary>The panel's own buttons come after its editors' buttons of the same caption.</summary>
        private MirLabel Button(string text) => All(Db()).OfType<MirLabel>().Last(l => l.Text == text && l.Visible);

        /// <summary>
        /// Returns the first visible text box whose text matches, reading null as empty. First
        /// throws when nothing matches, so calls that ignore the result still act as checks.
        /// </summary>
        private MirTextBox Box(MirControl root, Func<string, bool> match) => All(root).OfType<MirTextBox>().First(b => b.Visible && match(b.Text ?? string.Empty));

        /// <summary>
        /// The footer is the last visible text box in the panel. Marks, script, drop and export
        /// texts appear there.
        /// </summary>
        private MirTextBox Footer() => All(Db()).OfType<MirTextBox>().Last(b => b.Visible);

        /// <summary>Runs act and waits for the reply to op, which must be Ok.</summary>
        private void After(ServerAdminOp op, Action act)
        {
            ServerPackets.ServerAdmin got = null;
            // Only a reply whose Op equals the awaited op is kept, so replies to other ops that
            // arrive meanwhile are ignored. A later matching reply replaces an earlier one.
            Action<ServerPackets.ServerAdmin> take = p => { if (p.Op == (ushort)op) got = p; };
            // ResponseReceived is static, so the handler is removed in finally. Otherwise a failed
            // or timed-out wait would leave it attached for later tests.
            ServerAdminClient.ResponseReceived += take;
            try
            {
                act();
                Loop.Until(() => got != null);
            }
            finally
            {
                ServerAdminClient.ResponseReceived -= take;
            }
            // The reply's Error text becomes the failure message when the server refuses the op.
            Assert.True(got.Ok, got.Error);
        }

        private void OpenDb(string account)
        {
            Open(account);
            // Opening the Database page requests a listing. The first listing is the Map catalog,
            // as the next test checks.
            After(ServerAdminOp.DbGet, () => Click(Label(_window, "Database")));
        }

        private void Catalog(string label) => After(ServerAdminOp.DbGet, () => Click(Button(label)));

        /// <summary>
        /// Clicking a line of the catalog list requests that record, answered as DbGetRecord.
        /// </summary>
        private void Row(int line) => After(ServerAdminOp.DbGetRecord, () => ClickLine(List(), line));

        private void ClickAt(Point p)
        {
            // The global mouse position is set before the press, so code that reads CMain.MPoint
            // sees the same point as the press.
            CMain.MPoint = p;
            Ui.Press(_scene, p, p);
        }

        /// <summary>The open record's fields as the panel holds them: as loaded, or as its last Save sent them.</summary>
        private List<(string Name, string Type, string Value)> Fields() =>
            (List<(string, string, string)>)Db().GetType().GetField("_fields", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Db());

        /// <summary>
        /// Answers Yes on the newest message box in the scene.
        /// </summary>
        private void Yes() => Click(All(_scene).OfType<MirMessageBox>().Last().YesButton);

        [Fact]
        public void DatabaseOpensOnMapsEachCatalogListsTheFilterNarrowsAndPagesTurn()
        {
            OpenDb("dblist");
            // The title gives the record count and the shown range. Each row is indented two
            // spaces and gives the record's index and name.
            Assert.StartsWith("Map (2)  1-2\r\n  1 Bichon Province\r\n  2 Dark Cave 3", Text(List()));
            // Counts the labels placed 28 pixels above the panel's bottom edge, which is the
            // catalog button row.
            Assert.Equal(16, All(Db()).OfType<MirLabel>().Count(l => l.Location.Y == Db().Size.Height - 28));
            Catalog("Monster");
            Assert.Contains("  1 Hen", Text(List()));

            Catalog("Item");
            // A page holds 100 records, so 123 items list as 1-100 and then 101-123.
            Assert.StartsWith("Item (123)  1-100", Text(List()));
            After(ServerAdminOp.DbGet, () => Click(Button("Next")));
            Assert.StartsWith("Item (123)  101-123\r\n  101 Oak Bracelet", Text(List()));
            // Next on the last page is clicked without waiting. Prev then returns 1-100, which
            // shows that extra Next did not move past 101-123.
            Click(Button("Next"));
            After(ServerAdminOp.DbGet, () => Click(Button("Prev")));
            Assert.StartsWith("Item (123)  1-100", Text(List()));

            MirTextBox filter = All(Db()).OfType<MirTextBox>().First();
            filter.Text = "dragon";
            // Return on the filter is sent by invoking the protected Control.OnKeyDown of the
            // underlying WinForms TextBox through reflection, as a real key press would be.
            After(ServerAdminOp.DbGet, () => typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(filter.TextBox, new object[] { new KeyEventArgs(Keys.Return) }));
            // Ten items match "dragon". They keep their catalog indices, such as 104, rather than
            // being renumbered.
            Assert.StartsWith("Item (10)  1-10\r\n  104 Dragon Sword", Text(List()));
            filter.Text = "nothing like it";
            After(ServerAdminOp.DbGet, () => Click(Button("Find")));
            // No match gives a count of 0, a range of 0-0 and no rows.
            Assert.Equal("Item (0)  0-0", Text(List()));
        }

        [Fact]
        public void RegionsShowsTheMapZonesToSelectAddMoveAndResizeAndSaveKeepsThem()
        {
            OpenDb("dbregions");
            Row(2);
            // Regions shows the visual map editor in place of the map record editor.
            Click(Button("Regions"));
            MirControl visual = Editor("VisualMapEditor");
            Assert.True(visual.Visible && !Editor("MapRecordEditor").Visible);
            MirControl zones = Panel<MirControl>(visual, "ScrollText");
            // The drawing surface is found by its dark back colour and is 120 by 120.
            MirControl surface = All(visual).First(c => c.BackColour == Color.FromArgb(255, 16, 16, 18));
            Assert.Equal(new Size(120, 120), surface.Size);
            // Converts surface-local coordinates to screen points.
            Point At(int x, int y) => new Point(surface.DisplayLocation.X + x, surface.DisplayLocation.Y + y);
            // Only labels at X 200 or more are taken, which picks the tool buttons beside the
            // surface over other labels with the same text.
            MirLabel Tool(string name) => All(visual).OfType<MirLabel>().First(l => l.Text == name && l.Location.X >= 200);

            Click(Tool("Select"));
            // The click at (62,58) lies inside zone 3, centred on 60,60 with range 15, so Select
            // marks that zone with ">".
            ClickAt(At(62, 58));
            Assert.Contains("> 3  60,60  range 15", Text(zones));
            Click(Tool("Add"));
            ClickAt(At(20, 20));
            ClickAt(At(30, 40));
            Click(Tool("Resize"));
            // The range of 10 matches the distance from the zone centred on 30,40 to the click at
            // 40,40.
            ClickAt(At(40, 40));
            // The new zone's index is not fixed, so any text is allowed in its place.
            Assert.Matches(@"> \S*  30,40  range 10", Text(zones));

            After(ServerAdminOp.DbPut, () => Click(Button("Save")));
            Click(Button("Regions"));
            // Reopening the row reloads it from the server, so the zone shown afterwards is the
            // saved one.
            Row(2);
            Click(Button("Regions"));
            Assert.Contains("  30,40  range 10", Text(Panel<MirControl>(Editor("VisualMapEditor"), "ScrollText")));
        }

        [Fact]
        public void ShopRateBoxSetsTheRateAndResetLogsAsksFirst()
        {
            OpenDb("dbshop");
            Catalog("Shop");
            // Opening a shop row also brings a ShopTools reply, so Row is wrapped in a second
            // wait.
            After(ServerAdminOp.ShopTools, () => Row(1));
            MirTextBox rate = Box(Editor("ShopRecordEditor"), t => t == "100");
            // Setting the rate box's text on its own sends a ShopTools request, with no button
            // pressed.
            After(ServerAdminOp.ShopTools, () => rate.Text = "150");
            After(ServerAdminOp.ShopTools, () => Row(2));
            // Row 2 shows 150 after the rate was set on row 1, so the rate is not kept with row 1
            // alone.
            Box(Editor("ShopRecordEditor"), t => t == "150");

            Click(Button("Reset logs"));
            // Reset logs asks first, and only Yes sends the request. The server log line names the
            // account that reset the logs.
            After(ServerAdminOp.ShopTools, Yes);
            Assert.NotNull(_server.ReadLineContaining("Game shop logs reset by dbshop"));
        }

        [Fact]
        public void GameshopAddsTheOpenItemToTheShop()
        {
            OpenDb("dbgameshop");
            Catalog("Item");
            Row(5);
            // Adds the open item, row 5 or Bronze Axe, to the shop. The Shop catalog then lists
            // it.
            After(ServerAdminOp.ItemShopAdd, () => Click(Button("+ Gameshop")));
            Catalog("Shop");
            Assert.Contains(" Bronze Axe", Text(List()));
        }

        /// <summary>
        /// Each case opens a record and replaces before with after in the first visible box that
        /// holds it. It then saves and reopens the record to find after. A null editor, as for
        /// Recipe, skips the editor check.
        /// </summary>
        [Theory]
        [InlineData("Map", 1, "MapRecordEditor", "101", "105")]
        [InlineData("Conquest", 1, "ConquestRecordEditor", "Capture", "Control")]
        [InlineData("Quest", 1, "QuestTaskEditor", "Bichon", "Town")]
        [InlineData("Monster", 1, "MonsterRecordEditor", "1800", "1700")]
        [InlineData("Shop", 2, "ShopRecordEditor", "12000", "11000")]
        [InlineData("Magic", 1, "MagicRecordEditor", "270", "280")]
        [InlineData("NPC", 1, "NpcRecordEditor", "310", "311")]
        [InlineData("Item", 1, "ItemRecordEditor", "A practice blade.", "A blunt blade.")]
        [InlineData("Guild", 1, "GuildRecordEditor", "1500", "1600")]
        [InlineData("Recipe", 1, null, "Chance 80", "Chance 90")]
        [InlineData("Warps", 1, "RecordFormEditor", "Bichon to Dark Cave", "Bichon to the Cave")]
        public void AnEditSavedIsThereWhenTheRecordIsOpenedAgain(string catalog, int line, string editor, string before, string after)
        {
            OpenDb("dbsave" + catalog + line);
            Catalog(catalog);
            Row(line);
            if (editor != null) Assert.True(Editor(editor).Visible);
            MirTextBox box = Box(Db(), t => t.Contains(before));
            box.Text = box.Text.Replace(before, after);
            After(ServerAdminOp.DbPut, () => Click(Button("Save")));
            Catalog(catalog);
            Row(line);
            // Catalog and Row reload the record from the server, so finding the new text shows the
            // save persisted.
            Box(Db(), t => t.Contains(after));
        }

        [Fact]
        public void AddCreatesARecordAndOpensItAndDelAsksAndRemovesIt()
        {
            OpenDb("dbadd");
            Catalog("Guild");
            // Add creates the record and opens it, which is answered as DbGetRecord. The new guild
            // appears selected as record 2.
            After(ServerAdminOp.DbGetRecord, () => Click(Button("Add")));
            Assert.True(Editor("GuildRecordEditor").Visible);
            Assert.Contains("> 2 New Guild 2", Text(List()));

            // Another catalog chosen before Yes: the guild asked about is the one removed.
            Click(Button("Del"));
            // Another catalog is listed while the Del question is still open.
            Catalog("Monster");
            string monsters = Text(List());
            // The listing may cover the question, so it is brought to the front before Yes is
            // clicked.
            All(_scene).OfType<MirMessageBox>().Last().BringToFront();
            After(ServerAdminOp.DbGet, Yes);
            // The listing after Yes leaves the monster list unchanged, and the guild asked about
            // is the one that is gone.
            Assert.Equal(monsters, Text(List()));
            Catalog("Guild");
            Assert.DoesNotContain("New Guild", Text(List()));

            Catalog("Shop");
            Click(Button("Add"));
            // Shop rows are not added from the panel, so Add only shows this hint.
            Assert.NotNull(Label(Db(), "Add a shop row from the item with + Gameshop."));
        }

        [Fact]
        public void ScriptDropsAndMarksShowTheirTextAndSaveTextKeepsIt()
        {
            OpenDb("dbtext");
            // Row and Marks are awaited together because the wait is for the markers reply.
            After(ServerAdminOp.DbGetMapMarkers, () => { Row(1); Click(Button("Marks")); });
            // The footer gives a map header line, then one line per marker with its position and
            // settings.
            Assert.Equal("Map 1 Bichon Province\r\nR1 300,250 mob:10 spread:20\r\nR2 200,120 mob:6 spread:30\r\nM1 50,60 size:15 mine:0", Footer().Text);

            Catalog("NPC");
            Row(2);
            After(ServerAdminOp.DbGetScript, () => Click(Button("Script")));
            Assert.StartsWith("// NPCs/Blacksmith.txt\r\n[@MAIN]", Footer().Text);
            // Appends a section to the script. It is checked after saving and reloading.
            Footer().Text += "[@MORE]\r\n";
            After(ServerAdminOp.DbSaveScript, () => Click(Button("Save text")));
            Row(2);
            After(ServerAdminOp.DbGetScript, () => Click(Button("Script")));
            Assert.EndsWith("[@MORE]\r\n", Footer().Text);

            Catalog("Monster");
            Row(2);
            After(ServerAdminOp.DbGetDrops, () => Click(Button("Drops")));
            MirControl drops = Editor("DropFileEditor");
            Assert.Equal("40", Box(drops, t => t == "40").Text);
            // Add in the drop editor adds a row whose box reads "Item", which is then renamed.
            Click(All(drops).OfType<MirLabel>().First(l => l.Text == "Add"));
            Box(drops, t => t == "Item").Text = "Antler";
            After(ServerAdminOp.DbSaveDrop, () => Click(Button("Save text")));
            After(ServerAdminOp.DbGetDrops, () => Click(Button("Drops")));
            Assert.Contains("Antler", Text(Panel<MirControl>(drops, "ScrollText")));

            // Save with the drop editor over the record's editor sends nothing; Marks shows in the footer.
            Click(Button("Save"));
            // With the drop editor over the record editor, Save sends nothing and shows this hint
            // instead.
            Assert.NotNull(Label(Db(), "Open the record again to save it."));
            After(ServerAdminOp.DbGetMapMarkers, () => Click(Button("Marks")));
            // Marks hides the drop editor and takes the footer for map 2.
            Assert.False(drops.Visible);
            Assert.StartsWith("Map 2 ", Footer().Text);
            After(ServerAdminOp.DbGetDrops, () => Click(Button("Drops")));

            // Script next takes the footer back from the drop editor, so Save text sends the script.
            After(ServerAdminOp.DbGetScript, () => Click(Button("Script")));
            // Script hides the drop editor, so the footer holds the script again.
            Assert.False(drops.Visible);
            Assert.StartsWith("// NPCs/Blacksmith.txt", Footer().Text);
        }

        [Fact]
        public void SaveTextAfterAnotherRowIsOpenedWritesNothing()
        {
            OpenDb("dbstale");
            Catalog("NPC");
            Row(1);
            After(ServerAdminOp.DbGetScript, () => Click(Button("Script")));
            Row(2);
            // Row 2 replaced the open record, so Save text refuses the script loaded for row 1.
            Click(Button("Save text"));
            Assert.NotNull(Label(Db(), "Open a script or drop file first."));
        }

        [Fact]
        public void OutExportsTheCatalogAndInImportsTheEditedText()
        {
            OpenDb("dbexport");
            Catalog("Magic");
            // Out writes the whole catalog to the footer as [Magic N] sections of Name=value
            // lines.
            After(ServerAdminOp.DbExport, () => Click(Button("Out")));
            Assert.Contains("[Magic 2]\r\nName=FireBall\r\n", Footer().Text);
            // Renames record 2 and appends record 3 for In to import.
            Footer().Text = Footer().Text.Replace("Name=FireBall", "Name=FireBolt") + "[Magic 3]\r\nName=Hellfire\r\n";
            After(ServerAdminOp.DbImport, () => Click(Button("In")));
            Assert.Equal("Import finished", Status());
            // The list updates after the import reply, so it is polled rather than read once.
            Loop.Until(() => Text(List()).Contains("  2 FireBolt\r\n  3 Hellfire"));
        }

        [Fact]
        public void EachEditorSavesAnUnchangedRecordAsItWasLoaded()
        {
            OpenDb("dbsame");
            // Config is included here, though the save theory above does not cover it.
            foreach ((string catalog, int line) in new[] { ("Map", 1), ("Conquest", 1), ("Quest", 1), ("Monster", 1), ("Shop", 1), ("Magic", 2), ("NPC", 1), ("Item", 1), ("Guild", 1), ("Recipe", 1), ("Config", 1) })
            {
                Catalog(catalog);
                // The export before the round trip is the text that must come back unchanged.
                After(ServerAdminOp.DbExport, () => Click(Button("Out")));
                string before = Footer().Text;
                Row(line);
                // Copies the loaded fields, because the list that Fields returns may change on
                // Save.
                var loaded = Fields().ToList();
                After(ServerAdminOp.DbPut, () => Click(Button("Save")));
                // Each field goes back with the type it was loaded with.
                Assert.DoesNotContain(Fields(), f => loaded.Any(l => l.Name == f.Name && l.Type != f.Type));
                After(ServerAdminOp.DbExport, () => Click(Button("Out")));
                // Saving an untouched record must leave the exported catalog text identical.
                Assert.Equal(before, Footer().Text);
            }
        }
    }
}
