using System.Drawing;
using Client.MirControls;
using Client.MirObjects;
using Kind = Client.MirObjects.StatBreakdown.Kind;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// A character window (the player's or the hero's): the status rows and the state rows with
    /// their values, each row's hover telling where its value comes from, and the worn items.
    /// </summary>
    public sealed class CharacterDialog : GameWindow
    {
        /// <summary>Each row's title and the stat it shows, or the range from Min to Max.</summary>
        private static readonly (string Title, Kind Min, Kind Max)[] Status =
        {
            ("Health", Kind.MaxHP, Kind.MaxHP), ("Mana", Kind.MaxMP, Kind.MaxMP), ("AC", Kind.MinAC, Kind.MaxAC),
            ("AMC", Kind.MinMAC, Kind.MaxMAC), ("DC", Kind.MinDC, Kind.MaxDC), ("MC", Kind.MinMC, Kind.MaxMC),
            ("SC", Kind.MinSC, Kind.MaxSC), ("Crit Rate", Kind.CriticalRate, Kind.CriticalRate),
            ("Crit Damage", Kind.CriticalDamage, Kind.CriticalDamage), ("Attack Speed", Kind.AttackSpeed, Kind.AttackSpeed),
            ("Accuracy", Kind.Accuracy, Kind.Accuracy), ("Agility", Kind.Agility, Kind.Agility), ("Luck", Kind.Luck, Kind.Luck),
        };

        /// <summary>The state rows after the first, which shows the name.</summary>
        private static readonly (string Title, Kind Min, Kind Max)[] State =
        {
            ("Bag weight", Kind.MaxBagWeight, Kind.MaxBagWeight), ("Wear weight", Kind.MaxWearWeight, Kind.MaxWearWeight),
            ("Hand weight", Kind.MaxHandWeight, Kind.MaxHandWeight), ("Magic Resist", Kind.MagicResist, Kind.MagicResist),
            ("Poison Resist", Kind.PoisonResist, Kind.PoisonResist), ("Health Recovery", Kind.HealthRecovery, Kind.HealthRecovery),
            ("Mana Recovery", Kind.SpellRecovery, Kind.SpellRecovery), ("Poison Recovery", Kind.PoisonRecovery, Kind.PoisonRecovery),
            ("Holy", Kind.Holy, Kind.Holy), ("Freezing", Kind.Freezing, Kind.Freezing), ("Poison Attack", Kind.PoisonAttack, Kind.PoisonAttack),
        };

        public readonly MirControl[] StatusRows, StateRows;
        public readonly MirLabel[] StatusValues, StateValues;
        public readonly MirItemCell[] EquipmentCells = new MirItemCell[8];

        public CharacterDialog(string title, Point location) : base(title, location, new Size(520, 338))
        {

            StatusValues = Rows("Status", 4, Status.Length, out StatusRows);
            StateValues = Rows("State", 262, State.Length + 1, out StateRows);
            new MirLabel { Parent = this, Location = new Point(8, 278), Size = new Size(200, 18), Text = "Worn", NotControl = true };
            for (int i = 0; i < EquipmentCells.Length; i++)
                EquipmentCells[i] = new MirItemCell { Parent = this, Location = new Point(8 + i * 40, 298) };
        }

        /// <summary>A panel of rows: a title and a value label each, and StatBreakdown's hover rows over them.</summary>
        private MirLabel[] Rows(string heading, int x, int count, out MirControl[] rows)
        {
            MirControl panel = new MirControl { Parent = this, Location = new Point(x, 22), Size = new Size(254, 18 + count * 18) };
            new MirLabel { Parent = panel, Location = new Point(4, 0), Size = new Size(200, 18), ForeColour = Color.Orange, Text = heading, NotControl = true };
            MirLabel[] values = new MirLabel[count];
            for (int i = 0; i < count; i++)
            {
                string title = heading == "Status" ? Status[i].Title : i == 0 ? "Name" : State[i - 1].Title;
                new MirLabel { Parent = panel, Location = new Point(4, 18 + i * 18), Size = new Size(120, 18), Text = title, NotControl = true };
                values[i] = new MirLabel { Parent = panel, Location = new Point(130, 18 + i * 18), Size = new Size(120, 18), NotControl = true };
            }
            rows = StatBreakdown.CreateRows(panel, count);
            return values;
        }

        /// <summary>Shows the owner's stats (as RefreshStats added them up), name and worn items.</summary>
        public void ShowStats(UserObject owner)
        {
            for (int i = 0; i < Status.Length; i++) StatusValues[i].Text = Value(owner.Stats, Status[i]);
            StateValues[0].Text = owner.Name;
            for (int i = 0; i < State.Length; i++) StateValues[i + 1].Text = Value(owner.Stats, State[i]);
            for (int i = 0; i < EquipmentCells.Length; i++) EquipmentCells[i].Item = i < owner.Equipment.Count ? owner.Equipment[i] : null;
        }

        private static string Value(int[] stats, (string Title, Kind Min, Kind Max) row)
        {
            return row.Min == row.Max ? stats[(int)row.Min].ToString() : stats[(int)row.Min] + "-" + stats[(int)row.Max];
        }

    }
}
