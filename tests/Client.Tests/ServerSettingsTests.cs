/*
 * Drives the server window's Config, Analytics, Bugs and Exp panels through the admin window that
 * WindowTestBase opens, pressing their buttons and reading their labels, text boxes and scroll
 * texts. The helpers find a text box by the row of its caption and pick an editor's first editable
 * control. They switch Config pages by waiting until the editor has been rebuilt, which is how a
 * test knows a reload reached the screen. Each config test edits a value, saves, reopens the page
 * and checks what came back, and the tests with invalid values check that nothing was stored. The
 * Bugs test puts its own xdg-open first on PATH to see which file the window opens.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Client.MirControls;
using Xunit;

namespace Client.Tests
{
    /// <summary>The server window's Config panel and its editors, Analytics, Bugs and Exp against the stand-in's data files.</summary>
    public class ServerSettingsTests : WindowTestBase
    {
        public ServerSettingsTests(ServerFixture server) : base(server)
        {
        }

        private MirControl OpenConfig(string account)
        {
            Open(account);
            Click(Label(_window, "Config"));
            MirControl panel = Panel<MirControl>(_window, "ServerWindowConfigPanel");
            // A visible record editor is not enough: the form is ready only once its Relog Delay
            // row exists.
            Loop.Until(() => Panel<MirControl>(panel, "ConfigRecordEditor").Visible && Label(panel, "Relog Delay") != null);
            return panel;
        }

        /// <summary>The text box on the row of a caption.</summary>
        private static MirTextBox Beside(MirControl root, string caption)
        {
            MirLabel label = Label(root, caption);
            // Returns the nearest text box to the right on the same row, matched by exact Y. It
            // gives null when no visible label reads the caption, and First throws when the row
            // has no box.
            return label?.Parent.Controls.OfType<MirTextBox>().Where(b => b.Location.Y == label.Location.Y && b.Location.X > label.Location.X).OrderBy(b => b.Location.X).First();
        }

        /// <summary>An editor's first text box, or its first tick box when it has none.</summary>
        private static MirControl Editable(MirControl editor) =>
            (MirControl)All(editor).OfType<MirTextBox>().FirstOrDefault() ?? All(editor).OfType<MirLabel>().FirstOrDefault(l => l.Text.StartsWith("["));

        /// <summary>
        /// Anything that is not a text box is taken to be a tick-box label.
        /// </summary>
        private static string Shown(MirControl control) => control is MirTextBox box ? box.Text : ((MirLabel)control).Text;

        /// <summary>Clicks a page button and waits for its editor to be built anew.</summary>
        private MirControl Page(MirControl panel, string button, string editor)
        {
            // The editor control is found before the click and kept. The control it shows first is
            // noted, so a rebuilt editor can be told from the old one.
            MirControl shown = Panel<MirControl>(panel, editor), before = Editable(shown);
            // The panel's own button: an editor's title may read the same.
            Click(panel.Controls.OfType<MirLabel>().First(l => l.Text == button));
            // Rebuilt means the editor shows a different first editable control, not merely that
            // it is visible.
            Loop.Until(() => shown.Visible && Editable(shown) is MirControl now && now != before);
            return shown;
        }

        [Fact]
        public void ConfigFormKeepsAnEditedValueAndATickedBoxAfterLoadConfig()
        {
            MirControl panel = OpenConfig("steward");
            // Kept so the box built by Load config can be told from this one.
            MirTextBox delay = Beside(panel, "Relog Delay");
            MirTextBox.SyncAll();
            // The box beside Version Path starts disabled, while the version-check box starts
            // unticked.
            Assert.False(Beside(panel, "Version Path").TextBox.Enabled);
            delay.Text = "75";
            Click(Label(panel, "[ ] Check for client version"));
            Click(Label(panel, "Save config"));
            Loop.Until(() => Status() == "Saved");

            Click(Label(panel, "Load config"));
            // A different box holding 75 shows the form was rebuilt from the loaded config, not
            // left as it was edited.
            Loop.Until(() => Beside(panel, "Relog Delay") is MirTextBox box && box != delay && box.Text == "75");
            Assert.NotNull(Label(panel, "[x] Check for client version"));
        }

        [Fact]
        public void EachSystemPageShowsItsEditorAndKeepsAnEditSaved()
        {
            MirControl panel = OpenConfig("bailiff");
            // The eight system pages share one editor type, so the loop relies on Page waiting for
            // a new first control rather than for a different editor.
            foreach ((string button, string editor) in new[]
            {
                ("Fish", "SystemDialogEditor"), ("Mail", "SystemDialogEditor"), ("Goods", "SystemDialogEditor"), ("Refine", "SystemDialogEditor"),
                ("Rings", "SystemDialogEditor"), ("Mentor", "SystemDialogEditor"), ("Gems", "SystemDialogEditor"), ("Dragon", "SystemDialogEditor"),
                ("Spawn", "SpawnTickEditor"), ("Guild", "GuildSettingsEditor"), ("Mines", "MiningEditor"), ("Balance", "BalanceEditor"),
            })
            {
                MirControl edited = Editable(Page(panel, button, editor));
                string expected = "7";
                // A text box takes "7". A tick box is clicked and its label read back, so expected
                // holds whichever way it flipped.
                if (edited is MirTextBox box) box.Text = expected;
                else
                {
                    Click(edited);
                    expected = Shown(edited);
                }
                Click(Label(panel, "Save config"));

                // Reopening the page builds a fresh editor, which must show the value just saved.
                MirControl shown = Page(panel, button, editor);
                Assert.Equal(expected, Shown(Editable(shown)));
            }
        }

        [Fact]
        public void BadNumbersInTheMiningSpawnAndGuildEditorsShowTheirErrorAndSendNothing()
        {
            MirControl panel = OpenConfig("assayer");
            MirControl mining = Page(panel, "Mines", "MiningEditor");
            // 300 is past the 0 to 255 range of a mine stat.
            Beside(mining, "Regen delay (min)").Text = "300";
            Click(Label(panel, "Save config"));
            Assert.NotNull(Label(mining, "Mine stats have to be whole numbers from 0 to 255."));
            // The reopened page still shows 5, so the refused 300 was not stored.
            Page(panel, "Mines", "MiningEditor");
            Assert.Equal("5", Beside(mining, "Regen delay (min)").Text);

            MirControl spawn = Page(panel, "Spawn", "SpawnTickEditor");
            // The rate before the edit is kept, so the check after reopening needs no fixed value.
            string rate = Beside(spawn, "Default tickspeed").Text;
            Beside(spawn, "Default tickspeed").Text = "300";
            Click(Label(panel, "Save config"));
            Assert.NotNull(Label(spawn, "Default tickspeed has to be a whole number from 0 to 255."));
            Page(panel, "Spawn", "SpawnTickEditor");
            Assert.Equal(rate, Beside(spawn, "Default tickspeed").Text);

            MirControl guild = Page(panel, "Guild", "GuildSettingsEditor");
            ClickLine(Panel<MirControl>(guild, "ScrollText"), 0);
            Beside(guild, "Amount").Text = "-5";
            Click(Label(panel, "Save config"));
            Assert.NotNull(Label(guild, "Creation amount has to be a whole number."));
            Page(panel, "Guild", "GuildSettingsEditor");
            // The first cost still reads gold 1000000 after the refused -5.
            Assert.StartsWith("  Gold  1000000", Text(Panel<MirControl>(guild, "ScrollText")));

            // A cost with no item name is gold, and a save keeps it.
            Click(Label(guild, "Add"));
            Beside(guild, "Amount").Text = "500";
            Click(Label(panel, "Save config"));
            Page(panel, "Guild", "GuildSettingsEditor");
            Assert.Contains("Gold  500", Text(Panel<MirControl>(guild, "ScrollText")));
        }

        [Fact]
        public void ARollAddedWhenTheBalanceHasNoneTakesTheRandomItemStatFields()
        {
            MirControl panel = OpenConfig("smith");
            MirControl balance = Page(panel, "Balance", "BalanceEditor");
            // Random switches the editor to its roll list, and the two Removes leave the list
            // empty.
            Click(Label(balance, "Random"));
            Click(Label(balance, "Remove"));
            Click(Label(balance, "Remove"));
            // Add on an empty list must build the random item stat fields: an unticked Cursed box
            // and an Ac Chance starting at 0.
            Click(Label(balance, "Add"));
            Assert.NotNull(Label(balance, "[ ] Cursed"));
            Assert.Equal("0", Beside(balance, "Ac Chance").Text);
            Beside(balance, "Dura Max").Text = "4";
            Click(Label(panel, "Save config"));

            Page(panel, "Balance", "BalanceEditor");
            Click(Label(balance, "Random"));
            Assert.Null(Label(balance, "1"));
            // The Dura Max of 4 came through the save and the rebuild.
            Assert.Equal("4", Beside(balance, "Dura Max").Text);
        }

        [Fact]
        public void MonstersArePagedAndATunedMonsterIsLiveAndSavedToTheDatabase()
        {
            MirControl panel = OpenConfig("tamer");
            // The monster list is picked out among the panel's scroll texts by its Y position of
            // 258.
            MirControl list = All(panel).First(c => c.GetType().Name == "ScrollText" && c.Location.Y == 258);
            // A system page hides the list; Monsters brings it back.
            Page(panel, "Fish", "SystemDialogEditor");
            Click(Label(panel, "Monsters"));
            // Page 1 starts with a header giving the count of 130 monsters, then one row per
            // monster with HP, DC range and EXP.
            Loop.Until(() => list.Visible && Text(list).StartsWith("Monsters (130)  page 1. Click a row.\r\n1 Hen HP:25 DC:0-3 EXP:12"));
            Assert.False(Panel<MirControl>(panel, "SystemDialogEditor").Visible);
            Click(Label(panel, "Next"));
            // A page holds 30 rows: splitting on newline gives 31 pieces, the header plus 30 rows,
            // and 130 monsters make page 2 a full one.
            Loop.Until(() => Text(list).StartsWith("Monsters (130)  page 2.") && Text(list).Split('\n').Length == 31);
            Click(Label(panel, "Prev"));
            Loop.Until(() => Text(list).Contains(" page 1."));

            ClickLine(list, 1);
            MirControl tuner = Panel<MirControl>(panel, "MonsterTunerEditor");
            Assert.True(tuner.Visible);
            Assert.NotNull(Label(tuner, "1  Hen"));
            Beside(tuner, "HP").Text = "99";
            Beside(tuner, "Max DC").Text = "9";
            Click(Label(tuner, "Update"));
            Loop.Until(() => Status() == "Saved");
            Click(Label(panel, "Monsters"));
            // Update applies the stats at once: the reloaded list shows HP 99 and DC 0-9, while
            // EXP is unchanged.
            Loop.Until(() => Text(list).Contains("\r\n1 Hen HP:99 DC:0-9 EXP:12\r\n"));

            // Save To DB puts the tuned stats into the Database panel's Hen record.
            Click(Label(tuner, "Save To DB"));
            Click(Label(_window, "Database"));
            MirControl db = Panel<MirControl>(_window, "ServerWindowDbPanel");
            MirControl rows = Panel<MirControl>(db, "ScrollText");
            Click(All(db).OfType<MirLabel>().Last(l => l.Text == "Monster" && l.Visible));
            Loop.Until(() => Text(rows).Contains("  1 Hen"));
            ClickLine(rows, 1);
            MirControl record = Panel<MirControl>(db, "MonsterRecordEditor");
            // The record editor fills in after a delay, and Beside is null until the HP caption is
            // shown, so the check uses the null-conditional.
            Loop.Until(() => record.Visible && Beside(record, "HP")?.Text == "99");
        }

        [Fact]
        public void AnalyticsShowsTheLastDayAllTimeAndTheAgentsGold()
        {
            // The panel opens on the last 24 hours.
            Open("analyst");
            Click(Label(_window, "Analytics"));
            MirControl panel = Panel<MirControl>(_window, "ServerWindowAnalyticsPanel");
            MirControl text = Panel<MirControl>(panel, "ScrollText");
            // Net is mint minus burn: 586 - 2,140 = -1,554. Five kills over 24 hours is about 0.2
            // per hour.
            Loop.Until(() => Text(text).StartsWith("Online:1 mint:586 burn:2,140 net:-1,554\r\nGold in world:0 kills:5 (0.2/hr)"));
            Assert.Contains("Sinks:\r\nBuy: -1,840\r\nRepair: -300\r\n\r\nNPCs:\r\nMerchant Tova: -750", Text(text));
            Assert.Contains("Drops:\r\nHen x2\r\nDeer x1", Text(text));
            Assert.DoesNotContain("Agent gold", Text(text));

            Click(Label(panel, "All time"));
            // All time gives 1,286 - 4,290 = -3,004, with seven kills.
            Loop.Until(() => Text(text).StartsWith("Online:1 mint:1,286 burn:4,290 net:-3,004\r\nGold in world:0 kills:7 (0.1/hr)"));
            Click(Label(panel, "Agents"));
            // Agents adds a per-agent gold section at the end, here with the one logged-in account
            // at 0.
            Loop.Until(() => Text(text).EndsWith("Agent gold:\r\nanalyst: 0"));
            Click(Label(panel, "Refresh 24h"));
            // Refresh 24h goes back to the day view and drops the agent section again.
            Loop.Until(() => Text(text).Contains("kills:5 ") && !Text(text).Contains("Agent gold"));
        }

        [Fact]
        public void BugReportsAreListedWithTheirTextAndAScreenshotIsSavedAndOpenedOrNoImageShown()
        {
            // Deleted first, so a file found later was written by this run.
            string shot = Path.Combine(Path.GetTempPath(), "galvomex-bug-2026-12-03-bob.png");
            File.Delete(shot);
            // A viewer of our own, first on the PATH, notes what it was given.
            string bin = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName, opened = Path.Combine(bin, "opened");
            // The script writes its first argument, the path it was asked to open, into the file
            // named opened.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Put first on PATH so this script is found before any installed xdg-open; finally
            // restores the old PATH.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                Open("triage");
                Click(Label(_window, "Bugs"));
                MirControl panel = Panel<MirControl>(_window, "ServerWindowBugPanel");
                MirControl list = Panel<MirControl>(panel, "ScrollText");
                MirControl note = panel.Controls.Where(c => c.GetType().Name == "ScrollText").Last();
                // The first report is selected on open and has no image, which the note says at
                // its end.
                Loop.Until(() => Text(note).EndsWith("No image for 2026-12-01-ann.txt"));
                // Reports are listed by file name, one per line.
                Assert.Equal("2026-12-01-ann.txt\r\n2026-12-03-bob.txt\r\n2026-12-05-cid.txt", Text(list));
                Assert.StartsWith("Ann: the shop window stays open", Text(note));

                ClickLine(list, 1);
                Loop.Until(() => Text(note).EndsWith("\r\nOpened " + shot) && File.Exists(opened) && File.ReadAllText(opened).Trim() == shot);
                Assert.StartsWith("Bob: stuck behind the bridge", Text(note));
                using (Bitmap image = new Bitmap(shot))
                    Assert.Equal(new Size(160, 100), image.Size);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                // Deletes the script together with its output.
                Directory.Delete(bin, true);
            }
        }

        [Fact]
        public void ExpListsLoadScaleAndKeepWhatIsSaved()
        {
            Open("sage");
            Click(Label(_window, "Exp"));
            MirControl panel = Panel<MirControl>(_window, "ServerWindowExpPanel");
            MirTextBox box = panel.Controls.OfType<MirTextBox>().First();
            Click(Label(panel, "Crafting"));
            // Each list is shown as tab-separated rows of level and value, one per line.
            Loop.Until(() => box.Text.StartsWith("1\t50\r\n2\t65\r\n"));
            Click(Label(panel, "Orbs"));
            Loop.Until(() => box.Text.StartsWith("1\t500\r\n"));
            Assert.NotNull(Label(panel, "10 levels. The level column is the row. Save updates online players."));

            // The last text box holds the scale factor.
            panel.Controls.OfType<MirTextBox>().Last().Text = "1.5";
            Click(Label(panel, "Scale"));
            // Each value is multiplied by 1.5, so level 1's 500 becomes 750.
            Assert.StartsWith("1\t750\r\n2\t1125\r\n3\t1688\r\n", box.Text);
            Click(Label(panel, "Save"));
            Loop.Until(() => Status() == "Exp list saved");

            Click(Label(panel, "Character"));
            Loop.Until(() => box.Text.StartsWith("1\t100\r\n"));
            Click(Label(panel, "Orbs"));
            // Switching away and back reloads Orbs, which must show the scaled values that were
            // saved.
            Loop.Until(() => box.Text.StartsWith("1\t750\r\n2\t1125\r\n"));
        }
    }

}
