using System.Collections.Generic;
using System.Windows.Forms;

namespace Client
{
    /// <summary>What a key bind does. Functions 0 to 15 are the skill bar's keys.</summary>
    public enum KeybindOptions
    {
        Skillbar1, Skillbar2, Skillbar3, Skillbar4, Skillbar5, Skillbar6, Skillbar7, Skillbar8,
        Skillbar9, Skillbar10, Skillbar11, Skillbar12, Skillbar13, Skillbar14, Skillbar15, Skillbar16,
        Options,
        Inventory,
        Character,
        Hero,
    }

    /// <summary>A key and the modifiers it needs: 1 when Ctrl (or "~") must be held, 0 when it must not.</summary>
    public sealed class KeyBind
    {
        public KeybindOptions function;
        public Keys Key;
        public byte RequireCtrl, RequireTilde;

        public bool Matches(Keys key, bool ctrl, bool tilde)
        {
            return Key == key && (RequireCtrl == 1) == ctrl && (RequireTilde == 1) == tilde;
        }
    }

    public sealed class KeyBindSettings
    {
        public readonly List<KeyBind> Keylist = new List<KeyBind>();

        /// <summary>
        /// F1-F8 use skills 1-8; with "~" or Ctrl held, as the skill mode says, they use 9-16. O
        /// opens the options, I the inventory, C the character window and H the hero window.
        /// </summary>
        public KeyBindSettings()
        {
            for (int i = 0; i < 16; i++)
                Keylist.Add(new KeyBind
                {
                    function = (KeybindOptions)i,
                    Key = Keys.F1 + i % 8,
                    RequireCtrl = (byte)(i >= 8 && !Settings.SkillMode ? 1 : 0),
                    RequireTilde = (byte)(i >= 8 && Settings.SkillMode ? 1 : 0)
                });
            Keylist.Add(new KeyBind { function = KeybindOptions.Options, Key = Keys.O });
            Keylist.Add(new KeyBind { function = KeybindOptions.Inventory, Key = Keys.I });
            Keylist.Add(new KeyBind { function = KeybindOptions.Character, Key = Keys.C });
            Keylist.Add(new KeyBind { function = KeybindOptions.Hero, Key = Keys.H });
        }
    }
}
