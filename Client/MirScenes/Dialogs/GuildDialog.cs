using System.Collections.Generic;
using Client.MirControls;

namespace Client.MirScenes.Dialogs
{
    /// <summary>The player's guild as the server sends it: only its ranks and their members.</summary>
    public sealed class GuildDialog : MirControl
    {
        public List<GuildRank> Ranks = new List<GuildRank>();

        public GuildDialog()
        {
            Visible = false;
        }
    }
}
