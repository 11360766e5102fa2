/*
 * Stand-in for the native mapping engine (not the engine itself): elevation shaders and the
 * vertical (hill-shade) display options.
 *
 * Two shaders are built in and stretch over each grid's range of values: "Grayscale" (black to
 * white, the default) and "Color Ramp" (blue, cyan, green, yellow, red). Custom shaders map
 * elevations to colours by their list, interpolating between entries, and stretch to the range
 * only with CustomShader_StretchToRange. The shader named in the vertical display options colours
 * the grids that are drawn; with hill shading on, each cell is darkened by the angle between its
 * slope and the light, and with water on, cells at or below the water level take the water colour.
 */
#include "gm.h"

#include <math.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { double Elev; uint32_t Color; } GM_ElevColor_t;
SIZE_CHECK(GM_ElevColor_t, 16);

typedef struct {
    const char *ShaderName;
    uint32_t Flags, NumElevs;
    GM_ElevColor_t *ElevColorList;
} GM_CustomShader_t;
SIZE_CHECK(GM_CustomShader_t, 24);

enum { CustomShader_StretchToRange = 2 };

static GM_ElevColor_t kGray[] = { { 0, 0xFF000000u }, { 1, 0xFFFFFFFFu } };
static GM_ElevColor_t kRamp[] = { { 0, 0xFFFF0000u }, { 0.25, 0xFFFFFF00u }, { 0.5, 0xFF00FF00u },
                                  { 0.75, 0xFF00FFFFu }, { 1, 0xFF0000FFu } };
static GM_CustomShader_t kBuiltIn[] = { { "Grayscale", CustomShader_StretchToRange, 2, kGray },
                                        { "Color Ramp", CustomShader_StretchToRange, 5, kRamp } };
static GM_CustomShader_t *sCustom;
static uint32_t sNumCustom;

GM_VerticalDisplayOptions_t gVertOpts;
static uint32_t sShaderOptions[64];     /* the caller's shader options block, as given */

void shade_reset(void)
{
    free((char *)gVertOpts.ShaderName);
    memset(&gVertOpts, 0, sizeof(gVertOpts));
    gVertOpts.Size = sizeof(gVertOpts);
    gVertOpts.ShaderName = gm_strdup("Grayscale");
    gVertOpts.AmbientLight = 0.3f;
    gVertOpts.VertExag = 1.0f;
    gVertOpts.LightAltitude = 45.0f;
    gVertOpts.LightAzimuth = 315.0f;
    gVertOpts.WaterAlpha = 255;
    gVertOpts.WaterColorBlue = 255;
    gVertOpts.LightNumSources = 1;
    memset(sShaderOptions, 0, sizeof(sShaderOptions));
    sShaderOptions[0] = 4;
}

__attribute__((constructor)) static void shade_start(void)
{
    shade_reset();
}

static const GM_CustomShader_t *find_shader(const char *aName)
{
    for (uint32_t i = 0; aName && i < sNumCustom; i++)
        if (strcasecmp(sCustom[i].ShaderName, aName) == 0)
            return &sCustom[i];
    for (size_t i = 0; aName && i < sizeof(kBuiltIn) / sizeof(kBuiltIn[0]); i++)
        if (strcasecmp(kBuiltIn[i].ShaderName, aName) == 0)
            return &kBuiltIn[i];
    return &kBuiltIn[0];
}

static uint32_t mix(uint32_t aA, uint32_t aB, double aT)
{
    uint32_t out = 0;
    for (int s = 0; s < 32; s += 8) {
        double a = (aA >> s) & 0xFF, b = (aB >> s) & 0xFF;
        out |= (uint32_t)lround(a + (b - a) * aT) << s;
    }
    return out;
}

/* The colour (ABGR) of an elevation in a grid whose values run from aLow to aHigh. */
uint32_t shade_color(double aValue, double aLow, double aHigh)
{
    const GM_CustomShader_t *s = find_shader(gVertOpts.ShaderName);
    const GM_ElevColor_t *e = s->ElevColorList;
    double v = aValue;
    if (s->Flags & CustomShader_StretchToRange) {
        double first = e[0].Elev, last = e[s->NumElevs - 1].Elev;
        v = aHigh > aLow ? first + (aValue - aLow) / (aHigh - aLow) * (last - first) : first;
    }
    if (v <= e[0].Elev)
        return e[0].Color;
    for (uint32_t i = 1; i < s->NumElevs; i++)
        if (v <= e[i].Elev)
            return mix(e[i - 1].Color, e[i].Color, (v - e[i - 1].Elev) / (e[i].Elev - e[i - 1].Elev));
    return e[s->NumElevs - 1].Color;
}

/*
 * Applies hill shading and water to a cell's colour. aDzDx and aDzDy are the slopes (metre per
 * metre) toward east and north.
 */
