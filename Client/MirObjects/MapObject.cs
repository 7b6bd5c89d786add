using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Client.MirScenes;
using Client.MirScenes.Dialogs;

namespace Client.MirObjects
{
    /// <summary>An object on the map; the player's own is MapObject.User.</summary>
    public abstract class MapObject
    {
        public static UserObject User;

        public string Name = string.Empty;
        /// <summary>The cell it stands on, as the server sent it.</summary>
        public Point CurrentLocation;
    }

    /// <summary>
    /// The player's character, or the hero: its base stats, bag and worn items as the server sent
    /// them, and the stats they add up to, shown in its character window.
    /// </summary>
    public sealed class UserObject : MapObject
    {
        public int[] BaseStats = new int[0];
        public List<UserItem> Inventory = new List<UserItem>(), Equipment = new List<UserItem>();
        /// <summary>The effective stats, in StatBreakdown.Kind order.</summary>
        public int[] Stats = new int[(int)StatBreakdown.Kind.Count];
        public readonly StatBreakdown Breakdown = new StatBreakdown();
        /// <summary>The window that shows these stats.</summary>
        public CharacterDialog Window;

        /// <summary>
        /// Adds up the base stats, each worn item and (for the player) each buff that gives stats,
        /// noting each source so that each row of the window tells where its value comes from.
        /// </summary>
        public void RefreshStats()
        {
            int[] totals = new int[(int)StatBreakdown.Kind.Count];
            Breakdown.Begin();
            Add(totals, "Base", BaseStats);
            foreach (UserItem item in Equipment) Add(totals, item.FriendlyName, item.Info.Stats);
            if (this == User && GameScene.Scene != null)
                foreach (Buff buff in GameScene.Scene.Buffs.Where(b => b.Stats.Any(v => v != 0)))
                    Add(totals, buff.Type.ToString(), buff.Stats);
            Stats = totals;
            if (Window == null) return;
            Window.ShowStats(this);
            Breakdown.ApplyStatusHints(Window.StatusRows);
            Breakdown.ApplyStateHints(Window.StateRows);
        }

        private void Add(int[] totals, string source, int[] stats)
        {
            for (int i = 0; i < totals.Length && i < stats.Length; i++) totals[i] += stats[i];
            Breakdown.Note(source, totals);
        }

        /// <summary>A line "Kind +N" for each stat that is not zero, each after a line break.</summary>
        public static string StatText(int[] stats)
        {
            string text = string.Empty;
            for (int i = 0; i < stats.Length && i < (int)StatBreakdown.Kind.Count; i++)
                if (stats[i] != 0) text += "\n" + (StatBreakdown.Kind)i + " " + (stats[i] > 0 ? "+" : "") + stats[i];
            return text;
        }
    }
}
