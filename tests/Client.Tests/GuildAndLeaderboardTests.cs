/*
 * Logs in to the server fixture and checks the guild territory list and the weekly leaderboard.
 * Server commands set the player's guild, open the territory page and record weekly scores. The
 * tests then click rows and tabs and wait until the dialogs or chat history show the server's
 * reply. Rows reads the territory rows as the texts of the labels lying between Y 50 and 200.
 */
using System.Linq;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirScenes;
using Client.MirScenes.Dialogs;
using Xunit;

namespace Client.Tests
{
    /// <summary>The guild territory list and the weekly leaderboard against the stand-in.</summary>
    public class GuildAndLeaderboardTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public GuildAndLeaderboardTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// The row band runs from Y 50 to just below 200, so labels above and below it, such as
        /// Next and Prev, are left out.
        /// </summary>
        private static string[] Rows(GuildTerritoryDialog dialog) => dialog.Controls.OfType<MirLabel>().Where(l => l.Location.Y >= 50 && l.Location.Y < 200).Select(l => l.Text).ToArray();

        [Fact]
        public void TerritoryPageListsPagesAndBuysAPricedRow()
        {
            GameScene scene = Loop.LogIn(_server.Port, "Baron");
            _server.Command("guild Baron Crimson");
            _server.Command("territories");
            GuildTerritoryDialog dialog = scene.GuildTerritoryDialog;
            // The first page fills seven labels in the row band.
            Loop.Until(() => dialog.Visible && Rows(dialog).Length == 7);
            Assert.Equal("Bichon Province    Held    Crimson    Ardent    250000", Rows(dialog)[0]);
            // No leader sent: the owner is the player's own guild, whose leader is its first member.
            Assert.Equal("Dark Cave 3    Held    Crimson    Ardent    ", Rows(dialog)[1]);
            Assert.Equal("Old Mine    Open    none        ", Rows(dialog)[4]);

            // Next shows the last two territories.
            Ui.Click(scene, dialog.Controls.OfType<MirLabel>().Single(l => l.Text == "Next"));
            Assert.Equal(new[] { "Prairie Island    Contested    Ravens    Oren    90000", "Mongchon Province    Open    none        " }.Select(r => r.Replace("Prairie", "Prajna")), Rows(dialog));
            Ui.Click(scene, dialog.Controls.OfType<MirLabel>().Single(l => l.Text == "Prev"));

            // An unpriced row asks nothing; a priced one asks, and Yes buys it.
            Ui.Click(scene, dialog.Controls.OfType<MirLabel>().Single(l => l.Text.StartsWith("Dark Cave 3")));
            Assert.Empty(scene.Controls.OfType<MirMessageBox>());
            Ui.Click(scene, dialog.Controls.OfType<MirLabel>().Single(l => l.Text.StartsWith("Bichon Province")));
            // Bichon Province is priced but already held, so Yes brings a refusal in chat.
            Ui.Click(scene, scene.Controls.OfType<MirMessageBox>().Single().YesButton);
            Loop.Until(() => scene.ChatDialog.History.Any(h => h.Text == "Your guild already holds that territory."));
            Ui.Click(scene, dialog.Controls.OfType<MirLabel>().Single(l => l.Text.StartsWith("Serpent Valley")));
            MirMessageBox ask = scene.Controls.OfType<MirMessageBox>().Single();
            // Serpent Valley's question names its current owner and price.
            Assert.Contains("Buy this territory from Wolves for 180000 guild gold?", ask.Controls.OfType<MirLabel>().First().Text);
            Ui.Click(scene, ask.YesButton);
            // After the purchase the row shows the player's guild and leader as holder.
            Loop.Until(() => Rows(dialog).Contains("Serpent Valley    Held    Crimson    Ardent    "));
        }

        [Fact]
        public void LeaderboardKeyOpensGoldThenTabsRankTheirOwnMetricAndARowInspects()
        {
            GameScene scene = Loop.LogIn(_server.Port, "Climber");
            // Sets Climber's weekly Experience to 500000. The server log line is awaited before
            // the board opens.
            _server.Command("tally Climber 2 500000");
            Assert.NotNull(_server.ReadLineContaining("Climber's weekly Experience is now 500000"));
            WeeklyLeaderboardDialog board = scene.WeeklyLeaderboardDialog;
            // The L key opens the board on the gold tab, where Climber has no record.
            scene.OnKeyDown(new KeyEventArgs(Keys.L));
            Loop.Until(() => board.Rows[0].NameLabel.Text == "Ardent");
            Assert.Equal("No gold earned recorded this week", board.MyRank.Text);
            Assert.StartsWith("Week ends: Monday, ", board.WeekEndLabel.Text);

            Ui.Click(scene, board.ExpButton);
            Loop.Until(() => board.Rows[0].NameLabel.Text == "Fang");
            // Scores are shown with thousands separators, as in 1,210,000 and 500,000.
            Assert.Equal("Your rank: #7 — Experience this week: 500,000", board.MyRank.Text);
            Assert.Equal("1,210,000", board.Rows[0].ScoreLabel.Text);
            Ui.Click(scene, board.NextButton);
            // Next moves the list so its first row has rank 2.
            Assert.Equal("2", board.Rows[0].RankLabel.Text);

            // Clicked again within five minutes, a tab shows what it has.
            Ui.Click(scene, board.GoldButton);
            // Reclicking Gold within five minutes shows its cached rows at once, with no wait.
            Assert.Equal("Ardent", board.Rows[0].NameLabel.Text);

            // Clicking a row asks to inspect that character.
            Ui.Click(scene, board.Rows[0]);
            Loop.Until(() => scene.InspectDialog.Visible);
            Assert.Equal("Ardent\r\nWarrior  Lv 44\r\n\r\nDragon Sword\r\nDragon Armour\r\nBright Helmet", scene.InspectDialog.Controls.OfType<MirLabel>().Last().Text);
            // A character in game is inspected with what it wears.
            Ui.Click(scene, board.ExpButton);
            // Waits until CMain.Time passes GameScene.InspectTime before the next inspect click.
            Loop.Until(() => CMain.Time > GameScene.InspectTime);
            Ui.Click(scene, board.Rows.First(r => r.NameLabel.Text == "Climber"));
            Loop.Until(() => scene.InspectDialog.Controls.OfType<MirLabel>().Last().Text.StartsWith("Climber"));
            Assert.EndsWith("\r\n\r\nSword\r\nLeather_Armour", scene.InspectDialog.Controls.OfType<MirLabel>().Last().Text);
            // Pressing L again closes the board.
            scene.OnKeyDown(new KeyEventArgs(Keys.L));
            Assert.False(board.Visible);
        }
    }
}
