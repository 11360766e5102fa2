/*
 * Gives managed callers access to the engine's spatial operations. These cover set operations on
 * two layers, predicate tests and a relate pattern, and single-layer operations such as bounding
 * rectangles, centroids, buffers, hulls and dissolves. Two init helpers fill parameter and
 * distance records with engine defaults. Each operation method checks its arguments, turns
 * GM_SpatialOps_Params_t into a GM_SpatialOps_Params_um record with the result layer name as an
 * unmanaged ANSI string, and calls the matching GM_DLLImports entry point. It then hands outputs
 * back through GetOutputs and frees what it allocated. No state is kept between calls, and every
 * member is static.
 */
namespace GlobalMapper
{
    using System;
    using System.Runtime.InteropServices;
    using GlobalMapper.Types;

    /// <summary>
    /// Global Mapper spatial operations API.
    /// </summary>
    public static class GM_SpatialOps
    {
        /// <summary>
        /// Starts from a fresh GM_SpatialOps_Params_um and lets GM_SpatialOpsParameterInit fill it
        /// in place through the ref argument. It then wraps the filled record in a new
        /// GM_SpatialOps_Params_t, the type every operation method below takes as aParams.
        /// </summary>
        public static GM_SpatialOps_Params_t SpatialOpsParameterInit()
        {
            GM_SpatialOps_Params_um lParams = new GM_SpatialOps_Params_um();

            GM_DLLImports.GM_SpatialOpsParameterInit(ref lParams);

            return new GM_SpatialOps_Params_t(lParams);
        }
        
        /// <summary>
        /// Round-trips aDist through its unmanaged form: ToUMParams converts the current values,
        /// GM_DistanceInit overwrites them in place, and a new GM_Distance_t is built from the
        /// result. Because aDist is a ref parameter, the caller's variable receives that rebuilt
        /// value. SpatialCircle and SpatialBuffer take a GM_Distance_t, so this can prepare one
        /// with engine defaults.
        /// </summary>
        public static void DistanceInit(ref GM_Distance_t aDist)
        {
            GM_Distance_um lParams = aDist.ToUMParams();

            GM_DLLImports.GM_DistanceInit(ref lParams);

            aDist = new GM_Distance_t(lParams);
        }

        /// <summary>
        /// Runs the set operation chosen by aOperation between aLayer1 and aLayer2, with a required
        /// result layer name. Checks run in a fixed order: operation, then layers, then aParams,
        /// then name, and the first failure decides the code. For example, an out-of-range
        /// aOperation together with a null aLayer1 yields Error_InvalidParam, not
        /// Error_InvalidLayer.
        /// </summary>
        public static GM_Error_t32 SpatialOperation(GM_SpatialOperations_t8 aOperation, GM_Layer_t aLayer1, GM_Layer_t aLayer2, GM_SpatialOps_Params_t aParams)
        {
            // Only the four declared operations reach the engine; any value past the last one
            // returns Error_InvalidParam.
            if (aOperation > GM_SpatialOperations_t8.SpatialOps_SymmetricDifference)
            {
                return GM_Error_t32.Error_InvalidParam;
            }

            if ((aLayer1 == null) || (aLayer2 == null))
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            // Of all the wrappers in this class, only this one and SpatialContains test aParams
            // itself for null before reading its fields.
            if (aParams == null)
            {
                return GM_Error_t32.Error_InvalidParam;
            }

            // Only null and the empty string are rejected. A name made of a single space passes
            // and is sent to the engine as it is.
            if ((aParams.mResultLayerName == null) || (aParams.mResultLayerName == ""))
            {
                return GM_Error_t32.Error_InvalidLayerName;
            }

            // The converted record holds the caller's settings, but its name field is an IntPtr.
            // For that reason the managed string is marshaled separately on the following lines
            // and stored into it.
            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();
            
            // Reserves an unmanaged block of the record's marshaled size, which Marshal.SizeOf
            // reports rather than the managed size. Memory from AllocCoTaskMem must be released
            // with FreeCoTaskMem, which the cleanup at the end does.
            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            // StringToHGlobalAnsi copies the name into HGlobal memory as a null-terminated ANSI
            // string. That pointer belongs to this method and must be released with FreeHGlobal
            // once the engine call has returned.
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            // The block has just come from AllocCoTaskMem, so false tells StructureToPtr there is
            // no earlier content whose owned fields need releasing first.
            Marshal.StructureToPtr(lParams, lSpatParams, false);            

            // lParams goes by reference, so the engine reads the settings from it and can write
            // outputs straight into it. The name pointer inside stays valid for the whole call
            // because it is freed only afterwards.
            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialOperation(aOperation, aLayer1.Handle, aLayer2.Handle, ref lParams);

            // Values the engine wrote back into lParams are handed back through aParams only when
            // the call reports success.
            if (lRetVal == GM_Error_t32.Error_None)
            {
                aParams.GetOutputs(lParams);
            }

            // The name string is released first, then the block, in reverse of allocation order.
            // Each IntPtr.Zero check lets a release run only for memory that was actually taken.
            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                // Zeroing the pointer after release means a repeat of this block would see
                // IntPtr.Zero and skip a second free.
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }

