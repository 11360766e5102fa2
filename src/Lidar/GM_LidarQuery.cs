using System;
using System.Runtime.InteropServices;
using GlobalMapper;
using GlobalMapper.Types;
using System.Diagnostics.CodeAnalysis;

namespace GlobalMapper.Lidar
{
    /// <summary>
    /// This structure contains information about a LiDAR query.
    /// </summary>
    public class GM_LidarQueryInfo_t
    {
        /// <summary>
        /// The total number of points in the query.
        /// </summary>
        public UInt64 mNumPoints;
        /// <summary>
        /// The layers that contributed points to the query.
        /// </summary>
        public GM_LayerList_t mLayerList;

        internal GM_LidarQueryInfo_t(GM_LidarQueryInfo_um umQueryInfo)
        {
            mNumPoints = umQueryInfo.umNumPoints;
            // When the layer count is zero, mLayerList stays null and the loop below does not run.
            if (umQueryInfo.umLayerCount > 0) {
                mLayerList = new GM_LayerList_t(Convert.ToInt32(umQueryInfo.umLayerCount));
            }
            for (int i=0;i<umQueryInfo.umLayerCount;++i) {
                // Each handle is read from the native pointer array at offset i * IntPtr.Size; the
                // second argument to the layer constructor is true.
                mLayerList.Add(new GM_Layer_t(Marshal.ReadIntPtr(umQueryInfo.umLayerList,i*IntPtr.Size),true));
            }
        }
    }

    /// <summary>
    /// This class supports querying LiDAR point data across 1 or more layers.
    /// </summary>
    public class GM_LidarQuery_t: IDisposable
    {
        internal IntPtr Handle {
            get {
                return _handle;
            }
        }

        /// <summary>
        /// internal pointer to the query object.
        /// </summary>
        private IntPtr _handle = IntPtr.Zero;
        /// <summary>
        /// This flag makes FreeLidarQuery idempotent: the native free runs only once, and later
        /// calls just return Error_None.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Internal error record.
        /// </summary>
        private GM_Error_t32 _lastError;

        /// <summary>
        /// The wrapper takes the native handle as given; Dispose or FreeLidarQuery releases it.
        /// </summary>
        internal GM_LidarQuery_t(IntPtr aLidarQueryHandle) { 
            // Assign the pointer
            _handle = aLidarQueryHandle;
        }

        /// <summary>
        /// Adds all the points from query aAddFromLidarQuery to aAddToLidarQuery.
        /// </summary>
        /// <param name="aAddToLidarQuery">The GM_LidarQuery_t that will have a copy of the points in aAddFromLidarQuery added to it.</param>
        /// <param name="aAddFromLidarQuery">The GM_LidarQuery_t whose points will be added to aAddToLidarQuery.</param>
        /// <param name="aReserved">Not used, must be set to NULL.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public static GM_Error_t32 AddLidarQueryToQuery(GM_LidarQuery_t aAddToLidarQuery,
                                                GM_LidarQuery_t aAddFromLidarQuery,
                                                Object aReserved)
        {
            // Neither query is checked for null, so a null argument throws a
            // NullReferenceException rather than returning an error code.
            return GM_DLLImports.GM_AddLidarQueryToQuery(aAddToLidarQuery.Handle,aAddFromLidarQuery.Handle,IntPtr.Zero);
        }

