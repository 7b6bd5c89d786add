using System;
using System.Collections.Generic;
using System.Linq;

namespace Client
{
    /// <summary>A buff the player holds, as the server sent it; Expire is the CMain.Time it ends at.</summary>
    public sealed class Buff
    {
        public BuffType Type;
        public bool Paused, Infinite;
        public long Expire;
        /// <summary>What it adds to each stat, in StatBreakdown.Kind order.</summary>
        public int[] Stats = new int[0];

        /// <summary>Whole seconds left, rounded up.</summary>
        public long SecondsLeft => Math.Max(0, (Expire - CMain.Time + 999) / 1000);

        /// <summary>The hover text: the type, the time left, and each stat it adds.</summary>
        public override string ToString()
        {
            return Type + "\n" + (Infinite ? "Permanent" : Paused ? "Paused" : SecondsLeft + " seconds left") + MirObjects.UserObject.StatText(Stats);
        }
    }

    /// <summary>
    /// Which buffs the buff panels show: all, but the trade skills' buffs (NimbleFingers to
    /// DwarvenStout) while the options hide profession buffs.
    /// </summary>
    public static class ProfessionBuffFilter
    {
        public static bool ShouldShowInBuffDialog(Buff buff)
        {
            return !Settings.HideProfessionBuffs || buff.Type < BuffType.NimbleFingers || buff.Type > BuffType.DwarvenStout;
        }

        public static List<Buff> GetVisibleBuffs(List<Buff> buffs)
        {
            return buffs.Where(ShouldShowInBuffDialog).ToList();
        }
    }
}
