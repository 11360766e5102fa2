using System;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    /// <summary>
    /// Managed form of a vector feature record. Attributes are held in a managed array, and the
    /// native form holds an unmanaged block of name/value pointer pairs.
    /// </summary>
    public class GM_VectorFeature_t
    {
        /// <summary>
        /// The feature name, may be an empty string
        /// </summary>
        public string mName;

        /// <summary>
        /// The feature description, may be an empty string
        /// </summary>
        public string mDesc;

        /// <summary>
        /// The feature class ID. For a complete list of class IDs defined by default, 
        /// see the GM::AreaFeatureClass_t16, GM::LineFeatureClass_t16, and 
        /// GM::PointFeatureClass_t16 constants.
        /// </summary>
        public UInt16 mClass;

        /// <summary>
        /// An array of attributes, each of which is a name-value pair. You 
        /// must always set the last name-value pair to NULLs in the array.
        /// </summary>
        public GM_AttrValue_t[] mAttrList;

        #region constructors
        /// <summary>
        /// Strings and the class ID copy over directly. Attributes are read only when the native
        /// list pointer is non-null and the count is positive; otherwise mAttrList stays null.
        /// </summary>
        internal GM_VectorFeature_t(GM_VectorFeature_um umFeature)
        {
            mName = umFeature.umName;
            mDesc = umFeature.umDesc;
            mClass = umFeature.umClass;
            if (umFeature.umAttrList != IntPtr.Zero && umFeature.umNumAttrs > 0)
            {
                mAttrList = new GM_AttrValue_t[umFeature.umNumAttrs];
                for (int iPos = 0; iPos < mAttrList.Length; iPos++)
                {
                    // Each native entry is two pointers, name then value. The stride is 2 *
                    // IntPtr.Size, for example 16 bytes per entry in a 64-bit process.
                    IntPtr curItemPos = GM_Constants.PointerAdd(
                                        umFeature.umAttrList, 
                                        iPos * IntPtr.Size * 2);
                    // The name pointer sits at offset 0 of the entry and is read as an ANSI
                    // string. A null pointer gives a null string.
                    mAttrList[iPos].mName = Marshal.PtrToStringAnsi(
                                            Marshal.ReadIntPtr(curItemPos));
                    // The value pointer follows at offset IntPtr.Size.
                    mAttrList[iPos].mVal = Marshal.PtrToStringAnsi(
                                           Marshal.ReadIntPtr(curItemPos, IntPtr.Size));
                }
            }
        }

        public GM_VectorFeature_t()
        {
            mName = "";
            mDesc = "";
            mClass = 0;
            mAttrList = null;
        }
        #endregion


        #region internal methods
        /// <summary>
        /// Builds the native form. A null or empty mAttrList leaves umAttrList unset and umNumAttrs
        /// at 0.
        /// </summary>
        internal GM_VectorFeature_um ToUMVectorFeature()
        {
            GM_VectorFeature_um theResult = new GM_VectorFeature_um();
            theResult.umName = mName;
            theResult.umDesc = mDesc;
            theResult.umClass = mClass;
            if (mAttrList != null && mAttrList.Length > 0)
            {
                // This is one CoTaskMem block sized for all entries, laid out contiguously so the
                // native side can index it.
                theResult.umAttrList = Marshal.AllocCoTaskMem(
                                       Marshal.SizeOf(typeof(GM_AttrValue_t)) * mAttrList.Length);
                for (int i = 0; i < mAttrList.Length; i++)
                {
                    IntPtr curElementPos = GM_Constants.PointerAdd(
                        theResult.umAttrList,
                        Marshal.SizeOf(typeof(GM_AttrValue_t)) * i);
                    Marshal.StructureToPtr(mAttrList[i], curElementPos, false);
                }
                // Convert.ToUInt16 throws OverflowException when there are more than 65535
                // attributes.
                theResult.umNumAttrs = Convert.ToUInt16(mAttrList.Length);
            }
            return theResult;
        }
        #endregion
    }
}
