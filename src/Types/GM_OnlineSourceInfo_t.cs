/*
 * Describes one online data source as a name, a source type and an optional list of name/value
 * attributes, and converts it to and from its unmanaged form. The internal constructor reads a
 * native array of string-pointer pairs into managed strings. ToUMInfo goes the other way and
 * allocates CoTaskMem memory for the attribute array. isPremiumContent decides from the name and
 * the attributes whether the source is flagged as premium.
 */
using System;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
	public class GM_OnlineSourceInfo_t
	{
		public string mName;
		public GM_OnlineSourceType_t32 mType;
		public GM_AttrValue_t[] mAttrList; //NULL when not populated

		public GM_OnlineSourceInfo_t()
		{
			mName = "";
			mType = GM_OnlineSourceType_t32.SourceType_WMS;
			mAttrList = null;
		}

		/// <summary>
		/// Returns true if the name contains "PREMIUM CONTENT" (a case-sensitive match), if any
		/// attribute is named PURCHASE_URL, or if a GROUP attribute's value contains that marker.
		/// Attribute names are compared ignoring case. A null list returns false once the name
		/// check has failed.
		/// </summary>
		public bool isPremiumContent()
		{
			if (this.mName.Contains("PREMIUM CONTENT") == true) return true;

			if (this.mAttrList == null) return false;

			foreach (GM_AttrValue_t attr in this.mAttrList)
			{
				if (attr.mName.Equals("PURCHASE_URL", StringComparison.CurrentCultureIgnoreCase)) return true;
                if (attr.mName.Equals("GROUP", StringComparison.CurrentCultureIgnoreCase) && attr.mVal.Contains("PREMIUM CONTENT")) return true;
            }

			return false;
		}

        public GM_OnlineSourceInfo_t(string aName, GM_OnlineSourceType_t32 aType, GM_AttrValue_t[] aAttrList)
        {
            mName = aName;
            mType = aType;
            mAttrList = aAttrList;
        }

		internal GM_OnlineSourceInfo_t(GM_OnlineSourceInfo_um umInfo)
		{
			mName = umInfo.umName;
			mType = umInfo.umType;
			mAttrList = null;
			// Both a nonzero count and a non-null pointer are required; otherwise mAttrList stays
			// null.
			if ((umInfo.umAttrListSize != 0) && (umInfo.umAttrList != IntPtr.Zero))
			{
				uint i;
				IntPtr attrOffset;
				mAttrList = new GM_AttrValue_t[umInfo.umAttrListSize];
				for (i = 0; i < umInfo.umAttrListSize; i++)
				{
					// Each native entry is two pointers, the name and then the value, so entry i
					// starts at i*2*IntPtr.Size. On a 64-bit process, entry 3 starts at byte 48
					// and its value pointer is at byte 56.
					attrOffset = GM_Constants.PointerAdd(umInfo.umAttrList, (int)i * 2 * IntPtr.Size);
					mAttrList[i].mName = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(attrOffset));
					mAttrList[i].mVal = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(attrOffset, IntPtr.Size));
				}
			}
		}

		internal GM_OnlineSourceInfo_um ToUMInfo()
		{
			GM_OnlineSourceInfo_um umInfo = new GM_OnlineSourceInfo_um();

			umInfo.umName = mName;
			umInfo.umType = mType;
			if (mAttrList != null)
			{
				int i;
				IntPtr attrOffset;
				// The block holds Marshal.SizeOf(GM_AttrValue_t) bytes per entry. It is not freed
				// in this method and travels with the returned struct.
				umInfo.umAttrList = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_AttrValue_t)) * mAttrList.Length);
				for (i=0; i<mAttrList.Length; i++)
				{
					attrOffset = GM_Constants.PointerAdd(umInfo.umAttrList, Marshal.SizeOf(typeof(GM_AttrValue_t)) * i);
					Marshal.StructureToPtr(mAttrList[i], attrOffset, false);
				}
				// When mAttrList is null, the pointer and the size keep the new struct's default
				// values.
				umInfo.umAttrListSize = Convert.ToUInt32(mAttrList.Length);
			}
			return (umInfo);
		}
	}
}