            return lRetVal;
        }

        /// <summary>
        /// Two-layer union through GM_SpatialUnion, with the same marshaling and cleanup as
        /// SpatialOperation but no operation value to check. GetOutputs runs after the call
        /// whatever lRetVal is, unlike SpatialOperation, which copies back only on Error_None. As a
        /// result, aParams can pick up values even when an error code is returned.
        /// </summary>
        public static GM_Error_t32 SpatialUnion(GM_Layer_t aLayer1, GM_Layer_t aLayer2, GM_SpatialOps_Params_t aParams)
        {
            if ((aLayer1 == null) || (aLayer2 == null))
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            // The name check comes before any allocation, so this early return, like the layer
            // check above it, leaves nothing to free.
            if ((aParams.mResultLayerName == null) || (aParams.mResultLayerName == ""))
            {
                return GM_Error_t32.Error_InvalidLayerName;
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();

            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialUnion(aLayer1.Handle, aLayer2.Handle, ref lParams);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }

            return lRetVal;
        }

        /// <summary>
        /// Single-layer form of union: only aLayer is tested for null, the result layer name is
        /// still required, and GM_SpatialUnionSingle receives one handle plus the same ref record
        /// the two-layer methods use.
        /// </summary>
        public static GM_Error_t32 SpatialUnionSingle(GM_Layer_t aLayer, GM_SpatialOps_Params_t aParams)
        {
            if (aLayer == null)
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            // For example, aParams.mResultLayerName set to "" returns Error_InvalidLayerName here,
            // and nothing is marshaled.
            if ((aParams.mResultLayerName == null) || (aParams.mResultLayerName == ""))
            {
                return GM_Error_t32.Error_InvalidLayerName;
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();

            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialUnionSingle(aLayer.Handle, ref lParams);            
            aParams.GetOutputs(lParams);

            // Both releases happen after GetOutputs, so the copy-back step sees lParams while its
            // name pointer is still live.
            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }

            return lRetVal;
        }


        /// <summary>
        /// Same checks, marshaling and cleanup as SpatialUnion, sent to GM_SpatialIntersection. The
        /// engine's return code is passed back unchanged once cleanup is done.
        /// </summary>
        public static GM_Error_t32 SpatialIntersection(GM_Layer_t aLayer1, GM_Layer_t aLayer2, GM_SpatialOps_Params_t aParams)
        {
            if ((aLayer1 == null) || (aLayer2 == null))
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            if ((aParams.mResultLayerName == null) || (aParams.mResultLayerName == ""))
            {
                return GM_Error_t32.Error_InvalidLayerName;
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();

            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialIntersection(aLayer1.Handle, aLayer2.Handle, ref lParams);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }

            return lRetVal;
        }

