/*
 * Exercises the library's global settings and notifications. It covers miscellaneous options,
 * whose setters return the value they replaced, along with progress, message and child-layer
 * callbacks, per-thread callbacks and cancellation, scripts and workspaces, and per-layer display
 * settings. Each test clears every callback it sets, and the options test brackets itself with
 * RestoreDefaultSettings, because this state is global and would otherwise leak into other tests.
 * Points writes a two-record CSV through the shared TestFiles fixture and returns its path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using GlobalMapper;
using GlobalMapper.Types;
using Xunit;

namespace MapSdk.Tests
{
    public class SettingsTests : IClassFixture<TestFiles>
    {
        private readonly TestFiles mFiles;

        public SettingsTests(TestFiles aFiles)
        {
            mFiles = aFiles;
        }

        private string Points(string aName)
        {
            return mFiles.Write(aName, "1,2\n3,4\n");
        }

        [Fact]
        public void MiscOptionsKeepWhatWasSetInItsForm()
        {
            // Starts from defaults so the previous values returned below are known.
            GM_Utility.RestoreDefaultSettings();
            var onOff = GM_MiscOpt_t32.MiscOpt_RenderEndpoints;
            // Setting an option returns its prior value: 0 the first time, then 1 once it has been
            // switched on.
            Assert.Equal((byte)0, GM_Utility.SetMiscOption(onOff, 1));
            Assert.Equal((byte)1, GM_Utility.GetMiscOption(onOff, null, null));
            // Toggle flips the stored 1 to 0 and returns the 1 it found.
            Assert.Equal((byte)1, GM_Utility.SetMiscOption(onOff, (byte)GM_MiscOptVal_t8.MiscOptVal_Toggle));
            Assert.Equal((byte)0, GM_Utility.GetMiscOption(onOff, null, null));

            var folder = GM_MiscOpt_t32.MiscOpt_SetTempFolder;
            // String options go through SetMiscOptionEx; the temp folder starts as an empty
            // string, and each set returns the folder it replaced.
            Assert.Equal("", GM_Utility.SetMiscOptionEx(folder, "/tmp/a", null));
            Assert.Equal("/tmp/a", GM_Utility.SetMiscOptionEx(folder, "/tmp/b", null));
            // Reading a string option needs typeof(string) as the type argument.
            Assert.Equal("/tmp/b", GM_Utility.GetMiscOption(folder, typeof(string), null));

            var level = GM_MiscOpt_t32.MiscOpt_SetLogLevel;
            // The enum value is accepted, and both the previous value and the read-back come in
            // byte form.
            Assert.Equal((byte)0, GM_Utility.SetMiscOptionEx(level, GM_LogLevel_t8.Log_Debug, null));
            Assert.Equal((byte)GM_LogLevel_t8.Log_Debug, GM_Utility.GetMiscOption(level, null, null));

            var units = GM_MiscOpt_t32.MiscOpt_LinearMeasureUnits;
            // The integer option returns its prior value as an int: 0, then 3; setting null gets
            // null back.
            Assert.Equal(0, GM_Utility.SetMiscOptionEx(units, 3, null));
            Assert.Equal(3, GM_Utility.SetMiscOptionEx(units, 5, null));
            Assert.Null(GM_Utility.SetMiscOptionEx(units, null, null));

            // Restoring defaults puts the temp folder back to an empty string.
            GM_Utility.RestoreDefaultSettings();
            Assert.Equal("", GM_Utility.GetMiscOption(folder, typeof(string), null));
        }

        [Fact]
        public void ProgressMessagesAndChildLayerNotices()
        {
            var progress = new List<GM_ProgressUpdate_t8>();
            // The progress callback records each update type and returns 0, so the load carries
            // on.
            GM_ProgressCallbackFunc onProgress = (op, type, status, pct) => { progress.Add(type); return 0; };
            var messages = new List<string>();
            GM_MessageCallbackDef onMessage = msg => messages.Add(msg);
            var children = new List<string>();
            // Each child layer notice is recorded as operation, layer description and the user
            // data string registered below.
            GM_ChildLayerOpCallbackFunc onChild = (child, op, parent, data, reserved) =>
                children.Add(op + " " + child.GetLayerInfo().mDescription + " " + data);
            // The middle line isn't a point record, so the load skips it and reports this through
            // the message callback.
            string path = mFiles.Write("half.csv", "1,2\nnot a record\n3,4\n");
            try
            {
                GM_Utility.SetProgressCallback(onProgress);
                GM_Utility.SetMessageCallback(onMessage);
                // "mine" comes back as the data argument of every child layer notice.
                GM_Utility.SetChildLayerOpCallback(onChild, "mine", null);
                GM_Layer_t.LoadLayer(path).Close();
                // Progress is bracketed: the first update is START and the last is STOP.
                Assert.Equal(GM_ProgressUpdate_t8.PROGRESS_START, progress.First());
                Assert.Equal(GM_ProgressUpdate_t8.PROGRESS_STOP, progress.Last());
                // One layer produces a Load notice when loaded and a Close notice when closed.
                Assert.Equal(new[] { "ChildLayerOp_Load half.csv mine", "ChildLayerOp_Close half.csv mine" }, children);
                Assert.Contains(messages, m => m.Contains("Skipped 1 lines of half.csv"));
                // LogMessage is delivered through the same message callback.
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.LogMessage(GM_LogLevel_t8.Log_Warning, "hello"));
                Assert.Equal("hello", messages.Last());
            }
            finally
            {
                GM_Utility.SetProgressCallback(null);
                GM_Utility.SetMessageCallback(null);
                GM_Utility.SetChildLayerOpCallback(null, null, null);
            }
            // With the callback cleared, loading again reports no progress.
            progress.Clear();
            GM_Layer_t.LoadLayer(path).Close();
            Assert.Empty(progress);
            // Keeps the delegates reachable until after they have been unregistered.
            GC.KeepAlive(onProgress);
            GC.KeepAlive(onMessage);
        }

        [Fact]
        public void ACancelAnswerStopsTheLoadAndThreadCallbacksStayOnTheirThread()
        {
            // Returning 1 from a progress callback asks for the operation to be cancelled.
            GM_ProgressCallbackFunc cancel = (op, type, status, pct) => (byte)1;
            string path = Points("cancel.csv");
            // This progress callback is bound to the calling thread only.
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.SetProgressCallbackThread(cancel));
            try
            {
                // The cancel surfaces as a GM_Exception carrying OperationCanceled.
                var ex = Assert.Throws<GM_Exception>(() => GM_Layer_t.LoadLayer(path));
                Assert.Equal(GM_Error_t32.Error_OperationCanceled, ex.ErrorCode);
                GM_Layer_t other = null;
                // A load on another thread doesn't see this thread's callback, so it succeeds.
                var thread = new Thread(() => other = GM_Layer_t.LoadLayer(path));
                thread.Start();
                thread.Join();
                Assert.False(other.Closed);
                other.Close();

                var heard = new List<string>();
                GM_MessageCallbackDef local = msg => heard.Add(msg);
                // Registered with the flag set to true, the message callback hears only this
                // thread, so the worker thread's "there" never arrives.
                GM_Utility.SetMessageCallbackEx(local, true, null);
                GM_Utility.LogMessage(GM_LogLevel_t8.Log_Status, "here");
                var worker = new Thread(() => GM_Utility.LogMessage(GM_LogLevel_t8.Log_Status, "there"));
                worker.Start();
                worker.Join();
                GM_Utility.SetMessageCallbackEx(null, true, null);
                Assert.Equal(new[] { "here" }, heard);
                GC.KeepAlive(local);
            }
            finally
            {
                // Clears this thread's progress callback so later tests on the same thread can
                // load again.
                GM_Utility.SetProgressCallbackThread(null);
            }
            GC.KeepAlive(cancel);
        }

        [Fact]
        public void ScriptsLoadLayersAndWorkspacesLoadThemAgain()
        {
            string a = Points("a.csv"), b = Points("b.csv");
            // The script is a comment line, two LOAD commands and a DESC command, which renames
            // the layer loaded just before it.
            using (GM_LayerList_t layers = GM_Utility.RunScript("# two files\nLOAD " + a + "\nLOAD " + b + "\nDESC second\n", 0, null))
            {
                Assert.Equal(2, layers.Count);
                Assert.Equal("a.csv", layers[0].GetLayerInfo().mDescription);
                Assert.Equal("second", layers[1].GetLayerInfo().mDescription);
                // Disabling the second layer checks that the workspace keeps the enabled state.
                layers[1].SetLayerEnabled(false);

                string workspace = mFiles.Path_("saved.gmw");
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.SaveWorkspaceEx(workspace, layers, null));
                // RunScript also takes a workspace path and reloads its layers with their
                // filenames, descriptions and enabled flags.
                using (GM_LayerList_t again = GM_Utility.RunScript(workspace, 0, null))
                {
                    Assert.Equal(new[] { a, b }, again.ToArray().Select(l => l.GetLayerInfo().mFilename));
                    Assert.Equal("second", again[1].GetLayerInfo().mDescription);
                    Assert.False(again[1].GetLayerInfo().mEnabled);
                }
            }

            var messages = new List<string>();
            GM_MessageCallbackDef onMessage = msg => messages.Add(msg);
            GM_Utility.SetMessageCallback(onMessage);
            // An unknown command throws NotSupported, and the line that didn't run is reported
            // through the message callback.
            var ex = Assert.Throws<GM_Exception>(() => GM_Utility.RunScript("FLY " + a + "\n", 0, null));
            GM_Utility.SetMessageCallback(null);
            Assert.Equal(GM_Error_t32.Error_NotSupported, ex.ErrorCode);
            Assert.Contains("Script line not run: FLY " + a, messages);

            // A missing layout file gives LoadError; a plain data file path is accepted.
            Assert.Equal(GM_Error_t32.Error_LoadError, GM_Utility.LoadMapLayoutFile(mFiles.Path_("none.gmp"), null));
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.LoadMapLayoutFile(a, null));
        }

        [Fact]
        public void LayerSettingsAreKeptAndShown()
        {
            using (GM_Layer_t layer = GM_Layer_t.LoadLayer(Points("set.csv")))
            {
                // Each setter returns Error_None here, and the values come back through
                // GetLayerInfo below.
                Assert.Equal(GM_Error_t32.Error_None, layer.SetLayerDescription("renamed"));
                Assert.Equal(GM_Error_t32.Error_None, layer.SetLayerEnabled(false));
                Assert.Equal(GM_Error_t32.Error_None, layer.SetLayerUserText("note"));
                Assert.Equal(GM_Error_t32.Error_None, layer.SetLayerUserData(new IntPtr(42)));
                Assert.Equal(GM_Error_t32.Error_None, layer.SetCodePage(1252));
                // -1 is refused as a code page.
                Assert.Equal(GM_Error_t32.Error_InvalidCodePage, layer.SetCodePage(-1));
                Assert.Equal(GM_Error_t32.Error_None, layer.SetLayerElevationUnits(GM_ElevUnits_t8.ElevUnit_Feet));
                // ElevUnit_NumUnits is refused as a height unit.
                Assert.Equal(GM_Error_t32.Error_InvalidParam, layer.SetLayerHeightUnits(GM_ElevUnits_t8.ElevUnit_NumUnits));
                Assert.Equal(GM_Error_t32.Error_None, layer.SetLayerElevationAttribute("ELEV", 0));
                Assert.Equal(GM_Error_t32.Error_None, layer.SetLayerHeightAttribute("HGT", 0));
                Assert.Equal(GM_Error_t32.Error_None, layer.SetLayerLabelAttribute("NAME", 0));
                // The second palette entry has no name.
                var palette = new[] { new GM_PaletteEntry_t { mColor = Color.Red, mName = "red" }, new GM_PaletteEntry_t { mColor = Color.Blue } };
                Assert.Equal(GM_Error_t32.Error_None, layer.SetLayerPalette(palette, null));
                Assert.Equal(GM_Error_t32.Error_None, layer.ShowOptionsDialog());

                GM_LayerInfo_t info = layer.GetLayerInfo();
                Assert.Equal("renamed", info.mDescription);
                Assert.False(info.mEnabled);
                Assert.Equal("note", info.mUserText);
                Assert.Equal(new IntPtr(42), info.mUserData);
                Assert.Equal(1252, info.mCodePage);
                Assert.Equal(GM_ElevUnits_t8.ElevUnit_Feet, info.mElevUnits);
                // Colours are compared by ARGB value because Color equality also compares whether
                // a colour was created by name, so Color.Red and an equal colour read back need
                // not be Equal.
                Assert.Equal(new[] { Color.Red.ToArgb(), Color.Blue.ToArgb() }, info.mPalette.Select(c => c.ToArgb()));

                // Translucency 300 and two transparent colours are stored and read back unchanged.
                var raster = new GM_RasterDisplayOptions_t { mTranslucency = 300, mTransparent = true, mTransparentColorList = new[] { Color.White, Color.Black } };
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.SetRasterDisplayOptions(layer, raster));
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.GetRasterDisplayOptions(layer, out GM_RasterDisplayOptions_t readRaster));
                Assert.Equal(300, readRaster.mTranslucency);
                Assert.True(readRaster.mTransparent);
                Assert.Equal(new[] { Color.White.ToArgb(), Color.Black.ToArgb() }, readRaster.mTransparentColorList.Select(c => c.ToArgb()));

                // Offset, scale, clamping and shader name all round-trip through the elevation
                // overrides.
                var overrides = new GM_ElevationOverrides_t { mOffset = 10, mScale = 2, mClampVals = true, mLayerShader = "Gray" };
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.SetElevationOverrides(layer, overrides));
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.GetElevationOverrides(layer, out GM_ElevationOverrides_t readOverrides));
                Assert.Equal(10f, readOverrides.mOffset);
                Assert.Equal(2.0, readOverrides.mScale);
                Assert.True(readOverrides.mClampVals);
                Assert.Equal("Gray", readOverrides.mLayerShader);

                // After Close the layer object still exists, but calls on it return InvalidLayer;
                // the using block's Dispose then runs on a layer that is already closed.
                layer.Close();
                Assert.Equal(GM_Error_t32.Error_InvalidLayer, layer.SetLayerDescription("gone"));
                Assert.Equal(GM_Error_t32.Error_InvalidLayer, layer.ShowOptionsDialog());
                Assert.Equal(GM_Error_t32.Error_InvalidLayer, GM_Utility.GetElevationOverrides(layer, out readOverrides));
            }
        }
    }
}
