/*
 * Stand-in for the native mapping engine (not the engine itself): the shared header.
 *
 * The real engine is a proprietary host program that cannot be had here. This stand-in exports
 * the entry points that src/GM_DLLImports.cs calls, keeps what the caller sets and computes what
 * the caller asks for from it, plainly. See README.md for its scope.
 *
 * Error codes mirror GM_Error_t32 (declaration order, 0 = Error_None); each struct mirrors its
 * managed declaration field by field, with the um/m prefixes dropped.
 */
#ifndef GM_STANDIN_H
#define GM_STANDIN_H

#ifndef _GNU_SOURCE
#define _GNU_SOURCE                     /* strdup, strcasestr, realpath, timegm, M_PI... */
#endif
#include <stddef.h>
#include <stdint.h>

typedef enum {
    Error_None, Error_InvalidLayer, Error_InvalidParam, Error_LoadError, Error_MultipleLayers,
    Error_CollarSetup, Error_DrawError, Error_ExportError, Error_NothingToExport,
    Error_InvalidFormat, Error_RectifyError, Error_NotSupported, Error_NotRegistered,
    Error_NoDataAtLocation, Error_OutOfMemory, Error_Projection, Error_NoProjectionSet,
    Error_ViewShedCalc, Error_OperationCanceled, Error_OnlineConnect, Error_OnlineUnknownSource,
    Error_GenerateContours, Error_NotRasterLayer, Error_InvalidPackage, Error_InvalidFeatureIndex,
    Error_InvalidDrawStyle, Error_InvalidSymbolName, Error_SymbolAlreadyCreated, Error_MissingFile,
    Error_GPSDataNotValid, Error_GPSAlreadyTracking, Error_VolumeCalcFailed, Error_InvalidHoleIndex,
    Error_InvalidMapIndex, Error_3DNotOpen, Error_3DLibraryNotFound, Error_3DLibraryBadInterface,
    Error_3DCreateError, Error_3DSetViewError, Error_NothingFound, Error_SearchError,
    Error_LowMemory, Error_NotElevationLayer, Error_FileAlreadyInCatalog, Error_TypeAlreadyExists,
    Error_DatumAlreadyExists, Error_UnknownEllipsoid, Error_GridError, Error_InvalidShaderName,
    Error_SymbolNotCustom, Error_MGRSParseError, Error_CreateBufferError, Error_CopyrightedData,
    Error_BrushAlreadyCreated, Error_BrushError, Error_EllipsoidAlreadyExists, Error_CombineError,
    Error_SkippedEmpty, Error_NoFeatureElev, Error_ArcGISNotLicensed,
    Error_NotSupportedIn64BitBuild, Error_UnableToConnectToDB, Error_Unspecified, Error_Script,
    Error_InvalidLidarPointIdx, Error_NothingChanged, Error_NotPaletteLayer, Error_NotImageLayer,
    Error_InvalidBand, Error_NoElevationLayersLoaded, Error_NoVectorLayersLoaded, Error_COAST,
    Error_NoCOASTModelParmsLoaded, Error_RegistryOpFailed, Error_InvalidCodePage,
    Error_InvalidLidarQuery, Error_LidarPointInQuery, Error_LidarPointNotInQuery, Error_GenAreas,
    Error_DownloadFailed, Error_ExportFileAlreadyExists, Error_DeleteFailed,
    Error_DatabaseCreationFailed, Error_SpatialOperationsError, Error_LidarOpFailed,
    Error_NoChangesFound, Error_PixelsToPoints, Error_NonEditable, Error_HoleNotInParent,
    Error_InvalidLayerName, Error_PositionOutOfBounds, Error_FileError, Error_NoLidarLayersLoaded,
    Error_NumCodes, Error_NotImplemented = 65535
} GM_Error_t32;

#define EXPORT __attribute__((visibility("default")))
#define SIZE_CHECK(type, size) _Static_assert(sizeof(type) == (size), #type " size")

/* ---- structs that cross the boundary ---- */

typedef struct { double X, Y; } GM_Point_t;
typedef struct { double MinX, MinY, MaxX, MaxY; } GM_Rectangle_t;
typedef struct { int32_t Left, Right, Top, Bottom; } GM_PixelRect_t;
typedef struct { double PixelX, PixelY, GroundX, GroundY; } GM_GroundControlPoint_t;
typedef struct { const char *Name; const char *Val; } GM_AttrValue_t;
typedef struct { int32_t Val; const char *Name; } GM_ValName_t;

