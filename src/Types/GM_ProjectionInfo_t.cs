/*
 * Holds a projection system, its name and four optional lists of GM_ValName_t entries for datums,
 * units, zones and attributes, and converts them to and from GM_ProjectionInfo_um. Each list
 * crosses as a pointer to a contiguous native array plus a separate element count. A null managed
 * list matches IntPtr.Zero with size 0. The internal constructor copies each native array element
 * by element without freeing it, while ToUMProjInfo allocates one CoTaskMem block per non-null
 * list, which the caller then owns.
 */
using System;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types;

/// <summary>
/// When list thresholds are exceeded, the corresponding lists will be NULL and size 0.
/// </summary>
public class GM_ProjectionInfo_t
{
	public const int MAX_PROJATTR = 16;

	public PROJSYS mProjSys;
	public string mProjSysName;
	public GM_ValName_t[] mDatumList;
	public GM_ValName_t[] mUnitList;
	public GM_ValName_t[] mZoneList;
	public GM_ValName_t[] mAttrList;

	public GM_ProjectionInfo_t()
	{
		mProjSys = PROJSYS.PRJ_GEO;
		mProjSysName = "";
		mDatumList = null;
		mUnitList = null;
		mZoneList = null;
		mAttrList = null;
	}

	/// <summary>
	/// Each list is sized from its count field only when its pointer is non-zero. A zero pointer
	/// leaves the list null whatever the count says, and a negative count makes the array
	/// allocation throw OverflowException.
	/// </summary>
	internal GM_ProjectionInfo_t(GM_ProjectionInfo_um umProjInfo)
	{

		mProjSys = umProjInfo.umProjSys;
		mProjSysName = umProjInfo.umProjSysName;

		mDatumList = null;
		if (umProjInfo.umDatumList != IntPtr.Zero)
		{
			mDatumList = new GM_ValName_t[umProjInfo.umDatumListSize];

			for (int i = 0; i < umProjInfo.umDatumListSize; ++i)
			{
				// Element i starts i × Marshal.SizeOf(GM_ValName_t) bytes past the base, so
				// element 2 sits two element widths in. The unit, zone and attribute lists below
				// are read the same way.
				IntPtr ptr = GM_Constants.PointerAdd(umProjInfo.umDatumList, i * (Marshal.SizeOf(typeof(GM_ValName_t))));
				mDatumList[i] = (GM_ValName_t)Marshal.PtrToStructure(ptr, typeof(GM_ValName_t));
			}
		}

		mUnitList = null;
		if (umProjInfo.umUnitList != IntPtr.Zero)
		{
			mUnitList = new GM_ValName_t[umProjInfo.umUnitListSize];

			for (int i = 0; i < umProjInfo.umUnitListSize; ++i)
			{
				IntPtr ptr = GM_Constants.PointerAdd(umProjInfo.umUnitList, i * (Marshal.SizeOf(typeof(GM_ValName_t))));
				mUnitList[i] = (GM_ValName_t)Marshal.PtrToStructure(ptr, typeof(GM_ValName_t));
			}
		}

		mZoneList = null;
		if (umProjInfo.umZoneList != IntPtr.Zero)
		{
			mZoneList = new GM_ValName_t[umProjInfo.umZoneListSize];

			for (int i = 0; i < umProjInfo.umZoneListSize; ++i)
			{
				IntPtr ptr = GM_Constants.PointerAdd(umProjInfo.umZoneList, i * (Marshal.SizeOf(typeof(GM_ValName_t))));
				mZoneList[i] = (GM_ValName_t)Marshal.PtrToStructure(ptr, typeof(GM_ValName_t));
			}
		}

		mAttrList = null;
		if (umProjInfo.umAttrList != IntPtr.Zero)
		{
			mAttrList = new GM_ValName_t[umProjInfo.umAttrListSize];

			for (int i = 0; i < umProjInfo.umAttrListSize; ++i)
			{
				IntPtr ptr = GM_Constants.PointerAdd(umProjInfo.umAttrList, i * (Marshal.SizeOf(typeof(GM_ValName_t))));
				mAttrList[i] = (GM_ValName_t)Marshal.PtrToStructure(ptr, typeof(GM_ValName_t));
			}
		}
	}

	internal GM_ProjectionInfo_um ToUMProjInfo()
	{
		GM_ProjectionInfo_um umProjInfo = new GM_ProjectionInfo_um();

		umProjInfo.umProjSys = mProjSys;
		umProjInfo.umProjSysName = mProjSysName;
		// All sizes and pointers start empty so that any null list reaches the native side as size
		// 0 with no block.
		umProjInfo.umDatumListSize = 0;
		umProjInfo.umUnitListSize = 0;
		umProjInfo.umZoneListSize = 0;
		umProjInfo.umAttrListSize = 0;
		umProjInfo.umDatumList = IntPtr.Zero;
		umProjInfo.umUnitList = IntPtr.Zero;
		umProjInfo.umZoneList = IntPtr.Zero;
		umProjInfo.umAttrList = IntPtr.Zero;

		if (mDatumList != null)
		{
			umProjInfo.umDatumListSize = mDatumList.Length;
			// One block holds the whole list; for three entries it is three element widths long
			// and is filled in order below.
			umProjInfo.umDatumList = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_ValName_t)) * mDatumList.Length);

			for (int i = 0; i < mDatumList.Length; ++i)
			{
				IntPtr ptr = GM_Constants.PointerAdd(umProjInfo.umDatumList, i * (Marshal.SizeOf(typeof(GM_ValName_t))));
				// fDeleteOld is false because the fresh block holds no earlier structures to
				// release.
				Marshal.StructureToPtr(mDatumList[i], ptr, false);
			}
		}

		if (mUnitList != null)
		{
			umProjInfo.umUnitListSize = mUnitList.Length;
			umProjInfo.umUnitList = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_ValName_t)) * mUnitList.Length);

			for (int i = 0; i < mUnitList.Length; ++i)
			{
				IntPtr ptr = GM_Constants.PointerAdd(umProjInfo.umUnitList, i * (Marshal.SizeOf(typeof(GM_ValName_t))));
				Marshal.StructureToPtr(mUnitList[i], ptr, false);
			}
		}

		if (mZoneList != null)
		{
			umProjInfo.umZoneListSize = mZoneList.Length;
			umProjInfo.umZoneList = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_ValName_t)) * mZoneList.Length);

			for (int i = 0; i < mZoneList.Length; ++i)
			{
				IntPtr ptr = GM_Constants.PointerAdd(umProjInfo.umZoneList, i * (Marshal.SizeOf(typeof(GM_ValName_t))));
				Marshal.StructureToPtr(mZoneList[i], ptr, false);
			}
		}

		if (mAttrList != null)
		{
			umProjInfo.umAttrListSize = mAttrList.Length;
			umProjInfo.umAttrList = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_ValName_t)) * mAttrList.Length);

			for (int i = 0; i < mAttrList.Length; ++i)
			{
				IntPtr ptr = GM_Constants.PointerAdd(umProjInfo.umAttrList, i * (Marshal.SizeOf(typeof(GM_ValName_t))));
				Marshal.StructureToPtr(mAttrList[i], ptr, false);
			}
		}

		// Any blocks allocated above now belong to the caller, which must free them with a
		// CoTaskMem-compatible release.
		return umProjInfo;
	}
}
