/*
 * Holds private state for a nested MirControl editor inside ServerWindowDialog: a constant of 5, a
 * label, two integers and two flags, with no logic of its own in this part.
 */
using System.Windows.Forms;
using Client.MirControls;
using Client.MirScenes;
using Client.MirScenes.Dialogs;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class ServerWindowDialog
    {
        private sealed partial class ConfigRecordEditor : MirControl
        {
            private const int MorePage = 5;

            private MirLabel _moreTab;
            private int _moreX;
            private int _page;
            private bool _ready, _showing;
        }
    }
}
