namespace ArtificerRework
{
    // Modo del rework, compartido por todas las skills del Artificer: reemplazo
    // completo (default) o agregado de variantes de rework junto a las existentes
    // (que entonces no se tocan).
    public enum ReworkMode
    {
        /// <summary>
        /// Replace swaps the skills out entirely.
        /// </summary>
        Replace,
        /// <summary>
        /// AddVariant adds the reworked skills alongside the originals, which are left unchanged.
        /// </summary>
        AddVariant
    }
}