        /// <summary>
        /// Adds all the points from query aAddFromLidarQuery to aAddToLidarQuery.
        /// </summary>
        /// <param name="aAddFromLidarQuery">The GM_LidarQuery_t whose points will be added to aAddToLidarQuery.</param>
        /// <param name="aReserved">Not used, must be set to NULL.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public GM_Error_t32 AddLidarQuery(GM_LidarQuery_t aAddFromLidarQuery,
                                                Object aReserved)
        {
            return GM_DLLImports.GM_AddLidarQueryToQuery(this.Handle,aAddFromLidarQuery.Handle,IntPtr.Zero);
        }


        /// <summary>
        /// Adds or Removes the point in layer aLayer at the specified point index to the query.
        /// </summary>
        /// <param name="aLidarQuery">The GM_LidarQuery_t whose points will be modified.</param>
        /// <param name="aLayer">The point cloud layer whose point at the specified index will be added/removed.</param>
        /// <param name="aPointIndex">The index of the point to be added/removed.</param>
        /// <param name="aAddPoint">Whether to Add (true) or Remove (false) the specified point.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public static GM_Error_t32 AddRemovePointToLidarQuery(GM_LidarQuery_t aLidarQuery,
                                                GM_Layer_t aLayer,
                                                UInt64 aPointIndex,
                                                bool aAddPoint)
        {
            return GM_DLLImports.GM_AddRemovePointToLidarQuery(
                                            aLidarQuery.Handle,aLayer.Handle, 
                                            aPointIndex, Convert.ToByte(aAddPoint));
        }

        /// <summary>
        /// Adds or Removes the point in layer aLayer at the specified point index to the query.
        /// </summary>
        /// <param name="aLayer">The point cloud layer whose point at the specified index will be added/removed.</param>
        /// <param name="aPointIndex">The index of the point to be added/removed.</param>
        /// <param name="aAddPoint">Whether to Add (true) or Remove (false) the specified point.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public GM_Error_t32 AddRemovePoint(
                                                GM_Layer_t aLayer,
                                                UInt64 aPointIndex,
                                                bool aAddPoint)
        {
            return GM_DLLImports.GM_AddRemovePointToLidarQuery(
                                            this.Handle,aLayer.Handle, 
                                            aPointIndex, Convert.ToByte(aAddPoint));
        }

        /// <summary>
        /// Call to create a query that has no points in it.
        /// </summary>
        /// <param name="aLidarQuery">The output LiDAR query object.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public static GM_Error_t32 CreateEmptyLidarQuery(out GM_LidarQuery_t aLidarQuery)
        {
            IntPtr handle;
            GM_Error_t32 retVal = GM_DLLImports.GM_CreateEmptyLidarQuery(out handle);
            // A wrapper is created even when the call fails, so the caller should check retVal
            // before using the query.
            aLidarQuery = new GM_LidarQuery_t(handle);
            return retVal;
        }

        /// <summary>
        /// Call to create a query that encompasses the points contained in the layers contained in 
        /// aLayerList and the world bounds specified.
        /// </summary>
        /// <param name="aLayerList">The list of all the layers contained in the query results.</param>
        /// <param name="aWorldBounds">The world bounds of the query results.</param>
        /// <param name="aFilter">The filtering options for the query.</param>
        /// <param name="aLidarQuery">The output LiDAR query object.</param>
        /// <param name="aQueryPoints">The number of points returned in the query.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public static GM_Error_t32 CreateLidarQuery(GM_LayerList_t aLayerList,
                                                     GM_Rectangle_t aWorldBounds,
                                                     GM_LidarQueryFilter_t aFilter,
                                                     out GM_LidarQuery_t aLidarQuery,
                                                     out UInt64 aQueryPoints)
        {
            IntPtr layerListIntPtr = IntPtr.Zero;
            UInt32 layerListCount = 0;
            if (aLayerList != null) {
                layerListCount = Convert.ToUInt32(aLayerList.Count);
                layerListIntPtr = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);
                for (int i=0;i<aLayerList.Count;++i) {
                    IntPtr curIntPtr = GM_Constants.PointerAdd(layerListIntPtr,IntPtr.Size*i);
                    Marshal.StructureToPtr(aLayerList[i].Handle,curIntPtr,false);
                }
            }

            IntPtr worldBoundsIntPtr = IntPtr.Zero;
            if (aWorldBounds != null) {
                GM_Rectangle_um worldBounds = aWorldBounds.ToUMRectangle();
                worldBoundsIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(worldBounds,worldBoundsIntPtr,false);
            }

            IntPtr filterIntPtr = IntPtr.Zero;
            if (aFilter != null) {
                GM_LidarQueryFilter_um filter = aFilter.ToUMFilter();
                filterIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_LidarQueryFilter_um)));
                Marshal.StructureToPtr(filter,filterIntPtr,false);
            }

            IntPtr lidarQueryHandle;
 
            GM_Error_t32 retVal = GM_DLLImports.GM_CreateLidarQuery(layerListIntPtr,
                                        layerListCount,worldBoundsIntPtr,filterIntPtr,
                                        out lidarQueryHandle,out aQueryPoints);

            // Unlike CreateEmptyLidarQuery, this returns null when the native side gives back no
            // handle.
            aLidarQuery = null;
            if (lidarQueryHandle != IntPtr.Zero) {
                aLidarQuery = new GM_LidarQuery_t(lidarQueryHandle);
            }

            // Each block is freed only when it was allocated, using the same null tests as the
            // allocations above, so a null argument frees nothing.
            if (aLayerList != null) {
                Marshal.FreeCoTaskMem(layerListIntPtr);
            }
            if (aWorldBounds != null) {
                Marshal.FreeCoTaskMem(worldBoundsIntPtr);
            }
            if (aFilter != null) {
                Marshal.FreeCoTaskMem(filterIntPtr);
            }
            return retVal;
        }

        /// <summary>
        /// Frees all memory related to the specified query.
        /// </summary>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public GM_Error_t32 FreeLidarQuery()
        {
            _lastError = GM_Error_t32.Error_None;
            if (_disposed == false) {
                _lastError = GM_DLLImports.GM_FreeLidarQuery(_handle);
                // The handle is cleared so that later calls never pass a freed pointer to the
                // native side.
                _handle = IntPtr.Zero;
                _disposed = true;
            }
            return _lastError;
        }

        /// <summary>
        /// Dispose method frees this objects resources
        /// </summary>
        public void Dispose()
        {
            FreeLidarQuery();
        }

        /// <summary>
        /// Gets the next set of points in the query.
        /// </summary>
        /// <param name="aListSize">The number of points to get starting at the index of this structure.</param>
        /// <param name="aFlags">The specifications for this command.</param>
        /// <param name="aReserved">Not used, must be set to NULL.</param>
        /// <returns>An array of points in the query.</returns>
        public GM_LidarPoint_t[] GetNextLidarQueryPoints(UInt32 aListSize,
                                                GM_GetFeatureFlags_t32 aFlags,
                                                object aReserved=null)
        {            
            IntPtr pointsIntPtr = IntPtr.Zero;
            try
            {
                // A list size of zero is rejected because the buffer below would be empty.
                if (aListSize == 0) {
                    throw new GM_Exception(GM_Error_t32.Error_InvalidParam);
                }

                // The buffer holds aListSize points; for example, 100 points take 100 *
                // SizeOf(GM_LidarPoint_t) bytes.
                pointsIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_LidarPoint_t))*(int)aListSize);

                GM_Error_t32 status;
                UInt32 numPointsEntered;

                status = GM_DLLImports.GM_GetNextLidarQueryPoints(_handle,pointsIntPtr,aListSize,aFlags,out numPointsEntered,IntPtr.Zero);
                if (status != GM_Error_t32.Error_None) {
                    throw new GM_Exception(status);
                }

                // The native side may fill fewer points than requested, so the array is sized by
                // numPointsEntered.
                GM_LidarPoint_t[] points = new GM_LidarPoint_t[numPointsEntered];
                for (int i=0;i<numPointsEntered;++i) {
                    IntPtr curIntPtr = GM_Constants.PointerAdd(pointsIntPtr,i*Marshal.SizeOf(typeof(GM_LidarPoint_t)));
                    points[i] = (GM_LidarPoint_t)Marshal.PtrToStructure(curIntPtr, typeof(GM_LidarPoint_t));
                }
                return points;
            }
            finally
            {
                // The finally block frees the buffer on both the exception and the return path.
                if (pointsIntPtr != IntPtr.Zero) 
                {
                    Marshal.FreeCoTaskMem(pointsIntPtr);
                    pointsIntPtr = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Calls this function to initialize a new query filter.
        /// </summary>
        /// <param name="aFilter">The output filter.</param>
        /// <param name="aEmptyClassFilter">Whether the class filter will be initially empty - i.e., all classes will be disabled and masked out.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public static GM_Error_t32 InitLidarQueryFilter(out GM_LidarQueryFilter_t aFilter, bool aEmptyClassFilter)
        {
            GM_LidarQueryFilter_um filter = new GM_LidarQueryFilter_um();
            // The flag is passed as a byte; 1 starts the filter with every class disabled.
            GM_Error_t32 retVal = GM_DLLImports.GM_InitLidarQueryFilter(ref filter,Convert.ToByte(aEmptyClassFilter));
            aFilter = new GM_LidarQueryFilter_t(filter);
            return retVal;
        }

        /// <summary>
        /// Call to update the point(s) in a LiDAR query to the specified values.
        /// </summary>
        /// <param name="aLidarQuery">The set of points to update</param>
        /// <param name="aValidFields">A bitmask of which fields in aNewPointData to use as updated values for the specified points</param>
        /// <param name="aNewPointData">The new values for the specified points</param>
        /// <param name="aReserved">Not used, must be NULL.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public static GM_Error_t32 UpdateLidarQueryPoints( GM_LidarQuery_t aLidarQuery,
                                                GM_LidarFieldMask_t32 aValidFields,
                                                GM_LidarPoint_t aNewPointData,
                                                object aReserved)
        {

            if (aLidarQuery == null) {
                return GM_Error_t32.Error_InvalidParam;
            }
            return GM_DLLImports.GM_UpdateLidarQueryPoints( 
                                            aLidarQuery.Handle, aValidFields, 
                                            ref aNewPointData, IntPtr.Zero);
        }

        /// <summary>
        /// Updates the points contained in this query object with the specified values
        /// </summary>
        /// <param name="aValidFields">A bitmask of which fields in aNewPointData to use as updated values for the specified points</param>
        /// <param name="aNewPointData">The new values for the specified points</param>
        /// <param name="aReserved">Not used, must be NULL.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public GM_Error_t32 UpdatePoints(GM_LidarFieldMask_t32 aValidFields,
                                                GM_LidarPoint_t aNewPointData,
                                                object aReserved)
        {
            return GM_DLLImports.GM_UpdateLidarQueryPoints( 
                                            this.Handle, aValidFields, 
                                            ref aNewPointData, IntPtr.Zero);
        }

        /// <summary>
        /// Call to get a struct that describes the resulting query.
        /// </summary>
        /// <param name="aLidarQuery">A Handle to the GM_LidarQuery_t object from which to get query info.</param>
        /// <param name="aQueryInfo">A struct that describes the resulting query.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public static GM_Error_t32 GetLidarQueryInfo(IntPtr aLidarQuery, out GM_LidarQueryInfo_t aQueryInfo)
        {
            GM_LidarQueryInfo_um queryInfo;
            GM_Error_t32 retVal = GM_DLLImports.GM_GetLidarQueryInfo(aLidarQuery,out queryInfo);
            // queryInfo is converted even when the call fails, so a failed call can still produce
            // an info object built from whatever the native side left in the struct.
            aQueryInfo = new GM_LidarQueryInfo_t(queryInfo);
            return retVal;
        }

        /// <summary>
        /// Gets a struct that describes the resulting query.
        /// </summary>
        /// <param name="aQueryInfo">A struct that describes the resulting query.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public GM_Error_t32 GetLidarQueryInfo(out GM_LidarQueryInfo_t aQueryInfo)
        {
            GM_LidarQueryInfo_um queryInfo;
            GM_Error_t32 retVal = GM_DLLImports.GM_GetLidarQueryInfo(this.Handle,out queryInfo);
            aQueryInfo = new GM_LidarQueryInfo_t(queryInfo);
            return retVal;
        }

    }

}
