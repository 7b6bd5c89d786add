/*
 * Keeps a per-stat record of which named source changed each stat and by how much, then formats
 * those records as multi-line hint text on UI rows. The expected order is Begin, which clears the
 * record and enables recording, then one Note call per source with the running cumulative stat
 * array, then ApplyStatusHints or ApplyStateHints to write the hints. Each Note is compared
 * against the previous snapshot, so every source gets credit only for what it added. CreateRows
 * builds the rows that receive the hints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Client.MirControls;

namespace Client.MirObjects
{
    /// <summary>Records additive sources seen during an effective-stat update.</summary>
    public sealed class StatBreakdown
    {
        /// <summary>
        /// Each value indexes both the internal arrays and the values array passed to Note; Count
        /// is the array length, not a stat.
        /// </summary>
        public enum Kind
        {
            MaxHP,
            MaxMP,
            MinAC,
            MaxAC,
            MinMAC,
            MaxMAC,
            MinDC,
            MaxDC,
            MinMC,
            MaxMC,
            MinSC,
            MaxSC,
            CriticalRate,
            CriticalDamage,
            AttackSpeed,
            Accuracy,
            Agility,
            Luck,
            MagicResist,
            PoisonResist,
            HealthRecovery,
            SpellRecovery,
            PoisonRecovery,
            Holy,
            Freezing,
            PoisonAttack,
            MaxBagWeight,
            MaxWearWeight,
            MaxHandWeight,
            Count
        }

        /// <summary>
        /// One attributed change to a single stat.
        /// </summary>
        private struct Line
        {
            public string Source;
            public int Delta;
        }

        /// <summary>
        /// Note does nothing until Begin has set this.
        /// </summary>
        private bool _recording;
        private readonly List<Line>[] _lines = new List<Line>[(int)Kind.Count];
        /// <summary>
        /// Holds the last snapshot for each stat, so each delta is measured from the previous Note
        /// call rather than from zero.
        /// </summary>
        private readonly int[] _seen = new int[(int)Kind.Count];

        public StatBreakdown()
        {
            for (int x = 0; x < _lines.Length; x++) _lines[x] = new List<Line>();
        }

        /// <summary>Starts recording and clears all previously recorded lines.</summary>
        public void Begin()
        {
            _recording = true;
            for (int x = 0; x < _lines.Length; x++)
            {
                _lines[x].Clear();
                _seen[x] = 0;
            }
        }

        /// <summary>Records the change of each stat since the previous note under the given source.</summary>
        public void Note(string source, int[] values)
        {
            if (!_recording || values == null || string.IsNullOrEmpty(source)) return;
            // Example: after Begin, Note("Base") with MaxHP 100 records Base +100, then
            // Note("Items") with MaxHP 130 records Items +30. A shorter array leaves later stats
            // untouched, and entries past Count are ignored.
            for (int x = 0; x < _lines.Length && x < values.Length; x++)
            {
                int delta = values[x] - _seen[x];
                _seen[x] = values[x];
                // Zero deltas are dropped, so a source is listed only under stats it actually
                // changed.
                if (delta != 0) _lines[x].Add(new Line { Source = source, Delta = delta });
            }
        }

        /// <summary>Sets breakdown hints on the status rows.</summary>
        public void ApplyStatusHints(MirControl[] rows)
        {
            if (rows == null) return;
            // Row positions are fixed; if the array has fewer rows, Set skips the missing ones.
            Set(rows, 0, Single("Health", Kind.MaxHP));
            Set(rows, 1, Single("Mana", Kind.MaxMP));
            Set(rows, 2, Range("AC", Kind.MinAC, Kind.MaxAC));
            Set(rows, 3, Range("AMC", Kind.MinMAC, Kind.MaxMAC));
            Set(rows, 4, Range("DC", Kind.MinDC, Kind.MaxDC));
            Set(rows, 5, Range("MC", Kind.MinMC, Kind.MaxMC));
            Set(rows, 6, Range("SC", Kind.MinSC, Kind.MaxSC));
            Set(rows, 7, Single("Crit Rate", Kind.CriticalRate));
            Set(rows, 8, Single("Crit Damage", Kind.CriticalDamage));
            Set(rows, 9, Single("Attack Speed", Kind.AttackSpeed));
            Set(rows, 10, Single("Accuracy", Kind.Accuracy));
            Set(rows, 11, Single("Agility", Kind.Agility));
            Set(rows, 12, Single("Luck", Kind.Luck));
        }

        /// <summary>Sets breakdown hints on the state rows.</summary>
        public void ApplyStateHints(MirControl[] rows)
        {
            if (rows == null) return;
            // Row 0 is not given a hint here, so its existing hint is left unchanged.
            Set(rows, 1, Single("Bag weight", Kind.MaxBagWeight));
            Set(rows, 2, Single("Wear weight", Kind.MaxWearWeight));
            Set(rows, 3, Single("Hand weight", Kind.MaxHandWeight));
            Set(rows, 4, Single("Magic Resist", Kind.MagicResist));
            Set(rows, 5, Single("Poison Resist", Kind.PoisonResist));
            Set(rows, 6, Single("Health Recovery", Kind.HealthRecovery));
            Set(rows, 7, Single("Mana Recovery", Kind.SpellRecovery));
            Set(rows, 8, Single("Poison Recovery", Kind.PoisonRecovery));
            Set(rows, 9, Single("Holy", Kind.Holy));
            Set(rows, 10, Single("Freezing", Kind.Freezing));
            Set(rows, 11, Single("Poison Attack", Kind.PoisonAttack));
        }

        /// <summary>
        /// Rows start at y 18 and are 18 pixels apart, so row 2 sits at y 54.
        /// </summary>
        public static MirControl[] CreateRows(MirControl parent, int count)
        {
            MirControl[] rows = new MirControl[count];
            for (int x = 0; x < count; x++)
                rows[x] = new MirControl
                {
                    Parent = parent,
                    Location = new Point(2, 18 + x * 18),
                    Size = new Size(250, 18)
                };
            return rows;
        }

        private static void Set(MirControl[] rows, int index, string hint)
        {
            // An index outside the array or a null row is skipped without error.
            if (index < 0 || index >= rows.Length || rows[index] == null) return;
            rows[index].Hint = hint;
        }

        private string Single(string title, Kind kind)
        {
            List<Line> lines = _lines[(int)kind];
            StringBuilder text = new StringBuilder(title);
            // If no source changed the stat, the hint shows a Base +0 line.
            if (lines.Count == 0)
            {
                text.Append("\nBase +0");
                return text.ToString();
            }
            // A source noted more than once gets one line per change, unlike Range, which merges
            // them.
            for (int x = 0; x < lines.Count; x++)
                text.Append('\n').Append(lines[x].Source).Append(' ').Append(Signed(lines[x].Delta));
            return text.ToString();
        }

        private string Range(string title, Kind minKind, Kind maxKind)
        {
            List<Line> minLines = _lines[(int)minKind];
            List<Line> maxLines = _lines[(int)maxKind];
            List<string> sources = new List<string>();
            // Sources keep first-seen order, taking the min list first, so sources that change
            // only the max stat come last.
            for (int x = 0; x < minLines.Count; x++) if (!sources.Contains(minLines[x].Source)) sources.Add(minLines[x].Source);
            for (int x = 0; x < maxLines.Count; x++) if (!sources.Contains(maxLines[x].Source)) sources.Add(maxLines[x].Source);

            StringBuilder text = new StringBuilder(title);
            if (sources.Count == 0)
            {
                text.Append("\nBase +0 to +0");
                return text.ToString();
            }
            for (int x = 0; x < sources.Count; x++)
            {
                string source = sources[x];
                // Sum merges repeated entries, so Items adding 2 to the min and 5 to the max gives
                // "Items +2 to +5". A source whose min and max both total zero is left out, which
                // can leave only the title.
                int min = Sum(minLines, source), max = Sum(maxLines, source);
                if (min != 0 || max != 0)
                    text.Append('\n').Append(source).Append(' ').Append(Signed(min)).Append(" to ").Append(Signed(max));
            }
            return text.ToString();
        }

        private static int Sum(List<Line> lines, string source)
        {
            int total = 0;
            for (int x = 0; x < lines.Count; x++) if (lines[x].Source == source) total += lines[x].Delta;
            return total;
        }

        private static string Signed(int value)
        {
            // Zero is shown as "+0", and negative values keep their own minus sign.
            return value < 0 ? value.ToString() : "+" + value;
        }
    }
}
