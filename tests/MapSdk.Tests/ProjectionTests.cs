/*
 * Checks the geodesy side of the mapping library: geodesic and planar measures, and reprojection
 * of points and rectangles between geographic, UTM and earth-centred coordinates. It also covers
 * MGRS text, WKT and .prj round trips, the query callback asked for files without a projection,
 * and custom ellipsoids and datums. Tests that change the global current projection or a global
 * callback set it back before they end, because every test in the process shares that state. Epsg
 * turns a load failure into an assertion failure, so no test carries on with a projection that
 * failed to load.
 */
using System;
using System.IO;
using System.Linq;
using GlobalMapper;
using GlobalMapper.Types;
using Xunit;

namespace MapSdk.Tests
{
    /// <summary>
    /// Shares the TestFiles fixture, which hands out paths for the .prj and .csv files these tests
    /// write.
    /// </summary>
    public class ProjectionTests : IClassFixture<TestFiles>
    {
        private readonly TestFiles mFiles;

        public ProjectionTests(TestFiles aFiles)
        {
            mFiles = aFiles;
        }

        /// <summary>
        /// Loads a projection by EPSG code and asserts success, so callers either get a loaded
        /// projection or the test stops here.
        /// </summary>
        private static GM_Projection_t Epsg(uint aCode)
        {
            Assert.Equal(GM_Error_t32.Error_None, GM_Projection_t.LoadProjectionFromEPSGCode(aCode, out GM_Projection_t proj));
            return proj;
        }

