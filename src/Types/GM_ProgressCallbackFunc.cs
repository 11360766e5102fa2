/*
 * Delegate type for progress callbacks. It receives an operation index, update kind, status text
 * and percent, and returns a byte.
 */
namespace GlobalMapper.Types
{
    public delegate byte GM_ProgressCallbackFunc(uint aOperationIdx, GM_ProgressUpdate_t8 aUpdateType, string aStatus, uint aPercent);
}
