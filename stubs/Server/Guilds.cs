// Stand-in for the game server's guilds and guild territories: territories seeded from
// data/territories.txt, a character's guild set by the console ("guild NAME GUILD"), the territory
// page pushed by the console ("territories") and bought with ClientPackets.PurchaseGuildTerritory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    public static partial class Program
    {
        static readonly List<ServerPackets.GuildTerritoryPage.Entry> Territories = ReadData("territories.txt", f => new ServerPackets.GuildTerritoryPage.Entry
        {
            MapTitle = f[0], Status = f[1], Owner = f[2], Leader = f[3], Price = uint.Parse(f[4]),
        });

        /// <summary>Each character's guild, by character name.</summary>
        static readonly Dictionary<string, string> Guilds = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>The fields of each line of a data file beside the server, split at '|'.</summary>
        static List<T> ReadData<T>(string file, Func<string[], T> make) => Lines(file).Select(l => make(l.Split('|'))).ToList();

        static ServerPackets.GuildTerritoryPage TerritoryPage()
        {
            lock (Lock) return new ServerPackets.GuildTerritoryPage { Entries = Territories.Select(t => new ServerPackets.GuildTerritoryPage.Entry { MapTitle = t.MapTitle, Status = t.Status, Owner = t.Owner, Leader = t.Leader, Price = t.Price }).ToList() };
        }

        /// <summary>A guild's ranks: the leader (its first member), then the rest.</summary>
        static List<GuildRank> Ranks(string guild)
        {
            List<string> members = Guilds.Where(g => string.Equals(g.Value, guild, StringComparison.OrdinalIgnoreCase)).Select(g => g.Key).ToList();
            List<GuildRank> ranks = new() { new GuildRank { Index = 0, Name = "Leader" }, new GuildRank { Index = 1, Name = "Members" } };
            for (int i = 0; i < members.Count; i++) ranks[i == 0 ? 0 : 1].Members.Add(new GuildMember { name = members[i] });
            return ranks;
        }

        static void SetGuild(string[] args)
        {
            if (args.Length < 1) { Log("Usage: guild NAME [GUILD]"); return; }
            string guild = args.Length > 1 ? args[1] : string.Empty;
            List<Connection> targets;
            lock (Lock)
            {
                if (guild.Length == 0) Guilds.Remove(args[0]);
                else Guilds[args[0]] = guild;
                targets = Connections.Where(x => x.InGame && Guilds.TryGetValue(x.Character.Info.Name, out string g) && string.Equals(g, guild, StringComparison.OrdinalIgnoreCase)
                    || x.InGame && string.Equals(x.Character.Info.Name, args[0], StringComparison.OrdinalIgnoreCase)).ToList();
            }
            foreach (Connection c in targets)
                SendGuild(c);
            Log(args[0] + (guild.Length == 0 ? " left the guild" : " is in the guild " + guild));
        }

        static void SendGuild(Connection c)
        {
            ServerPackets.GuildStatus status;
            lock (Lock)
            {
                string guild = Guilds.TryGetValue(c.Character.Info.Name, out string g) ? g : string.Empty;
                status = new ServerPackets.GuildStatus { GuildName = guild, Ranks = guild.Length == 0 ? new List<GuildRank>() : Ranks(guild) };
            }
            Send(c, status);
        }

        static void PurchaseTerritory(Connection c, ClientPackets.PurchaseGuildTerritory p)
        {
            string error = null;
            lock (Lock)
            {
                string buyer = c.Character != null && Guilds.TryGetValue(c.Character.Info.Name, out string g) ? g : null;
                ServerPackets.GuildTerritoryPage.Entry territory = Territories.FirstOrDefault(t => t.Price > 0 && string.Equals(t.Owner, p.Owner, StringComparison.OrdinalIgnoreCase));
                if (buyer == null) error = "You need a guild to buy a territory.";
                else if (territory == null) error = "That territory is not for sale.";
                else if (string.Equals(territory.Owner, buyer, StringComparison.OrdinalIgnoreCase)) error = "Your guild already holds that territory.";
                else
                {
                    Activity(buyer + " bought " + territory.MapTitle + " from " + territory.Owner + " for " + territory.Price);
                    territory.Owner = buyer;
                    territory.Leader = Ranks(buyer)[0].Members.FirstOrDefault()?.name ?? string.Empty;
                    territory.Status = "Held";
                    territory.Price = 0;
                }
            }
            if (error != null) Send(c, new ServerPackets.Chat { Message = error });
            else Send(c, TerritoryPage());
        }
    }
}
