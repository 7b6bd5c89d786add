/*
 * Lays out an editor that shows one record's key/value fields across titled pages, and declares
 * the dialog's tab list and a player row that prints as one list line. Page layouts come either
 * from fixed tables (the magic and shop layouts) or are built from the keys actually loaded. Group
 * and ByRule place known keys on named pages and put every loaded key they did not place on a
 * trailing "More" page. Both builders read the shared _loaded set and, through Specs, the _types
 * map, so those must be filled before a layout is built. Specs turns each key into a text or
 * checkbox field labelled by Friendly, and CompareKeys orders keys by their first embedded number.
 */
using Client.MirControls;
using Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class ServerWindowDialog : MirControl
    {
        private sealed partial class RecordFormEditor : MirControl
        {
            /// <summary>
            /// Current string value per field key; the ordinal comparer makes keys case-sensitive,
            /// so "Name" and "name" are separate entries.
            /// </summary>
            private readonly System.Collections.Generic.Dictionary<string, string> _values =
                new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.Ordinal);

            /// <summary>
            /// Keys present in the loaded record. Present, ByRule and Group only place keys found
            /// here, so a key named in a built layout but missing from this set gets no field.
            /// </summary>
            private readonly System.Collections.Generic.HashSet<string> _loaded =
                new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);

            /// <summary>
            /// Declared type name per key; Specs makes a key a checkbox only when its entry here is
            /// "bool" or "Boolean", and a key with no entry becomes a text field.
            /// </summary>
            private readonly System.Collections.Generic.Dictionary<string, string> _types =
                new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.Ordinal);

            private readonly System.Collections.Generic.List<MirControl> _pageControls = new System.Collections.Generic.List<MirControl>();
            private readonly System.Collections.Generic.List<MirLabel> _tabs = new System.Collections.Generic.List<MirLabel>();
            /// <summary>
            /// Starts as an empty array rather than null, so code reading it before a layout is set
            /// sees zero pages.
            /// </summary>
            private PageSpec[] _pages = System.Array.Empty<PageSpec>();

            /// <summary>
            /// Nothing to set up; the field initializers above create every collection.
            /// </summary>
            public RecordFormEditor()
            {
            }

            /// <summary>
            /// One titled page of the form, holding its fields in display order.
            /// </summary>
            private sealed class PageSpec
            {
                public string Title;
                public FieldSpec[] Fields;
            }

            /// <summary>
            /// Text is the first member and therefore the default value, so a FieldSpec built
            /// without setting Kind is a text field.
            /// </summary>
            private enum FieldKind
            {
                Text,
                Check,
                Flags
            }

            /// <summary>
            /// Describes one field: its caption, the key it edits, and how it is shown. Flags and
            /// FlagLabels are set only by the Flag factory and stay null for text and check fields.
            /// </summary>
            private sealed class FieldSpec
            {
                public string Label;
                public string Key;
                public FieldKind Kind;
                public string[] Flags;
                public string[] FlagLabels;

                /// <summary>
                /// Kind is left at its default, which is Text.
                /// </summary>
                public static FieldSpec Text(string label, string key)
                {
                    return new FieldSpec { Label = label, Key = key };
                }

                public static FieldSpec Check(string label, string key)
                {
                    return new FieldSpec { Label = label, Key = key, Kind = FieldKind.Check };
                }

                /// <summary>
                /// The captions array is stored as FlagLabels next to flags; nothing here checks
                /// that the two arrays have the same length.
                /// </summary>
                public static FieldSpec Flag(string label, string key, string[] flags,
                    string[] captions)
                {
                    return new FieldSpec
                    {
                        Label = label,
                        Key = key,
                        Kind = FieldKind.Flags,
                        Flags = flags,
                        FlagLabels = captions
                    };
                }
            }

            /// <summary>
            /// Fixed layout with a "Basics" page of nineteen text fields and a "Disable" page with
            /// one checkbox. Unlike Group and ByRule it does not consult _loaded, so every field is
            /// listed whether or not the record has that key.
            /// </summary>
            private static PageSpec[] MagicPages()
            {
                return new[]
                {
                    new PageSpec
                    {
                        Title = "Basics",
                        Fields = new[]
                        {
                            FieldSpec.Text("SkillName", "Name"),
                            FieldSpec.Text("Skill icon", "Icon"),
                            FieldSpec.Text("Level 1", "Level1"),
                            FieldSpec.Text("Level 2", "Level2"),
                            FieldSpec.Text("Level 3", "Level3"),
                            FieldSpec.Text("Points 1", "Need1"),
                            FieldSpec.Text("Points 2", "Need2"),
                            FieldSpec.Text("Points 3", "Need3"),
                            FieldSpec.Text("Base mp", "BaseCost"),
                            FieldSpec.Text("MP increase", "LevelCost"),
                            FieldSpec.Text("Base delay", "DelayBase"),
                            FieldSpec.Text("Decrease / level", "DelayReduction"),
                            FieldSpec.Text("Range", "Range"),
                            FieldSpec.Text("Min base dmg", "PowerBase"),
                            FieldSpec.Text("Max base extra", "PowerBonus"),
                            FieldSpec.Text("Min lvl3 dmg", "MPowerBase"),
                            FieldSpec.Text("Max lvl3 extra", "MPowerBonus"),
                            FieldSpec.Text("Multiplyer base", "MultiplierBase"),
                            FieldSpec.Text("Multiplyer boost", "MultiplierBonus")
                        }
                    },
                    new PageSpec
                    {
                        Title = "Disable",
                        Fields = new[]
                        {
                            FieldSpec.Check("Disabled", "Disabled")
                        }
                    }
                };
            }

            /// <summary>
            /// Fixed single-page layout of ten fields, seven text and three checkboxes, also built
            /// without checking _loaded.
            /// </summary>
            private static PageSpec[] ShopPages()
            {
                return new[]
                {
                    new PageSpec
                    {
                        Title = "Item Details",
                        Fields = new[]
                        {
                            FieldSpec.Text("Gold Price", "GoldPrice"),
                            FieldSpec.Text("Credit Price", "CreditPrice"),
                            FieldSpec.Text("Count", "Count"),
                            FieldSpec.Text("Class Section", "Class"),
                            FieldSpec.Text("Category", "Category"),
                            FieldSpec.Text("Stock", "Stock"),
                            FieldSpec.Check("Player Limit", "iStock"),
                            FieldSpec.Check("Sale Item", "Deal"),
                            FieldSpec.Check("Top Item", "TopItem"),
                            FieldSpec.Text("Item", "ItemIndex")
                        }
                    }
                };
            }

            /// <summary>
            /// Returns the given keys that are loaded, keeping the caller's order and any repeats;
            /// for example Present("A", "B", "A") with only "A" loaded gives ["A", "A"].
            /// </summary>
            private System.Collections.Generic.List<string> Present(params string[] keys)
            {
                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                for (int index = 0; index < keys.Length; index++)
                    if (_loaded.Contains(keys[index]))
                        list.Add(keys[index]);

                return list;
            }

            /// <summary>
            /// Copies the keys into a new list and sorts that copy, leaving the source sequence
            /// untouched.
            /// </summary>
            private static System.Collections.Generic.List<string> Ordered(
                System.Collections.Generic.IEnumerable<string> keys)
            {
                System.Collections.Generic.List<string> list =
                    new System.Collections.Generic.List<string>(keys);
                list.Sort(CompareKeys);
                return list;
            }

            /// <summary>
            /// Orders by the first number in each key, then by ordinal text. For example "Exp9"
            /// sorts before "Exp10" because 9 &lt; 10, whereas a plain ordinal compare would put
            /// "Exp10" first. Keys with no digits get int.MaxValue, which places them after
            /// numbered keys and leaves ties between them to the text compare.
            /// </summary>
            private static int CompareKeys(string left, string right)
            {
                int byNumber = FirstNumber(left).CompareTo(FirstNumber(right));
                if (byNumber != 0)
                    return byNumber;

                return string.CompareOrdinal(left, right);
            }

            /// <summary>
            /// Reads only the first unbroken run of ASCII digits: "Need12a3" yields 12, since the
            /// loop stops at the first non-digit once digits have been seen. Characters before the
            /// run, including a minus sign, are skipped, so "-5" yields 5.
            /// </summary>
            private static int FirstNumber(string key)
            {
                int value = 0;
                bool found = false;
                for (int index = 0; index < key.Length; index++)
                {
                    if (key[index] < '0' || key[index] > '9')
                    {
                        if (found)
                            break;

                        continue;
                    }

                    found = true;
                    // Accumulates digits left to right; for "Lv23" the value goes 0*10+2 = 2, then
                    // 2*10+3 = 23.
                    value = value * 10 + key[index] - '0';
                }

                return found ? value : int.MaxValue;
            }

            /// <summary>
            /// Builds pages from rules made of explicit keys plus an optional name prefix. The
            /// shared used set gives each key to the first rule that claims it, so a key matched by
            /// two rules appears on only one page.
            /// </summary>
            private PageSpec[] ByRule((string Title, string[] Keys, string Prefix)[] rules)
            {
                System.Collections.Generic.List<PageSpec> pages = new System.Collections.Generic.List<PageSpec>();
                System.Collections.Generic.HashSet<string> used =
                    new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);

                for (int page = 0; page < rules.Length; page++)
                {
                    System.Collections.Generic.List<string> keys = new System.Collections.Generic.List<string>();

                    // Explicit keys are taken in the order listed, skipping any that are not
                    // loaded or were already placed by an earlier rule.
                    if (rules[page].Keys != null)
                        for (int index = 0; index < rules[page].Keys.Length; index++)
                            if (_loaded.Contains(rules[page].Keys[index]) && used.Add(rules[page].Keys[index]))
                                keys.Add(rules[page].Keys[index]);

                    // A null or empty prefix means the rule takes only its explicit keys, and in
                    // that case the page keeps their listed order.
                    if (!string.IsNullOrEmpty(rules[page].Prefix))
                    {
                        // The set's enumeration order is not defined, which is why the page's keys
                        // are sorted after prefix matching; that sort also reorders the rule's
                        // explicit keys among the prefixed ones.
                        foreach (string key in _loaded)
                            if (key.StartsWith(rules[page].Prefix, System.StringComparison.Ordinal) &&
                                used.Add(key))
                                keys.Add(key);

                        keys.Sort(CompareKeys);
                    }

                    // A rule that matched no loaded key produces no page, so titles for absent
                    // data never appear.
                    if (keys.Count == 0)
                        continue;

                    // Specs decides per key whether the field is a checkbox or text, using _types.
                    pages.Add(new PageSpec
                    {
                        Title = rules[page].Title,
                        Fields = Specs(keys).ToArray()
                    });
                }

                // Every loaded key no rule claimed goes, sorted, onto a trailing "More" page, so
                // no loaded field is left out of the form.
                System.Collections.Generic.List<string> rest =
                    new System.Collections.Generic.List<string>();
                foreach (string key in _loaded)
                    if (!used.Contains(key))
                        rest.Add(key);

                if (rest.Count > 0)
                {
                    rest.Sort(CompareKeys);
                    pages.Add(new PageSpec { Title = "More", Fields = Specs(rest).ToArray() });
                }

                // With nothing loaded the result is a single empty "Fields" page, so callers
                // always get at least one page.
                if (pages.Count == 0)
                    pages.Add(new PageSpec { Title = "Fields", Fields = System.Array.Empty<FieldSpec>() });

                return pages.ToArray();
            }

            /// <summary>
            /// Makes one field per key in the given order; repeated keys yield repeated fields.
            /// </summary>
            private System.Collections.Generic.List<FieldSpec> Specs(System.Collections.Generic.IEnumerable<string> keys)
            {
                System.Collections.Generic.List<FieldSpec> result = new System.Collections.Generic.List<FieldSpec>();
                foreach (string key in keys)
                {
                    string label = Friendly(key);
                    string type;
                    // The type comparison ignores case, so "BOOL" and "boolean" also give a
                    // checkbox.
                    bool check = _types.TryGetValue(key, out type) &&
                                 (type.Equals("bool", System.StringComparison.OrdinalIgnoreCase) ||
                                  type.Equals("Boolean", System.StringComparison.OrdinalIgnoreCase));

                    result.Add(check ? FieldSpec.Check(label, key) : FieldSpec.Text(label, key));
                }

                return result;
            }

            /// <summary>
            /// Like ByRule but with explicit keys only and without the first-claim rule: the result
            /// of used.Add is ignored, so a key listed in two groups appears on both pages. Keys
            /// keep the group's listed order.
            /// </summary>
            private PageSpec[] Group((string Title, string[] Keys)[] groups)
            {
                System.Collections.Generic.List<PageSpec> pages = new System.Collections.Generic.List<PageSpec>();
                System.Collections.Generic.HashSet<string> used =
                    new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);

                for (int page = 0; page < groups.Length; page++)
                {
                    System.Collections.Generic.List<string> on = new System.Collections.Generic.List<string>();
                    for (int index = 0; index < groups[page].Keys.Length; index++)
                    {
                        if (!_loaded.Contains(groups[page].Keys[index]))
                            continue;

                        on.Add(groups[page].Keys[index]);
                        used.Add(groups[page].Keys[index]);
                    }

                    if (on.Count == 0)
                        continue;

                    pages.Add(new PageSpec { Title = groups[page].Title, Fields = Specs(on).ToArray() });
                }

                System.Collections.Generic.List<string> remainder =
                    new System.Collections.Generic.List<string>();
                // The leftover keys are not sorted here, so the "More" page follows the set's
                // enumeration order, unlike ByRule which sorts its leftovers.
                foreach (string key in _loaded)
                    if (!used.Contains(key))
                        remainder.Add(key);

                if (remainder.Count > 0)
                    pages.Add(new PageSpec { Title = "More", Fields = Specs(remainder).ToArray() });

                // Same fallback as in ByRule: one empty "Fields" page when no key is loaded.
                if (pages.Count == 0)
                    pages.Add(new PageSpec { Title = "Fields", Fields = System.Array.Empty<FieldSpec>() });

                return pages.ToArray();
            }

            /// <summary>
            /// Page titles with their keys, in the shape Group takes. Each call builds new arrays,
            /// so changing a result does not affect later calls. Any loaded key outside these five
            /// lists lands on Group's "More" page.
            /// </summary>
            private static (string Title, string[] Keys)[] ConfigGroups()
            {
                return new (string Title, string[] Keys)[]
                {
                    ("Version", new[] { "VersionPath", "CheckVersion", "RelogDelay",
                        "Multithreaded", "ThreadLimit", "SpawnMultiplier" }),
                    ("Network", new[] { "IPAddress", "Port", "TimeOut", "MaxUser",
                        "MaxIP", "StartHTTPService", "HTTPIPAddress", "HTTPTrustedIPAddress" }),
                    ("Permissions", new[] { "AllowNewAccount", "AllowChangePassword",
                        "AllowLogin", "AllowNewCharacter", "AllowDeleteCharacter", "AllowStartGame" }),
                    ("Database", new[] { "SaveDelay" }),
                    ("Optional", new[] { "SafeZoneBorder", "SafeZoneHealing",
                        "GameMasterEffect", "LineMessageTimer" })
                };
            }

            /// <summary>
            /// Turns a key into a caption; the first matching step wins. "Exp" followed by an
            /// integer becomes "Level N", a key with a dot after its first character has every dot
            /// replaced by a space, and otherwise a fixed table is consulted, falling back to the
            /// key itself.
            /// </summary>
            private static string Friendly(string key)
            {
                int level;
                // "Exp12" gives "Level 12"; "ExpRate" fails the integer parse and reaches the
                // table, which gives "Exp Rate".
                if (key.StartsWith("Exp", System.StringComparison.Ordinal) &&
                    int.TryParse(key.Substring(3), out level))
                    return "Level " + level;

                // A dot at index 0 is not treated as a separator, so ".x" goes on to the table
                // and, unless listed, comes back unchanged; "a.b.c" becomes "a b c".
                if (key.IndexOf('.') > 0)
                    return key.Replace('.', ' ');

                switch (key)
                {
                    case "VersionPath":
                        return "Version Path";
                    case "CheckVersion":
                        return "Check for client version";
                    case "RelogDelay":
                        return "Relog Delay";
                    case "ThreadLimit":
                        return "Thread count";
                    case "SpawnMultiplier":
                        return "Spawn multiplier";
                    case "IPAddress":
                        return "IP Address";
                    case "TimeOut":
                        return "TimeOut";
                    case "MaxUser":
                        return "Max User";
                    case "MaxIP":
                        return "Max IP";
                    case "StartHTTPService":
                        return "Start HTTP Service";
                    case "HTTPIPAddress":
                        return "HTTP IP Address";
                    case "HTTPTrustedIPAddress":
                        return "HTTP Trusted IP";
                    case "AllowNewAccount":
                        return "Allow New Account";
                    case "AllowChangePassword":
                        return "Allow Password Change";
                    case "AllowLogin":
                        return "Allow Login";
                    case "AllowNewCharacter":
                        return "Allow New Character";
                    case "AllowDeleteCharacter":
                        return "Allow Character Deletion";
                    case "AllowStartGame":
                        return "Allow Start Game";
                    case "SaveDelay":
                        return "Save Delay";
                    case "SafeZoneBorder":
                        return "Show SafeZone Borders";
                    case "SafeZoneHealing":
                        return "SafeZone Healing";
                    case "GameMasterEffect":
                        return "Game Master Effect";
                    case "LineMessageTimer":
                        return "Line Message (min)";
                    case "FishingAttempts":
                        return "Attempts / round";
                    case "FishingSuccessStart":
                        return "Success Rate Start %";
                    case "FishingSuccessMultiplier":
                        return "Success Rate Multiplier";
                    case "FishingDelay":
                        return "Delay / ms";
                    case "FishingMobSpawnChance":
                        return "Mob Spawn Chance %";
                    case "FishingMonster":
                        return "Mob Spawn";
                    case "MailAutoSendGold":
                        return "Auto Send Gold";
                    case "MailAutoSendItems":
                        return "Auto Send Items";
                    case "MailFreeWithStamp":
                        return "Free with stamp";
                    case "MailCostPer1KGold":
                        return "Cost Per 1k";
                    case "MailItemInsurancePercentage":
                        return "Insurance %";
                    case "GoodsOn":
                        return "Goods Resold";
                    case "GoodsMaxStored":
                        return "Max Goods Stored";
                    case "GoodsBuyBackTime":
                        return "Buy Back Time / Mins";
                    case "GoodsBuyBackMaxStored":
                        return "Max Buy Back Stored";
                    case "OnlyRefineWeapon":
                        return "Only Weapon Refining";
                    case "RefineBaseChance":
                        return "Base Success Chance";
                    case "RefineTime":
                        return "Refine Time (min)";
                    case "RefineIncrease":
                        return "Normal Stat Increase";
                    case "RefineCritChance":
                        return "Critical Chance";
                    case "RefineCritIncrease":
                        return "Crit Increase";
                    case "RefineWepStatReduce":
                        return "Weapon Diminish";
                    case "RefineItemStatReduce":
                        return "Item Diminish";
                    case "RefineCost":
                        return "Refine Cost";
                    case "RefineOreName":
                        return "Ore Name";
                    case "WeddingRingRecall":
                        return "Recall with Wedding Ring";
                    case "LoverEXPBonus":
                        return "Bonus % Experience";
                    case "MarriageCooldown":
                        return "Marriage Cooldown (Days)";
                    case "MarriageLevelRequired":
                        return "Marriage Required Level";
                    case "ReplaceWedRingCost":
                        return "Replace Ring Cost";
                    case "MentorSkillBoost":
                        return "Mentee 2x Skill Speed";
                    case "MentorLevelGap":
                        return "Mentor Level Gap";
                    case "MentorLength":
                        return "Mentor Length (Days)";
                    case "MentorDamageBoost":
                        return "Mentor Damage Boost";
                    case "MentorExpBoost":
                        return "Mentee EXP Boost";
                    case "MenteeExpBank":
                        return "EXP to Mentor %";
                    case "GemStatIndependent":
                        return "Gem Stat Independent";
                    // The table is keyed only on the name, so any record with an "Enabled" key
                    // gets this caption.
                    case "Enabled":
                        return "Enable Dragon";
                    case "MapFileName":
                        return "Map File Name";
                    case "MonsterName":
                        return "Monster Name";
                    case "BodyName":
                        return "Body Name";
                    case "DropAreaTop":
                        return "Drop Top X, Y";
                    case "DropAreaBottom":
                        return "Drop Bottom X, Y";
                    case "RequiredLevel":
                        return "Min Owner Level";
                    case "PointPerLevel":
                        return "Points / level";
                    case "ExpRate":
                        return "Exp Rate";
                    case "NewbieGuild":
                        return "Newbie Guild";
                    case "NewbieGuildMaxSize":
                        return "Newbie Guild Size";
                    case "NewbieGuildBuffEnabled":
                        return "Newbie Guild Buff";
                    case "NewbieGuildExpBuff":
                        return "Newbie Exp %";
                    case "MemberCap":
                        return "Member cap";
                    case "WarCost":
                        return "Cost (Gold)";
                    case "WarTime":
                        return "Length (Minutes)";
                    case "SparePoints":
                        return "Spare points";
                    case "Membercount":
                        return "Members";
                    case "PvpCanFreeze":
                        return "Can Freeze";
                    case "PvpCanResistPoison":
                        return "Can Resist Poison";
                    case "PvpCanResistMagic":
                        return "Can Resist Magic";
                    case "AccountID":
                        return "Account ID";
                    case "UserName":
                        return "User Name";
                    case "BirthDate":
                        return "Birth Date";
                    case "SecretQuestion":
                        return "Secret Question";
                    case "SecretAnswer":
                        return "Secret Answer";
                    case "EMailAddress":
                        return "E-Mail Address";
                    case "BanReason":
                        return "Ban Reason";
                    // Unlisted keys, such as "Name", display as the raw key.
                    default:
                        return key;
                }
            }
        }
        /// <summary>
        /// Tabs of the server window dialog; member order sets the underlying values, starting from
        /// 0 for Logs.
        /// </summary>
        private enum Tab
        {
            Logs,
            Debug,
            Chat,
            Players,
            Idle,
            Mcp,
            Analytics,
            Agents,
        }

        /// <summary>
        /// Holds one player's data for the players list; Class, Gender and FriendFrom are stored
        /// but Line does not print them.
        /// </summary>
        private struct PlayerRow
        {
            public int Index;
            public string Name;
            public int Level;
            public byte Class;
            public byte Gender;
            public string Account, Ip, Map;
            public bool Fly, Pk, Show, God;
            public byte FriendFrom;

            /// <summary>One text line, so that list line N+1 is row N.</summary>
            public string Line()
            {
                // Example: Index 3, Name "Ann", Level 40, Map "M1", Account "acc", Ip "ip", with
                // Fly and God true, gives "3 Ann Lv40 M1 [acc ip] fly god". Each set flag adds a
                // word preceded by a space, always in the order fly, pk, show, god.
                return string.Format("{0} {1} Lv{2} {3} [{4} {5}]{6}{7}{8}{9}", Index, Name, Level, Map, Account, Ip,
                    Fly ? " fly" : string.Empty, Pk ? " pk" : string.Empty, Show ? " show" : string.Empty, God ? " god" : string.Empty);
            }
        }
    }
}
