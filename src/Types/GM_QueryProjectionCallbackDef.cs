/*
 * Delegate asking the caller for a projection and elevation units near a given position. Both come
 * back through out parameters.
 */
namespace GlobalMapper.Types
{
    public delegate byte GM_QueryProjectionCallbackDef(out GM_Projection_t aProj, GM_Point_t aInitialPos, out GM_ElevUnits_t8 aElevUnits);
}
