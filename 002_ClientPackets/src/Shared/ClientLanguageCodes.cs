/*
 * Maps a language byte to ClientLanguage, and a language to its display name.
 */
namespace Shared;

public static class ClientLanguageCodes
{
    /// <summary>A byte that names no language reads as English.</summary>
    public static ClientLanguage FromByte(byte value)
    {
        return System.Enum.IsDefined(typeof(ClientLanguage), value) ? (ClientLanguage)value : ClientLanguage.English;
    }

    public static string ToDisplayName(ClientLanguage language)
    {
        // Only ChineseSimplified gets a custom label; other values show their enum name.
        return language == ClientLanguage.ChineseSimplified ? "Chinese (Simplified)" : language.ToString();
    }
}