typedef struct { int16_t Attr; double Value; } GM_ProjAttrValue_t;
typedef struct {
    int16_t ProjSys, Datum, Unit;
    uint32_t NumAttrs;
    GM_ProjAttrValue_t Attr[16];
} GM_Projection_t;
SIZE_CHECK(GM_Projection_t, 272);

enum { PRJ_GEO = 0, PRJ_UTM = 1 };
enum { PRJ_UNIT_RADIANS = 0, PRJ_UNIT_US_FEET = 1, PRJ_UNIT_METERS = 2, PRJ_UNIT_ARC_DEGREES = 4 };
enum { DATUM_WGS_84 = 23 };

typedef struct {
    const char *Description;
    GM_Rectangle_t NativeRect, GlobalRect;
    uint32_t PixelWidth, PixelHeight;
    GM_Projection_t NativeProj;
    const GM_GroundControlPoint_t *ControlPoints;
    uint32_t NumGCPs;
    float MinElevation, MaxElevation;
    uint32_t NumAreas, NumLines, NumPoints;
    double PixelSizeX, PixelSizeY;
    uint8_t HasRasterData, Enabled, HasVectorData, UsedDefaultPos;
    const char *Filename, *ArchiveFilename, *TypeName;
    uint32_t GlobalPixelWidth, GlobalPixelHeight;
    const GM_AttrValue_t *MetadataList;
    uint32_t MetadataListSize, NumBands;
    const char *ExtraLoadFlags;
    const uint32_t *Palette;
    uint32_t PaletteSize;
    void *UserData;
    uint8_t ElevUnits, BandValType;
    uint16_t BandBitDepth;
    uint32_t RasterTypeFlags;
    const char *UserText;
    uint64_t NumLidarPoints;
    void *ParentLayer;
    GM_Rectangle_t DfltViewGlobal;
    int32_t CodePage;
    const char *GroupName;
    uint8_t UsedDefaultProj;
    uint32_t LayerFlags, NumMeshes;
} GM_LayerInfo_t;
SIZE_CHECK(GM_LayerInfo_t, 584);

enum { VAL_U8 = 0, VAL_F32 = 8 };
enum { RasterType_Image = 1, RasterType_ElevGrid = 2 };

typedef struct {
    uint8_t ImportType, CoordDelim, CoordOrder, IncludeCoordAttrs, ColumnHeadersInFirstRow,
        IncludeElevCoords, ColumnsToSkip, Reserved;
    const char *CoordLinePrefix;
    uint16_t AreaType, LineType, PointType;
    uint8_t IgnoreZeroElevations, FillToBounds;
    double OffsetX, OffsetY, OffsetZ, ScaleX, ScaleY, ScaleZ, NoDataDistanceFactor;
    const uint8_t *BreakOnColumnIdx;
    uint8_t CoordFormat;
} GM_AsciiFormatInfo_t;
SIZE_CHECK(GM_AsciiFormatInfo_t, 96);

enum { AsciiImport_PointOnly = 0, AsciiImport_Vector = 1, AsciiImport_Elevation = 2,
       AsciiImport_LidarPointCloud = 3, AsciiImport_Area = 5 };
enum { AsciiDelim_AutoDetect, AsciiDelim_Comma, AsciiDelim_Whitespace, AsciiDelim_Semicolon,
       AsciiDelim_Tab };

typedef struct {
    void *LayerHandle;
    uint64_t PointIdx;
    uint32_t Flags;
    GM_Point_t Pos;
    float ElevMeters;
    uint16_t Intensity;
    uint8_t Class, RetNum, RetCount, UserData, ScannerChannel;
    float ScanAngle;
    double GpsTime;
    uint16_t SourceId, Red, Green, Blue, NIR;
} GM_LidarPoint_t;
SIZE_CHECK(GM_LidarPoint_t, 80);

enum { LidarFlags_ColorValid = 0x01, LidarFlags_Withheld = 0x02, LidarFlags_Synthetic = 0x04,
       LidarFlags_KeyPoint = 0x08, LidarFlags_Overlap = 0x10, LidarFlags_ScanDir = 0x20,
       LidarFlags_EdgeOfFlightLine = 0x40,
       LidarFlags_Deleted = 0x80, LidarFlags_Modified = 0x100 };    /* the last two: the stand-in's own */
