/*
 * Sets each requirement's m_amount from the array at the same index, all or nothing. Null arrays,
 * different lengths, or any null entry or null m_resItem return false before any amount is
 * written, so a failed call changes nothing.
 */
namespace SelnoVan.ValheimNamekeeper
{
    internal static class RecipeRequirementAmounts
    {
        internal static bool TryApply(Piece.Requirement[] requirements,
            int[] amounts)
        {
            if (requirements == null || amounts == null ||
                requirements.Length != amounts.Length)
            {
                return false;
            }
            for (int index = 0; index < requirements.Length; index++)
            {
                if (requirements[index] == null ||
                    requirements[index].m_resItem == null)
                {
                    return false;
                }
            }
            for (int index = 0; index < requirements.Length; index++)
            {
                requirements[index].m_amount = amounts[index];
            }
            return true;
        }
    }
}
