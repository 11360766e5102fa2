/*
 * Stand-in for the native mapping engine (not the engine itself): pixels-to-points.
 *
 * Photogrammetry (structure from motion) cannot be had here. As a plain stand-in for the
 * reconstruction, each input image in which a control point has a pixel is laid flat and north up
 * on the ground: that pixel lands on the control point's position, at its elevation, and each
 * image pixel is taken to cover one metre; every (1 / ImageReduceFactor)-th pixel is read. Images
 * with no control point are left out and said so in the error string. The input images are those
 * of the image list file (one path per line, first field) or, under the image folder and its
 * subfolders, those matching the file mask. Outputs, in the current projection:
 *   cloud   a point cloud of the pixels read (colour, grey as intensity, the image's number as
 *           point source id), written as delimited text (x,y,z,intensity,class; .xyz when the
 *           name has no extension), when its description is given;
 *   image   the pixels as an image, written as BMP with world and projection files, when its
 *           description is given;
 *   report  a text report in the log folder (else beside the first image); the results string
 *           gives the share of images placed. A mesh is not supported.
 */
#include "gm.h"

#include <fnmatch.h>
#include <ftw.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    GM_Point_t PixelPos;
    const char *ImageFilename;
} GM_P2PImagePixel_t;

typedef struct {
    const char *Name;
    struct { double X, Y; float Elev; } LatLonPos;
    GM_P2PImagePixel_t ImagePixelList;  /* one, as the library lays it out */
    uint32_t ImagePixelCount;
} GM_P2PControlPoint_t;
SIZE_CHECK(GM_P2PControlPoint_t, 64);

typedef struct {
    char *WorkspaceFilename, *ImageListFilename, *ImageFolder, *ImageFilenameMask;
    uint32_t Flags;
    uint8_t GeoRegOrderFlags;
    double ImageReduceFactor;
    char *LogFileFolder, *ProjectName;
    float RelativeAltBaseM;
    const GM_P2PControlPoint_t *ControlPointList;
    uint32_t ControlPointCount;
    char *CloudLayerDesc, *CloudLayerFilename, *ImageLayerDesc, *ImageLayerFilename, *MeshLayerDesc, *MeshLayerFilename;
    void *CloudLayerHandle, *ImageLayerHandle, *MeshLayerHandle;
    char *ErrorStr;
    struct { uint8_t Valid; double Min, Mean, Median, Max; } GpsFitError;
    char *ReportFilename, *ResultsStr, *ColorHarmonizationRefFilename;
    int32_t SceneClusterUpperBound, SceneClusterLowerBound;
    double ImageLayerResMult, ImageLayerGapSize;
    uint8_t ImageSamplingMethod;
    float MeshDecimateFactor;
    uint8_t SfmMethod, SfmQuality;
    int8_t SfmInitializer, SfmTriMethod, SfmResection;
    uint8_t CameraModel, DescriberMethod;
    int32_t DensifyReducePower, DensifyNumViews;
    uint32_t DensifyNumViewsFuse;
} GM_P2PSetup_t;
SIZE_CHECK(GM_P2PSetup_t, 288);

enum { P2P_Default = 0x01 | 0x02 | 0x80 | 0x400 };
enum { SAMPLING_BOX_MED_3X3 = 28, CameraModel_PinholeRadial3 = 3 };

EXPORT GM_Error_t32 GM_PixelsToPointsInitSetup(GM_P2PSetup_t *aSetup)
{
    if (aSetup == NULL)
        return Error_InvalidParam;
    memset(aSetup, 0, sizeof(*aSetup));
    aSetup->ImageFilenameMask = gm_strdup("*.jpg");
    aSetup->Flags = P2P_Default;
    aSetup->ImageReduceFactor = 1.0;
    aSetup->SceneClusterUpperBound = 100;
    aSetup->SceneClusterLowerBound = 50;
    aSetup->ImageLayerResMult = 1.0;
    aSetup->ImageLayerGapSize = 8;
    aSetup->ImageSamplingMethod = SAMPLING_BOX_MED_3X3;
    aSetup->SfmInitializer = aSetup->SfmTriMethod = aSetup->SfmResection = -1;
    aSetup->CameraModel = CameraModel_PinholeRadial3;
    aSetup->DensifyReducePower = aSetup->DensifyNumViews = -1;
    return Error_None;
}