enum { LidarClass_Unclassified = 1, LidarClass_Ground = 2 };

typedef struct {
    uint32_t Color;                     /* ABGR */
    const char *Name;
    uint8_t Padding[72];
} GM_PaletteEntry_t;
SIZE_CHECK(GM_PaletteEntry_t, 88);

typedef struct {
    uint32_t Size;
    uint8_t ContrastMode, AutoClipCollar, ColorIntensity, SamplingMethod, TextureMap, BlendMode;
    uint16_t Translucency;
    uint8_t Transparent;
    uint32_t TransparentColor;
    uint8_t TransparentColorDist;
    int8_t RedAdjustPercent, GreenAdjustPercent, BlueAdjustPercent;
    uint8_t BandLayoutValid, BandIdxRed, BandIdxGreen, BandIdxBlue;
    double ContrastNumStdDev;
    uint8_t ContrastShared, ColorGradeValid, ColorGrade[12];
    float ColorGradeSaturation;
    uint32_t *TransparentColorList;
    uint32_t TransparentColorListSize;
} GM_RasterDisplayOptions_t;
SIZE_CHECK(GM_RasterDisplayOptions_t, 80);

typedef struct {
    float Offset;
    double Scale;
    uint8_t ClampVals, MinValid;
    float MinElev;
    uint8_t MaxValid;
    float MaxElev;
    uint8_t VoidValid, ElevUnits;
    float VoidElev;
    const char *LayerShader;
} GM_ElevationOverrides_t;
SIZE_CHECK(GM_ElevationOverrides_t, 48);

typedef struct {
    const char *FaceName;
    uint32_t Color;
    uint16_t Weight;
    uint8_t PointSize, Italicize, Underline, Strikeout, Charset, BgMode;
    float FixedHgt;
    uint8_t Placement, Halo, Reserved2, Reserved3;
    float Angle;
} GM_FontDef_t;
SIZE_CHECK(GM_FontDef_t, 32);

typedef struct {
    const uint16_t *SymbolName;         /* UTF-16 */
    GM_FontDef_t Font;
    uint8_t DrawLabel, DrawLabelAlways;
    uint16_t Rotation;
    float Scale;
} GM_PointStyle_t;
SIZE_CHECK(GM_PointStyle_t, 48);

typedef struct {
    uint16_t PenStyle, PenWidth;
    uint32_t PenColor;
    uint8_t DrawLabel, DrawLabelAlways, DrawLabelOnLine, ExtraStyleData;
    GM_FontDef_t Font;
    int32_t LabelSegment;
    float FixedWidthMeters;
    uint16_t BgPenWidth;
    uint32_t BgPenColor;
} GM_LineStyle_t;
SIZE_CHECK(GM_LineStyle_t, 64);

typedef struct {
    uint16_t BorderPenStyle, BorderPenWidth;
    uint32_t BorderPenColor, BrushColor;
    uint16_t BrushStyle;
    uint8_t DrawLabel, DrawLabelAlways;
    GM_FontDef_t Font;
} GM_AreaStyle_t;
SIZE_CHECK(GM_AreaStyle_t, 48);

typedef struct {
    const char *Name, *Desc;
    uint16_t Class;
    const GM_AttrValue_t *AttrList;
    uint16_t NumAttrs;
} GM_VectorFeature_t;
SIZE_CHECK(GM_VectorFeature_t, 40);

typedef struct {
    GM_VectorFeature_t FeatureInfo;
    GM_Point_t Pos;
    GM_PointStyle_t PointStyle;
} GM_PointFeature_t;
SIZE_CHECK(GM_PointFeature_t, 104);

typedef struct {
    GM_VectorFeature_t FeatureInfo;
    GM_Point_t *PointList;
    uint32_t NumPoints;
    GM_LineStyle_t LineStyle;
    float *VertexElevList;
} GM_LineFeature_t;
SIZE_CHECK(GM_LineFeature_t, 128);

typedef struct {
    GM_Point_t *Points;
    uint32_t NumPoints;
    float *VertexElevList;
} GM_HoleInArea_t;

typedef struct {
    GM_VectorFeature_t FeatureInfo;
    GM_Point_t *PointList;
    uint32_t NumPoints;
    GM_HoleInArea_t *HoleList;
    uint32_t NumHoles;
    GM_AreaStyle_t AreaStyle;
    float *VertexElevList;
} GM_AreaFeature_t;
SIZE_CHECK(GM_AreaFeature_t, 128);

