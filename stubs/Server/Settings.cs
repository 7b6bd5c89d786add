// Stand-in for the game server's settings behind the server window's Config panel, its monsters,
// analytics, bug reports and experience lists.
using System.IO;
using Client.Admin;

namespace Server
{
    public static partial class Program
    {
        // Answers the Config, Analytics, Bugs and Exp panels' ops under Lock; NotSupported for an op of another area.
        static string AnswerSettings(Connection c, ServerAdminOp op, BinaryReader r, BinaryWriter w)
        {
            return NotSupported;
        }
    }
}
