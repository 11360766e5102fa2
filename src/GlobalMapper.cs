/*
 * Wraps results and option records exchanged with a native mapping library through GM_DLLImports.
 * GM_FindFeatures builds a GM_FoundFeatureResults_t from a native result record. That object
 * copies the native list into a GM_FoundFeatureCollection_t of GM_FoundFeature_t entries, and its
 * Dispose hands the record back so the native side can free the list. The collection's Get*
 * methods turn selected entries into full area, line, point or lidar objects by calling the native
 * getters with each entry's layer handle and feature index. The option structs mirror native
 * layouts field by field, storing flags as bytes behind bool properties. The internal feature
 * structs and GM_HoleInArea_t move point, hole and elevation arrays between managed arrays and
 * CoTaskMem buffers.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using GlobalMapper.Lidar;
using System.Runtime.CompilerServices;
using System.Drawing;

namespace GlobalMapper
{
#region API Utility Classes
   /// <summary>
   ///
   /// Note: If you build a policy that uses exceptions use .NET built-in exceptions for the
   ///  the most part and reserve the GM_Exception class for specific exception rules from Global Mapper.
   ///
   /// </summary>
   public class GM_Exception : System.Exception
   {
      /// <summary>
      /// Gets the error code from GM.
      /// </summary>
      public Types.GM_Error_t32 ErrorCode { get; }

      /// <summary>
      /// With no code given, ErrorCode is Error_Unspecified and Message is the default text of
      /// System.Exception.
      /// </summary>
      public GM_Exception()
      {
         ErrorCode = Types.GM_Error_t32.Error_Unspecified;
      }
      /// <summary>
      /// The message is the enum value's ToString, so new
      /// GM_Exception(GM_Error_t32.Error_Unspecified) has Message "Error_Unspecified".
      /// </summary>
      public GM_Exception(Types.GM_Error_t32 error) : base(error.ToString())
      {
         ErrorCode = error;
      }
      /// <summary>
      /// The code name and the text are joined with ": ", so code Error_Unspecified with message
      /// "open failed" gives "Error_Unspecified: open failed".
      /// </summary>
      public GM_Exception(Types.GM_Error_t32 error, string message) : base(error.ToString() + ": " + message)
      {
         ErrorCode = error;
      }
      /// <summary>
      /// Exceptions made from a message alone carry Error_Unspecified, so callers that branch on
      /// ErrorCode cannot tell them apart from the parameterless case.
      /// </summary>
      public GM_Exception(string message) : base(message)
      {
         ErrorCode = Types.GM_Error_t32.Error_Unspecified;
      }
      /// <summary>
      /// The inner exception is kept by the base class as InnerException, and the code again falls
      /// back to Error_Unspecified.
      /// </summary>
      public GM_Exception(string message, System.Exception inner) : base(message, inner)
      {
         ErrorCode = Types.GM_Error_t32.Error_Unspecified;
      }
   }
   #endregion
}

namespace GlobalMapper.Types
{
   #region API GM_FoundFeatureCollection_t Class
   /// <summary>
   /// A collection of features that are returned from a query of features within a specified search criteria
   /// </summary>
   public class GM_FoundFeatureCollection_t : ICollection
   {
      /// <summary>
      /// Filled once by the internal constructor in native list order and never resized. Count, the
      /// indexer, enumeration and every Get* method read this one array.
      /// </summary>
      private GM_FoundFeature_t[] _foundFeatures;

      /// <summary>
      /// Gets a collection of all AreaFeatures found in this collection.
      /// </summary>
      /// <param name="aFlags"> (Optional) Flags indicating which parts of the feature requested</param>
      /// <returns>Returns an array. It will have the length property set to 0 if there are no matches found.</returns>
      public Types.GM_AreaFeature_t[] GetAreas(Types.GM_GetFeatureFlags_t32 aFlags = 0)
      {
         // Count is only a capacity hint. Only entries of the requested class are added, so the
         // result can be shorter than Count: 5 entries with 2 areas give a 2-element array.
         ArrayList featureList = new ArrayList(Count);

         //  Loop through the ids and create the objects we want.
         for (int i = 0; i < _foundFeatures.Length; ++i)
         {
            // The class type picks which entries are fetched. The position i in this collection is
            // not passed on; the native getter receives mFeatureIndex, the feature's index within
            // its own layer.
            if (_foundFeatures[i].mFeatureClassType == Types.GM_FeatureClassType_t8.FeatureClass_Area)
            {
               // Each matching entry costs one native call, made now rather than when the
               // collection was built. The pointer it returns goes directly to the
               // GM_AreaFeature_t constructor.
               IntPtr featurePtr = GM_DLLImports.GM_GetAreaFeatureEx(_foundFeatures[i].LayerHandle,
                  _foundFeatures[i].mFeatureIndex, aFlags, IntPtr.Zero);

               featureList.Add(new Types.GM_AreaFeature_t(featurePtr));
            }
         }

         // ToArray with an element type produces a typed array. With no matches it is a
         // zero-length array rather than null, as the doc comment promises.
         return (Types.GM_AreaFeature_t[])featureList.ToArray(typeof(Types.GM_AreaFeature_t));
      }

      /// <summary>
      /// Gets a collection of all LineFeatures found in this collection.
      /// </summary>
      /// <param name="aFlags"> (Optional) Flags indicating which parts of the feature requested</param>
      /// <returns>Returns an array. It will have the length property set to 0 if there are no matches found.</returns>
      public Types.GM_LineFeature_t[] GetLines(Types.GM_GetFeatureFlags_t32 aFlags = 0)
      {
         // Same filter-and-fetch pattern as GetAreas, keeping only line entries.
         ArrayList featureList = new ArrayList(Count);

         //  Loop through the ids and create the objects we want.
         for (int i = 0; i < _foundFeatures.Length; ++i)
         {
            if (_foundFeatures[i].mFeatureClassType == Types.GM_FeatureClassType_t8.FeatureClass_Line)
            {
               // The layer handle and per-layer index stored in the entry identify the line for
               // the native getter.
               IntPtr featurePtr = GM_DLLImports.GM_GetLineFeatureEx(_foundFeatures[i].LayerHandle,
                  _foundFeatures[i].mFeatureIndex, aFlags, IntPtr.Zero);

               featureList.Add(new Types.GM_LineFeature_t(featurePtr));
            }
         }

         return (Types.GM_LineFeature_t[])featureList.ToArray(typeof(Types.GM_LineFeature_t));
      }

      /// <summary>
      /// Gets a collection of all PointFeatures found in this collection.
      /// </summary>
      /// <param name="aFlags"> (Optional) Flags indicating which parts of the feature requested</param>
      /// <returns>Returns an array. It will have the length property set to 0 if there are no matches found.</returns>
      public Types.GM_PointFeature_t[] GetPoints(Types.GM_GetFeatureFlags_t32 aFlags = 0)
      {
         // Same pattern again, keeping only point entries.
         ArrayList featureList = new ArrayList(Count);

         //  Loop through the ids and create the objects we want.
         for (int i = 0; i < _foundFeatures.Length; ++i)
         {
            if (_foundFeatures[i].mFeatureClassType == Types.GM_FeatureClassType_t8.FeatureClass_Point)
            {
               // One native call per matching point entry, each wrapped in a new
               // GM_PointFeature_t.
               IntPtr featurePtr = GM_DLLImports.GM_GetPointFeatureEx(_foundFeatures[i].LayerHandle,
                  _foundFeatures[i].mFeatureIndex, aFlags, IntPtr.Zero);

               featureList.Add(new Types.GM_PointFeature_t(featurePtr));
            }
         }

         return (Types.GM_PointFeature_t[])featureList.ToArray(typeof(Types.GM_PointFeature_t));
      }

      /// <summary>
      /// Gets a collection of all LidarPoint found in this collection.
      /// </summary>
      /// <param name="aFlags"> (Optional) Flags indicating which parts of the feature requested</param>
      /// <returns>Returns an array. It will have the length property set to 0 if there are no matches found.</returns>
      public GM_LidarPoint_t[] GetLidarPoints(Types.GM_GetFeatureFlags_t32 aFlags = 0)
      {
         // The ArrayList boxes each GM_LidarPoint_t value until the typed copy at the end.
         ArrayList featureList = new ArrayList(Count);

         //  Loop through the ids and create the objects we want.
         for (int i = 0; i < _foundFeatures.Length; ++i)
         {
            if (_foundFeatures[i].mFeatureClassType == Types.GM_FeatureClassType_t8.FeatureClass_Lidar)
            {
               GM_LidarPoint_t lidarPoint;
               // Unlike the other Get* methods, the lidar point is not wrapped from a returned
               // pointer. The native call fills the local struct through the out parameter, and
               // that value is what gets stored.
               GM_DLLImports.GM_GetLidarPoint(_foundFeatures[i].LayerHandle, _foundFeatures[i].mFeatureIndex,
                  out lidarPoint, aFlags, IntPtr.Zero);

               featureList.Add(lidarPoint);
            }
         }

         // Unboxes the stored points into a typed array. When no lidar entries exist, the array
         // has length 0.
         return (GM_LidarPoint_t[])featureList.ToArray(typeof(GM_LidarPoint_t));
      }


      /// <summary>
      /// Copies entry references, not entries, into the target array starting at index.
      /// Array.CopyTo throws if the target is too small or of an incompatible element type.
      /// </summary>
      public void CopyTo(Array array, int index)
      {
         _foundFeatures.CopyTo(array, index);
      }

      /// <summary>
      /// Yields the GM_FoundFeature_t objects in native order, typed as object because this is the
      /// non-generic IEnumerator.
      /// </summary>
      public IEnumerator GetEnumerator()
      {
         return _foundFeatures.GetEnumerator();
      }
      // This class is instatiated internally.
      internal GM_FoundFeatureCollection_t(IntPtr aFoundFeatureList, uint aFoundFeatureCnt)
      {
         // The array is sized exactly to the native count, so a count of 0 gives an empty
         // collection whose Get* methods all return empty arrays.
         _foundFeatures = new GM_FoundFeature_t[aFoundFeatureCnt];

         // Walks a contiguous native array: entry i starts at the list pointer plus i times the
         // marshalled size of GM_FoundFeature_um, so entry 3 sits three record sizes past the
         // start.
         for (int i = 0; i < aFoundFeatureCnt; i++)
         {
            // PtrToStructure copies the native record into a managed struct, so later reads of the
            // collection do not go back to this native memory.
            GM_FoundFeature_um foundFeature = (GM_FoundFeature_um)Marshal.PtrToStructure(
               GM_Constants.PointerAdd(aFoundFeatureList, i * Marshal.SizeOf(typeof(GM_FoundFeature_um))),
               typeof(GM_FoundFeature_um));

            // The managed entry keeps its own copies of layer handle, class type, index and
            // distance.
            _foundFeatures[i] = new Types.GM_FoundFeature_t(foundFeature);
         }
      }
      #region Properties

      public int Count
      {
         // This is the length of the copied array, which matches the count passed to the
         // constructor.
         get { return _foundFeatures.Length; }
      }

      public object SyncRoot
      {
         // Both SyncRoot and IsSynchronized are forwarded from the backing array. For an array,
         // IsSynchronized is false, so callers that share the collection across threads must lock
         // SyncRoot themselves.
         get { return _foundFeatures.SyncRoot; }
      }

      public bool IsSynchronized
      {
         get { return _foundFeatures.IsSynchronized; }
      }
      public GM_FoundFeature_t this[int index]
      {
         // Read-only access. An index outside 0..Count-1 throws IndexOutOfRangeException from the
         // array.
         get { return _foundFeatures[index]; }
      }
      #endregion
   }
   #endregion

   #region API GM_FoundFeature_t Class
   /// <summary>
   /// A read-only snapshot of one found feature: all four values are set in the constructor and
   /// have only getters.
   /// </summary>
   [StructLayout(LayoutKind.Sequential)]
   public class GM_FoundFeature_t
   {
      /// <summary>
      /// Copies the four fields of the native record one to one.
      /// </summary>
      internal GM_FoundFeature_t(GM_FoundFeature_um umFoundFeature)
      {
         LayerHandle = umFoundFeature.umLayer;
         mFeatureClassType = umFoundFeature.umFeatureClassType;
         mFeatureIndex = umFoundFeature.umFeatureIndex;
         mDistance = umFoundFeature.umDistance;
      }
      /// <summary>
      /// Builds the reverse mapping, so converting from a native record and back yields the same
      /// layer, class, index and distance.
      /// </summary>
      internal GM_FoundFeature_um ToUMFoundFeature()
      {
         var feature = new GM_FoundFeature_um();

         feature.umLayer = LayerHandle;
         feature.umFeatureClassType = mFeatureClassType;
         feature.umFeatureIndex = mFeatureIndex;
         feature.umDistance = mDistance;

         return feature;
      }
      /// <summary>
      /// Compares only the native handle. A null layer gives false, and so does a layer with a
      /// different handle, even if both describe the same data.
      /// </summary>
      public bool CompareLayer(GM_Layer_t aLayer)
      {
         if (aLayer != null)
         {
            if (LayerHandle == aLayer.Handle)
            {
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// The raw native layer handle. It is the value used for equality, hashing and the native
      /// feature getters.
      /// </summary>
      internal IntPtr LayerHandle { get; }

      // Get GM_Layer_t Layer
      public GM_Layer_t mLayer
      {
         get
         {
            // Every read wraps the stored handle in a new GM_Layer_t, so two reads give distinct
            // objects around the same handle. CompareLayer matches layers by handle.
            return new GM_Layer_t(LayerHandle, false);
         }
      }
      /// <summary>  Gets distance from search origin for returned feature, as supplied by GM_FindFeatures().</summary>
      public uint mDistance { get; }
      /// <summary>
      /// Gets the Feature Index from this FoundFeature. This will always return the proper index
      /// for the feature regardless of any filtering steps taken.
      /// </summary>
      public uint mFeatureIndex { get; }
      /// <summary>
      /// Gets the feature class type associated with this found feature.
      /// </summary>
      public Types.GM_FeatureClassType_t8 mFeatureClassType { get; }

      /// <summary>
      /// Equality Operator
      /// This compares the layer, feature index and feature class type
      /// </summary>
      /// <param name="left"></param>
      /// <param name="right"></param>
      /// <returns></returns>
      public static bool operator ==(GM_FoundFeature_t left, GM_FoundFeature_t right)
      {
         // A null operand equals only another null. The distance is left out of the comparison,
         // so one feature found at two distances compares equal.
         if (object.ReferenceEquals(left, right))
         {
            return true;
         }
         if (((object)left == null) || ((object)right == null))
         {
            return false;
         }
         // For example, the same layer handle with index 7 and class Area on both sides is equal,
         // but index 7 against index 8 is not.
         if (left.LayerHandle == right.LayerHandle &&
             left.mFeatureIndex == right.mFeatureIndex &&
             left.mFeatureClassType == right.mFeatureClassType)
         {
            return true;
         }

         return false;
      }

      /// <summary>
      /// Inequality Operator
      /// This compares the layer, feature index and feature class type
      /// </summary>
      /// <param name="left"></param>
      /// <param name="right"></param>
      /// <returns></returns>
      public static bool operator !=(GM_FoundFeature_t left, GM_FoundFeature_t right)
      {
         // Defined through == so that the two operators can never disagree.
         return !(left == right);
      }

      /// <summary>
      /// The exact-type check means an instance of a derived type is never equal to a
      /// GM_FoundFeature_t here. The final test reuses ==.
      /// </summary>
      public override bool Equals(object obj)
      {
         if (obj != null &&
             obj.GetType() == typeof(GM_FoundFeature_t) &&
             ((GM_FoundFeature_t)obj) == this)
         {
            return true;
         }

         return false;
      }

      public override int GetHashCode()
      {
         // Hashes the same three fields that == compares, so entries equal under == hash alike.
         // Swapped values across fields can still collide, since XOR ignores order.
         return LayerHandle.GetHashCode() ^ mFeatureIndex.GetHashCode() ^ mFeatureClassType.GetHashCode();
      }

      public override string ToString()
      {
         // Falls back to object.ToString, which gives the type name rather than any feature data.
         return base.ToString();
      }
   }
   #endregion

   #region API GM_FoundFeatureResults_t Class
   /// <summary>
   /// Stores the results from a search for features at a specified location within specified layers
   /// </summary>
   public class GM_FoundFeatureResults_t : IDisposable
   {
      /// <summary>
      /// Built in the constructor from the native list. Its entries are managed copies.
      /// </summary>
      public GM_FoundFeatureCollection_t mFeatureList;

#pragma warning disable CS0414 // Field is assigned but its value is never used
      /// <summary>
      /// Set to Error_None at the start of each Dispose, then to the status returned by the native
      /// free call.
      /// </summary>
      private GM_Error_t32 _lastError = GM_Error_t32.Error_None;
#pragma warning restore CS0414
      /// <summary>
      /// A copy of the native result record, kept so Dispose can give it back to the native free
      /// function.
      /// </summary>
      internal GM_FoundFeatureResults_um _results;
      /// <summary>
      /// Prevents the native list from being freed twice when Dispose is called again.
      /// </summary>
      private bool disposed = false;

      // Only used internally by GM_FindFeatures();
      internal GM_FoundFeatureResults_t(GM_FoundFeatureResults_um aResults)
      {
         _results = aResults;
         // Convert.ToUInt32 throws OverflowException if the native count exceeds uint.MaxValue.
         // Otherwise the collection is sized to exactly this count.
         mFeatureList =
            new GM_FoundFeatureCollection_t(_results.umFeatureList, Convert.ToUInt32(_results.umFeatureCount));
      }

      public ulong mFeatureCount
      {
         get
         {
            // Reads the count from the stored native record rather than from mFeatureList, so it
            // stays available after Dispose.
            return _results.umFeatureCount;
         }
      }

      /// <summary>
      /// Frees the list of found feature results held by this object.
      /// </summary>
      public void Dispose()
      {
         // Always reset before we attempt a new last error.
         _lastError = GM_Error_t32.Error_None;

         // A second Dispose call does nothing and leaves _lastError at Error_None.
         if (false == disposed)
         {
            // The native free function takes a pointer to the result record, so the stored copy is
            // placed in a temporary unmanaged buffer of the record's marshalled size.
            IntPtr umStruct = Marshal.AllocCoTaskMem(Marshal.SizeOf(_results));

            // The last argument is false because the buffer was just allocated and holds no
            // earlier structure to clean up.
            Marshal.StructureToPtr(_results, umStruct, false);

            // The native side frees the list that the record points to. The managed entries in
            // mFeatureList were copied earlier and keep their values.
            _lastError = GM_DLLImports.GM_FreeFeatureResultList(umStruct);

            // Only the temporary record buffer is released here; the list itself was handed to the
            // native free call above.
            Marshal.FreeCoTaskMem(umStruct);

            // Set whatever status came back, so a failed native free is not attempted again.
            disposed = true;
         }
      }
   }
   #endregion

   #region API Utility Structs
   /// <summary>
   /// Two sequential doubles, 16 bytes. The pointer-list properties below use its marshalled size
   /// as the stride, so point i sits at offset 16 × i.
   /// </summary>
   [StructLayout(LayoutKind.Sequential)]
   public struct GM_Point_t
   {
      public double mX;
      public double mY;

      public GM_Point_t(double aX, double aY)
      {
         mX = aX;
         mY = aY;
      }
   }

   /// <summary>
   /// A struct floating point values along with an associated coordinate PROJCS projection
   /// or datum attribute.
   /// </summary>
   [StructLayout(LayoutKind.Sequential)]
   public struct GM_ProjAttrValue_t
   {
      /// <summary>
      /// Gets the projection, datum, or other PROJCS attribute.
      /// </summary>
      public PROJATTR mAttr;
      /// <summary>
      /// Gets the value associated with the PROJATTR value.
      /// </summary>
      public double mValue;

      /// <summary>
      /// Pairs one projection attribute with its numeric value.
      /// </summary>
      public GM_ProjAttrValue_t(PROJATTR aAttr, double aValue)
      {
         mAttr = aAttr;
         mValue = aValue;
      }
   }
   #endregion

   #region API Options Structs

   /// <summary>
   /// The field order is the marshalled layout and must match the native record. The flags are kept
   /// as bytes behind bool properties.
   /// </summary>
   [StructLayout(LayoutKind.Sequential)]
   public struct GM_VerticalDisplayOptions_t
   {
      /// <summary>
      /// Internal only, so callers cannot set it. It is not included in the equality test.
      /// </summary>
      internal uint _Size;
      public string mShaderName;
      public float mAmbientLight;
      public float mVertExag;
      public float mLightAltitude;
      public float mLightAzimuth;
      /// <summary>
      /// The raw flag bytes for mHillShading and mWaterEnabled. Convert.ToBoolean treats any
      /// nonzero byte as true, and Convert.ToByte writes 1 or 0.
      /// </summary>
      byte _HillShading;
      byte _WaterEnabled;
      public byte mWaterAlpha;
      public byte mWaterColorRed;
      public byte mWaterColorGrn;
      public byte mWaterColorBlue;
      /// <summary>
      /// The reserved bytes keep later fields at their native offsets and are left out of ==.
      /// </summary>
      public byte mReserved0;
      public byte mReserved1;
      public float mWaterLevel;
      public byte mShadeDarkness;
      public byte mShadeHighlight;
      public Types.GM_SlopeAlg_t8 mSlopeAlgorithm;
      public Types.GM_ShaderBlendingAlg_t8 mLightBlendingAlgorithm;
      public uint mLightNumSources;

      public bool mHillShading
      {
         get
         {
            return Convert.ToBoolean(_HillShading);
         }
         set
         {
            _HillShading = Convert.ToByte(value);
         }
      }
      public bool mWaterEnabled
      {
         get
         {
            return Convert.ToBoolean(_WaterEnabled);
         }
         set
         {
            _WaterEnabled = Convert.ToByte(value);
         }
      }

      /// <summary>
      /// Rejects null and other types before unboxing. Field-by-field comparison is left to ==.
      /// </summary>
      public override bool Equals(object obj)
      {
         if (obj == null)
         {
            return false;
         }

         if (obj.GetType() != this.GetType())
         {
            return false;
         }

         return this == (GM_VerticalDisplayOptions_t)obj;
      }

      public override int GetHashCode()
      {
         // Only the shader name and two scaled floats are hashed, which stays consistent with ==.
         // For example, ambient 0.55 becomes (int)5.5 = 5 and exaggeration 2.0 becomes 20, and
         // both are added to the name's hash.
         return (mShaderName != null ? mShaderName.GetHashCode() : 0) + (int)(mAmbientLight * 10.0) + (int)(mVertExag * 10.0);
      }

      public static bool operator ==(GM_VerticalDisplayOptions_t lhs, GM_VerticalDisplayOptions_t rhs)
      {
         // Compares every public setting, including both flag properties, but not _Size or the
         // reserved bytes. Floats compare with ==, so a NaN in any compared float makes the struct
         // unequal even to itself.
         return (lhs.mShaderName == rhs.mShaderName &&
                 lhs.mAmbientLight == rhs.mAmbientLight &&
                 lhs.mVertExag == rhs.mVertExag &&
                 lhs.mLightAltitude == rhs.mLightAltitude &&
                 lhs.mLightAzimuth == rhs.mLightAzimuth &&
                 lhs.mHillShading == rhs.mHillShading &&
                 lhs.mWaterEnabled == rhs.mWaterEnabled &&
                 lhs.mWaterAlpha == rhs.mWaterAlpha &&
                 lhs.mWaterColorRed == rhs.mWaterColorRed &&
                 lhs.mWaterColorGrn == rhs.mWaterColorGrn &&
                 lhs.mWaterColorBlue == rhs.mWaterColorBlue &&
                 lhs.mWaterLevel == rhs.mWaterLevel &&
                 lhs.mShadeDarkness == rhs.mShadeDarkness &&
                 lhs.mShadeHighlight == rhs.mShadeHighlight &&
                 lhs.mSlopeAlgorithm == rhs.mSlopeAlgorithm &&
                 lhs.mLightBlendingAlgorithm == rhs.mLightBlendingAlgorithm &&
                 lhs.mLightNumSources == rhs.mLightNumSources);
      }

      public static bool operator !=(GM_VerticalDisplayOptions_t lhs, GM_VerticalDisplayOptions_t rhs)
      {
         // Defined as the negation of == so the two cannot drift apart.
         return !(lhs == rhs);
      }
   }

   /// <summary>
   /// Used to get Palette information. This includes the Red, Green, Blue, and Alpha
   /// value for the Color, and the pixel value and optional name indicating what the pixel
   /// value represents.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Size = 88)]
   public struct GM_PaletteEntry_t
   {
      /// <summary>
      /// Holds the packed native color. The mColor property converts it through GM_Utility in both
      /// directions. The StructLayout Size fixes the whole record at 88 bytes whatever the fields
      /// add up to.
      /// </summary>
      uint _Color;
      public string mName;

      public Color mColor
      {
         get { return GM_Utility.AbgrToColor(_Color); }
         // The conversion is done on each set, so only the packed uint is stored.
         set { _Color = GM_Utility.ColorToAbgr(value, true); }
      }
   };

   /// <summary>
   /// Vector feature class info, used for applications that need to display all available
   /// vector feature classes and allow the user to select one or more to display
   /// </summary>
   [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Size = 16)]
   public struct GM_FeatureClassInfo_t
   {
      /// <summary>
      /// Both flags are raw bytes, and the StructLayout Size pins the record at 16 bytes.
      /// </summary>
      byte _IsEnabled;
      byte _Priority;
      public ZLevel_t16 mZLevel;
      public string mDesc;

      public bool mIsEnabled
      {
         get { return Convert.ToBoolean(_IsEnabled); }
         set { _IsEnabled = Convert.ToByte(value); }
      }
      /// <summary>
      /// mPriority exposes its byte as a bool. Any nonzero native value reads as true, and a set
      /// writes back only 0 or 1.
      /// </summary>
      public bool mPriority
      {
         get { return Convert.ToBoolean(_Priority); }
         set { _Priority = Convert.ToByte(value); }
      }
   }


   [StructLayout(LayoutKind.Sequential)]
   public struct GM_ExportOptsKML_t
   {
      /// <summary>
      /// Opacity comes first, followed by six byte flags in native order, each exposed through a
      /// bool property below.
      /// </summary>
      public float mAreaOpacity;
      byte _AreaDisplayAtElev;
      byte _AreaElevsRelative;
      byte _ExtrudeAreas;
      byte _LineDisplayAtElev;
      byte _LineElevsRelative;
      byte _HidePointsInitially;

      public bool mAreaDisplayAtElev
      {
         get { return Convert.ToBoolean(_AreaDisplayAtElev); }
         set { _AreaDisplayAtElev = Convert.ToByte(value); }
      }
      public bool mAreaElevsRelative
      {
         get { return Convert.ToBoolean(_AreaElevsRelative); }
         set { _AreaElevsRelative = Convert.ToByte(value); }
      }
      public bool mExtrudeAreas
      {
         get { return Convert.ToBoolean(_ExtrudeAreas); }
         set { _ExtrudeAreas = Convert.ToByte(value); }
      }
      public bool mLineDisplayAtElev
      {
         get { return Convert.ToBoolean(_LineDisplayAtElev); }
         set { _LineDisplayAtElev = Convert.ToByte(value); }
      }
      public bool mLineElevsRelative
      {
         get { return Convert.ToBoolean(_LineElevsRelative); }
         set { _LineElevsRelative = Convert.ToByte(value); }
      }
      public bool mHidePointsInitially
      {
         get { return Convert.ToBoolean(_HidePointsInitially); }
         set { _HidePointsInitially = Convert.ToByte(value); }
      }
   }

   [StructLayout(LayoutKind.Sequential)]
   public struct GM_ExportOptsSHP_t
   {
      /// <summary>
      /// Three byte flags in native order behind bool properties.
      /// </summary>
      byte _AddLabelAttr;
      byte _AddLayerAttr;
      byte _AddStyleAttrs;

      public bool mAddLabelAttr
      {
         get { return Convert.ToBoolean(_AddLabelAttr); }
         set { _AddLabelAttr = Convert.ToByte(value); }
      }
      public bool mAddLayerAttr
      {
         get { return Convert.ToBoolean(_AddLayerAttr); }
         set { _AddLayerAttr = Convert.ToByte(value); }
      }
      public bool mAddStyleAttrs
      {
         get { return Convert.ToBoolean(_AddStyleAttrs); }
         set { _AddStyleAttrs = Convert.ToByte(value); }
      }
   }

   [StructLayout(LayoutKind.Sequential)]
   public struct GM_ExportOptsSimpleText_t
   {
      /// <summary>
      /// The two separator strings are marshalled before the flag and reserved bytes, which keep
      /// the native layout.
      /// </summary>
      public string mCoordSep;
      public string mFeatureSep;
      byte _AddStyleAttrs;
      byte _YCoordFirst;
      public byte mReserved1;
      public byte mReserved2;

      public bool mAddStyleAttrs
      {
         get { return Convert.ToBoolean(_AddStyleAttrs); }
         set { _AddStyleAttrs = Convert.ToByte(value); }
      }
      public bool mYCoordFirst
      {
         get { return Convert.ToBoolean(_YCoordFirst); }
         set { _YCoordFirst = Convert.ToByte(value); }
      }
   }

   [StructLayout(LayoutKind.Sequential)]
   public struct GM_ContourParams_t
   {
      /// <summary>
      /// Internal, like the one in the display options, so callers cannot set it.
      /// </summary>
      internal uint _Size;
      public string mDesc;
      /// <summary>
      /// Kept in native rectangle form. mContourBounds converts on each get and set.
      /// </summary>
      GM_Rectangle_um _ContourBounds;
      public float mContourInterval;
      byte _IntervalInFeet;
      byte _GenerateAreas;
      byte _GenerateSpotElevs;
      byte _NumberOnlyLabels;
      byte _ShowProgress;
      byte _DisableSmoothing;
      byte _CreateFromAbove;
      byte _SingleLevelOnly;
      public double mXSpacing;
      public double mYSpacing;
      public double mSimpThreshold;
      /// <summary>
      /// The last flag comes after the doubles, matching its native position.
      /// </summary>
      byte _CreateNonOverlappingAreas;

      /// <summary>
      /// The getter builds a new GM_Rectangle_t every time, so changing the returned value leaves
      /// the bounds here untouched until it is assigned back.
      /// </summary>
      public GM_Rectangle_t mContourBounds
      {
         set
         {
            _ContourBounds = value.ToUMRectangle();
         }
         get
         {
            return new GM_Rectangle_t(_ContourBounds);
         }
      }
      public bool mIntervalInFeet
      {
         get { return Convert.ToBoolean(_IntervalInFeet); }
         set { _IntervalInFeet = Convert.ToByte(value); }
      }
      public bool mGenerateAreas
      {
         get { return Convert.ToBoolean(_GenerateAreas); }
         set { _GenerateAreas = Convert.ToByte(value); }
      }
      public bool mGenerateSpotElevs
      {
         get { return Convert.ToBoolean(_GenerateSpotElevs); }
         set { _GenerateSpotElevs = Convert.ToByte(value); }
      }
      public bool mNumberOnlyLabels
      {
         get { return Convert.ToBoolean(_NumberOnlyLabels); }
         set { _NumberOnlyLabels = Convert.ToByte(value); }
      }
      public bool mShowProgress
      {
         get { return Convert.ToBoolean(_ShowProgress); }
         set { _ShowProgress = Convert.ToByte(value); }
      }
      public bool mDisableSmoothing
      {
         get { return Convert.ToBoolean(_DisableSmoothing); }
         set { _DisableSmoothing = Convert.ToByte(value); }
      }
      public bool mCreateFromAbove
      {
         get { return Convert.ToBoolean(_CreateFromAbove); }
         set { _CreateFromAbove = Convert.ToByte(value); }
      }
      public bool mSingleLevelOnly
      {
         get { return Convert.ToBoolean(_SingleLevelOnly); }
         set { _SingleLevelOnly = Convert.ToByte(value); }
      }
      public bool mCreateNonOverlappingAreas
      {
         get { return Convert.ToBoolean(_CreateNonOverlappingAreas); }
         set { _CreateNonOverlappingAreas = Convert.ToByte(value); }
      }
   }

   /// <summary>
   /// A band number with a value range. The fields are private and are set only by the constructor.
   /// </summary>
   public class GM_ContrastBandRange_t
   {
      uint mBand;
      float mMinVal;
      float mMaxVal;

      /// <summary>
      /// Sets band 0 and the fixed minimum and maximum assigned below.
      /// </summary>
      public GM_ContrastBandRange_t()
      {
         mBand = 0;
         mMaxVal = float.MaxValue-float.Epsilon;
         mMinVal = 1.1754944e-38f;
      }


      /// <summary>
      /// Perform simple comparison
      /// </summary>
      /// <param name="left"></param>
      /// <param name="right"></param>
      /// <returns></returns>
      public static bool operator ==(GM_ContrastBandRange_t left, GM_ContrastBandRange_t right)
      {
         // A null operand equals only another null.
         if (object.ReferenceEquals(left, right))
         {
            return true;
         }
         if (((object)left == null) || ((object)right == null))
         {
            return false;
         }
         // All three fields must match exactly, including float ==.
         if (left.mBand == right.mBand &&
             left.mMinVal == right.mMinVal &&
             left.mMaxVal == right.mMaxVal)
         {
            return true;
         }

         return false;
      }

      /// <summary>
      /// Perform simple comparison
      /// </summary>
      /// <param name="left"></param>
      /// <param name="right"></param>
      /// <returns></returns>
      public static bool operator !=(GM_ContrastBandRange_t left, GM_ContrastBandRange_t right)
      {
         return !(left == right);
      }

      /// <summary>
      /// Perform simple less than comparison
      /// </summary>
      /// <param name="left"></param>
      /// <param name="right"></param>
      /// <returns></returns>
      public static bool operator <(GM_ContrastBandRange_t left, GM_ContrastBandRange_t right)
      {
         // Ordered by band, then by minimum, then by maximum.
         if (left.mBand != right.mBand)
         {
            // The band decides first: band 1 with min 5 is less than band 2 with min 0, because 1
            // < 2. A null operand is not checked and throws NullReferenceException.
            return (left.mBand < right.mBand);
         }
         if (left.mMinVal != right.mMinVal)
         {
            return (left.mMinVal < right.mMinVal);
         }
         return (left.mMaxVal < right.mMaxVal);
      }

      /// <summary>
      /// Perform simple greater than comparison
      /// </summary>
      /// <param name="left"></param>
      /// <param name="right"></param>
      /// <returns></returns>
      public static bool operator >(GM_ContrastBandRange_t left, GM_ContrastBandRange_t right)
      {
         // Implemented by swapping the operands of <, so the two orderings always agree.
         return (right < left);
      }

      /// <summary>
      /// Exact-type check, then the null-safe ==.
      /// </summary>
      public override bool Equals(object obj)
      {
         if (obj != null &&
             obj.GetType() == typeof(GM_ContrastBandRange_t) &&
             ((GM_ContrastBandRange_t)obj) == this)
         {
            return true;
         }

         return false;
      }

      public override int GetHashCode()
      {
         // Hashes the same three fields that == compares.
         return mBand.GetHashCode() ^ mMinVal.GetHashCode() ^ mMaxVal.GetHashCode();
      }
   }

   /// <summary>
   /// The contrast mode, a standard-deviation count, and band ranges that carry their own separate
   /// count.
   /// </summary>
   public class GM_ContrastSetup_t
   {
      GM_ContrastMode_t8 mMode;
      double mNumStdDevs;
      GM_ContrastBandRange_t[] mBandRanges;
      uint mNumBandRanges;

      public GM_ContrastSetup_t()
      {
         // Defaults to no contrast with no band ranges, so the comparison loop below runs zero
         // times.
         mMode = GM_ContrastMode_t8.Contrast_None;
         mNumStdDevs = 0.0;
         mBandRanges = null;
         mNumBandRanges = 0;
      }


      /// <summary>
      /// Perform simple comparison
      /// </summary>
      /// <param name="left"></param>
      /// <param name="right"></param>
      /// <returns></returns>
      public static bool operator==(GM_ContrastSetup_t left, GM_ContrastSetup_t right)
      {
         // A null operand equals only another null.
         if (object.ReferenceEquals(left, right))
         {
            return true;
         }
         if (((object)left == null) || ((object)right == null))
         {
            return false;
         }

         // The counts are compared before the loop, so each index read is below the shared count.
         // Both arrays must hold at least mNumBandRanges entries.
         if ((left.mMode != right.mMode) ||
             (left.mNumStdDevs != right.mNumStdDevs) ||
             (left.mNumBandRanges != right.mNumBandRanges))
         {
            return false;
         }

         // Compares ranges by position with the null-safe !=, so the same ranges in a different
         // order are unequal.
         for (uint i=0; i<left.mNumBandRanges; i++)
         {
            if (left.mBandRanges[i] != right.mBandRanges[i])
            {
               return false;
            }
         }

         return true;
      }

      /// <summary>
      /// Perform simple comparison
      /// </summary>
      /// <param name="left"></param>
      /// <param name="right"></param>
      /// <returns></returns>
      public static bool operator !=(GM_ContrastSetup_t left, GM_ContrastSetup_t right)
      {
         return !(left == right);
      }


      public override bool Equals(object obj)
      {
         // Exact-type check, then the element-wise ==.
         if (obj != null &&
             obj.GetType() == typeof(GM_ContrastSetup_t) &&
             ((GM_ContrastSetup_t)obj) == this)
         {
            return true;
         }

         return false;
      }

      public override int GetHashCode()
      {
         // The band ranges are left out; equal setups still hash alike.
         return mMode.GetHashCode() ^ mNumStdDevs.GetHashCode() ^ mNumBandRanges.GetHashCode();
      }
   }

   [StructLayout(LayoutKind.Sequential)]
   public struct GM_ElevationOverrides_t
   {
      /// <summary>
      /// Offset, scale and the limit values sit between their byte flags. Each *Valid flag byte
      /// sits next to the value it enables, and this order must match the native record.
      /// </summary>
      public float mOffset;
      public double mScale;
      byte _ClampVals;
      byte _MinValid;
      public float mMinElev;
      byte _MaxValid;
      public float mMaxElev;
      byte _VoidValid;
      public GM_ElevUnits_t8 mElevUnits;
      public float mVoidElev;
      /// <summary>
      /// The last field, marshalled according to the struct's default string settings.
      /// </summary>
      public string mLayerShader;

      public bool mClampVals
      {
         get { return Convert.ToBoolean(_ClampVals); }
         set { _ClampVals = Convert.ToByte(value); }
      }
      public bool mMinValid
      {
         get { return Convert.ToBoolean(_MinValid); }
         set { _MinValid = Convert.ToByte(value); }
      }
      public bool mMaxValid
      {
         get { return Convert.ToBoolean(_MaxValid); }
         set { _MaxValid = Convert.ToByte(value); }
      }
      public bool mVoidValid
      {
         get { return Convert.ToBoolean(_VoidValid); }
         set { _VoidValid = Convert.ToByte(value); }
      }
   }

   #endregion

#region Complex Nested Structs
   [StructLayout(LayoutKind.Sequential)]
   internal struct GM_LineFeature_um
   {
      /// <summary>
      /// The common vector feature record comes first, followed by the point pointer, its count,
      /// the line style and the optional per-vertex elevations.
      /// </summary>
      public GM_VectorFeature_um umFeatureInfo;
      private IntPtr _PointList;
      private uint umNumPoints;
      internal GM_LineStyle_um umLineStyle;
      private IntPtr _VertexElevList;

      public Types.GM_Point_t[] umPointList
      {
         get
         {
            // The array has umNumPoints entries, read from _PointList at a 16-byte stride, so
            // point 2 is read from offset 32.
            Types.GM_Point_t[] points = new Types.GM_Point_t[umNumPoints];

            for (int i = 0; i < umNumPoints; i++)
            {
               IntPtr point = GM_Constants.PointerAdd(_PointList, i * Marshal.SizeOf(typeof(Types.GM_Point_t)));

               points[i] = (Types.GM_Point_t)Marshal.PtrToStructure(point, typeof(Types.GM_Point_t));
            }

            return points;
         }
         set
         {
            // Allocates a new CoTaskMem buffer and points the struct at it. The count is written
            // only after every point has been copied in.
            _PointList = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(Types.GM_Point_t)) * value.Length);

            for (int i = 0; i < value.Length; i++)
            {
               IntPtr point = GM_Constants.PointerAdd(_PointList, Marshal.SizeOf(typeof(Types.GM_Point_t)) * i);

               Marshal.StructureToPtr(value[i], point, false);
            }

            // An empty array gives a count of 0, so the getter returns an empty array.
            umNumPoints = Convert.ToUInt32(value.Length);
         }
      }

      public float[] umVertexElevList
      {
         get
         {
            // A zero pointer means no elevations, and the getter returns null rather than an empty
            // array.
            if (_VertexElevList != IntPtr.Zero)
            {
               // The elevation count is not stored separately. It is taken from umNumPoints, so
               // the elevation buffer must hold one float per point. The stride is 4 bytes, so
               // elevation 3 is at offset 12.
               float[] elevs = new float[umNumPoints];
               for (int i = 0; i < umNumPoints; i++)
               {
                  IntPtr elevPtr = GM_Constants.PointerAdd(_VertexElevList, i * Marshal.SizeOf(typeof(float)));

                  elevs[i] = (float)Marshal.PtrToStructure(elevPtr, typeof(float));
               }

               return elevs;
            }
            return null;
         }
         set
         {
            // null clears the pointer. This setter does not change umNumPoints, so the array given
            // should match the point count set through umPointList.
            if (value == null)
            {
               _VertexElevList = IntPtr.Zero;
               return;
            }

            _VertexElevList = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(float)) * value.Length);

            for (int i = 0; i < value.Length; i++)
            {
               IntPtr elevPtr = GM_Constants.PointerAdd(_VertexElevList, Marshal.SizeOf(typeof(float)) * i);

               Marshal.StructureToPtr(value[i], elevPtr, false);
            }
         }
      }
   }

   [StructLayout(LayoutKind.Sequential)]
   public struct GM_HoleInArea_t
   {
      /// <summary>
      /// A hole ring with its own pointer, count and optional elevations, laid out for native use
      /// inside an area's hole list.
      /// </summary>
      private IntPtr _Points;
      private uint _NumPoints;
      private IntPtr _VertexElevList;

      public Types.GM_Point_t[] mPoints
      {
         get
         {
            // The array is sized before the checks, but it is replaced by null below.
            Types.GM_Point_t[] points = new Types.GM_Point_t[mNumPoints];

            if (_Points != IntPtr.Zero && mNumPoints > 0)
            {
               for (int i = 0; i < mNumPoints; i++)
               {
                  IntPtr point = GM_Constants.PointerAdd(_Points, i * Marshal.SizeOf(typeof(Types.GM_Point_t)));

                  points[i] = (Types.GM_Point_t)Marshal.PtrToStructure(point, typeof(Types.GM_Point_t));
               }
            }
            else
            {
               // A zero pointer or a count of 0 gives null, not an empty array, so callers must
               // check for null.
               points = null;
            }

            return points;
         }
         set
         {
            // The count is written first. A null argument throws NullReferenceException here,
            // before any buffer changes.
            _NumPoints = Convert.ToUInt32(value.Length);

            // Any buffer already referenced by this value is released before the new one is made.
            if (_Points != IntPtr.Zero)
            {
               Marshal.FreeCoTaskMem(_Points);
               _Points = IntPtr.Zero;
            }


            // An empty array leaves the pointer zero and the count 0, so mPoints then reads as
            // null.
            if (value.Length > 0)
            {
               _Points = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(Types.GM_Point_t)) * value.Length);

               for (int i = 0; i < value.Length; i++)
               {
                  IntPtr point = GM_Constants.PointerAdd(_Points, i * Marshal.SizeOf(typeof(Types.GM_Point_t)));

                  Marshal.StructureToPtr(value[i], point, false);
               }
            }
         }
      }

      /// <summary>
      /// Read-only; only the mPoints setter changes it.
      /// </summary>
      public uint mNumPoints { get { return _NumPoints; } }

      public float[] mVertexElevList
      {
         get
         {
            if (_VertexElevList == IntPtr.Zero)
            {
               return null;
            }

            // Sized by the point count, so the elevation buffer must hold one float per point.
            float[] elevs = new float[mNumPoints];
            for (int i = 0; i < mNumPoints; i++)
            {
               IntPtr elevPtr = GM_Constants.PointerAdd(_VertexElevList, i * Marshal.SizeOf(typeof(float)));

               elevs[i] = (float)Marshal.PtrToStructure(elevPtr, typeof(float));
            }

            return elevs;
         }
         set
         {
            // Any earlier buffer is released first, as in the mPoints setter; null leaves no list.
            if (_VertexElevList != IntPtr.Zero)
            {
               Marshal.FreeCoTaskMem(_VertexElevList);
               _VertexElevList = IntPtr.Zero;
            }
            if (value == null)
            {
               return;
            }

            _VertexElevList = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(float)) * value.Length);

            for (int i = 0; i < value.Length; i++)
            {
               IntPtr elevPtr = GM_Constants.PointerAdd(_VertexElevList, Marshal.SizeOf(typeof(float)) * i);

               Marshal.StructureToPtr(value[i], elevPtr, false);
            }
         }
      }
   }

   [StructLayout(LayoutKind.Sequential)]
   internal struct GM_AreaFeature_um
   {
      /// <summary>
      /// The outer ring's pointer and count, the hole list's pointer and count, the style, and
      /// optional elevations for the outer ring's vertices.
      /// </summary>
      public GM_VectorFeature_um umFeatureInfo;
      private IntPtr _PointList;
      private uint umNumPoints;
      private IntPtr _HoleList;
      private uint umNumHoles;
      internal GM_AreaStyle_um umAreaStyle;
      private IntPtr _VertexElevList;

      public Types.GM_Point_t[] umPointList
      {
         get
         {
            // Reads the outer ring only, at the same 16-byte stride used for lines.
            Types.GM_Point_t[] points = new Types.GM_Point_t[umNumPoints];

            for (int i = 0; i < umNumPoints; i++)
            {
               IntPtr point = GM_Constants.PointerAdd(_PointList, i * Marshal.SizeOf(typeof(Types.GM_Point_t)));

               points[i] = (Types.GM_Point_t)Marshal.PtrToStructure(point, typeof(Types.GM_Point_t));
            }

            return points;
         }
         set
         {
            // Allocates a new buffer for the ring, with the count written after the copy.
            _PointList = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(Types.GM_Point_t)) * value.Length);

            for (int i = 0; i < value.Length; i++)
            {
               IntPtr point = GM_Constants.PointerAdd(_PointList, Marshal.SizeOf(typeof(Types.GM_Point_t)) * i);

               Marshal.StructureToPtr(value[i], point, false);
            }

            umNumPoints = Convert.ToUInt32(value.Length);
         }
      }

      public GM_HoleInArea_t[] umHoleList
      {
         get
         {
            // Each hole is copied out as a GM_HoleInArea_t value. Its own point and elevation
            // pointers still refer to the memory behind this list.
            GM_HoleInArea_t[] holeList = new GM_HoleInArea_t[umNumHoles];

            for (int i = 0; i < umNumHoles; i++)
            {
               // The stride is the marshalled size of GM_HoleInArea_t: two pointers and a uint
               // with alignment padding, which is 24 bytes in a 64-bit process.
               IntPtr hole = GM_Constants.PointerAdd(_HoleList, i * Marshal.SizeOf(typeof(GM_HoleInArea_t)));
               holeList[i] = (GM_HoleInArea_t)Marshal.PtrToStructure(hole, typeof(GM_HoleInArea_t));
            }

            return holeList;
         }
         set
         {
            // null clears the list and sets the count to 0. An empty array allocates a zero-length
            // buffer and also sets the count to 0.
            if (value != null)
            {
               _HoleList = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_HoleInArea_t)) * value.Length);

               for (int i = 0; i < value.Length; i++)
               {
                  IntPtr hole = GM_Constants.PointerAdd(_HoleList, Marshal.SizeOf(typeof(GM_HoleInArea_t)) * i);

                  // Copies each hole record, including its pointers, so the hole's point and
                  // elevation buffers are shared with the source value rather than duplicated.
                  Marshal.StructureToPtr(value[i], hole, false);
               }

               umNumHoles = Convert.ToUInt32(value.Length);
            }
            else
            {
               _HoleList = IntPtr.Zero;
               umNumHoles = 0;
            }
         }
      }

      public float[] umVertexElevList
      {
         get
         {
            // No elevation buffer means null. Otherwise one float per outer-ring point is read,
            // since umNumPoints gives the length.
            if (_VertexElevList == IntPtr.Zero)
            {
               return null;
            }

            float[] elevs = new float[umNumPoints];

            for (int i = 0; i < umNumPoints; i++)
            {
               IntPtr elevPtr = GM_Constants.PointerAdd(_VertexElevList, i * Marshal.SizeOf(typeof(float)));

               elevs[i] = (float)Marshal.PtrToStructure(elevPtr, typeof(float));
            }

            return elevs;
         }
         set
         {
            // The array should have one value per outer-ring point, because the getter reads
            // umNumPoints floats. null clears the pointer.
            if (value != null)
            {
               _VertexElevList = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(float)) * value.Length);

               for (int i = 0; i < value.Length; i++)
               {
                  IntPtr elevPtr = GM_Constants.PointerAdd(_VertexElevList, Marshal.SizeOf(typeof(float)) * i);

                  Marshal.StructureToPtr(value[i], elevPtr, false);
               }
            }
            else
            {
               _VertexElevList = IntPtr.Zero;
            }
         }
      }
   }
#endregion
}