        /// <summary>
        /// Sends aLayer1 as the first handle and aLayer2 as the second to GM_SpatialDifference. The
        /// order is kept exactly as given, so swapping the arguments changes what the engine
        /// receives.
        /// </summary>
        public static GM_Error_t32 SpatialDifference(GM_Layer_t aLayer1, GM_Layer_t aLayer2, GM_SpatialOps_Params_t aParams)
        {
            if ((aLayer1 == null) || (aLayer2 == null))
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            if ((aParams.mResultLayerName == null) || (aParams.mResultLayerName == ""))
            {
                return GM_Error_t32.Error_InvalidLayerName;
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();

            // Allocation happens only after every argument check has passed, so no early return in
            // this method has anything to clean up.
            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialDifference(aLayer1.Handle, aLayer2.Handle, ref lParams);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }

            return lRetVal;            
        }

        /// <summary>
        /// Follows the same check, marshal, call, copy-back and free sequence as the other
        /// two-layer set operations, ending at GM_SpatialSymmetricDifference.
        /// </summary>
        public static GM_Error_t32 SpatialSymmetricDifference(GM_Layer_t aLayer1, GM_Layer_t aLayer2, GM_SpatialOps_Params_t aParams)
        {
            if ((aLayer1 == null) || (aLayer2 == null))
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            if ((aParams.mResultLayerName == null) || (aParams.mResultLayerName == ""))
            {
                return GM_Error_t32.Error_InvalidLayerName;
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();

            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialSymmetricDifference(aLayer1.Handle, aLayer2.Handle, ref lParams);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }

            return lRetVal;
        }


        /// <summary>
        /// Tests the relation chosen by aPredicate between aLayer1 and aLayer2. Seven predicate
        /// values are accepted, listed one by one rather than as a range. A result layer name is
        /// needed only when aParams.mPredicateResultTarget is PredicateResult_CreateNewLayer. For
        /// any other target the name may be null or empty.
        /// </summary>
        public static GM_Error_t32 SpatialPredicate(GM_SpatialPredicates_t16 aPredicate, GM_Layer_t aLayer1, GM_Layer_t aLayer2, GM_SpatialOps_Params_t aParams)
        {
            // Any value outside these seven, including one cast from an arbitrary number, returns
            // Error_InvalidParam before the layers are looked at.
            if ((aPredicate != GM_SpatialPredicates_t16.SpatialPredicates_Intersects) &&
                (aPredicate != GM_SpatialPredicates_t16.SpatialPredicates_Overlaps) &&
                (aPredicate != GM_SpatialPredicates_t16.SpatialPredicates_Touches) &&
                (aPredicate != GM_SpatialPredicates_t16.SpatialPredicates_Contains) &&
                (aPredicate != GM_SpatialPredicates_t16.SpatialPredicates_IsEqual) &&
                (aPredicate != GM_SpatialPredicates_t16.SpatialPredicates_IsWithin) &&
                (aPredicate != GM_SpatialPredicates_t16.SpatialPredicates_IsDisjoint))
            {
                return GM_Error_t32.Error_InvalidParam;
            }

            if ((aLayer1 == null) || (aLayer2 == null))
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            // With any other target the name check is skipped entirely, and whatever name is set
            // travels on to the marshaling below.
            if (aParams.mPredicateResultTarget == GM_PredicateResultTargets_t8.PredicateResult_CreateNewLayer)
            {
                if ((aParams.mResultLayerName == null) || (aParams.mResultLayerName == ""))
                {
                    return GM_Error_t32.Error_InvalidLayerName;
                }
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();

            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            // When mResultLayerName is null, StringToHGlobalAnsi returns IntPtr.Zero. The record
            // then carries a zero name pointer, and the FreeHGlobal step below is skipped by its
            // IntPtr.Zero check.
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialPredicate(aPredicate, aLayer1.Handle, aLayer2.Handle, ref lParams);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }

            return lRetVal;
        }

