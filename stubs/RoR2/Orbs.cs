// Stand-in for the game's RoR2.Orbs namespace: src/ imports it and uses none of its types.
namespace RoR2.Orbs
{
    internal static class OrbNamespace { }
}