typedef struct {
    void *Layer;
    uint8_t FeatureClassType;
    uint32_t FeatureIndex, Distance;
} GM_FoundFeature_t;
typedef struct {
    GM_FoundFeature_t *FeatureList;
    uint64_t FeatureCount;
} GM_FoundFeatureResults_t;

typedef union {
    GM_PointStyle_t Point;
    GM_LineStyle_t Line;
    GM_AreaStyle_t Area;
} Style;

/* ---- the layer object (a layer handle is a pointer to one) ---- */

enum { FT_AREA = 0, FT_LINE = 1, FT_POINT = 2, FT_COUNT = 3, FT_LIDAR = 4 };  /* GM_FeatureClassType_t8 */
enum { KIND_VECTOR, KIND_RASTER, KIND_GRID, KIND_LIDAR, KIND_CATALOG };

typedef struct {
    int NumPoints;
    GM_Point_t *Points;
    float *Elevs;                       /* NULL, or one per point */
    int Deleted;                        /* holes only */
} Ring;

typedef struct {
    char *Name, *Desc;
    uint16_t Class;
    Ring Outer;
    int NumHoles;
    Ring *Holes;
    int NumAttrs;
    GM_AttrValue_t *Attrs;              /* strings owned by the feature */
    int Deleted;
    int ClassStyle;                     /* takes its class's current style */
    Style Style;                        /* by the feature's type; strings owned by the feature */
} Feature;

typedef struct CatalogMap {
    char *Filename;                     /* loaded on first use; NULL for a map given as a layer */
    struct Layer *Map;
    int Owned, Disabled, HasProj;
    GM_Projection_t Proj;               /* set for the map by GM_MapCatalogSetMapOption */
} CatalogMap;

typedef struct Layer {
    int Closed;                         /* closed layers stay allocated, so a stale handle is safe */
    int Kind;
    char *Desc, *Filename, *TypeName, *UserText;
    void *UserData;
    int Enabled, CodePage;
    uint8_t ElevUnits, HeightUnits;
    char *ElevAttr, *HeightAttr, *LabelAttr;
    uint32_t *Palette;                  /* ABGR, with a name per entry */
    char **PaletteNames;
    uint32_t NumPalette;
    GM_RasterDisplayOptions_t RasterOpts;   /* its colour list is the layer's own copy */
    GM_ElevationOverrides_t ElevOverrides;  /* its shader name is the layer's own copy */
    GM_Projection_t Proj;
    /* vector features, one list per GM_FeatureClassType_t8 */
    Feature *Feat[FT_COUNT];
    int NumFeat[FT_COUNT];
    /* grid: Width x Height cells, row 0 at the top; ground = GeoTransform applied to (col, row) */
    int Width, Height;
    double GeoTransform[6];             /* X = g0 + g1*col + g2*row, Y = g3 + g4*col + g5*row */
    float *Values;                      /* elevation grids */
    uint32_t *Colors;                   /* image rasters, ABGR */
    float NoData;
    /* lidar */
    GM_LidarPoint_t *Lidar;
    uint64_t NumLidar;
    /* placement by control points */
    GM_GroundControlPoint_t *GCPs;
    uint32_t NumGCPs;
    uint32_t RasterType;                /* GM_RasterTypeFlags_t32; 0: by what the grid holds */
    /* map catalogs */
    CatalogMap *Maps;
    uint32_t NumMaps;
    uint8_t DisplayType, HideBounds;
    double DisplayValue, DisplayValue2;
    /* online layers */
    char *Source;
    int Zoom;
    GM_LayerInfo_t Info;                /* filled by GM_GetLayerInfo, valid until the next call */
} Layer;

/* layer.c */
Layer *layer_new(int aKind, const char *aFilename);
Layer *layer_get(void *aHandle);        /* NULL unless a live layer */
void layer_close(Layer *aLayer);
void layer_hide(Layer *aLayer);         /* owned by a package or catalog: not in the loaded-layer list */
void layer_restyle(int aType, uint16_t aClass);
Feature *layer_add_feature(Layer *aLayer, int aType);
void layer_bounds(Layer *aLayer, GM_Rectangle_t *aRect);
int layer_affine_fit(const GM_GroundControlPoint_t *aGCPs, uint32_t aCount, double aOut[6]);
void layer_apply_affine(Layer *aLayer, const double aFit[6]);

