/*
 * Tests GPS tracking by feeding NMEA files to the tracker and checking what its callback and
 * getters report, and tests the 3D view by moving its camera and saving pictures. The constructor
 * restores default settings for each test, and Dispose stops tracking and clears the view callback
 * so neither carries into the next test. Heard records every callback and sets mEnded at end of
 * file; Track waits on that. Sentence builds lines with valid checksums, so a test can corrupt one
 * on purpose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using GlobalMapper;
using GlobalMapper.GM3D;
using GlobalMapper.GPS;
using GlobalMapper.Types;
using Xunit;

namespace MapSdk.Tests
{
    /// <summary>GPS tracking from NMEA files, and the 3D view.</summary>
    public class DeviceTests : IClassFixture<TestFiles>, IDisposable
    {
        private readonly TestFiles mFiles;
        /// <summary>
        /// Callbacks arrive while the test thread waits and reads, so every access takes the lock.
        /// </summary>
        private readonly List<string> mEvents = new List<string>();
        /// <summary>
        /// Set by Heard at end of file; a test that tracks a second file must Reset it first, or
        /// Track returns at once.
        /// </summary>
        private readonly ManualResetEventSlim mEnded = new ManualResetEventSlim();

        public DeviceTests(TestFiles aFiles)
        {
            mFiles = aFiles;
            GM_Utility.RestoreDefaultSettings();
        }

        public void Dispose()
        {
            GM_GPSUtil.GPSStopTracking();
            GM_3DUtil.Set3DChangeViewCallback(null, IntPtr.Zero);
        }

        private static string Sentence(string aBody)
        {
            // The NMEA checksum is the XOR of every character between $ and *, written as two hex
            // digits; a body of just "A" (0x41) gives *41.
            int sum = aBody.Aggregate(0, (s, c) => s ^ c);
            return "$" + aBody + "*" + sum.ToString("X2") + "\r\n";
        }

        private void Heard(GM_gps_event_t32 aEvent, GM_Point_t? aPos)
        {
            // A position is written as x,y to four decimals and any other event by its name, so
            // the expected lists mix both kinds.
            lock (mEvents)
                mEvents.Add(aPos.HasValue ? string.Format("{0:0.####},{1:0.####}", aPos.Value.mX, aPos.Value.mY) : aEvent.ToString());
            if (aEvent == GM_gps_event_t32.GPS_EVENT_END_OF_FILE)
                mEnded.Set();
        }

        /// <summary>Tracks the file to its end, collecting garbage as a busy caller would.</summary>
        private void Track(string aName, string aText, GM_gps_nmea_flags_t32 aFlags = 0)
        {
            // Up to 100 waits of 100 ms, about 10 s, with a forced collection between them, so the
            // delegate passed for Heard must stay alive while the file plays.
            Assert.Equal(GM_Error_t32.Error_None, GM_GPSUtil.GPSStartTrackingNMEAFile(mFiles.Write(aName, aText), aFlags, Heard, null));
            for (int i = 0; i < 100 && !mEnded.Wait(100); i++)
                GC.Collect();
            Assert.True(mEnded.IsSet);
        }

        [Fact]
        public void TrackingAFileReportsEachFixAndTheGettersGiveTheLast()
        {
            Track("track.nmea",
                Sentence("GPGGA,120000.00,4000.000,N,10500.000,W,1,08,0.9,1600.0,M,,M,,") +
                Sentence("GPRMC,120001.00,A,4000.600,N,10500.000,W,10.0,90.0,130326,,") +
                Sentence("GPGSA,A,3,04,05,09,12,,,,,,,,,3.1,0.9,2.0") +
                Sentence("GPGGA,120002.00,4001.200,N,10500.000,W,2,09,1.1,1610.5,M,,M,,") +
                Sentence("GPRMC,120003.50,A,4001.800,N,10459.400,W,20.0,45.0,130326,,"));
            // One position for each GGA or RMC fix and none for GSA. Minutes convert to degrees:
            // 4000.600 N is 40 degrees 0.6 minutes, which is 40.01, and 10459.400 W is 104 degrees
            // 59.4 minutes, which is -104.99.
            lock (mEvents)
                Assert.Equal(new[] { "GPS_EVENT_STATE_CHANGED", "-105,40", "-105,40.01", "-105,40.02", "-104.99,40.03", "GPS_EVENT_END_OF_FILE" }, mEvents.Take(6));

            Assert.Equal(GM_Error_t32.Error_None, GM_GPSUtil.GPSGetLocation(out GM_Point_t at, true));
            Assert.Equal(40.03, at.mY, 9);
            GM_GPSUtil.GPSGetAltitude(out float altitude);
            GM_GPSUtil.GPSGetBearing(out float bearing);
            GM_GPSUtil.GPSGetVelocity(out float velocity);
            GM_GPSUtil.GPSGetFixInfo(out float horizontal, out float vertical, out float pdop, out uint satellites);
            // The PDOP the $GPGSA gave stays; a later $GPGGA's HDOP does not replace it.
            Assert.Equal(new[] { 1610.5f, 45f, 3.1f, 9f }, new[] { altitude, bearing, pdop, (float)satellites });
            // Speed 20 knots in metres a second: 20 * 1852 / 3600, about 10.2889.
            Assert.Equal(20 * 1852 / 3600.0, velocity, 4);
            // The last GGA has quality 2, differential, and the GSA mode 3 gives a 3D fix.
            Assert.Equal(GM_gps_fix_t8.GPS_FIX_3D_DIFF, GM_GPSUtil.GPSGetFixType());
            GM_GPSUtil.GPSGetTime(out DateTime time);
            // The fraction of the last RMC time, 120003.50, survives as 500 ms.
            Assert.Equal(new DateTime(2026, 3, 13, 12, 0, 3, 500), time);

            using (var picture = new Bitmap(41, 41))
            using (var graphics = Graphics.FromImage(picture))
            {
                // This rectangle is centred on the last fix (-104.99, 40.03), so on a 41 by 41
                // picture spanning pixels 0 to 40 the vessel lands on pixel (20, 20).
                var around = new GM_Rectangle_t { mMinX = -105, mMinY = 40.02, mMaxX = -104.98, mMaxY = 40.04 };
                IntPtr dc = graphics.GetHdc();
                Assert.Equal(GM_Error_t32.Error_None, GM_GPSUtil.GPSRenderVessel(dc, around, new GM_PixelRect_t { mLeft = 0, mRight = 40, mTop = 0, mBottom = 40 }, 20, 10, 0xFF0000FF));
                graphics.ReleaseHdc(dc);
                // 0xFF0000FF is red in the ABGR packing, and a corner far from the vessel keeps
                // the transparent pixel of a new Bitmap.
                Assert.Equal(Color.Red.ToArgb(), picture.GetPixel(20, 20).ToArgb());
                Assert.Equal(0, picture.GetPixel(2, 38).A);
            }
            // Tracking is stopped before the second file starts.
            Assert.Equal(GM_Error_t32.Error_None, GM_GPSUtil.GPSStopTracking());

            // Real-time playback keeps sentences as far apart as their times, though the collector interrupts the thread.
            mEnded.Reset();
            // The two sentences below are 1.2 s apart, so the playback takes at least about that
            // long; the upper bound of 10 s matches how long Track waits.
            var clock = Stopwatch.StartNew();
            Track("realtime.nmea", Sentence("GPGGA,120000.00,4000.000,N,10500.000,W,1,08,0.9,1600.0,M,,M,,") +
                Sentence("GPGGA,120001.20,4000.600,N,10500.000,W,1,08,0.9,1600.0,M,,M,,"), GM_gps_nmea_flags_t32.GPS_NMEA_REALTIME_PLAYBACK);
            Assert.InRange(clock.Elapsed.TotalSeconds, 1.15, 10);
        }

        [Fact]
        public void BadLinesNoFixAndNoDeviceAreRefused()
        {
            // Stopping when nothing is being tracked reports Error_NothingChanged.
            Assert.Equal(GM_Error_t32.Error_NothingChanged, GM_GPSUtil.GPSStopTracking());
            // A serial port that is not present is refused with Error_MissingFile.
            Assert.Equal(GM_Error_t32.Error_MissingFile, GM_GPSUtil.GPSStartTrackingSerial(GM_gps_format_t8.GPS_FORMAT_NMEA, 231, 4800, Heard, 0));

            string good = Sentence("GPGGA,120000.00,4000.000,N,10500.000,W,0,00,,,M,,M,,");
            // Quality 0 means no fix. The second copy gains a 5 before the *, so its checksum no
            // longer matches and the line is dropped.
            Track("nofix.nmea", good + good.Replace("*", "5*"));
            lock (mEvents)
                Assert.DoesNotContain(mEvents, e => char.IsDigit(e[0]) || e[0] == '-');
            Assert.Equal(GM_Error_t32.Error_GPSDataNotValid, GM_GPSUtil.GPSGetLocation(out GM_Point_t at, true));
            Assert.Equal(GM_Error_t32.Error_GPSDataNotValid, GM_GPSUtil.GPSGetAltitude(out float altitude));
            Assert.Equal(GM_gps_fix_t8.GPS_FIX_NO_SOLN, GM_GPSUtil.GPSGetFixType());
            GM_GPSUtil.GPSStopTracking();

            mEnded.Reset();
            string fix = Sentence("GPGGA,120000.00,4000.000,N,10500.000,W,1,05,1.0,100.0,M,,M,,");
            // The second line's altitude becomes 900 but keeps the checksum of 100, so it is
            // rejected and the altitude stays at 100.
            Track("badsum.nmea", fix + fix.Replace("100.0", "900.0"));
            GM_GPSUtil.GPSGetAltitude(out altitude);
            Assert.Equal(100f, altitude);
        }

        [Fact]
        public void TheViewFollowsTheCameraAndSavesItsPicture()
        {
            var bounds = new List<GM_Rectangle_t>();
            // Each view change adds its bounds to the list; the user pointer 7 is only passed
            // along.
            GM_3DUtil.Set3DChangeViewCallback((aBounds, aUser) => bounds.Add(aBounds), new IntPtr(7));
            using (GM_Layer_t grid = DrawTests.Grid())
            {
                // Opening the view over the grid, which spans 0..20 by 20..40, puts the camera
                // above its centre (10, 30), looking straight down at a pitch of -90.
                Assert.Equal(GM_Error_t32.Error_None, GM_3DUtil.Set3DView(new GM_LayerList_t(grid, true), 0, null, null, 0));
                Assert.True(GM_3DUtil.Is3DWindowOpen());
                GM_3DUtil.Get3DCameraPosition(out double x, out double y, out float elev, out double heading, out double pitch, out double bank);
                Assert.Equal(new[] { 10.0, 30.0, -90.0 }, new[] { x, y, pitch });

                Assert.Equal(GM_Error_t32.Error_None, GM_3DUtil.Position3DCamera(15, 35, 500, 90, -45, 0));
                GM_3DUtil.Get3DCameraPosition(out x, out y, out elev, out heading, out pitch, out bank);
                Assert.Equal(new[] { 15.0, 35.0, 500, 90, -45 }, new[] { x, y, elev, heading, pitch });
                // One callback came from opening the view and one from moving the camera; the test
                // checks the first's MinX and the second's MaxX.
                Assert.Equal(2, bounds.Count);
                Assert.Equal(new[] { 0.0, 25.0 }, new[] { bounds[0].mMinX, bounds[1].mMaxX });

                string file = mFiles.Path_("view.bmp");
                // The saved picture must have exactly the size requested, whatever the window's
                // size.
                Assert.Equal(GM_Error_t32.Error_None, GM_3DUtil.Save3DViewToFile(file, GM_RasterExportFormat_t32.Export_BMP, 64, 48));
                using (var picture = new Bitmap(file))
                    Assert.Equal(new Size(64, 48), picture.Size);

                // Ahead of the camera is at the top: looking east, the north-east cell is top left.
                string north = mFiles.Path_("north.bmp"), east = mFiles.Path_("east.bmp");
                // Both views are taken from the same spot straight down; only the heading turns
                // from 0 to 90.
                GM_3DUtil.Position3DCamera(10, 30, 500, 0, -90, 0);
                GM_3DUtil.Save3DViewToFile(north, GM_RasterExportFormat_t32.Export_BMP, 48, 48);
                GM_3DUtil.Position3DCamera(10, 30, 500, 90, -90, 0);
                GM_3DUtil.Save3DViewToFile(east, GM_RasterExportFormat_t32.Export_BMP, 48, 48);
                using (var up = new Bitmap(north))
                using (var ahead = new Bitmap(east))
                {
                    // Pixels (12, 12) and (36, 12) lie in the top-left and top-right quarters of
                    // the 48-pixel picture, over different cells.
                    Assert.NotEqual(up.GetPixel(12, 12), up.GetPixel(36, 12));
                    Assert.Equal(up.GetPixel(36, 12), ahead.GetPixel(12, 12));
                }
            }
            // After closing, a camera call reports Error_3DNotOpen.
            Assert.Equal(GM_Error_t32.Error_None, GM_3DUtil.Close3DViewWindow());
            Assert.False(GM_3DUtil.Is3DWindowOpen());
            Assert.Equal(GM_Error_t32.Error_3DNotOpen, GM_3DUtil.Position3DCamera(0, 0, 0, 0, 0, 0));
        }
    }
}
