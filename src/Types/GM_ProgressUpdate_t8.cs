/*
 * Kinds of progress update as one-byte codes 0 to 7. PROGRESS_NUM_TYPES is 8, the count.
 */
namespace GlobalMapper.Types
{
    public enum GM_ProgressUpdate_t8 : byte
    {
        PROGRESS_START,
        PROGRESS_UPDATE_STATUS,
        PROGRESS_UPDATE_PERCENT,
        PROGRESS_STOP,
        PROGRESS_RENDER_UPDATE,
        PROGRESS_DOWNLOAD_FAILED,
        PROGRESS_UPDATE_CAPTION,
        PROGRESS_CHECK_CANCEL,
        PROGRESS_NUM_TYPES
    }
}