void **GM_GetLoadedLayerList(uint32_t *aLayerCount);
const GM_LayerInfo_t *GM_GetLayerInfo(void *aLayer);

/* features.c */
void feature_free(int aType, Feature *aFeature);
void style_copy(int aType, Style *aDst, const void *aSrc);
void style_free(int aType, Style *aStyle);
Feature *layer_feature(Layer *aLayer, int aType, uint32_t aIndex);   /* NULL when out of range */

void *GM_CreateCustomVectorLayer(const char *aDescription, const GM_Projection_t *aProj);
void *GM_CreateVectorLayerFromFindResults(const char *aDescription, const GM_Projection_t *aProj,
                                          const GM_FoundFeatureResults_t *aResultList);
int point_in_ring(const GM_Point_t *aPoints, int aCount, double aX, double aY);
double elev_unit_meters(uint8_t aUnits);
GM_Error_t32 feature_elevation(const Layer *aLayer, const Feature *aFeature, float *aElev);

/* view.c */
typedef struct {
    GM_Rectangle_t World;               /* current projection */
    GM_PixelRect_t Pixels;              /* inclusive */
    double Orientation;                 /* degrees clockwise */
} View;
extern View gLastView;
extern int gHaveLastView;
int view_make(const GM_Rectangle_t *aWorld, const GM_PixelRect_t *aPixels, double aOrientation, View *aView);
void view_to_pixel(const View *aView, double aGroundX, double aGroundY, double *aPixelX, double *aPixelY);
void view_to_ground(const View *aView, double aPixelX, double aPixelY, double *aGroundX, double *aGroundY);

/* draw.c */
enum { DrawFlags_EraseBackground = 0x100, DrawFlags_HideAreas = 0x200, DrawFlags_HideLines = 0x400,
       DrawFlags_HidePoints = 0x800, DrawFlags_DontMaintainAspectRatio = 0x4000 };
typedef struct {
    int Width, Height;
    uint32_t *Pixels;                   /* ABGR, row by row */
    View View;
    Layer **Layers;
    uint32_t NumLayers;
} Canvas;
void draw_reset(void);
void gdiplus_start(void);
uint32_t GM_GetBackgroundColor(void);
GM_Error_t32 canvas_begin(Canvas *aCanvas, void **aLayerList, uint32_t aLayerCount, uint32_t aFlags,
                          const GM_Rectangle_t *aWorldBounds, int aLeft, int aTop, int aWidth, int aHeight);
void draw_layers(Canvas *aCanvas, Layer **aLayers, uint32_t aCount, uint32_t aFlags);
GM_Error_t32 GM_DrawLayerList(void *aDC, void **aLayerList, int32_t aLayerCount, uint32_t aDrawFlags,
                              const GM_Rectangle_t *aWorldBounds, int32_t aLeftPixel, int32_t aTopPixel,
                              int32_t aPixelWidth, int32_t aPixelHeight);
GM_Error_t32 canvas_to_dc(Canvas *aCanvas, void *aDC);
GM_Error_t32 draw_marker(void *aDC, const GM_Rectangle_t *aWorld, const GM_PixelRect_t *aPixels, GM_Point_t aPos,
                         double aBearing, double aLength, double aWidth, uint32_t aColor);
void canvas_end(Canvas *aCanvas);

/* export.c */
enum { Export_JPG = 1, Export_PNG = 2, Export_BMP = 4 };
int in_crop(double aX, double aY);      /* inside the export crop areas (or none set) */
GM_Error_t32 GM_SetExportCropAreas(const GM_AreaFeature_t *aAreaList, uint32_t aNumAreas, const GM_Projection_t *aAreaProj);
GM_Error_t32 write_image(const char *aFilename, int aFormat, const uint32_t *aPixels, int aWidth, int aHeight);
GM_Error_t32 write_georeference(const char *aFilename, const GM_Rectangle_t *aBounds, int aWidth, int aHeight,
                                int aWithPrj);          /* world file (and .prj) in the current projection */
int layers_bounds(void **aLayerList, uint32_t aLayerCount, GM_Rectangle_t *aOut);

/* package.c */
int in_bounds(const Feature *aFeature, const Layer *aLayer, const GM_Rectangle_t *aBounds);  /* a vertex inside (or no bounds) */

