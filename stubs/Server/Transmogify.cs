// Stand-in for the game server's transmogify: the looks every player knows, from data/looks.txt,
// the windows opened as an NPC would ("transmog NAME [armour]" on the console), and
// ClientPackets.TransmogifyItem, which gives the item the look for the look's credit cost and sends
// the item back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    public static partial class Program
    {
        static readonly List<UserItem> Looks = ReadData("looks.txt", f => new UserItem
        {
            Info = new ItemInfo { Name = f[0], Type = (ItemType)Enum.Parse(typeof(ItemType), f[1]), Grade = (ItemGrade)Enum.Parse(typeof(ItemGrade), f[2]) },
        });

        static readonly Dictionary<ItemGrade, uint> LookCosts = new() { [ItemGrade.Peerless] = 500, [ItemGrade.VeryRare] = 400, [ItemGrade.Rare] = 300, [ItemGrade.Superior] = 200 };

        static ServerPackets.TransmogifyInfo TransmogifyInfo(Connection c) => new()
        {
            Credit = c.Account.Credits,
            Items = Looks.Where(l => l.Info.Type != ItemType.Armour).ToList(),
            Armours = Looks.Where(l => l.Info.Type == ItemType.Armour).ToList(),
        };

        static void OpenTransmogify(string[] args)
        {
            Player(args, 1, "transmog NAME [armour]", (c, g) => Send(c, new ServerPackets.OpenTransmogify { Armour = args.Length > 1 && args[1] == "armour" }));
        }

        static void Transmogify(Connection c, ClientPackets.TransmogifyItem p)
        {
            lock (Lock)
            {
                GameState g = State(c.Character);
                UserItem item = g.User.Bag.Concat(g.User.Worn).FirstOrDefault(i => i.UniqueID == p.TargetItemUniqueID);
                UserItem look = Looks.FirstOrDefault(l => l.Info.Name == p.TransmogifyItemtarget.Info.Name);
                uint cost = look != null && LookCosts.TryGetValue(look.Info.Grade, out uint price) ? price : 100;
                string refusal = item == null ? "You do not have that item."
                    : look == null ? "You do not know that look."
                    : (item.Info.Type == ItemType.Armour) != (look.Info.Type == ItemType.Armour) ? "An armour takes an armour's look, and only an armour does."
                    : item.Info.Unique != SpecialItemMode.None ? "Artifacts cannot be transmogified."
                    : c.Account.Credits < cost ? "You need " + cost + " credits for that look."
                    : null;
                if (refusal != null)
                {
                    Send(c, new ServerPackets.Chat { Message = refusal });
                    return;
                }
                c.Account.Credits -= cost;
                item.Look = look.Info.Name;
                Activity(c.Character.Info.Name + "'s " + item.FriendlyName + " now looks like " + item.Look + " (" + cost + " credits)");
                Send(c, Information(g, false));
                Send(c, TransmogifyInfo(c));
            }
        }
    }
}