        [Fact]
        public void MeasuresDistanceBearingLocationAndArea()
        {
            // One degree of longitude along the equator comes out as 111195.08 m.
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.CalcDistance(0, 0, 1, 0, true, out double dist));
            Assert.Equal(111195.08, dist, 2);
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.CalcBearing(0, 0, 1, 0, GM_CalcBearingFlags_t8.CalcBearing_LatLon, out double bearing));
            Assert.Equal(90.0, bearing, 9);
            // Going that same distance from the origin lands on (0, 1): a degree of latitude
            // measures the same as a degree of longitude at the equator here.
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.CalcProjectedLocation(0, 0, 0, dist, out double x, out double y, true));
            Assert.Equal(0.0, x, 9);
            Assert.Equal(1.0, y, 9);
            // Bearings against magnetic north are refused with NotSupported.
            Assert.Equal(GM_Error_t32.Error_NotSupported, GM_Utility.CalcBearing(0, 0, 1, 0, GM_CalcBearingFlags_t8.CalcBearing_MagNorth, out bearing));

            // A 1000 m square in UTM zone 13 north (EPSG 32613) coordinates; with that projection
            // given, its area is 1,000,000 square metres.
            var square = new[] { new GM_Point_t { mX = 500000, mY = 4000000 }, new GM_Point_t { mX = 501000, mY = 4000000 },
                                 new GM_Point_t { mX = 501000, mY = 4001000 }, new GM_Point_t { mX = 500000, mY = 4001000 } };
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.CalcEnclosedArea(square, Epsg(32613), out double area));
            Assert.Equal(1e6, area, 6);

            // Sets the global current projection; RestoreDefaultSettings in the finally block puts
            // the default back so later tests still start from geographic.
            GM_Utility.SetProjectionEx(Epsg(32613), null, null);
            try
            {
                // In a projected current projection the measures are planar in metres.
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.CalcDistance(500000, 4000000, 503000, 4004000, false, out dist));
                // Offsets of 3000 m and 4000 m make a 3-4-5 triangle, so the planar distance is
                // 5000 m.
                Assert.Equal(5000.0, dist, 9);
                // The second point lies straight south of the first, giving a bearing of 180
                // degrees.
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.CalcBearing(500000, 4000000, 500000, 3990000, 0, out bearing));
                Assert.Equal(180.0, bearing, 9);
                // In a metre projection the rectangle's size is simply its width and height.
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.CalcWorldRectSize(new GM_Rectangle_t { mMinX = 0, mMinY = 0, mMaxX = 2000, mMaxY = 500 }, out double w, out double h));
                Assert.Equal(2000.0, w, 9);
                Assert.Equal(500.0, h, 9);
                // 960 pixels of 1/96 inch at 1:1000 span 254 m.
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.CalcScaleRectangle(new GM_Point_t { mX = 1000, mY = 2000 }, 1000, IntPtr.Zero, 960, 480, out GM_Rectangle_t scaled));
                Assert.Equal(254.0, scaled.mMaxX - scaled.mMinX, 6);
                // The 254 m width is centred on x = 1000, so the right edge is 1000 + 127 = 1127.
                Assert.Equal(1127.0, scaled.mMaxX, 6);
            }
            finally
            {
                GM_Utility.RestoreDefaultSettings();
            }
        }

        [Fact]
        public void ReprojectsBetweenGeographicAndUtmBothWays()
        {
            GM_Projection_t utm13 = Epsg(32613);
            // Longitude -105 is zone 13's central meridian, so the easting is exactly the 500,000
            // false easting.
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ProjectPoint(-105, 40, out double e, out double n, null, utm13));
            Assert.Equal(500000.0, e, 3);
            Assert.Equal(4427757.219, n, 2);
            // Moves the point off the meridian, takes it back to geographic and projects it again;
            // it must come back to within a centimetre.
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ProjectPoint(e + 1234.5, n - 6789.25, out double lon, out double lat, utm13, null));
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ProjectPoint(lon, lat, out double e2, out double n2, null, utm13));
            Assert.Equal(e + 1234.5, e2, 2);
            Assert.Equal(n - 6789.25, n2, 2);

            // Southern hemisphere: northings count down from 10,000,000.
            GM_Projection_t utm34s = Epsg(32734);
            // Longitude 21 is zone 34's central meridian, so the easting is again 500,000.
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ProjectPoint(21, -30, out e, out n, null, utm34s));
            Assert.Equal(500000.0, e, 3);
            Assert.Equal(6681214.647, n, 2);

            var points = new[] { new GM_Point_t { mX = -105, mY = 40 }, new GM_Point_t { mX = -104, mY = 41 } };
            // Projects the list in place with one elevation per point; the first point matches the
            // single-point result above.
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ProjectPointList(ref points, new[] { 1600f, 1700f }, null, utm13));
            Assert.Equal(4427757.219, points[0].mY, 2);
            // An elevation array with one entry for two points is refused with InvalidParam.
            Assert.Equal(GM_Error_t32.Error_InvalidParam, GM_Utility.ProjectPointList(ref points, new[] { 1f }, utm13, null));

            // Two degrees of longitude near latitude 40 span roughly 170 km of easting, hence the
            // loose range.
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ProjectRectangle(new GM_Rectangle_t { mMinX = -106, mMinY = 39, mMaxX = -104, mMaxY = 41 }, out GM_Rectangle_t box, null, utm13));
            Assert.InRange(box.mMaxX - box.mMinX, 168000, 174000);

            // On the equator at the prime meridian, 100 m up gives x = 6,378,137 + 100: the WGS 84
            // semi-major axis plus the height.
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ProjectPointToECEF(0, 0, 100, out double ex, out double ey, out double ez, DATUM.DATUM_WGS_84, null));
            Assert.Equal(6378237.0, ex, 6);
            // A point on the y axis at the semi-major axis distance decodes to longitude 90 on the
            // ellipsoid surface, with height 0.
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ProjectPointFromECEF(0, 6378137, 0, out lon, out lat, out double height, DATUM.DATUM_WGS_84, null));
            Assert.Equal(90.0, lon, 9);
            Assert.Equal(0.0, height, 6);

            // The reference is zone 13T, square EE, then the UTM easting 500000 and northing
            // 4427757 each taken modulo 100,000: 00000 and 27757.
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.GetMGRSCoordinates(-105, 40, true, out string mgrs));
            Assert.Equal("13TEE0000027757", mgrs);
            // Decoding accepts the same reference with spaces between its parts and returns the
            // original point to four decimals.
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.DecodeMGRSCoordinates("13T EE 00000 27757", out lon, out lat, true));
            Assert.Equal(-105.0, lon, 4);
            Assert.Equal(40.0, lat, 4);
            // A malformed reference yields MGRSParseError instead of a position.
            Assert.Equal(GM_Error_t32.Error_MGRSParseError, GM_Utility.DecodeMGRSCoordinates("13SEE123", out lon, out lat, true));

            // An Albers projection with only its system and unit filled in can't be projected to
            // and reports Error_Projection.
            var albers = new GM_Projection_t { mProjSys = PROJSYS.PRJ_ALBERS, mUnit = UNIT.PRJ_UNIT_METERS };
            Assert.Equal(GM_Error_t32.Error_Projection, GM_Utility.ProjectPoint(-105, 40, out e, out n, null, albers));
        }

        [Fact]
        public void ProjectionsRoundTripThroughWktFilesAndEpsgCodes()
        {
            GM_Projection_t utm33s = Epsg(32733);
            // Writes zone 33 south as WKT and reads it back; the result must be equivalent to the
            // original.
            Assert.Equal(GM_Error_t32.Error_None, GM_Projection_t.SaveProjectionToString(utm33s, out string wkt, 3000, 0));
            Assert.StartsWith("PROJCS[\"WGS_1984_UTM_Zone_33S\"", wkt);
            Assert.Equal(GM_Error_t32.Error_None, GM_Projection_t.LoadProjectionFromWKTString(wkt, out GM_Projection_t back));
            Assert.Equal(GM_Error_t32.Error_None, GM_Projection_t.AreProjectionsEquivalent(utm33s, back, out bool same));
            Assert.True(same);
            // Zone 33 north (EPSG 32633) differs from 33 south only in hemisphere, and equivalence
            // still says no.
            Assert.Equal(GM_Error_t32.Error_None, GM_Projection_t.AreProjectionsEquivalent(utm33s, Epsg(32633), out same));
            Assert.False(same);

            // Saves a NAD83 UTM zone 13 projection (EPSG 26913) as a .prj file and loads it back,
            // checking that datum and system survive.
            string prj = mFiles.Path_("nad83.prj");
            Assert.Equal(GM_Error_t32.Error_None, GM_Projection_t.SaveProjectionToFile(prj, Epsg(26913), 0));
            Assert.Equal(GM_Error_t32.Error_None, GM_Projection_t.LoadProjectionFile(prj, out back));
            Assert.Equal(DATUM.DATUM_NAD83, back.mDatum);
            Assert.Equal(PROJSYS.PRJ_UTM, back.mProjSys);
            // The base projection is geographic on the same datum.
            Assert.Equal(GM_Error_t32.Error_None, GM_Projection_t.GetBaseProjection(back, out GM_Projection_t geo));
            Assert.Equal(PROJSYS.PRJ_GEO, geo.mProjSys);
            Assert.Equal(DATUM.DATUM_NAD83, geo.mDatum);

            // An EPSG code the library doesn't support gives NotSupported, and a missing .prj
            // gives LoadError.
            Assert.Equal(GM_Error_t32.Error_NotSupported, GM_Projection_t.LoadProjectionFromEPSGCode(2056, out back));
            Assert.Equal(GM_Error_t32.Error_LoadError, GM_Projection_t.LoadProjectionFile(mFiles.Path_("none.prj"), out back));

            // The available list holds exactly geographic and UTM, in that order, and UTM exposes
            // a ZONE attribute.
            GM_ProjectionInfo_t[] list = GM_Projection_t.GetAvailableProjectionList();
            Assert.Equal(new[] { "Geographic (Latitude/Longitude)", "UTM" }, list.Select(p => p.mProjSysName));
            Assert.Contains(list[1].mAttrList, a => a.mName == "ZONE");

            // SelectProjection is handed utm33s as its starting choice and returns an equivalent
            // projection.
            Assert.Equal(GM_Error_t32.Error_None, GM_Projection_t.SelectProjection(out GM_Projection_t chosen, utm33s));
            Assert.Equal(GM_Error_t32.Error_None, GM_Projection_t.AreProjectionsEquivalent(utm33s, chosen, out same));
            Assert.True(same);
            // SetProjection changes the global current projection; RestoreDefaultSettings returns
            // it to geographic.
            Assert.Equal(GM_Error_t32.Error_None, GM_Projection_t.SetProjection(utm33s));
            Assert.Equal(GM_Error_t32.Error_None, GM_Projection_t.GetProjection(out GM_Projection_t current));
            Assert.Equal(PROJSYS.PRJ_UTM, current.mProjSys);
            GM_Utility.RestoreDefaultSettings();
            GM_Projection_t.GetProjection(out current);
            Assert.Equal(PROJSYS.PRJ_GEO, current.mProjSys);
        }

        [Fact]
        public void AFileWithoutProjectionAsksTheCallback()
        {
            // The CSV holds bare UTM coordinates and no projection, so loading it has to ask the
            // query callback.
            string path = mFiles.Write("utm.csv", "500000,4427757\n501000,4428757\n");
            GM_Point_t asked = new GM_Point_t();
            // The callback records the position it was shown, answers UTM 13 with feet for
            // elevations, and returns 1.
            GM_QueryProjectionCallbackDef ask = (out GM_Projection_t proj, GM_Point_t pos, out GM_ElevUnits_t8 units) =>
            {
                asked = pos;
                proj = Epsg(32613);
                units = GM_ElevUnits_t8.ElevUnit_Feet;
                return 1;
            };
            GM_Projection_t.SetQueryProjectionCallback(ask);
            try
            {
                using (GM_Layer_t layer = GM_Layer_t.LoadLayer(path))
                {
                    GM_LayerInfo_t info = layer.GetLayerInfo();
                    // The position passed is the middle of the data's extent: between x = 500000
                    // and 501000 lies 500500.
                    Assert.Equal(500500.0, asked.mX);
                    Assert.Equal(PROJSYS.PRJ_UTM, info.mNativeProj.mProjSys);
                    Assert.Equal(GM_ElevUnits_t8.ElevUnit_Feet, info.mElevUnits);
                    // The global rectangle is in the current (geographic) projection.
                    Assert.Equal(-105.0, info.mGlobalRect.mMinX, 4);
                    Assert.Equal(40.0, info.mGlobalRect.mMinY, 4);
                }
                // With NoProjPrompt the layer stays geographic even though a callback is
                // registered.
                using (GM_Layer_t layer = GM_Layer_t.LoadLayer(path, GM_LoadFlags_t32.LoadFlags_NoProjPrompt))
                {
                    Assert.Equal(PROJSYS.PRJ_GEO, layer.GetLayerInfo().mNativeProj.mProjSys);
                }
            }
            finally
            {
                // Clears the global callback even when an assertion fails, so later loads can't
                // reach this test's lambda.
                GM_Projection_t.SetQueryProjectionCallback(null);
            }
            // Keeps the delegate reachable until after it has been unregistered.
            GC.KeepAlive(ask);
        }

        [Fact]
        public void CustomDatumsShiftPositions()
        {
            Assert.Equal(GM_Error_t32.Error_None, GM_Projection_t.GetDatumInfo(DATUM.DATUM_WGS_84, out GM_DatumInfo_t wgs));
            Assert.Equal("WGS 84", wgs.mEllipsoidName);
            Assert.Equal(6378137.0, wgs.mSemiMajor);
            // A datum code outside the known set is refused with InvalidParam.
            Assert.Equal(GM_Error_t32.Error_InvalidParam, GM_Projection_t.GetDatumInfo((DATUM)9999, out wgs));

            // A fresh GUID in the name keeps this ellipsoid, and the datums built on it, unique
            // across runs, because adding an existing name fails.
            string ellipsoid = "Test Ellipsoid " + Guid.NewGuid().ToString("N");
            Assert.Equal(GM_Error_t32.Error_None, GM_Projection_t.AddCustomEllipsoid(ellipsoid, 6378137.0, 6356752.314245179));
            // The same name is refused with EllipsoidAlreadyExists, even with a different minor
            // axis.
            Assert.Equal(GM_Error_t32.Error_EllipsoidAlreadyExists, GM_Projection_t.AddCustomEllipsoid(ellipsoid, 6378137.0, 6356752.3));
            var info = new GM_DatumInfo_t { mMethod = GM_DatumXForm_t32.Datum_Molodensky, mDatumName = "Shifted " + ellipsoid, mEllipsoidName = ellipsoid, mDeltaZ = 100 };
            // Adds a Molodensky datum whose only shift is 100 m along z and gets back its new
            // code; adding it a second time fails with DatumAlreadyExists.
            Assert.Equal(GM_Error_t32.Error_None, GM_Projection_t.AddCustomDatum(ref info, out DATUM code));
            Assert.Equal(GM_Error_t32.Error_DatumAlreadyExists, GM_Projection_t.AddCustomDatum(ref info, out _));
            Assert.Equal(GM_Error_t32.Error_None, GM_Projection_t.GetDatumInfo(code, out GM_DatumInfo_t read));
            Assert.Equal(100.0, read.mDeltaZ);

            // The datum's origin lies 100 m north of the earth's centre: at the equator its
            // positions reach 100 m further up.
            var shifted = new GM_Projection_t { mDatum = code, mUnit = UNIT.PRJ_UNIT_ARC_DEGREES };
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ProjectPoint(0, 0, out double lon, out double lat, shifted, null));
            // Multiplying by 110574 m per degree of latitude near the equator turns the latitude
            // shift back into metres, about 100.
            Assert.Equal(100.0, lat * 110574.0, 0);

            // The shift goes through the earth's centre, so the height counts: at 20 km up the same shift turns less.
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ProjectPointAtElev(10, 45, out lon, out lat, shifted, null, 20000));
            // At latitude 45 and 20 km up, the shifted point lands at 45.00063428; the list call
            // with the same elevation must agree to eight decimals.
            Assert.Equal(45.00063428, lat, 8);
            var points = new[] { new GM_Point_t { mX = 10, mY = 45 } };
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ProjectPointList(ref points, new[] { 20000f }, shifted, null));
            Assert.Equal(45.00063428, points[0].mY, 8);

            // A datum with a non-zero prime meridian is refused with NotSupported.
            var paris = new GM_DatumInfo_t { mMethod = GM_DatumXForm_t32.Datum_Molodensky, mDatumName = "Paris " + ellipsoid, mEllipsoidName = ellipsoid, mPrimeMeridian = 2.33722917 };
            Assert.Equal(GM_Error_t32.Error_NotSupported, GM_Projection_t.AddCustomDatum(ref paris, out _));
        }
    }
}