/* grid.c */
int grid_locate(const Layer *aLayer, double aX, double aY, double *aCol, double *aRow);
int grid_value(const Layer *aLayer, int aCol, int aRow, float *aValue);
int grid_range(const Layer *aLayer, float *aLow, float *aHigh);

/* sample.c */
int grid_interpolate(const Layer *aLayer, double aX, double aY, float *aElev);
int elevation_at(void **aLayers, uint32_t aCount, double aX, double aY, float *aElev);

/* shade.c */
typedef struct {
    uint32_t Size;
    const char *ShaderName;
    float AmbientLight, VertExag, LightAltitude, LightAzimuth;
    uint8_t HillShading, WaterEnabled, WaterAlpha, WaterColorRed, WaterColorGrn, WaterColorBlue, Reserved0, Reserved1;
    float WaterLevel;
    uint8_t ShadeDarkness, ShadeHighlight, SlopeAlgorithm, LightBlendingAlgorithm;
    uint32_t LightNumSources;
} GM_VerticalDisplayOptions_t;
SIZE_CHECK(GM_VerticalDisplayOptions_t, 56);
extern GM_VerticalDisplayOptions_t gVertOpts;
void shade_reset(void);
uint32_t shade_color(double aValue, double aLow, double aHigh);
uint32_t shade_relief(uint32_t aColor, double aValue, double aDzDx, double aDzDy);

/* styles.c */
void class_style(int aType, uint16_t aClass, Style *aStyle);         /* not copied: do not free */
int class_enabled(int aType, uint16_t aClass);
void styles_reset(void);
const uint32_t *brush_image(uint16_t aCode, int *aWidth, int *aHeight);
const uint32_t *symbol_image(const uint16_t *aName, int *aWidth, int *aHeight);
uint32_t *image_pixels(const char *aFilename, int *aWidth, int *aHeight);   /* ABGR, malloc'd; NULL if unreadable */

/* catalog.c */
Layer *catalog_map(Layer *aCatalog, uint32_t aIndex);   /* loads the map on first use; NULL if it cannot */
GM_Error_t32 catalog_load(const char *aFilename, Layer **aLayer);

/* lidar.c: a query is a list of (layer, point index) pairs */
typedef struct { Layer *Layer; uint64_t Idx; } LidarRef;
typedef struct {
    LidarRef *Refs;
    uint64_t Count, Next;               /* Next: where GM_GetNextLidarQueryPoints goes on */
    void **Layers;                      /* for GM_GetLidarQueryInfo */
} LidarQuery;
LidarQuery *query_get(void *aHandle);   /* NULL unless a live query */
LidarQuery *query_new(void);
void query_add(LidarQuery *aQuery, Layer *aLayer, uint64_t aIdx);
int lidar_class_shown(uint8_t aClass);  /* by the global class filter */
float lidar_height(const Layer *aLayer, uint64_t aIdx);
void lidar_reset(void);
uint16_t lidar_class_group(uint8_t aClass);
uint32_t lidar_return_types(const GM_LidarPoint_t *aPoint);    /* GM_LidarReturnMask_t32 bits */
Layer *lidar_layer_new(const char *aDesc);      /* a point cloud in the current projection */
void lidar_layer_add(Layer *aLayer, const GM_LidarPoint_t *aPoint, double aX, double aY);

/* The points a lidar operation works on, in a metric frame shared by all of them. */
typedef struct {
    Layer *Layer;
    uint64_t Idx;
    double X, Y, Z;                     /* metres */
    double CX, CY;                      /* the current projection */
} LidarPt;
GM_Error_t32 lidar_points(void **aLayers, uint32_t aCount, void **aQuerySlot, LidarPt **aPts, size_t *aNum);
void lidar_unmetric(double aX, double aY, double *aCX, double *aCY);
void lidar_bounds(const LidarPt *aPts, size_t aNum, GM_Rectangle_t *aOut);     /* of the metric X, Y */
double lidar_spacing(const LidarPt *aPts, size_t aNum);     /* median nearest-neighbour distance */
void lidar_heights(const LidarPt *aPts, size_t aNum, double *aHeights);    /* above the nearest ground point */
int lidar_plane(const LidarPt *aPts, const size_t *aIdx, size_t aNum, double *aSlopeDeg, double *aRms);
size_t lidar_clusters(const LidarPt *aPts, size_t aNum, const size_t *aSel, size_t aNumSel, double aLink,
                      int *aLabel);     /* aNum labels: a cluster number for the selected, -1 for others */