static char **sFound;                   /* the images nftw finds */
static size_t sNumFound;
static const char *sMask;

static int found_image(const char *aPath, const struct stat *aStat, int aType, struct FTW *aFtw)
{
    if (aType == FTW_F && fnmatch(sMask ? sMask : "*", aPath + aFtw->base, FNM_CASEFOLD) == 0) {
        sFound = gm_grow(sFound, sNumFound + 1, sizeof(char *));
        sFound[sNumFound++] = gm_strdup(aPath);
    }
    return 0;
}

static int by_name(const void *aA, const void *aB)
{
    return strcmp(*(char *const *)aA, *(char *const *)aB);
}

static void find_images(const GM_P2PSetup_t *aSetup)
{
    sFound = NULL;
    sNumFound = 0;
    if (aSetup->ImageListFilename) {
        char line[4096], path[8192];
        const char *slash = strrchr(aSetup->ImageListFilename, '/');
        FILE *file = fopen(aSetup->ImageListFilename, "r");
        while (file && fgets(line, sizeof(line), file)) {
            line[strcspn(line, ",\t \r\n")] = '\0';
            if (line[0] == '\0')
                continue;
            snprintf(path, sizeof(path), "%.*s%s", line[0] == '/' || !slash ? 0 : (int)(slash - aSetup->ImageListFilename + 1),
                     aSetup->ImageListFilename, line);
            sFound = gm_grow(sFound, sNumFound + 1, sizeof(char *));
            sFound[sNumFound++] = gm_strdup(path);
        }
        if (file)
            fclose(file);
    } else if (aSetup->ImageFolder) {
        sMask = aSetup->ImageFilenameMask;
        nftw(aSetup->ImageFolder, found_image, 16, FTW_PHYS);
        qsort(sFound, sNumFound, sizeof(char *), by_name);
    }
}

static const char *base_name(const char *aPath)
{
    const char *slash = strrchr(aPath, '/');
    return slash ? slash + 1 : aPath;
}

static const GM_P2PControlPoint_t *control_point(const GM_P2PSetup_t *aSetup, const char *aImage)
{
    for (uint32_t i = 0; aSetup->ControlPointList && i < aSetup->ControlPointCount; i++) {
        const GM_P2PControlPoint_t *cp = &aSetup->ControlPointList[i];
        if (cp->ImagePixelCount > 0 && cp->ImagePixelList.ImageFilename
            && strcmp(base_name(cp->ImagePixelList.ImageFilename), base_name(aImage)) == 0)
            return cp;
    }
    return NULL;
}

/* The output name: the one given, else <folder>/<project><aSuffix>; with aExt when it has none. */
static char *output_name(const char *aGiven, const char *aFolder, const char *aProject, const char *aSuffix, const char *aExt)
{
    char path[8192];
    if (aGiven)
        snprintf(path, sizeof(path), "%s", aGiven);
    else
        snprintf(path, sizeof(path), "%s/%s%s", aFolder, aProject ? aProject : "PixelsToPoints", aSuffix);
    const char *dot = strrchr(path, '.');
    if (dot == NULL || dot < base_name(path))
        strncat(path, aExt, sizeof(path) - strlen(path) - 1);
    return gm_strdup(path);
}

typedef struct { double X, Y; uint32_t Color; } Sample;