        /// <summary>
        /// Fixed-predicate counterpart of SpatialPredicate that calls GM_SpatialIntersects
        /// directly, so there is no predicate value to validate. The layer check and the
        /// conditional name check are the same.
        /// </summary>
        public static GM_Error_t32 SpatialIntersects(GM_Layer_t aLayer1, GM_Layer_t aLayer2, GM_SpatialOps_Params_t aParams)
        {
            if ((aLayer1 == null) || (aLayer2 == null))
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            if (aParams.mPredicateResultTarget == GM_PredicateResultTargets_t8.PredicateResult_CreateNewLayer)
            {
                if ((aParams.mResultLayerName == null) || (aParams.mResultLayerName == ""))
                {
                    return GM_Error_t32.Error_InvalidLayerName;
                }
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();

            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            // A null name can reach this line only when the target is not
            // PredicateResult_CreateNewLayer, and it then marshals to IntPtr.Zero.
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialIntersects(aLayer1.Handle, aLayer2.Handle, ref lParams);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }            
            
            return lRetVal;
        }

        /// <summary>
        /// Same shape as SpatialIntersects, calling GM_SpatialOverlaps. The name is required only
        /// for the PredicateResult_CreateNewLayer target.
        /// </summary>
        public static GM_Error_t32 SpatialOverlaps(GM_Layer_t aLayer1, GM_Layer_t aLayer2, GM_SpatialOps_Params_t aParams)
        {
            if ((aLayer1 == null) || (aLayer2 == null))
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            if (aParams.mPredicateResultTarget == GM_PredicateResultTargets_t8.PredicateResult_CreateNewLayer)
            {
                if ((aParams.mResultLayerName == null) || (aParams.mResultLayerName == ""))
                {
                    return GM_Error_t32.Error_InvalidLayerName;
                }
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();

            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialOverlaps(aLayer1.Handle, aLayer2.Handle, ref lParams);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }            
            
            return lRetVal;
        }

        /// <summary>
        /// Calls GM_SpatialTouches with the record by reference after the layer check and the
        /// conditional name check. It then copies outputs back and frees the name string and the
        /// block.
        /// </summary>
        public static GM_Error_t32 SpatialTouches(GM_Layer_t aLayer1, GM_Layer_t aLayer2, GM_SpatialOps_Params_t aParams)
        {
            if ((aLayer1 == null) || (aLayer2 == null))
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            if (aParams.mPredicateResultTarget == GM_PredicateResultTargets_t8.PredicateResult_CreateNewLayer)
            {
                if ((aParams.mResultLayerName == null) || (aParams.mResultLayerName == ""))
                {
                    return GM_Error_t32.Error_InvalidLayerName;
                }
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();

            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialTouches(aLayer1.Handle, aLayer2.Handle, ref lParams);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }            
            
            return lRetVal;
        }

        /// <summary>
        /// Differs from the other predicates in two ways: aParams may be null, and the engine
        /// receives the address of the unmanaged block rather than a ref to a managed record. With
        /// a null aParams the name check is skipped, nothing is allocated, and a zero pointer is
        /// passed as the parameter argument.
        /// </summary>
        public static GM_Error_t32 SpatialContains(GM_Layer_t aLayer1, GM_Layer_t aLayer2, GM_SpatialOps_Params_t aParams)
        {
            if ((aLayer1 == null) || (aLayer2 == null))
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            if ((aParams != null) && (aParams.mPredicateResultTarget == GM_PredicateResultTargets_t8.PredicateResult_CreateNewLayer))
            {
                if ((aParams.mResultLayerName == null) || (aParams.mResultLayerName == ""))
                {
                    return GM_Error_t32.Error_InvalidLayerName;
                }
            }

            // Starts at IntPtr.Zero so that the null-aParams path hands a zero pointer to
            // GM_SpatialContains.
            IntPtr lSpatParams = IntPtr.Zero;
            if (aParams != null)
            {
                // This lParams exists only inside the block. Its contents reach the engine solely
                // through the copy StructureToPtr writes into lSpatParams.
                GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();
                lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
                lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
                Marshal.StructureToPtr(lParams, lSpatParams, false);                
            }            

            // The engine works on the unmanaged copy, so anything it writes lands in lSpatParams
            // rather than in a managed variable.
            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialContains(aLayer1.Handle, aLayer2.Handle, lSpatParams);            

            if (aParams != null)
            {                
                // Reading the block back with PtrToStructure is what picks up the engine's
                // outputs. The record built before the call holds only the inputs.
                GM_SpatialOps_Params_um lParams = (GM_SpatialOps_Params_um)Marshal.PtrToStructure(lSpatParams, typeof(GM_SpatialOps_Params_um));
                aParams.GetOutputs(lParams);
                // The name pointer freed here is the one found in the block after the call. Both
                // it and the block are released only on this non-null path, which is the only path
                // that allocated them.
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                Marshal.FreeCoTaskMem(lSpatParams);                
            }

            return lRetVal;
        }