typedef struct { int64_t Key; size_t Idx; } PtEntry;
typedef struct { double Cell, MinX, MinY; PtEntry *Entries; size_t Num; } PtIndex;
void ptindex_build(PtIndex *aIndex, const LidarPt *aPts, const size_t *aSel, size_t aNum, double aCell);
size_t ptindex_near(const PtIndex *aIndex, const LidarPt *aPts, double aX, double aY, double aRadius, size_t **aOut,
                    size_t *aCap);      /* indexes into aPts within aRadius (horizontal) */
void ptindex_free(PtIndex *aIndex);

/* settings.c */
void layer_free_palette(Layer *aLayer);


/* load.c */
enum { LoadFlags_NoProjPrompt = 0x2, LoadFlags_HideWarnings = 0x8, LoadFlags_HideAllPrompts = 0x40 };
GM_Error_t32 load_file(const char *aFilename, const GM_AsciiFormatInfo_t *aFormat,
                       const GM_Projection_t *aProj, uint32_t aLoadFlags, Layer **aLayer);

/* notify.c */
enum { ChildLayerOp_Load = 0, ChildLayerOp_Close = 1 };
uint32_t progress_start(const char *aStatus, int *aCanceled);
int progress_percent(uint32_t aOperation, uint32_t aPercent);   /* non-zero: canceled */
void progress_stop(uint32_t aOperation);
void notify_message(const char *aMessage);
void notify_child_layer(void *aChildLayer, uint8_t aOp, void *aParentLayer);

/* options.c */
void options_reset(void);
const void *GM_GetMiscOption(uint32_t aOpt, void *aReserved);

/* script.c */
char *read_file(const char *aFilename, long *aSize);    /* malloc'd, NUL-terminated; NULL if unreadable */
const char *map_layout_text(void);
void script_reset(void);

GM_Error_t32 GM_CalcDistance(double aFromX, double aFromY, double aToX, double aToY, uint8_t aLatLon, double *aDist);
GM_Error_t32 GM_CalcBearing(double aFromX, double aFromY, double aToX, double aToY, uint8_t aFlags, double *aBearing);

/* proj.c: projections (NULL = geographic WGS 84 degrees) */
GM_Error_t32 proj_check(const GM_Projection_t *aProj);
int proj_equal(const GM_Projection_t *aA, const GM_Projection_t *aB);
int proj_is_geographic(const GM_Projection_t *aProj);
double proj_meters_per_unit(const GM_Projection_t *aProj);
GM_Error_t32 proj_to_wgs84(const GM_Projection_t *aProj, double aX, double aY, double *aLon, double *aLat, double *aH);
GM_Error_t32 proj_from_wgs84(const GM_Projection_t *aProj, double aLon, double aLat, double aH, double *aX, double *aY);
GM_Error_t32 proj_convert(const GM_Projection_t *aFrom, const GM_Projection_t *aTo, double *aX, double *aY);
GM_Error_t32 proj_convert_rect(const GM_Projection_t *aFrom, const GM_Projection_t *aTo, const GM_Rectangle_t *aIn,
                               GM_Rectangle_t *aOut);
GM_Error_t32 rect_size_meters(const GM_Rectangle_t *aRect, double *aWidth, double *aHeight);
int proj_datum_wkt(int16_t aCode, const char **aName, const char **aEllipsoid, double *aA, double *aB);
int proj_datum_by_name(const char *aName);
int proj_datum_list(GM_ValName_t *aList, int aMax);

/* wkt.c */
GM_Error_t32 GM_LoadProjectionFile(const char *aFilename, GM_Projection_t *aProj);
GM_Error_t32 GM_SaveProjectionToFile(const char *aFilename, const GM_Projection_t *aProj, uint32_t aReserved);
GM_Error_t32 GM_SaveProjectionToString(const GM_Projection_t *aProj, char *aStrBuf, uint32_t aBufSize, uint32_t aReserved);
int query_projection(GM_Point_t aInitialPos, GM_Projection_t *aProj, uint8_t *aElevUnits);

/* core.c */
extern GM_Projection_t gCurProj;
char *gm_strdup(const char *aStr);
void *gm_grow(void *aPtr, size_t aCount, size_t aElemSize);

#endif
