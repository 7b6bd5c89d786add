/*
 * Shows a paged weekly leaderboard for three score kinds (gold, experience, boss kills), keyed by
 * metric ids 1 to 3. A tab click or Show calls RequestLeaderboard, which either sends a
 * GetWeeklyLeaderboard packet or, within the throttle window, redraws from cached data. The server
 * reply goes through ReceiveLeaderboard into per-metric arrays, then SelectMetric redraws the
 * tabs, rows, own-rank line and week-end line. Twenty WeeklyLeaderboardRow controls form a window
 * over the cached list, moved by RowOffset through the arrow buttons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirSounds;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// All per-metric arrays have four slots and are indexed directly by metric id, so slot 0 is
    /// never filled by a tab.
    /// </summary>
    public sealed class WeeklyLeaderboardDialog : MirImageControl
    {
        private static readonly Color ActiveTabColour = Color.FromArgb(255, 220, 180);
        private static readonly Color InactiveTabColour = Color.DimGray;

        public MirButton GoldButton, ExpButton, BossButton;
        public MirButton NextButton, PrevButton, CloseButton;
        /// <summary>
        /// The count of 20 is also hard-coded in Move's scroll limit and in the "not in top 20"
        /// text, so all three must change together.
        /// </summary>
        public WeeklyLeaderboardRow[] Rows = new WeeklyLeaderboardRow[20];
        public MirLabel MyRank, WeekEndLabel;
        public MirLabel TitleLabel, ScoreHeaderLabel;
        /// <summary>
        /// Each list is replaced whole by ReceiveLeaderboard. The constructor fills every slot with
        /// an empty list so UpdateRanks and Move can read Count before any reply arrives.
        /// </summary>
        public List<WeeklyLeaderboardEntry>[] RankList = new List<WeeklyLeaderboardEntry>[4];

        public int[] Rank = new int[4];
        public long[] MyScores = new long[4];
        /// <summary>
        /// Holds the CMain.Time of the last request sent for each metric. Zero means none has been
        /// sent, which bypasses the throttle.
        /// </summary>
        public long[] LastRequest = new long[4];
        public byte MetricId = 1;
        public int RowOffset;
        /// <summary>
        /// Shared by all metrics, so it holds the value from whichever reply arrived last.
        /// </summary>
        public long WeekEndBinary;

        public WeeklyLeaderboardDialog()
        {
            Index = 728;
            Library = Libraries.Title;
            Movable = true;
            Sort = true;
            // Centres the dialog on the screen using the configured screen width and height.
            Location = new Point((Settings.ScreenWidth - Size.Width) / 2, (Settings.ScreenHeight - Size.Height) / 2);

            CloseButton = new MirButton
            {
                HoverIndex = 361,
                Index = 360,
                Location = new Point(300, 3),
                Library = Libraries.Prguse2,
                Parent = this,
                PressedIndex = 362,
                Sound = SoundList.ButtonA
            };
            CloseButton.Click += (o, e) => Hide();

            TitleLabel = new MirLabel
            {
                Text = "Weekly Leaderboards",
                Parent = this,
                Font = new Font(Settings.FontName, 9F, FontStyle.Bold),
                ForeColour = Color.BurlyWood,
                Location = new Point(90, 8),
                Size = new Size(150, 18),
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                NotControl = true
            };

            // Only the tab height is taken from these constants. Each tab's x position and width
            // are given per call below.
            const int tabY = 38, tabW = 52, tabH = 17;
            GoldButton = CreateMetricTab("Gold", new Point(8, tabY), new Size(tabW, tabH), 1);
            ExpButton = CreateMetricTab("Experience", new Point(62, tabY), new Size(92, tabH), 2);
            BossButton = CreateMetricTab("Boss Kills", new Point(158, tabY), new Size(74, tabH), 3);
            ScoreHeaderLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(248, 82),
                Size = new Size(60, 14),
                Font = new Font(Settings.FontName, 8F, FontStyle.Bold),
                ForeColour = ActiveTabColour,
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                NotControl = true,
                Text = "GOLD"
            };

            NextButton = new MirButton
            {
                Index = 207,
                HoverIndex = 208,
                PressedIndex = 209,
                Library = Libraries.Prguse2,
                Location = new Point(299, 386),
                Parent = this,
                Sound = SoundList.ButtonA
            };
            NextButton.Click += (o, e) => Move(1);

            PrevButton = new MirButton
            {
                Index = 197,
                HoverIndex = 198,
                PressedIndex = 199,
                Library = Libraries.Prguse2,
                Location = new Point(299, 100),
                Parent = this,
                Sound = SoundList.ButtonA
            };
            PrevButton.Click += (o, e) => Move(-1);

            MyRank = new MirLabel
            {
                Text = "",
                Parent = this,
                Font = new Font(Settings.FontName, 9F, FontStyle.Bold),
                ForeColour = Color.BurlyWood,
                Location = new Point(10, 56),
                Size = new Size(280, 18),
                DrawFormat = TextFormatFlags.VerticalCenter
            };

            WeekEndLabel = new MirLabel
            {
                Text = string.Empty,
                Parent = this,
                Font = new Font(Settings.FontName, 8F),
                ForeColour = Color.LightGray,
                Location = new Point(10, 72),
                Size = new Size(280, 16),
                DrawFormat = TextFormatFlags.VerticalCenter,
                NotControl = true
            };

            // Rows are stacked 15 pixels apart from y = 98, so row 19 sits at y = 383, just above
            // the Next button at 386.
            for (int i = 0; i < Rows.Length; i++)
            {
                Rows[i] = new WeeklyLeaderboardRow
                {
                    Parent = this,
                    Location = new Point(32, 98 + (i * 15)),
                    Size = new Size(285, 15)
                };
            }

            for (int i = 0; i < RankList.Length; i++)
                RankList[i] = new List<WeeklyLeaderboardEntry>();

            // Runs after all three tabs exist, because UpdateTabVisual writes to each of them.
            UpdateTabColours();
        }

        /// <summary>
        /// The metricId is captured by the click handler, so each tab always requests its own
        /// metric.
        /// </summary>
        private MirButton CreateMetricTab(string text, Point location, Size size, byte metricId)
        {
            MirButton tab = new MirButton
            {
                Parent = this,
                Index = 2216,
                HoverIndex = 2217,
                PressedIndex = 2218,
                Library = Libraries.Prguse,
                Location = location,
                Size = size,
                CenterText = true,
                Text = text,
                FontColour = InactiveTabColour,
                Sound = SoundList.ButtonA
            };
            tab.Click += (o, e) => RequestLeaderboard(metricId);
            return tab;
        }

        private void UpdateTabColours()
        {
            UpdateTabVisual(GoldButton, 1);
            UpdateTabVisual(ExpButton, 2);
            UpdateTabVisual(BossButton, 3);
        }

        /// <summary>
        /// The active tab uses the hover frame 2217 as its normal image, so it stays lit. Inactive
        /// tabs fall back to 2216.
        /// </summary>
        private void UpdateTabVisual(MirButton tab, byte metricId)
        {
            bool active = MetricId == metricId;
            tab.FontColour = active ? ActiveTabColour : InactiveTabColour;
            tab.Index = active ? 2217 : 2216;
            tab.HoverIndex = 2217;
            tab.PressedIndex = 2218;
        }

        /// <summary>
        /// Fetching happens only on the hidden-to-visible change. Calling Show again while open
        /// does not refresh.
        /// </summary>
        public override void Show()
        {
            if (Visible) return;
            Visible = true;
            RequestLeaderboard(MetricId);
        }

        public override void Hide()
        {
            if (!Visible) return;
            Visible = false;
        }

        public void Toggle()
        {
            if (!Visible)
                Show();
            else
                Hide();
        }

        /// <summary>
        /// Scrolls by one row whatever the size of distance. Forward stops once the last entry
        /// fills row 20. With 25 entries RowOffset stops at 5, showing ranks 6 to 25. With 20 or
        /// fewer, Count - 20 is zero or less and forward never moves. No rows are cleared here,
        /// which is fine because the offset range keeps all 20 rows filled.
        /// </summary>
        public void Move(int distance)
        {
            if (distance > 0)
                RowOffset = RowOffset < RankList[MetricId].Count - 20 ? ++RowOffset : RowOffset;
            else
                RowOffset = RowOffset > 0 ? --RowOffset : RowOffset;
            UpdateRanks();
        }

        public void RequestLeaderboard(byte metricId)
        {
            // Ids of 4 and above would overrun the four-slot arrays.
            if (metricId >= RankList.Length) return;

            // A request within 300000 of CMain.Time since the last one for this metric is not
            // resent. The cached list is shown at once instead.
            if (LastRequest[metricId] != 0 && (LastRequest[metricId] + 300000) > CMain.Time)
            {
                SelectMetric(metricId);
                return;
            }

            // On this path the tab highlight and rows change only when ReceiveLeaderboard handles
            // the reply, so until then the old metric stays shown.
            LastRequest[metricId] = CMain.Time;
            Network.Enqueue(new ClientPackets.GetWeeklyLeaderboard { MetricId = metricId });
        }

        public void ReceiveLeaderboard(ServerPackets.WeeklyLeaderboard packet)
        {
            if (packet.MetricId >= RankList.Length) return;

            // A null listing becomes an empty list, so later Count and index reads never see null.
            RankList[packet.MetricId] = packet.Listings ?? new List<WeeklyLeaderboardEntry>();
            Rank[packet.MetricId] = packet.MyRank;
            MyScores[packet.MetricId] = packet.MyScore;
            WeekEndBinary = packet.WeekEndBinary;

            SelectMetric(packet.MetricId);
        }

        /// <summary>
        /// Resets the view to the top of the chosen metric. Rows are cleared first because
        /// UpdateRanks stops at the list end and would leave stale rows from a longer list visible.
        /// </summary>
        public void SelectMetric(byte metricId)
        {
            MetricId = metricId;
            for (int i = 0; i < Rows.Length; i++)
                Rows[i].Clear();
            RowOffset = 0;
            UpdateTabColours();
            UpdateScoreHeader();
            UpdateRanks();

            long myScore = MyScores[metricId];
            string label = GetMetricScoreLabel(metricId);

            // A rank of 0 means the player is not in the list. With a score of 0 the text reads,
            // for example, "No gold earned recorded this week".
            if (Rank[metricId] == 0)
                MyRank.Text = myScore > 0
                    ? $"Your {label} this week: {FormatScore(metricId, myScore)} (not in top 20)"
                    : $"No {label.ToLowerInvariant()} recorded this week";
            else
                MyRank.Text = $"Your rank: #{Rank[metricId]} — {label} this week: {FormatScore(metricId, myScore)}";

            if (WeekEndBinary > 0)
            {
                // The server's value is decoded with DateTime.FromBinary, which keeps its
                // DateTimeKind.
                DateTime weekEnd = DateTime.FromBinary(WeekEndBinary);
                WeekEndLabel.Text = $"Week ends: {weekEnd:dddd, MMM dd} (resets Monday)";
            }
            else
                WeekEndLabel.Text = string.Empty;
        }

        /// <summary>
        /// Reads the MetricId field, so SelectMetric must set it before calling this.
        /// </summary>
        private void UpdateScoreHeader()
        {
            ScoreHeaderLabel.Text = MetricId switch
            {
                1 => "GOLD",
                2 => "EXP",
                3 => "KILLS",
                _ => "SCORE"
            };
        }

        private static string GetMetricScoreLabel(byte metricId)
        {
            return metricId switch
            {
                1 => "Gold earned",
                2 => "Experience",
                3 => "Boss kills",
                _ => "Score"
            };
        }

        /// <summary>
        /// The rank shown is the list position plus one. With RowOffset 5, row 0 shows entry 5 as
        /// rank 6.
        /// </summary>
        public void UpdateRanks()
        {
            for (int i = 0; i < Rows.Length; i++)
            {
                if (RowOffset + i >= RankList[MetricId].Count) break;
                Rows[i].Update(RankList[MetricId][RowOffset + i], RowOffset + i + 1, MetricId);
            }
        }

        /// <summary>
        /// Gold and experience use invariant "N0" grouping, so 1234567 becomes "1,234,567". Any
        /// other metric is printed plain as "1234567".
        /// </summary>
        private static string FormatScore(byte metricId, long score)
        {
            return metricId switch
            {
                1 => score.ToString("N0", CultureInfo.InvariantCulture),
                2 => score.ToString("N0", CultureInfo.InvariantCulture),
                _ => score.ToString(CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// A single clickable line of the list. It starts hidden and is shown only once Update
        /// gives it an entry.
        /// </summary>
        public sealed class WeeklyLeaderboardRow : MirControl
        {
            public WeeklyLeaderboardEntry Listing;
            public MirLabel RankLabel, NameLabel, ClassLabel, ScoreLabel;
            /// <summary>
            /// Holds the entry's PlayerId. Inspect casts it to uint when building the request.
            /// </summary>
            public long Index;

            public WeeklyLeaderboardRow()
            {
                Sound = SoundList.ButtonA;
                BorderColour = Color.Lime;
                Visible = false;

                Click += (o, e) => Inspect();

                RankLabel = new MirLabel
                {
                    Location = new Point(0, 0),
                    AutoSize = true,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    Parent = this,
                    NotControl = true
                };

                NameLabel = new MirLabel
                {
                    Location = new Point(55, 0),
                    AutoSize = true,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    Parent = this,
                    NotControl = true
                };

                ClassLabel = new MirLabel
                {
                    Location = new Point(150, 0),
                    AutoSize = true,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    Parent = this,
                    NotControl = true
                };

                ScoreLabel = new MirLabel
                {
                    Location = new Point(220, 0),
                    AutoSize = true,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    Parent = this,
                    NotControl = true
                };
            }

            public void Inspect()
            {
                // Shares GameScene.InspectTime with other inspect sources. After each request,
                // further clicks are ignored until 500 of CMain.Time has passed.
                if (CMain.Time <= GameScene.InspectTime) return;

                GameScene.InspectTime = CMain.Time + 500;
                // InspectDialog.InspectID is set before the packet is queued, so it already holds
                // this player's id when the reply is handled.
                InspectDialog.InspectID = (uint)Index;
                Network.Enqueue(new ClientPackets.Inspect { ObjectID = (uint)Index, Ranking = true });
            }

            /// <summary>
            /// Hides the row and blanks its text. Listing and Index keep their old values.
            /// </summary>
            public void Clear()
            {
                Visible = false;
                NameLabel.Text = string.Empty;
                RankLabel.Text = string.Empty;
                ScoreLabel.Text = string.Empty;
                ClassLabel.Text = string.Empty;
            }

            public void Update(WeeklyLeaderboardEntry listing, int rankIndex, byte metricId)
            {
                Listing = listing;
                RankLabel.Text = rankIndex.ToString();
                ScoreLabel.Text = FormatScore(metricId, listing.Score);
                // Reads the Listing field just set from listing, so it matches the other labels.
                ClassLabel.Text = Listing.Class.ToString();
                NameLabel.Text = listing.Name;
                Index = listing.PlayerId;

                ApplyRowColour(rankIndex, listing.Name);
                Visible = true;
            }

            /// <summary>
            /// Medal colours for ranks 1 to 3 take priority over the player's own green highlight.
            /// The player's own row is therefore green only at rank 4 or lower. The match is an
            /// exact name comparison against GameScene.User.Name.
            /// </summary>
            private void ApplyRowColour(int rankIndex, string name)
            {
                Color colour = Color.White;

                if (rankIndex == 1) colour = Color.Gold;
                else if (rankIndex == 2) colour = Color.Silver;
                else if (rankIndex == 3) colour = Color.RosyBrown;
                else if (name == GameScene.User.Name) colour = Color.Green;

                RankLabel.ForeColour = colour;
                NameLabel.ForeColour = colour;
                ScoreLabel.ForeColour = colour;
                ClassLabel.ForeColour = colour;
            }

            /// <summary>
            /// Same rules as the dialog's FormatScore, so scores in the rows match the player's own
            /// score line.
            /// </summary>
            private static string FormatScore(byte metricId, long score)
            {
                return metricId switch
                {
                    1 => score.ToString("N0", CultureInfo.InvariantCulture),
                    2 => score.ToString("N0", CultureInfo.InvariantCulture),
                    _ => score.ToString(CultureInfo.InvariantCulture)
                };
            }
        }
    }
}
