// Stand-in for the game server's database behind the server window's Database panel.
using System.IO;
using Client.Admin;

namespace Server
{
    public static partial class Program
    {
        // Answers the Database panel's ops under Lock; NotSupported for an op of another area.
        static string AnswerDatabase(Connection c, ServerAdminOp op, BinaryReader r, BinaryWriter w)
        {
            return NotSupported;
        }
    }
}
