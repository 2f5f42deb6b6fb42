// Stand-in for the game's API (chat command abbreviations), written from the mods' calls.
namespace Vintagestory.API.Common.CommandAbbr
{
    /// <summary>Mods import this namespace but call nothing in it; a type keeps it in the assembly</summary>
    class NamespaceMarker { }
}
