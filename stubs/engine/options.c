/*
 * Stand-in for the native mapping engine (not the engine itself): miscellaneous options.
 *
 * Each option keeps the value last set, in the form it was given. Codes below 256 are on/off
 * bytes (MiscOptVal_Toggle, 2, flips them); so are the codes from 256 up, except three that
 * hold text (266 log file name, 267 timings file name, 268 temp folder) and one that holds a
 * projection (276 default projection). Every option starts at 0, an empty text, or geographic
 * WGS 84. GM_SetMiscOptionEx gets a byte value in the pointer itself, or a pointer to a value
 * block (taken as a byte option's new value by its first byte, as a text, or as a projection),
 * and answers the previous value in the same form.
 */
#include "gm.h"

#include <stdlib.h>
#include <string.h>

enum { KIND_BYTE, KIND_TEXT, KIND_PROJECTION };

typedef struct {
    uint32_t Code;
    int Kind;
    uint8_t Byte;
    uint64_t PrevWide;                  /* previous byte value, widened, for pointer callers */
    char *Text, *PrevText;
    GM_Projection_t Proj, PrevProj;
} Option;

static Option *sOptions;
static size_t sNumOptions;

static Option *option(uint32_t aCode)
{
    for (size_t i = 0; i < sNumOptions; i++)
        if (sOptions[i].Code == aCode)
            return &sOptions[i];
    sOptions = gm_grow(sOptions, sNumOptions + 1, sizeof(Option));
    Option *opt = &sOptions[sNumOptions++];
    memset(opt, 0, sizeof(*opt));
    opt->Code = aCode;
    opt->Kind = (aCode >= 266 && aCode <= 268) ? KIND_TEXT : aCode == 276 ? KIND_PROJECTION : KIND_BYTE;
    opt->Text = gm_strdup("");
    opt->Proj.ProjSys = PRJ_GEO;
    opt->Proj.Datum = DATUM_WGS_84;
    opt->Proj.Unit = PRJ_UNIT_ARC_DEGREES;
    return opt;
}

void options_reset(void)
{
    for (size_t i = 0; i < sNumOptions; i++) {
        free(sOptions[i].Text);
        free(sOptions[i].PrevText);
    }
    free(sOptions);
    sOptions = NULL;
    sNumOptions = 0;
}

EXPORT const void *GM_GetMiscOption(uint32_t aOpt, void *aReserved)
{
    (void)aReserved;
    Option *opt = option(aOpt);
    return opt->Kind == KIND_TEXT ? (const void *)opt->Text
         : opt->Kind == KIND_PROJECTION ? (const void *)&opt->Proj : (const void *)&opt->Byte;
}

static uint8_t set_byte(Option *aOpt, uint8_t aValue)
{
    uint8_t prev = aOpt->Byte;
    aOpt->Byte = (aOpt->Code < 256 && aValue == 2) ? !prev : aValue;
    return prev;
}

EXPORT uint8_t GM_SetMiscOption(uint32_t aOpt, uint8_t aNewValue)
{
    return set_byte(option(aOpt), aNewValue);
}

EXPORT const void *GM_SetMiscOptionEx(uint32_t aOpt, const void *aNewValue, void *aReserved)
{
    (void)aReserved;
    Option *opt = option(aOpt);
    uintptr_t raw = (uintptr_t)aNewValue;
    if (opt->Kind == KIND_BYTE) {
        if (raw <= 0xFFFF)
            return (const void *)(uintptr_t)set_byte(opt, (uint8_t)raw);
        opt->PrevWide = set_byte(opt, *(const uint8_t *)aNewValue);
        return &opt->PrevWide;
    }
    if (aNewValue == NULL)
        return NULL;
    if (opt->Kind == KIND_TEXT) {
        free(opt->PrevText);
        opt->PrevText = opt->Text;
        opt->Text = gm_strdup(aNewValue);
        return opt->PrevText;
    }
    opt->PrevProj = opt->Proj;
    memcpy(&opt->Proj, aNewValue, sizeof(GM_Projection_t));
    return &opt->PrevProj;
}
