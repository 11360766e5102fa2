/*
 * Wraps native area, line and point features in managed classes. Each object either mirrors a
 * feature the native library allocated or is built from scratch in managed code. The pointer
 * constructor copies the native structure into the public fields once, so later edits to those
 * fields change only the managed copy. The ToUM methods then rebuild a marshaling structure from
 * whatever the fields currently hold. Dispose and the finalizer release a received native feature
 * through the matching free call, and static pass-throughs tag a feature class number with its
 * area, line or point type.
 */
using System;
using System.Runtime.InteropServices;
using GlobalMapper.Types;

namespace GlobalMapper.Types
{
    public class GM_AreaFeature_t : IDisposable
    {
        /// <summary>
        /// Native feature this object mirrors; it is zero for objects made with the public
        /// constructor, which keeps Dispose from freeing memory it never received.
        /// </summary>
        private IntPtr _featurePtr;

        /// <summary>
        /// Set by the first Dispose whether or not anything was freed, so a second call, or the
        /// finalizer after an explicit Dispose, does nothing.
        /// </summary>
        private bool _disposed = false;

        public GM_Point_t[] mPointList;
        public GM_HoleInArea_t[] mHoleList;
        public float[] mVertexElevList;
        public GM_AreaStyle_t mAreaStyle;
        public GM_VectorFeature_t mFeatureInfo;

        internal GM_AreaFeature_t(IntPtr aFeaturePtr)
        {
            _featurePtr = aFeaturePtr;

            // Copies the native structure once; the arrays and style values below come from this
            // snapshot and are not live views of native memory.
            GM_AreaFeature_um umAreaFeature = (GM_AreaFeature_um)Marshal.PtrToStructure(aFeaturePtr, typeof(GM_AreaFeature_um));
            this.mPointList = umAreaFeature.umPointList;
            this.mHoleList = umAreaFeature.umHoleList;
            this.mVertexElevList = umAreaFeature.umVertexElevList;
            // Style and feature info go through their own wrapper constructors rather than being
            // stored in their marshaled form.
            this.mAreaStyle = new GM_AreaStyle_t(umAreaFeature.umAreaStyle);
            this.mFeatureInfo = new GM_VectorFeature_t(umAreaFeature.umFeatureInfo);
        }

        public GM_AreaFeature_t()
        {
            _featurePtr = IntPtr.Zero;

            // Arrays stay null until the caller fills them; ToUMArea passes them on as they are,
            // null included.
            mPointList = null;
            mHoleList = null;
            mVertexElevList = null;
            mAreaStyle = new GM_AreaStyle_t();
            mFeatureInfo = new GM_VectorFeature_t();
        }

        /// <summary>
        /// Builds the structure used to hand this area back to native code from the current field
        /// values, so changes made after construction are included; the arrays are passed by
        /// reference, not copied.
        /// </summary>
        internal GM_AreaFeature_um ToUMArea()
        {
            GM_AreaFeature_um um = new GM_AreaFeature_um();
            um.umFeatureInfo = mFeatureInfo.ToUMVectorFeature();
            um.umPointList = mPointList;
            um.umHoleList = mHoleList;
            um.umVertexElevList = mVertexElevList;
            um.umAreaStyle = mAreaStyle.ToUMAreaStyle();
            return um;
        }

        /// <summary>
        /// Finalizer path for callers that never dispose; it relies on Dispose being safe to
        /// repeat.
        /// </summary>
        ~GM_AreaFeature_t()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Frees only when this object received a native pointer and has not yet freed it.
            if (!_disposed && (_featurePtr != IntPtr.Zero))
            {
                GM_DLLImports.GM_FreeAreaFeature(_featurePtr);
                // Clearing the pointer as well as setting the flag means no path through Dispose
                // can free the same memory twice.
                this._featurePtr = IntPtr.Zero;
            }

            _disposed = true;
        }

        public static GM_Error_t32 GetFeatureClassInfo(AreaFeatureClass_t16 aFeatureClass, out GM_FeatureClassInfo_t aFeatureClassInfo)
        {
            // The enum is narrowed to a 16-bit class number and paired with the area type, so one
            // shared routine serves areas, lines and points.
            return GM_Utility.GetFeatureClassInfo((UInt16)aFeatureClass, GM_FeatureClassType_t8.FeatureClass_Area, out aFeatureClassInfo);
        }

        public static Boolean SetAreaClassEnabled(AreaFeatureClass_t16 aFeatureClass, Boolean aEnable)
        {
            return GM_Utility.SetFeatureClassEnabled((UInt16)aFeatureClass, GM_FeatureClassType_t8.FeatureClass_Area, aEnable);
        }

