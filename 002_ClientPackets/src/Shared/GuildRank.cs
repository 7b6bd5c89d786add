using System.Collections.Generic;

namespace Shared;

/// <summary>A rank of a guild and its members; the rank with Index 0 is the leader's.</summary>
public sealed class GuildRank
{
    public int Index;
    public string Name = string.Empty;
    public List<GuildMember> Members = new List<GuildMember>();
}

public sealed class GuildMember
{
    public string name = string.Empty;
}
