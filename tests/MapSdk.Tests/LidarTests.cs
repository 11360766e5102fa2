/*
 * Tests the LiDAR point API against a small generated cloud: class queries read in chunks, edits
 * made through point-picked queries and by point index, per-class statistics, class naming and
 * filtering, and the error codes for bad indices and duplicate points. Each test builds its cloud
 * with Cloud, runs filtered queries through Query, and builds single-class filters with OnlyClass.
 * The class table and the global class filter are process-wide settings, so the fixture restores
 * the defaults around every test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using GlobalMapper;
using GlobalMapper.Lidar;
using GlobalMapper.Types;
using Xunit;

namespace MapSdk.Tests
{
    public class LidarTests : IClassFixture<TestFiles>, IDisposable
    {
        private const GM_LidarClass_t8 Ground = GM_LidarClass_t8.LidarClass_Ground;
        private const GM_LidarClass_t8 Building = GM_LidarClass_t8.LidarClass_Building;
        private readonly TestFiles mFiles;

        /// <summary>
        /// Restoring the defaults both before and after each test stops a changed class name or a
        /// changed global class filter, as set in the second test, from reaching another test.
        /// </summary>
        public LidarTests(TestFiles aFiles)
        {
            mFiles = aFiles;
            GM_Utility.RestoreDefaultSettings();
        }

        public void Dispose()
        {
            GM_Utility.RestoreDefaultSettings();
        }

        /// <summary>Ten points along a line: six of ground (elevations 10-15), then four of buildings (16-19).</summary>
        internal static GM_Layer_t Cloud(TestFiles aFiles)
        {
            // Point i gets x = -105 + 0.001·i, y alternating between 40 and 40.001, elevation 10 +
            // i, intensity 50·i and a class code. For example, point 9 is (-104.991, 40.001),
            // elevation 19, intensity 450, Building.
            var text = new StringBuilder();
            for (int i = 0; i < 10; i++)
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}",
                    -105 + i * 0.001, 40 + (i % 2) * 0.001, 10 + i, 50 * i, (int)(i < 6 ? Ground : Building)));
            return GM_Layer_t.LoadLayer(aFiles.Write("cloud.xyz", text.ToString()));
        }

        /// <summary>
        /// Queries the single layer with no second argument. The call must return no error, and the
        /// result is the matching point count, with the open query handed back for the caller to
        /// dispose.
        /// </summary>
        private static ulong Query(GM_Layer_t aCloud, GM_LidarQueryFilter_t aFilter, out GM_LidarQuery_t aQuery)
        {
            Assert.Equal(GM_Error_t32.Error_None, GM_LidarQuery_t.CreateLidarQuery(new GM_LayerList_t(aCloud), null, aFilter, out aQuery, out ulong count));
            return count;
        }

        /// <summary>
        /// The filter starts with every class off (the third test shows such a filter matches
        /// nothing), and then exactly one class is turned on.
        /// </summary>
        private static GM_LidarQueryFilter_t OnlyClass(GM_LidarClass_t8 aClass)
        {
            GM_LidarQuery_t.InitLidarQueryFilter(out GM_LidarQueryFilter_t filter, true);
            Assert.Equal(GM_Error_t32.Error_None, filter.SetClassEnabled(aClass, true));
            return filter;
        }

        [Fact]
        public void AQueryByClassComesInChunksAndAnUpdateReachesTheLayer()
        {
            using (GM_Layer_t cloud = Cloud(mFiles))
            {
                Assert.Equal(6ul, Query(cloud, OnlyClass(Ground), out GM_LidarQuery_t ground));
                var chunks = new List<GM_LidarPoint_t[]>();
                // Asking for at most 4 points at a time splits the 6 ground points into chunks of
                // 4 and 2. An empty array marks the end and stops the loop.
                for (GM_LidarPoint_t[] chunk; (chunk = ground.GetNextLidarQueryPoints(4, 0)).Length > 0;)
                    chunks.Add(chunk);
                Assert.Equal(new[] { 4, 2 }, chunks.Select(c => c.Length));
                Assert.Equal(new[] { 10f, 11f, 12f, 13f, 14f, 15f }, chunks.SelectMany(c => c).Select(p => p.mElevMeters));
                Assert.All(chunks.SelectMany(c => c), p => Assert.Equal(Ground, p.mClass));
                Assert.Equal(GM_Error_t32.Error_None, ground.GetLidarQueryInfo(out GM_LidarQueryInfo_t info));
                Assert.Equal(6ul, info.mNumPoints);
                // The query's layer list holds exactly one layer, matched to the cloud by file
                // name.
                Assert.Equal(cloud.GetLayerInfo().mFilename, info.mLayerList.ToArray().Single().GetLayerInfo().mFilename);
                ground.Dispose();

                // The first two points become buildings, through a query made point by point.
                GM_LidarQuery_t.CreateEmptyLidarQuery(out GM_LidarQuery_t picked);
                using (picked)
                {
                    Assert.Equal(GM_Error_t32.Error_None, picked.AddRemovePoint(cloud, 0, true));
                    Assert.Equal(GM_Error_t32.Error_None, picked.AddRemovePoint(cloud, 1, true));
                    // Only the class field is named in the mask, so just the template's class is
                    // written. The 15.5 average below shows points 0 and 1 keep elevations 10 and
                    // 11, not the template's zero.
                    Assert.Equal(GM_Error_t32.Error_None, picked.UpdatePoints(GM_LidarFieldMask_t32.LidarField_Class, new GM_LidarPoint_t { mClass = Building }, null));
                }
                // Six buildings: the four loaded as buildings (points 6 to 9) plus the two
                // reclassified points.
                Assert.Equal(6ul, Query(cloud, OnlyClass(Building), out GM_LidarQuery_t buildings));
                buildings.Dispose();

                Assert.Equal(GM_Error_t32.Error_None, cloud.GetLidarPoint(9, out GM_LidarPoint_t last, 0, null));
                // Point 9's x is -105 + 9·0.001 = -104.991, compared to 9 decimal places.
                Assert.Equal(-104.991, last.mPos.mX, 9);
                last.mElevMeters = 29;
                Assert.Equal(GM_Error_t32.Error_None, cloud.SetLidarPoint(9, last, null));

                // Stats reflect both edits: ground drops from 6 to 4, buildings rise to 6, and the
                // building maximum Z is point 9's new 29.
                Assert.Equal(GM_Error_t32.Error_None, cloud.GetLayerLidarStats(out GM_LidarStats_t stats, null));
                Assert.Equal(10ul, stats.mAllPointsStats.mCount);
                Assert.Equal(4ul, stats.mClassStats[(int)Ground].mCount);
                Assert.Equal(6ul, stats.mClassStats[(int)Building].mCount);
                Assert.Equal(29.0, stats.mClassStats[(int)Building].mMaxZ);
                // All ten points are counted under return index 1.
                Assert.Equal(10ul, stats.mReturnStats[1].mCount);
                // Elevations are 10 through 18 plus 29, so the sum is 126 + 29 = 155, and 155 / 10
                // = 15.5.
                Assert.Equal(15.5, stats.mAvgElev, 6);
                // Maximum intensity is that of point 9: 50·9 = 450.
                Assert.Equal(450, stats.mAttrStats[(int)GM_LidarAttr_t8.LidarAttr_Intensity].mMaxVal);
            }
        }

        [Fact]
        public void ClassesKeepWhatIsSetAndTheGlobalFilterServesQueriesWithoutTheirOwn()
        {
            Assert.Equal(GM_Error_t32.Error_None, GM_LidarClassInfo_t.GetLidarClassInfo(Ground, out GM_LidarClassInfo_t info, true));
            Assert.Equal("Ground", info.mName);
            Assert.Equal(GM_LidarClassGroup_t16.GM_LidarGroup_Surface, info.mClassGroup);
            var bare = new GM_LidarClassInfo_t(Ground, GM_LidarClassGroup_t16.GM_LidarGroup_Surface, "Bare earth", Color.FromArgb(255, 120, 80, 40));
            // The custom name and colour replace the built-in entry until it is reset. Passing
            // null below restores the built-in "Ground" name.
            Assert.Equal(GM_Error_t32.Error_None, GM_LidarClassInfo_t.SetLidarClassInfo(Ground, bare));
            GM_LidarClassInfo_t.GetLidarClassInfo(Ground, out info, false);
            Assert.Equal("Bare earth", info.mName);
            Assert.Equal(bare.mColor.ToArgb(), info.mColor.ToArgb());
            GM_LidarClassInfo_t.SetLidarClassInfo(Ground, null);
            GM_LidarClassInfo_t.GetLidarClassInfo(Ground, out info, false);
            Assert.Equal("Ground", info.mName);

            // The mask starts with every bit set, so a passing false check afterwards shows that
            // Init with false really cleared it.
            var filter = new GM_LidarClassFilter_t { mBitMask0 = 0xFFFFFFFF };
            Assert.Equal(GM_Error_t32.Error_None, GM_LidarFilter_t.LidarClassFilter_Init(filter, false));
            Assert.False(GM_LidarFilter_t.LidarClassFilter_IsClassEnabled(filter, Ground));
            Assert.Equal(GM_Error_t32.Error_None, GM_LidarFilter_t.LidarClassFilter_EnableGroups(filter, GM_LidarClassGroup_t16.GM_LidarGroup_Vegetation, true));
            Assert.True(GM_LidarFilter_t.LidarClassFilter_IsClassEnabled(filter, GM_LidarClass_t8.LidarClass_HighVeg));
            Assert.False(GM_LidarFilter_t.LidarClassFilter_IsClassEnabled(filter, Building));
            Assert.Equal(GM_Error_t32.Error_None, GM_LidarFilter_t.LidarClassFilter_SetClassEnabled(filter, Ground, true));
            // Enabling the vegetation group set 0x38, and enabling Ground added its own bit on
            // top.
            Assert.Equal(0x38u | 1u << (int)Ground, filter.mBitMask0);

            // The global filter is read back into a separate object to show the stored value
            // rather than the caller's copy.
            Assert.Equal(GM_Error_t32.Error_None, GM_LidarClassInfo_t.SetLidarClassFilter(filter));
            var global = new GM_LidarClassFilter_t();
            Assert.Equal(GM_Error_t32.Error_None, GM_LidarClassInfo_t.GetLidarClassFilter(global));
            Assert.Equal(filter.mBitMask0, global.mBitMask0);
            using (GM_Layer_t cloud = Cloud(mFiles))
            {
                // A null query filter falls back to the global one. Only the six ground points
                // match, since the cloud has no vegetation points.
                Assert.Equal(6ul, Query(cloud, null, out GM_LidarQuery_t query));
                query.Dispose();
            }
        }

        [Fact]
        public void EmptyQueriesBadIndicesAndAFilterWithEveryClassOff()
        {
            GM_LidarQuery_t.CreateEmptyLidarQuery(out GM_LidarQuery_t empty);
            using (empty)
            using (GM_Layer_t cloud = Cloud(mFiles))
            {
                // An empty query yields an empty array rather than null.
                Assert.Empty(empty.GetNextLidarQueryPoints(5, 0));
                empty.GetLidarQueryInfo(out GM_LidarQueryInfo_t info);
                Assert.Equal(0ul, info.mNumPoints);
                Assert.Null(info.mLayerList);

                // Valid indices run from 0 to 9, so index 10 is rejected both for reading and for
                // adding to a query.
                Assert.Equal(GM_Error_t32.Error_InvalidLidarPointIdx, cloud.GetLidarPoint(10, out GM_LidarPoint_t point, 0, null));
                Assert.Equal(GM_Error_t32.Error_InvalidLidarPointIdx, empty.AddRemovePoint(cloud, 10, true));
                // Removing a point that is not in the query and adding one that already is are
                // each reported with their own error code.
                Assert.Equal(GM_Error_t32.Error_LidarPointNotInQuery, empty.AddRemovePoint(cloud, 3, false));
                empty.AddRemovePoint(cloud, 3, true);
                Assert.Equal(GM_Error_t32.Error_LidarPointInQuery, empty.AddRemovePoint(cloud, 3, true));

                // The same all-off start as OnlyClass, with nothing enabled, matches no points.
                // Setting mInvert then turns it into a filter that matches all ten.
                GM_LidarQuery_t.InitLidarQueryFilter(out GM_LidarQueryFilter_t none, true);
                Assert.Equal(0ul, Query(cloud, none, out GM_LidarQuery_t nothing));
                nothing.Dispose();
                none.mInvert = true;
                Assert.Equal(10ul, Query(cloud, none, out GM_LidarQuery_t everything));
                // Combining keeps one copy of point 3, which both queries hold.
                Assert.Equal(GM_Error_t32.Error_None, empty.AddLidarQuery(everything, null));
                empty.GetLidarQueryInfo(out info);
                Assert.Equal(10ul, info.mNumPoints);
                everything.Dispose();
            }
        }
    }
}
