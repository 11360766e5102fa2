/*
 * Stand-in for the native mapping engine (not the engine itself): scripts, workspaces and map
 * layout files.
 *
 * The stand-in's plain script form, one command per line (blank lines and lines starting with
 * '#' are skipped):
 *   LOAD <file name>         loads the file as GM_LoadLayer does
 *   DESC <text>              sets the description of the layer loaded last
 *   HIDE                     disables the layer loaded last
 * A workspace is a script in this form. A line the stand-in cannot run stops the script with
 * Error_NotSupported (a LOAD that fails, with the load's error) and is reported through the
 * message callback; the layers loaded before it stay loaded and are returned.
 */
#include "gm.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static char *sMapLayout;                /* text of the last map layout file loaded */

char *read_file(const char *aFilename, long *aSize)
{
    FILE *file = fopen(aFilename, "rb");
    if (file == NULL)
        return NULL;
    fseek(file, 0, SEEK_END);
    long size = ftell(file);
    rewind(file);
    char *text = malloc((size_t)size + 1);
    text[fread(text, 1, (size_t)size, file)] = '\0';
    fclose(file);
    if (aSize)
        *aSize = size;
    return text;
}

const char *map_layout_text(void)
{
    return sMapLayout;
}

void script_reset(void)
{
    free(sMapLayout);
    sMapLayout = NULL;
}

EXPORT GM_Error_t32 GM_RunScript(const char *aFilenameOrText, void ***aLayerList, uint32_t *aNumLoadedLayers,
                                 uint32_t aLoadFlags, void *aReserved)
{
    static void **sLoaded;
    uint32_t count = 0;
    GM_Error_t32 err = Error_None;
    (void)aReserved;
    *aLayerList = NULL;
    *aNumLoadedLayers = 0;
    if (aFilenameOrText == NULL)
        return Error_InvalidParam;
    char *text = strchr(aFilenameOrText, '\n') ? NULL : read_file(aFilenameOrText, NULL);
    if (text == NULL)
        text = gm_strdup(aFilenameOrText);
    free(sLoaded);
    sLoaded = NULL;
    Layer *last = NULL;
    char *save = NULL;
    for (char *line = strtok_r(text, "\r\n", &save); line && err == Error_None; line = strtok_r(NULL, "\r\n", &save)) {
        line += strspn(line, " \t");
        if (line[0] == '\0' || line[0] == '#')
            continue;
        char message[600];
        if (strncmp(line, "LOAD ", 5) == 0) {
            err = load_file(line + 5 + strspn(line + 5, " \t"), NULL, NULL, aLoadFlags, &last);
            if (err == Error_None) {
                sLoaded = gm_grow(sLoaded, count + 1, sizeof(void *));
                sLoaded[count++] = last;
            }
        } else if (strncmp(line, "DESC ", 5) == 0 && last != NULL) {
            free(last->Desc);
            last->Desc = gm_strdup(line + 5);
        } else if (strcmp(line, "HIDE") == 0 && last != NULL) {
            last->Enabled = 0;
        } else {
            err = Error_NotSupported;
        }
        if (err != Error_None) {
            snprintf(message, sizeof(message), "Script line not run: %s", line);
            notify_message(message);
        }
    }
    free(text);
    *aLayerList = sLoaded;
    *aNumLoadedLayers = count;
    return err;
}

/* Writes the layers (all loaded layers when none are given) as a script that loads them again. */
EXPORT GM_Error_t32 GM_SaveWorkspaceEx(const char *aFilename, void **aLayerList, uint32_t aLayerCount, void *aReserved)
{
    (void)aReserved;
    if (aFilename == NULL || (aLayerList == NULL && aLayerCount > 0))
        return Error_InvalidParam;
    if (aLayerList == NULL)
        aLayerList = GM_GetLoadedLayerList(&aLayerCount);
    for (uint32_t i = 0; i < aLayerCount; i++)
        if (layer_get(aLayerList[i]) == NULL)
            return Error_InvalidLayer;
    FILE *file = fopen(aFilename, "w");
    if (file == NULL)
        return Error_ExportError;
    fprintf(file, "# workspace\n");
    for (uint32_t i = 0; i < aLayerCount; i++) {
        Layer *layer = layer_get(aLayerList[i]);
        char *full = layer->Filename ? realpath(layer->Filename, NULL) : NULL;
        if (full == NULL)
            continue;                   /* a layer made in memory has no file to load again */
        fprintf(file, "LOAD %s\n", full);
        if (layer->Desc)
            fprintf(file, "DESC %s\n", layer->Desc);
        if (!layer->Enabled)
            fprintf(file, "HIDE\n");
        free(full);
    }
    return fclose(file) == 0 ? Error_None : Error_ExportError;
}

EXPORT GM_Error_t32 GM_LoadMapLayoutFile(const char *aFilename, void *aReserved)
{
    (void)aReserved;
    char *text = aFilename ? read_file(aFilename, NULL) : NULL;
    if (text == NULL)
        return Error_LoadError;
    free(sMapLayout);
    sMapLayout = text;
    return Error_None;
}
