namespace Client.MirObjects
{
    /// <summary>An object on the map; the player's own is MapObject.User.</summary>
    public abstract class MapObject
    {
        public static UserObject User;

        public string Name = string.Empty;
    }

    public sealed class UserObject : MapObject
    {
        public string GuildName = string.Empty;
    }
}