        /// <summary>
        /// Predicate wrapper for GM_SpatialEquals, laid out like SpatialIntersects: layers are
        /// checked, the name is required only for PredicateResult_CreateNewLayer, and the record is
        /// passed by ref.
        /// </summary>
        public static GM_Error_t32 SpatialEquals(GM_Layer_t aLayer1, GM_Layer_t aLayer2, GM_SpatialOps_Params_t aParams)
        {
            if ((aLayer1 == null) || (aLayer2 == null))
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            if (aParams.mPredicateResultTarget == GM_PredicateResultTargets_t8.PredicateResult_CreateNewLayer)
            {
                if ((aParams.mResultLayerName == null) || (aParams.mResultLayerName == ""))
                {
                    return GM_Error_t32.Error_InvalidLayerName;
                }
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();
            
            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);            

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialEquals(aLayer1.Handle, aLayer2.Handle, ref lParams);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }            

            return lRetVal;
        }

        /// <summary>
        /// Calls GM_SpatialWithin with aLayer1 first and aLayer2 second. As with the other
        /// predicates, the argument order is passed through exactly as given.
        /// </summary>
        public static GM_Error_t32 SpatialWithin(GM_Layer_t aLayer1, GM_Layer_t aLayer2, GM_SpatialOps_Params_t aParams)
        {
            if ((aLayer1 == null) || (aLayer2 == null))
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            if (aParams.mPredicateResultTarget == GM_PredicateResultTargets_t8.PredicateResult_CreateNewLayer)
            {
                if ((aParams.mResultLayerName == null) || (aParams.mResultLayerName == ""))
                {
                    return GM_Error_t32.Error_InvalidLayerName;
                }
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();

            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialWithin(aLayer1.Handle, aLayer2.Handle, ref lParams);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }            

            return lRetVal;   
        }

        /// <summary>
        /// Calls GM_SpatialDisjoint. GetOutputs runs regardless of lRetVal, so callers need to
        /// check the returned code before relying on values in aParams.
        /// </summary>
        public static GM_Error_t32 SpatialDisjoint(GM_Layer_t aLayer1, GM_Layer_t aLayer2, GM_SpatialOps_Params_t aParams)
        {
            if ((aLayer1 == null) || (aLayer2 == null))
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            if (aParams.mPredicateResultTarget == GM_PredicateResultTargets_t8.PredicateResult_CreateNewLayer)
            {
                if ((aParams.mResultLayerName == null) || (aParams.mResultLayerName == ""))
                {
                    return GM_Error_t32.Error_InvalidLayerName;
                }
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();
            
            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);            

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialDisjoint(aLayer1.Handle, aLayer2.Handle, ref lParams);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }
            
            return lRetVal;            
        }

        /// <summary>
        /// Validates a nine-character pattern aStr made only of T, F (in either case) and *, then
        /// passes it to GM_SpatialRelate along with the record. No result layer name is checked in
        /// this method, so a null name marshals to IntPtr.Zero.
        /// </summary>
        public static GM_Error_t32 SpatialRelate(GM_Layer_t aLayer1, GM_Layer_t aLayer2, GM_SpatialOps_Params_t aParams, string aStr)
        {
            if ((aLayer1 == null) || (aLayer2 == null))
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            // Length is checked before content. "T*F" has three characters and fails here, while
            // "T*F**F***" passes both checks.
            if (aStr.Length != 9)
            {
                return GM_Error_t32.Error_InvalidParam;
            }

            // Each character must be one of T, t, F, f or *. For example, "T*2******" has the
            // right length, but its '2' returns Error_InvalidParam.
            foreach (char lChar in aStr)
            {
                if ((lChar != 'T') && (lChar != 't') && (lChar != 'F') && (lChar != 'f') && (lChar != '*'))
                {
                    return GM_Error_t32.Error_InvalidParam;                    
                }
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();
            
            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);            

            // aStr goes through as the caller gave it, lower-case letters included. No case
            // normalisation happens here.
            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialRelate(aLayer1.Handle, aLayer2.Handle, ref lParams, aStr);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }            
            
            return lRetVal;
        }

        /// <summary>
        /// Applies the transform chosen by aTransform to aLayer, passing aGrouping and aStr through
        /// untouched. Only aLayer is checked. aTransform is not range-checked and no result layer
        /// name is required, so a null name travels as IntPtr.Zero.
        /// </summary>
        public static GM_Error_t32 SpatialTransform(GM_SpatialTransforms_t16 aTransform, GM_Layer_t aLayer, GM_SpatialOps_Params_t aParams, GM_FeatureGrouping_t8 aGrouping, string aStr)
        {
            if (aLayer == null)
            {
                return GM_Error_t32.Error_InvalidLayer;
            }
            
            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();
            
            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);            

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialTransform(aTransform, aLayer.Handle, ref lParams, aGrouping, aStr);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }
            
            return lRetVal;
        }

        /// <summary>
        /// Single-layer wrapper over GM_SpatialMBR. The null-layer test is its only argument check,
        /// and aGrouping and aStr reach the engine unchanged after the usual marshaling.
        /// </summary>
        public static GM_Error_t32 SpatialMBR(GM_Layer_t aLayer, GM_SpatialOps_Params_t aParams, GM_FeatureGrouping_t8 aGrouping, string aStr)
        {
            if (aLayer == null)
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();

            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialMBR(aLayer.Handle, ref lParams, aGrouping, aStr);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }
            
            return lRetVal;
        }

        /// <summary>
        /// Same sequence as SpatialMBR apart from the entry point, GM_SpatialCentroid. Outputs are
        /// copied back through GetOutputs whatever the result code.
        /// </summary>
        public static GM_Error_t32 SpatialCentroid(GM_Layer_t aLayer, GM_SpatialOps_Params_t aParams, GM_FeatureGrouping_t8 aGrouping, string aStr)
        {
            if (aLayer == null)
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();

            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialCentroid(aLayer.Handle, ref lParams, aGrouping, aStr);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }

            return lRetVal;
        }

        /// <summary>
        /// Calls GM_SpatialCenter for aLayer. The code returned is either Error_InvalidLayer for a
        /// null layer or whatever the engine reports.
        /// </summary>
        public static GM_Error_t32 SpatialCenter(GM_Layer_t aLayer, GM_SpatialOps_Params_t aParams, GM_FeatureGrouping_t8 aGrouping, string aStr)
        {
            if (aLayer == null)
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();

            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialCenter(aLayer.Handle, ref lParams, aGrouping, aStr);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }

            return lRetVal;
        }

        /// <summary>
        /// Adds a GM_Distance_t to the single-layer pattern. aDistance is forwarded to
        /// GM_SpatialCircle without any check here, and DistanceInit can fill it with engine
        /// defaults beforehand.
        /// </summary>
        public static GM_Error_t32 SpatialCircle(GM_Layer_t aLayer, GM_SpatialOps_Params_t aParams, GM_Distance_t aDistance, GM_FeatureGrouping_t8 aGrouping, string aStr)
        {
            if (aLayer == null)
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();

            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialCircle(aLayer.Handle, ref lParams, aDistance, aGrouping, aStr);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }

            return lRetVal;
        }

        /// <summary>
        /// Buffer counterpart of SpatialCircle: the same null-layer check and the same marshaling
        /// of aParams. aDistance, aGrouping and aStr are forwarded unchanged to GM_SpatialBuffer.
        /// </summary>
        public static GM_Error_t32 SpatialBuffer(GM_Layer_t aLayer, GM_SpatialOps_Params_t aParams, GM_Distance_t aDistance, GM_FeatureGrouping_t8 aGrouping, string aStr)
        {
            if (aLayer == null)
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();
            
            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialBuffer(aLayer.Handle, ref lParams, aDistance, aGrouping, aStr);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }            
            
            return lRetVal;
        }

        /// <summary>
        /// Sends aLayer, the marshaled record, aGrouping and aStr to GM_SpatialConvexHull.
        /// SpatialConcaveHull below makes the same kind of call with a smoothing value added.
        /// </summary>
        public static GM_Error_t32 SpatialConvexHull(GM_Layer_t aLayer, GM_SpatialOps_Params_t aParams, GM_FeatureGrouping_t8 aGrouping, string aStr)
        {
            if (aLayer == null)
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();
            
            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialConvexHull(aLayer.Handle, ref lParams, aGrouping, aStr);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }
            
            return lRetVal;            
        }

        /// <summary>
        /// Creates a new layer based on the given aLayer, where each feature is replaced by its
        /// concave hull. The new concave hull features will be attributed the same as the features
        /// in aLayer. The new concave hull layer will retain the GM_Layer_t properties of aLayer.
        /// </summary>
        /// <param name="aLayer">the GM_Layer_t whose features should be replaced by concave hulls</param>
        /// <param name="aParams">GM_SpatialOps_Params_t containing spatial operation parameters</param>
        /// <param name="aSmoothing">Concave hull smoothing factor, between 0 and 1. A value of 0 will yield
        ///                          a result layer same as if SpatialConvexHull was called. A value of 1
        ///                          will yield a result layer much like a Minimum Rotated Rectangle. A value
        ///                          of 0.5 seems to produce a decent concave hull.</param>
        /// <param name="aGrouping">controls the preservation of multipart features in the result layer</param>
        /// <param name="aStr">not implemented</param>
        /// <returns>GM_Error_t32</returns>
        public static GM_Error_t32 SpatialConcaveHull(GM_Layer_t aLayer, GM_SpatialOps_Params_t aParams, double aSmoothing, GM_FeatureGrouping_t8 aGrouping, string aStr)
        {
            // aSmoothing is not range-checked in this method. Values outside 0 to 1 reach
            // GM_SpatialConcaveHull unchanged.
            if (aLayer == null)
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();

            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialConcaveHull(aLayer.Handle, ref lParams, aSmoothing, aGrouping, aStr);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }

            return lRetVal;       
        }

        /// <summary>
        /// Runs the single-layer sequence once more, ending at GM_SpatialDissolve: null-layer
        /// check, conversion, name marshaling, the call with the record by ref, copy-back, then
        /// release of the name string and the block.
        /// </summary>
        public static GM_Error_t32 SpatialDissolve(GM_Layer_t aLayer, GM_SpatialOps_Params_t aParams, GM_FeatureGrouping_t8 aGrouping, string aStr)
        {
            if (aLayer == null)
            {
                return GM_Error_t32.Error_InvalidLayer;
            }

            GM_SpatialOps_Params_um lParams = aParams.ToUMSpatialOpsParams();

            IntPtr lSpatParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SpatialOps_Params_um)));
            lParams.umResultLayerName = Marshal.StringToHGlobalAnsi(aParams.mResultLayerName);
            Marshal.StructureToPtr(lParams, lSpatParams, false);

            GM_Error_t32 lRetVal = GM_DLLImports.GM_SpatialDissolve(aLayer.Handle, ref lParams, aGrouping, aStr);
            aParams.GetOutputs(lParams);

            if (lParams.umResultLayerName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lParams.umResultLayerName);
                lParams.umResultLayerName = IntPtr.Zero;
            }
            if (lSpatParams != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lSpatParams);
                lSpatParams = IntPtr.Zero;
            }

            return lRetVal;
        }

        /// <summary>
        /// Forwards aStr straight to GM_RunSpatialScript with no validation and no unmanaged
        /// allocation of its own, and returns the engine's code unchanged.
        /// </summary>
        public static GM_Error_t32 RunSpatialScript(string aStr)
        {
            return GM_DLLImports.GM_RunSpatialScript(aStr);
        }
    }
}