EXPORT GM_Error_t32 GM_PixelsToPoints(GM_P2PSetup_t *aSetup, void *aReserved)
{
    if (aSetup == NULL || (aSetup->ImageListFilename == NULL && aSetup->ImageFolder == NULL))
        return Error_InvalidParam;
    if (aSetup->MeshLayerDesc) {
        aSetup->ErrorStr = gm_strdup("A mesh output is not supported");
        return Error_NotSupported;
    }
    find_images(aSetup);
    int canceled = 0, step = (int)fmax(1.0, round(1.0 / (aSetup->ImageReduceFactor > 0 ? aSetup->ImageReduceFactor : 1.0)));
    uint32_t op = progress_start("Pixels to points", &canceled);
    Sample *samples = NULL;
    size_t numSamples = 0, placed = 0;
    double cellX = 0, cellY = 0;
    float elev = 0;
    Layer *cloud = aSetup->CloudLayerDesc ? lidar_layer_new(aSetup->CloudLayerDesc) : NULL;
    for (size_t i = 0; i < sNumFound && !canceled; i++) {
        const GM_P2PControlPoint_t *cp = control_point(aSetup, sFound[i]);
        int width, height;
        uint32_t *pixels = cp ? image_pixels(sFound[i], &width, &height) : NULL;
        if (pixels == NULL)
            continue;
        placed++;
        elev = cp->LatLonPos.Elev;
        double lat0 = cp->LatLonPos.Y, lon0 = cp->LatLonPos.X, perLon = 111320.0 * cos(lat0 * M_PI / 180.0);
        for (int y = 0; y < height; y += step)
            for (int x = 0; x < width; x += step) {
                double lon = lon0 + (x - cp->ImagePixelList.PixelPos.X) / perLon, lat = lat0 + (cp->ImagePixelList.PixelPos.Y - y) / 110574.0;
                Sample s = { lon, lat, pixels[(size_t)y * width + x] };
                if (proj_convert(NULL, &gCurProj, &s.X, &s.Y) != Error_None)
                    continue;
                if (cellX == 0 && x + step < width) {
                    double nx = lon + step / perLon, ny = lat - step / 110574.0;
                    proj_convert(NULL, &gCurProj, &nx, &ny);
                    cellX = fabs(nx - s.X);
                    cellY = fabs(ny - s.Y);
                }
                samples = gm_grow(samples, numSamples + 1, sizeof(Sample));
                samples[numSamples++] = s;
                if (cloud) {
                    uint16_t r = s.Color & 0xFF, g = s.Color >> 8 & 0xFF, b = s.Color >> 16 & 0xFF;
                    GM_LidarPoint_t p = { .Flags = LidarFlags_ColorValid, .ElevMeters = elev, .RetNum = 1, .RetCount = 1,
                                          .Intensity = (uint16_t)((r * 30 + g * 59 + b * 11) / 100 * 257),
                                          .Red = r * 257, .Green = g * 257, .Blue = b * 257, .SourceId = (uint16_t)i };
                    lidar_layer_add(cloud, &p, s.X, s.Y);
                }
            }
        free(pixels);
        canceled = progress_percent(op, (uint32_t)((i + 1) * 100 / sNumFound));
    }
    progress_stop(op);
    char text[256], *folder = gm_strdup(aSetup->LogFileFolder ? aSetup->LogFileFolder : sNumFound ? sFound[0] : ".");
    if (!aSetup->LogFileFolder && strrchr(folder, '/'))
        *strrchr(folder, '/') = '\0';
    text[0] = '\0';
    if (placed < sNumFound)
        snprintf(text, sizeof(text), "%zu image(s) had no control point and were left out", sNumFound - placed);
    aSetup->ErrorStr = gm_strdup(placed ? text : "No image could be placed by the control points");
    snprintf(text, sizeof(text), "Scene(s) Aligned %.2f%%", sNumFound ? 100.0 * placed / sNumFound : 0.0);
    aSetup->ResultsStr = gm_strdup(text);
    aSetup->GpsFitError.Valid = 0;
    GM_Error_t32 err = canceled ? Error_OperationCanceled : placed ? Error_None : Error_PixelsToPoints;
    if (cloud && err == Error_None) {
        aSetup->CloudLayerFilename = output_name(aSetup->CloudLayerFilename, folder, aSetup->ProjectName, "_cloud", ".xyz");
        cloud->Filename = gm_strdup(aSetup->CloudLayerFilename);
        FILE *file = fopen(cloud->Filename, "w");
        for (uint64_t k = 0; file && k < cloud->NumLidar; k++)
            fprintf(file, "%.12g,%.12g,%.9g,%u,%u\n", cloud->Lidar[k].Pos.X, cloud->Lidar[k].Pos.Y, cloud->Lidar[k].ElevMeters,
                    cloud->Lidar[k].Intensity, cloud->Lidar[k].Class);
        err = file ? Error_None : Error_ExportError;
        if (file)
            fclose(file);
        aSetup->CloudLayerHandle = cloud;
    } else if (cloud) {
        layer_close(cloud);
    }
    if (aSetup->ImageLayerDesc && err == Error_None) {
        GM_Rectangle_t b = { samples[0].X, samples[0].Y, samples[0].X, samples[0].Y };
        for (size_t k = 0; k < numSamples; k++) {
            b.MinX = fmin(b.MinX, samples[k].X);
            b.MaxX = fmax(b.MaxX, samples[k].X);
            b.MinY = fmin(b.MinY, samples[k].Y);
            b.MaxY = fmax(b.MaxY, samples[k].Y);
        }
        cellX = cellX > 0 ? cellX : 1;
        cellY = cellY > 0 ? cellY : 1;
        int w = (int)fmin(8192, floor((b.MaxX - b.MinX) / cellX + 0.5) + 1), h = (int)fmin(8192, floor((b.MaxY - b.MinY) / cellY + 0.5) + 1);
        Layer *image = layer_new(KIND_RASTER, NULL);
        image->Desc = gm_strdup(aSetup->ImageLayerDesc);
        image->Width = w;
        image->Height = h;
        image->Colors = calloc((size_t)w * (size_t)h, sizeof(uint32_t));
        double geo[6] = { b.MinX - cellX / 2, cellX, 0, b.MaxY + cellY / 2, 0, -cellY };
        memcpy(image->GeoTransform, geo, sizeof(geo));
        for (size_t k = 0; k < numSamples; k++) {
            double col, row;
            if (grid_locate(image, samples[k].X, samples[k].Y, &col, &row))
                image->Colors[(size_t)row * w + (size_t)col] = samples[k].Color | 0xFF000000u;
        }
        aSetup->ImageLayerFilename = output_name(aSetup->ImageLayerFilename, folder, aSetup->ProjectName, "_image", ".bmp");
        image->Filename = gm_strdup(aSetup->ImageLayerFilename);
        GM_Rectangle_t covered = { geo[0], geo[3] - cellY * h, geo[0] + cellX * w, geo[3] };
        err = write_image(image->Filename, Export_BMP, image->Colors, w, h);
        if (err == Error_None)
            err = write_georeference(image->Filename, &covered, w, h, 1);
        aSetup->ImageLayerHandle = image;
    }
    aSetup->ReportFilename = output_name(NULL, folder, aSetup->ProjectName, "_report.txt", ".txt");
    FILE *report = fopen(aSetup->ReportFilename, "w");
    if (report) {
        fprintf(report, "Images found: %zu\nImages placed by control points: %zu\nPoints: %zu\nElevation: %g\n%s\n", sNumFound,
                placed, numSamples, elev, aSetup->ResultsStr);
        fclose(report);
    }
    for (size_t i = 0; i < sNumFound; i++)
        free(sFound[i]);
    free(sFound);
    free(samples);
    free(folder);
    return err;
}