uint32_t shade_relief(uint32_t aColor, double aValue, double aDzDx, double aDzDy)
{
    if (gVertOpts.HillShading) {
        double az = gVertOpts.LightAzimuth * M_PI / 180, alt = gVertOpts.LightAltitude * M_PI / 180;
        double nx = -aDzDx * gVertOpts.VertExag, ny = -aDzDy * gVertOpts.VertExag, nz = 1;
        double lit = (nx * sin(az) * cos(alt) + ny * cos(az) * cos(alt) + nz * sin(alt)) / sqrt(nx * nx + ny * ny + nz * nz);
        double f = gVertOpts.AmbientLight + (1 - gVertOpts.AmbientLight) * fmax(0, lit);
        aColor = mix(aColor & 0xFF000000u, aColor, fmin(1, f)) | (aColor & 0xFF000000u);
    }
    if (gVertOpts.WaterEnabled && aValue <= gVertOpts.WaterLevel) {
        uint32_t water = 0xFF000000u | (uint32_t)gVertOpts.WaterColorBlue << 16 | (uint32_t)gVertOpts.WaterColorGrn << 8
                       | gVertOpts.WaterColorRed;
        aColor = mix(aColor, water, gVertOpts.WaterAlpha / 255.0);
    }
    return aColor;
}

/* ---- shader entry points ---- */

static void shader_free(GM_CustomShader_t *aShader)
{
    free((char *)aShader->ShaderName);
    free(aShader->ElevColorList);
}

EXPORT GM_Error_t32 GM_AddCustomShader(const GM_CustomShader_t *aShader, uint32_t aReserved)
{
    (void)aReserved;
    if (aShader == NULL || aShader->NumElevs == 0 || aShader->ElevColorList == NULL)
        return Error_InvalidParam;
    if (aShader->ShaderName == NULL || aShader->ShaderName[0] == '\0')
        return Error_InvalidShaderName;
    for (uint32_t i = 1; i < aShader->NumElevs; i++)
        if (aShader->ElevColorList[i].Elev <= aShader->ElevColorList[i - 1].Elev)
            return Error_InvalidParam;  /* elevations must rise */
    GM_CustomShader_t copy = { gm_strdup(aShader->ShaderName), aShader->Flags, aShader->NumElevs,
                               malloc(aShader->NumElevs * sizeof(GM_ElevColor_t)) };
    memcpy(copy.ElevColorList, aShader->ElevColorList, aShader->NumElevs * sizeof(GM_ElevColor_t));
    for (uint32_t i = 0; i < sNumCustom; i++)
        if (strcasecmp(sCustom[i].ShaderName, copy.ShaderName) == 0) {
            shader_free(&sCustom[i]);
            sCustom[i] = copy;
            return Error_None;
        }
    sCustom = gm_grow(sCustom, sNumCustom + 1, sizeof(GM_CustomShader_t));
    sCustom[sNumCustom++] = copy;
    return Error_None;
}

EXPORT GM_Error_t32 GM_RemoveCustomShader(const char *aShaderName)
{
    for (uint32_t i = 0; aShaderName && i < sNumCustom; i++)
        if (strcasecmp(sCustom[i].ShaderName, aShaderName) == 0) {
            shader_free(&sCustom[i]);
            memmove(&sCustom[i], &sCustom[i + 1], (sNumCustom - i - 1) * sizeof(GM_CustomShader_t));
            sNumCustom--;
            return Error_None;
        }
    return Error_InvalidShaderName;
}

EXPORT const GM_CustomShader_t *GM_GetElevationShaders(uint32_t *aNumShaders, uint8_t aCustomOnly)
{
    static GM_CustomShader_t *sList;
    uint32_t builtIn = aCustomOnly ? 0 : (uint32_t)(sizeof(kBuiltIn) / sizeof(kBuiltIn[0]));
    sList = gm_grow(sList, builtIn + sNumCustom, sizeof(GM_CustomShader_t));
    memcpy(sList, kBuiltIn, builtIn * sizeof(GM_CustomShader_t));
    memcpy(sList + builtIn, sCustom, sNumCustom * sizeof(GM_CustomShader_t));
    *aNumShaders = builtIn + sNumCustom;
    return sList;
}

EXPORT const void *GM_GetShaderDisplayOptions(void)
{
    return sShaderOptions;
}

EXPORT GM_Error_t32 GM_SetShaderDisplayOptions(const uint32_t *aOptions)
{
    if (aOptions == NULL || aOptions[0] < 4 || aOptions[0] > sizeof(sShaderOptions))
        return Error_InvalidParam;
    memcpy(sShaderOptions, aOptions, aOptions[0]);
    return Error_None;
}

EXPORT const GM_VerticalDisplayOptions_t *GM_GetVerticalDisplayOptions(void)
{
    return &gVertOpts;
}

EXPORT GM_Error_t32 GM_SetVerticalDisplayOptions(const GM_VerticalDisplayOptions_t *aVertDispOpts)
{
    if (aVertDispOpts == NULL || aVertDispOpts->Size != sizeof(GM_VerticalDisplayOptions_t))
        return Error_InvalidParam;
    free((char *)gVertOpts.ShaderName);
    gVertOpts = *aVertDispOpts;
    gVertOpts.ShaderName = gm_strdup(aVertDispOpts->ShaderName ? aVertDispOpts->ShaderName : "Grayscale");
    return Error_None;
}
