/*
 * Makes per-instance copies of a piece's requirement list, keeping each field but letting
 * RoofMigration.CanRefund(included) switch off recovery.
 */
namespace SelnoVan.ValheimNamekeeper
{
    internal static class RoofRequirements
    {
        /// <summary>
        /// Requirements are copied per instance so each piece can change refund flags without
        /// editing the shared prefab array.
        /// </summary>
        internal static Piece.Requirement[] ForInstance(
            Piece.Requirement[] original, bool included)
        {
            // An empty array gives an empty copy; a null array throws at its Length.
            Piece.Requirement[] copy = new Piece.Requirement[original.Length];
            for (int index = 0; index < copy.Length; index++)
            {
                Piece.Requirement source = original[index];
                // Recovery stays on only when the source had it and CanRefund agrees, so a
                // requirement never gains a refund it lacked.
                copy[index] = new Piece.Requirement
                {
                    m_resItem = source.m_resItem,
                    m_amount = source.m_amount,
                    m_amountPerLevel = source.m_amountPerLevel,
                    m_extraAmountOnlyOneIngredient = source.m_extraAmountOnlyOneIngredient,
                    m_upgraderResource = source.m_upgraderResource,
                    m_recover = source.m_recover && RoofMigration.CanRefund(included),
                };
            }
            return copy;
        }
    }
}