        /// <summary>
        /// Forwards the whole array with its projection and target layer to GM_Utility; this class
        /// does no merging itself.
        /// </summary>
        public static GM_Error_t32 CombineAreas(GM_AreaFeature_t[] aAreaList, GM_Projection_t aAreaProj, GM_Layer_t aNewAreaLayer)
        {
            return GM_Utility.CombineAreas(aAreaList, aAreaProj, aNewAreaLayer);
        }
    }


    /// <summary>
    /// Line counterpart of GM_AreaFeature_t, with the same ownership and Dispose rules but no hole
    /// list.
    /// </summary>
    public class GM_LineFeature_t : IDisposable
    {
        private IntPtr _featurePtr;
        private bool _disposed = false;

        public GM_Point_t[] mPointList;
        public float[] mVertexElevList;
        public GM_LineStyle_t mLineStyle;
        public GM_VectorFeature_t mFeatureInfo;

        internal GM_LineFeature_t(IntPtr aFeaturePtr)
        {
            _featurePtr = aFeaturePtr;

            // Same one-time snapshot as the area constructor; later edits to these fields do not
            // reach native memory, they only show up in what ToUMLine builds.
            GM_LineFeature_um umLineFeature = (GM_LineFeature_um)Marshal.PtrToStructure(aFeaturePtr, typeof(GM_LineFeature_um));
            this.mPointList = umLineFeature.umPointList;
            this.mVertexElevList = umLineFeature.umVertexElevList;
            this.mLineStyle = new GM_LineStyle_t(umLineFeature.umLineStyle);
            this.mFeatureInfo = new GM_VectorFeature_t(umLineFeature.umFeatureInfo);
        }

        public GM_LineFeature_t()
        {
            _featurePtr = IntPtr.Zero;

            mPointList = null;
            mVertexElevList = null;
            mLineStyle = new GM_LineStyle_t();
            mFeatureInfo = new GM_VectorFeature_t();
        }

        /// <summary>
        /// Rebuilds the marshaling structure from the current fields; the point and elevation
        /// arrays are shared by reference.
        /// </summary>
        internal GM_LineFeature_um ToUMLine()
        {
            GM_LineFeature_um um = new GM_LineFeature_um();
            um.umFeatureInfo = mFeatureInfo.ToUMVectorFeature();
            um.umLineStyle = mLineStyle.ToUMLineStyle();
            um.umPointList = mPointList;
            um.umVertexElevList = mVertexElevList;
            return um;
        }

        ~GM_LineFeature_t()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Same guard as the area wrapper: only a pointer received from native code is freed,
            // and only once.
            if (!_disposed && (_featurePtr != IntPtr.Zero))
            {
                GM_DLLImports.GM_FreeLineFeature(_featurePtr);
                this._featurePtr = IntPtr.Zero;
            }

            _disposed = true;
        }

        public static GM_Error_t32 GetFeatureClassInfo(LineFeatureClass_t16 aFeatureClass, out GM_FeatureClassInfo_t aFeatureClassInfo)
        {
            return GM_Utility.GetFeatureClassInfo((UInt16)aFeatureClass, GM_FeatureClassType_t8.FeatureClass_Line, out aFeatureClassInfo);
        }

        public static Boolean SetLineClassEnabled(LineFeatureClass_t16 aFeatureClass, Boolean aEnable)
        {
            // Returns the Boolean result of the shared routine unchanged, with the class number
            // tagged as a line class.
            return GM_Utility.SetFeatureClassEnabled((UInt16)aFeatureClass, GM_FeatureClassType_t8.FeatureClass_Line, aEnable);
        }
    }

    /// <summary>
    /// Point counterpart, holding a single position instead of point arrays.
    /// </summary>
    public class GM_PointFeature_t : IDisposable
    {
        private IntPtr _featurePtr;
        private bool _disposed = false;

        public GM_Point_t mPos;
        public GM_PointStyle_t mPointStyle;
        public GM_VectorFeature_t mFeatureInfo;

        internal GM_PointFeature_t(IntPtr aFeaturePtr)
        {
            _featurePtr = aFeaturePtr;

            // Snapshot copy like the other wrappers; mPos holds the native position as it was at
            // construction time.
            GM_PointFeature_um umPointFeature = (GM_PointFeature_um)Marshal.PtrToStructure(aFeaturePtr, typeof(GM_PointFeature_um));
            this.mPos = umPointFeature.umPos;
            this.mPointStyle = new GM_PointStyle_t(umPointFeature.umPointStyle);
            this.mFeatureInfo = new GM_VectorFeature_t(umPointFeature.umFeatureInfo);
        }

        public GM_PointFeature_t()
        {
            _featurePtr = IntPtr.Zero;

            // Unlike the area and line wrappers, every field gets a default object here, so
            // ToUMPoint can run without any setup.
            mPos = new GM_Point_t();
            mPointStyle = new GM_PointStyle_t();
            mFeatureInfo = new GM_VectorFeature_t();
        }

        internal GM_PointFeature_um ToUMPoint()
        {
            GM_PointFeature_um um = new GM_PointFeature_um();
            um.umPos = mPos;
            um.umPointStyle = mPointStyle.ToUMPointStyle();
            um.umFeatureInfo = mFeatureInfo.ToUMVectorFeature();
            return um;
        }

        ~GM_PointFeature_t()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Frees through the point-specific free call under the same once-only guard.
            if (!_disposed && (_featurePtr != IntPtr.Zero))
            {
                GM_DLLImports.GM_FreePointFeature(_featurePtr);
                this._featurePtr = IntPtr.Zero;
            }

            _disposed = true;
        }

        public static GM_Error_t32 GetFeatureClassInfo(PointFeatureClass_t16 aFeatureClass, out GM_FeatureClassInfo_t aFeatureClassInfo)
        {
            // Tags the class number as a point class before the shared lookup.
            return GM_Utility.GetFeatureClassInfo((UInt16)aFeatureClass, GM_FeatureClassType_t8.FeatureClass_Point, out aFeatureClassInfo);
        }

        public static Boolean SetPointClassEnabled(PointFeatureClass_t16 aFeatureClass, Boolean aEnable)
        {
            return GM_Utility.SetFeatureClassEnabled((UInt16)aFeatureClass, GM_FeatureClassType_t8.FeatureClass_Point, aEnable);
        }

    }

}
