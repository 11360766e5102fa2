/*
 * Stand-in for the native mapping engine (not the engine itself): progress, message and
 * child-layer notifications.
 *
 * Progress: each long operation (a load, and the long operations of the other files) calls
 * PROGRESS_START with its status text, PROGRESS_UPDATE_PERCENT as it goes, and PROGRESS_STOP.
 * A non-zero answer to START, UPDATE_PERCENT or CHECK_CANCEL cancels the operation, which then
 * fails with Error_OperationCanceled. A callback registered for the calling thread
 * (GM_SetProgressCallbackThread) wins over the global one.
 * Messages: GM_LogMessage and warnings go to the message callback of the calling thread when one
 * is registered thread-locally, else to the global one, else to standard error.
 * Child layers: the callback hears ChildLayerOp_Load when a layer is loaded and
 * ChildLayerOp_Close just before one is closed.
 */
#include "gm.h"

#include <stdio.h>

enum { PROGRESS_START, PROGRESS_UPDATE_STATUS, PROGRESS_UPDATE_PERCENT, PROGRESS_STOP };

typedef uint8_t (*ProgressFunc)(uint32_t aOperationIdx, uint8_t aUpdateType, const char *aStatus, uint32_t aPercent);
typedef void (*MessageFunc)(const char *aMessage);
typedef void (*ChildLayerFunc)(void *aChildLayer, uint8_t aOp, void *aParentLayer, void *aUserData, void *aReserved);

static ProgressFunc sProgress;
static __thread ProgressFunc tProgress;
static MessageFunc sMessage;
static __thread MessageFunc tMessage;
static ChildLayerFunc sChildLayer;
static void *sChildLayerUserData;
static uint32_t sNextOperation;

static ProgressFunc progress_func(void)
{
    return tProgress ? tProgress : sProgress;
}

uint32_t progress_start(const char *aStatus, int *aCanceled)
{
    uint32_t op = ++sNextOperation;
    ProgressFunc func = progress_func();
    *aCanceled = func && func(op, PROGRESS_START, aStatus, 0) != 0;
    return op;
}

int progress_percent(uint32_t aOperation, uint32_t aPercent)
{
    ProgressFunc func = progress_func();
    return func && func(aOperation, PROGRESS_UPDATE_PERCENT, "", aPercent) != 0;
}

void progress_stop(uint32_t aOperation)
{
    ProgressFunc func = progress_func();
    if (func)
        func(aOperation, PROGRESS_STOP, "", 100);
}

void notify_message(const char *aMessage)
{
    MessageFunc func = tMessage ? tMessage : sMessage;
    if (func)
        func(aMessage);
    else
        fprintf(stderr, "[engine] %s\n", aMessage);
}

void notify_child_layer(void *aChildLayer, uint8_t aOp, void *aParentLayer)
{
    if (sChildLayer)
        sChildLayer(aChildLayer, aOp, aParentLayer, sChildLayerUserData, NULL);
}

/* ---- notification entry points ---- */

EXPORT void GM_SetProgressCallback(ProgressFunc aCallbackFunc)
{
    sProgress = aCallbackFunc;
}

EXPORT GM_Error_t32 GM_SetProgressCallbackThread(ProgressFunc aCallbackFunc)
{
    tProgress = aCallbackFunc;
    return Error_None;
}

EXPORT void GM_SetMessageCallback(MessageFunc aCallBackFunc)
{
    sMessage = aCallBackFunc;
}

EXPORT void GM_SetMessageCallbackEx(MessageFunc aCallBackFunc, uint8_t aThreadLocal, void *aReserved)
{
    (void)aReserved;
    if (aThreadLocal)
        tMessage = aCallBackFunc;
    else
        sMessage = aCallBackFunc;
}

EXPORT void GM_SetChildLayerOpCallback(ChildLayerFunc aCallbackFunc, void *aUserData)
{
    sChildLayer = aCallbackFunc;
    sChildLayerUserData = aUserData;
}
