/*
 * Manages ordered collections of layer handles and the native calls that load, draw and query
 * them, plus a small wrapper for a loaded package. GM_LayerList_t keeps a managed array that may
 * be longer than Count. The draw and dialog calls go through GetLayerListPtr, which copies the
 * current handles into a fresh unmanaged array that the calling method frees with FreeCoTaskMem
 * after the native call returns. World bounds, when given, are marshaled into another temporary
 * block with the same lifetime. A read-only list refuses Add and leaves its layers alive on
 * Dispose, while a writable one disposes every layer it holds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GlobalMapper.Types;
using System.IO;


namespace GlobalMapper.Types
{
	public class GM_LayerList_t : IDisposable
	{
		/// <summary>
		/// Backing array. Slots from _count onward are unused and may be null, and the array may be
		/// shared with a caller or another list (see the constructors).
		/// </summary>
		private GM_Layer_t[] _layerlist;
		private int _count;
		/// <summary>
		/// Controls both whether Add is allowed and whether Dispose disposes the contained layers.
		/// </summary>
		private readonly bool _isReadOnly;
		/// <summary>
		/// Returns null, not an empty list, when no layers are loaded, because the list is only
		/// created when the native count is nonzero.
		/// </summary>
		public static GM_LayerList_t GetLoadedLayerList()
		{
			GM_LayerList_t layerList = null;
			IntPtr LayerListPtr;
			uint layerCount;
			LayerListPtr = GM_DLLImports.GM_GetLoadedLayerList(out layerCount);
			if (layerCount != 0)
			{
				layerList = new GM_LayerList_t(8);
			}
			for (int i = 0; i < layerCount; i++)
			{
				// The native result is an array of layer pointers; entry i sits i * IntPtr.Size
				// bytes in, e.g. 16 bytes for index 2 in a 64-bit process.
				IntPtr layerPtr = GM_Constants.PointerAdd(LayerListPtr, i * IntPtr.Size);
				// Each wrapped layer goes through Add, so the starting capacity of 8 grows as
				// needed.
				layerList.Add(new GM_Layer_t((IntPtr)Marshal.PtrToStructure(layerPtr, typeof(IntPtr)), true));
			}
			return layerList;
		}
		/// <summary>
		/// Indices at or past Count read as null and writes to them are ignored, so the unused tail
		/// of the array stays hidden.
		/// </summary>
		public GM_Layer_t this[int index]
		{
			get
			{
				if (index < Count)
				{
					return _layerlist[index];
				}
				return null;
			}
			set
			{
				if (index < Count)
				{
					_layerlist[index] = value;
				}
			}
		}
		/// <summary>
		/// Capacity only sizes the initial array; Count starts at zero.
		/// </summary>
		public GM_LayerList_t(int Capacity = 8)
		{
			_count = 0;
			_layerlist = new GM_Layer_t[Capacity];
			_isReadOnly = false;
		}
		/// <summary>
		/// A null layer gives an empty list that still has one slot of capacity, which the next Add
		/// fills.
		/// </summary>
		public GM_LayerList_t(GM_Layer_t aLayer, bool isReadOnly = false)
		{
			_count = 0;
			if (aLayer != null)
			{
				_count = 1;
			}
			_layerlist = new GM_Layer_t[1];
			_layerlist[0] = aLayer;
			_isReadOnly = isReadOnly;
		}
		/// <summary>
		/// Keeps the passed array itself rather than a copy, so every element counts and changes
		/// made through this list show up in the caller's array until Add or Insert reallocates.
		/// </summary>
		public GM_LayerList_t(GM_Layer_t[] theLayerList, bool isReadOnly = false)
		{
			_count = theLayerList.Length;
			_layerlist = theLayerList;
			_isReadOnly = isReadOnly;
		}
		/// <summary>
		/// Shares the other list's backing array and copies its current count, so Adds through
		/// either list write into the same slots until one of them reallocates.
		/// </summary>
		public GM_LayerList_t(GM_LayerList_t theLayerList, bool isReadOnly = false)
		{
			_count = theLayerList.Count;
			_layerlist = theLayerList._layerlist;
			_isReadOnly = isReadOnly;
		}
		/// <summary>
		/// Throws a GM_Exception naming the file when loading fails, instead of returning the error
		/// code. On success the list is writable, so disposing it disposes every loaded layer.
		/// </summary>
		public static GM_LayerList_t LoadLayerList(string aFilename, GM_LoadFlags_t32 aLoadFlags, string aExtraLoadOptions = "")
		{
			GM_Error_t32 error;
			IntPtr umLayerList;
			uint NumLayers;
			error = GM_DLLImports.GM_LoadLayerListEx(aFilename, out umLayerList, out NumLayers, aLoadFlags, aExtraLoadOptions);
			if (error != GM_Error_t32.Error_None)
			{
				throw new GM_Exception(error, "Error Loading File: " + aFilename);
			}
			// Sized exactly to the layer count so the Adds below do not reallocate.
			GM_LayerList_t LayerList = new GM_LayerList_t(Convert.ToInt32(NumLayers));
			for (int i = 0; i < NumLayers; i++)
			{
				IntPtr layerPtr = (IntPtr)Marshal.PtrToStructure(GM_Constants.PointerAdd(umLayerList, i * IntPtr.Size), typeof(IntPtr));
				LayerList.Add(new GM_Layer_t(layerPtr, true));
			}
			return LayerList;
		}
		/// <summary>
		/// Walks from the end and stops at once for read-only or already disposed lists. The array
		/// is dropped afterwards either way, so the list is not usable after Dispose.
		/// </summary>
		public void Dispose()
		{
			for (int i = Count - 1; i >= 0 && _layerlist != null && !_isReadOnly; i--)
			{
				_layerlist[i].Dispose();
			}
			_layerlist = null;
		}
		public GM_Error_t32 Draw(IntPtr aDC, GM_DrawFlags_t32 aDrawFlags, GM_Rectangle_t aWorldBounds, int aLeftPixel, int aTopPixel, int aPixelWidth, int aPixelHeight)
		{
			// An empty list is reported as Error_InvalidLayer without calling native code.
			if (Count == 0)
			{
				return GM_Error_t32.Error_InvalidLayer;
			}
			GM_Error_t32 error = GM_Error_t32.Error_None;
			IntPtr layerListPtr = IntPtr.Zero;
			IntPtr worldBoundsPtr = IntPtr.Zero;
			try
			{
				// Temporary unmanaged array of handles; it is freed in the finally block together
				// with the bounds block.
				layerListPtr = GetLayerListPtr();
				// A null bounds object is passed as a zero pointer.
				if (aWorldBounds != null)
				{
					GM_Rectangle_um umRect = aWorldBounds.ToUMRectangle();
					worldBoundsPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
					Marshal.StructureToPtr(umRect, worldBoundsPtr, false);
				}
				error = GM_DLLImports.GM_DrawLayerList(aDC, layerListPtr, Count, aDrawFlags, worldBoundsPtr, aLeftPixel, aTopPixel, aPixelWidth, aPixelHeight);
			}
			catch
			{
				// Any exception while marshaling or calling is reduced to Error_Unspecified, and
				// the finally block still frees both blocks.
				error = GM_Error_t32.Error_Unspecified;
			}
			finally
			{
				if (layerListPtr != IntPtr.Zero)
				{
					Marshal.FreeCoTaskMem(layerListPtr);
				}
				if (worldBoundsPtr != IntPtr.Zero)
				{
					Marshal.FreeCoTaskMem(worldBoundsPtr);
				}
			}
			return error;
		}
		/// <summary>
		/// Caller-supplied buffer variant: the native call writes straight into aDataBuf, which the
		/// caller sizes and this method passes through unchanged.
		/// </summary>
		public GM_Error_t32 DrawToMemory(GM_DrawFlags_t32 aDrawFlags, GM_Rectangle_t aWorldBounds, GM_ColorFormat_t32 aColorFormat, int aPixelWidth, int aPixelHeight, IntPtr aDataBuf, int aRowWidthBytes)
		{
			if (Count == 0)
			{
				return GM_Error_t32.Error_InvalidLayer;
			}
			IntPtr layerListPtr = GetLayerListPtr();
			IntPtr worldBoundsPtr = IntPtr.Zero;
			if (aWorldBounds != null)
			{
				GM_Rectangle_um umRect = aWorldBounds.ToUMRectangle();
				worldBoundsPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
				Marshal.StructureToPtr(umRect, worldBoundsPtr, false);
			}
			GM_Error_t32 result = GM_DLLImports.GM_DrawLayerListToMemory(layerListPtr, Convert.ToUInt32(Count), aDrawFlags, worldBoundsPtr, aColorFormat, aPixelWidth, aPixelHeight, aDataBuf, aRowWidthBytes);
			// Both temporary blocks are released once the native call returns.
			Marshal.FreeCoTaskMem(layerListPtr);
			if (aWorldBounds != null)
			{
				Marshal.FreeCoTaskMem(worldBoundsPtr);
			}
			return result;
		}
		/// <summary>
		/// Static form that also accepts a null list, in which case a zero pointer and a count of
		/// zero go to the native call; blocks are freed under the same null checks that created
		/// them.
		/// </summary>
		public static GM_Error_t32 DrawLayerListToMemory(GM_LayerList_t aLayerList, GM_DrawFlags_t32 aDrawFlags, GM_Rectangle_t aWorldBounds, GM_ColorFormat_t32 aColorFormat, int aPixelWidth, int aPixelHeight, IntPtr aDataBuf, int aRowWidthBytes)
		{
			IntPtr layerListPtr = IntPtr.Zero;
			uint NumLayers = 0u;
			if (aLayerList != null)
			{
				NumLayers = Convert.ToUInt32(aLayerList.Count);
				layerListPtr = aLayerList.GetLayerListPtr();
			}
			IntPtr worldBoundsPtr = IntPtr.Zero;
			if (aWorldBounds != null)
			{
				GM_Rectangle_um umRect = aWorldBounds.ToUMRectangle();
				worldBoundsPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
				Marshal.StructureToPtr(umRect, worldBoundsPtr, false);
			}
			GM_Error_t32 result = GM_DLLImports.GM_DrawLayerListToMemory(layerListPtr, NumLayers, aDrawFlags, worldBoundsPtr, aColorFormat, aPixelWidth, aPixelHeight, aDataBuf, aRowWidthBytes);
			if (aLayerList != null)
			{
				Marshal.FreeCoTaskMem(layerListPtr);
			}
			if (aWorldBounds != null)
			{
				Marshal.FreeCoTaskMem(worldBoundsPtr);
			}
			return result;
		}
		/// <summary>
		/// Allocates the pixel buffer itself and copies the rendered image into a new byte array
		/// returned through aDataBuf. That same array is wrapped in the returned MemoryStream.
		/// Native errors become a GM_Exception after all temporary memory is freed.
		/// </summary>
		public MemoryStream DrawToMemory(GM_DrawFlags_t32 aDrawFlags, GM_Rectangle_t aWorldBounds, GM_ColorFormat_t32 aColorFormat, int aPixelWidth, int aPixelHeight, out byte[] aDataBuf, int aRowWidthBytes)
		{
			IntPtr layerListPtr = IntPtr.Zero;
			if (Count == 0)
			{
				throw new GM_Exception(GM_Error_t32.Error_InvalidLayer);
			}
			layerListPtr = GetLayerListPtr();
			IntPtr worldBoundsPtr = IntPtr.Zero;
			if (aWorldBounds != null)
			{
				GM_Rectangle_um umRect = aWorldBounds.ToUMRectangle();
				worldBoundsPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
				Marshal.StructureToPtr(umRect, worldBoundsPtr, false);
			}
			int bytesPerPixel;
			// Bytes per pixel for the buffer size; formats not listed are rejected with
			// Error_InvalidParam after releasing the blocks allocated so far.
			switch (aColorFormat)
			{
			case GM_ColorFormat_t32.ColorFormat_16Bit_565:
				bytesPerPixel = 2;
				break;
			case GM_ColorFormat_t32.ColorFormat_24Bit_RGB:
			case GM_ColorFormat_t32.ColorFormat_24Bit_BGR:
				bytesPerPixel = 3;
				break;
			case GM_ColorFormat_t32.ColorFormat_32Bit_ARGB:
			case GM_ColorFormat_t32.ColorFormat_32Bit_ABGR:
				bytesPerPixel = 4;
				break;
			default:
				Marshal.FreeCoTaskMem(layerListPtr);
				Marshal.FreeCoTaskMem(worldBoundsPtr);
				throw new GM_Exception(GM_Error_t32.Error_InvalidParam);
			}
			// Uses the larger of the packed row size and aRowWidthBytes as the row length. For
			// example, 24-bit at width 101 gives 303 bytes per row. With aRowWidthBytes 304 and
			// height 10 the buffer is 3040 bytes, and with 0 or 303 it is 3030.
			int bufferSize = bytesPerPixel * aPixelWidth;
			if (bufferSize < aRowWidthBytes)
			{
				bufferSize = aRowWidthBytes * aPixelHeight;
			}
			else
			{
				bufferSize *= aPixelHeight;
			}
			IntPtr bufferPtr = Marshal.AllocCoTaskMem(bufferSize);
			GM_Error_t32 error = GM_DLLImports.GM_DrawLayerListToMemory(layerListPtr, Convert.ToUInt32(Count), aDrawFlags, worldBoundsPtr, aColorFormat, aPixelWidth, aPixelHeight, bufferPtr, aRowWidthBytes);
			// The copy is made before the unmanaged buffer is freed, and the MemoryStream is built
			// over this array, so aDataBuf and the stream share the same bytes.
			aDataBuf = new byte[bufferSize];
			Marshal.Copy(bufferPtr, aDataBuf, 0, bufferSize);
			MemoryStream result = new MemoryStream(aDataBuf);
			Marshal.FreeCoTaskMem(bufferPtr);
			bufferPtr = IntPtr.Zero;
			Marshal.FreeCoTaskMem(layerListPtr);
			if (aWorldBounds != null)
			{
				Marshal.FreeCoTaskMem(worldBoundsPtr);
			}
			// The error is checked only after cleanup, so the throw leaves no unmanaged memory
			// behind; aDataBuf is already assigned at that point.
			if (error != GM_Error_t32.Error_None)
			{
				throw new GM_Exception(error);
			}
			return result;
		}
		/// <summary>
		/// Static counterpart of the stream-returning DrawToMemory. A null list sends zero layers,
		/// and unlike the instance method an empty list is not rejected here.
		/// </summary>
		public static MemoryStream DrawLayerListToMemory(GM_LayerList_t aLayerList, GM_DrawFlags_t32 aDrawFlags, GM_Rectangle_t aWorldBounds, GM_ColorFormat_t32 aColorFormat, int aPixelWidth, int aPixelHeight, out byte[] aDataBuf, int aRowWidthBytes)
		{
			IntPtr layerListPtr = IntPtr.Zero;
			uint NumLayers = 0u;
			if (aLayerList != null)
			{
				NumLayers = Convert.ToUInt32(aLayerList.Count);
				layerListPtr = aLayerList.GetLayerListPtr();
			}
			IntPtr worldBoundsPtr = IntPtr.Zero;
			if (aWorldBounds != null)
			{
				GM_Rectangle_um umRect = aWorldBounds.ToUMRectangle();
				worldBoundsPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
				Marshal.StructureToPtr(umRect, worldBoundsPtr, false);
			}
			int bytesPerPixel;
			switch (aColorFormat)
			{
			case GM_ColorFormat_t32.ColorFormat_16Bit_565:
				bytesPerPixel = 2;
				break;
			case GM_ColorFormat_t32.ColorFormat_24Bit_RGB:
			case GM_ColorFormat_t32.ColorFormat_24Bit_BGR:
				bytesPerPixel = 3;
				break;
			case GM_ColorFormat_t32.ColorFormat_32Bit_ARGB:
			case GM_ColorFormat_t32.ColorFormat_32Bit_ABGR:
				bytesPerPixel = 4;
				break;
			default:
				Marshal.FreeCoTaskMem(layerListPtr);
				Marshal.FreeCoTaskMem(worldBoundsPtr);
				throw new GM_Exception(GM_Error_t32.Error_InvalidParam);
			}
			int bufferSize = bytesPerPixel * aPixelWidth;
			if (bufferSize < aRowWidthBytes)
			{
				bufferSize = aRowWidthBytes * aPixelHeight;
			}
			else
			{
				bufferSize *= aPixelHeight;
			}
			IntPtr bufferPtr = Marshal.AllocCoTaskMem(bufferSize);
			GM_Error_t32 error = GM_DLLImports.GM_DrawLayerListToMemory(layerListPtr, NumLayers, aDrawFlags, worldBoundsPtr, aColorFormat, aPixelWidth, aPixelHeight, bufferPtr, aRowWidthBytes);
			aDataBuf = new byte[bufferSize];
			Marshal.Copy(bufferPtr, aDataBuf, 0, bufferSize);
			MemoryStream result = new MemoryStream(aDataBuf);
			Marshal.FreeCoTaskMem(bufferPtr);
			bufferPtr = IntPtr.Zero;
			if (aLayerList != null)
			{
				Marshal.FreeCoTaskMem(layerListPtr);
			}
			if (aWorldBounds != null)
			{
				Marshal.FreeCoTaskMem(worldBoundsPtr);
			}
			if (error != GM_Error_t32.Error_None)
			{
				throw new GM_Exception(error);
			}
			return result;
		}
		/// <summary>
		/// Passes _count handles to the native dialog; the temporary handle array is freed straight
		/// after.
		/// </summary>
		public GM_Error_t32 ShowOptionsDialog()
		{
			GM_Error_t32 error = GM_Error_t32.Error_None;
			IntPtr layerListPtr = GetLayerListPtr();
			error = GM_DLLImports.GM_ShowLayerOptionsDialog(layerListPtr, _count);
			Marshal.FreeCoTaskMem(layerListPtr);
			return error;
		}
		public GM_Error_t32 GetLocationElevation(double aXCoord, double aYCoord, out float aElev)
		{
			return GM_Utility.GetLocationElevationEx(this, aXCoord, aYCoord, out aElev);
		}
		/// <summary>
		/// A non-null empty list returns Error_InvalidLayer, but a null list is drawn with a zero
		/// pointer and a count of zero.
		/// </summary>
		public static GM_Error_t32 DrawLayerList(IntPtr aDC, GM_LayerList_t aLayerList, GM_DrawFlags_t32 aDrawFlags, GM_Rectangle_t aWorldBounds, int aLeftPixel, int aTopPixel, int aPixelWidth, int aPixelHeight)
		{
			IntPtr layerListPtr = IntPtr.Zero;
			int layerCount = 0;
			if (aLayerList != null)
			{
				if (aLayerList.Count == 0)
				{
					return GM_Error_t32.Error_InvalidLayer;
				}
				layerCount = aLayerList.Count;
				layerListPtr = aLayerList.GetLayerListPtr();
			}
			IntPtr worldBoundsPtr = IntPtr.Zero;
			if (aWorldBounds != null)
			{
				GM_Rectangle_um umRect = aWorldBounds.ToUMRectangle();
				worldBoundsPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
				Marshal.StructureToPtr(umRect, worldBoundsPtr, false);
			}
			GM_Error_t32 result = GM_DLLImports.GM_DrawLayerList(aDC, layerListPtr, layerCount, aDrawFlags, worldBoundsPtr, aLeftPixel, aTopPixel, aPixelWidth, aPixelHeight);
			if (aLayerList != null)
			{
				Marshal.FreeCoTaskMem(layerListPtr);
			}
			if (aWorldBounds != null)
			{
				Marshal.FreeCoTaskMem(worldBoundsPtr);
			}
			return result;
		}
		/// <summary>
		/// Same as DrawLayerList, with aExtraOpts passed through to the native call as given.
		/// </summary>
		public static GM_Error_t32 DrawLayerListEx(IntPtr aDC, GM_LayerList_t aLayerList, GM_DrawFlags_t32 aDrawFlags, GM_Rectangle_t aWorldBounds, int aLeftPixel, int aTopPixel, int aPixelWidth, int aPixelHeight, string aExtraOpts)
		{
			IntPtr layerListPtr = IntPtr.Zero;
			int layerCount = 0;
			if (aLayerList != null)
			{
				if (aLayerList.Count == 0)
				{
					return GM_Error_t32.Error_InvalidLayer;
				}
				layerCount = aLayerList.Count;
				layerListPtr = aLayerList.GetLayerListPtr();
			}
			IntPtr worldBoundsPtr = IntPtr.Zero;
			if (aWorldBounds != null)
			{
				GM_Rectangle_um umRect = aWorldBounds.ToUMRectangle();
				worldBoundsPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
				Marshal.StructureToPtr(umRect, worldBoundsPtr, false);
			}
			GM_Error_t32 result = GM_DLLImports.GM_DrawLayerListEx(aDC, layerListPtr, layerCount, aDrawFlags, worldBoundsPtr, aLeftPixel, aTopPixel, aPixelWidth, aPixelHeight, aExtraOpts);
			if (aLayerList != null)
			{
				Marshal.FreeCoTaskMem(layerListPtr);
			}
			if (aWorldBounds != null)
			{
				Marshal.FreeCoTaskMem(worldBoundsPtr);
			}
			return result;
		}
		public static GM_Error_t32 GetLocationElevation(GM_LayerList_t aLayerList, double aXCoord, double aYCoord, out float aElev)
		{
			return GM_Utility.GetLocationElevationEx(aLayerList, aXCoord, aYCoord, out aElev);
		}
		/// <summary>
		/// Copies only the first Count entries into a new array, so the unused tail is not exposed;
		/// the layer objects themselves are shared.
		/// </summary>
		public GM_Layer_t[] ToArray()
		{
			GM_Layer_t[] layers = new GM_Layer_t[_count];
			for (int i = 0; i < _count; i++)
			{
				layers[i] = _layerlist[i];
			}
			return layers;
		}
		/// <summary>
		/// Returns the new index, or -2 for a read-only list. When full, the array grows by two
		/// slots, e.g. capacity 8 holding 8 layers becomes 10.
		/// </summary>
		public int Add(GM_Layer_t aLayer)
		{
			if (_isReadOnly)
			{
				return -2;
			}
			if (_count >= _layerlist.Length)
			{
				GM_Layer_t[] oldList = _layerlist;
				_layerlist = new GM_Layer_t[_count + 2];
				oldList.CopyTo(_layerlist, 0);
			}
			_layerlist[_count] = aLayer;
			_count++;
			return _count - 1;
		}
		public bool Empty()
		{
			if (_count == 0)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Drops references without disposing the layers and keeps the array's capacity.
		/// </summary>
		public void Clear()
		{
			for (int i = 0; i < _count; i++)
			{
				_layerlist[i] = null;
			}
			_count = 0;
		}
		/// <summary>
		/// Compares object references. The internal overload below compares native handles instead,
		/// so two wrappers around the same handle match only there.
		/// </summary>
		public bool Contains(GM_Layer_t aLayer)
		{
			bool result = false;
			for (int i = 0; i < Count; i++)
			{
				if (_layerlist[i] == aLayer)
				{
					result = true;
					break;
				}
			}
			return result;
		}
		internal bool Contains(IntPtr aHandle)
		{
			bool result = false;
			for (int i = 0; i < Count; i++)
			{
				if (_layerlist[i].Handle == aHandle)
				{
					result = true;
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// Matches by native handle like the internal Contains, and returns -1 when nothing
		/// matches.
		/// </summary>
		public int IndexOf(GM_Layer_t aLayer)
		{
			int result = -1;
			for (int i = 0; i < Count; i++)
			{
				if (_layerlist[i].Handle == aLayer.Handle)
				{
					result = i;
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// Accepts only an existing position from 0 to Count-1 and ignores others, so it cannot
		/// append; Add does that. When full it grows by four slots, then shifts the tail one place
		/// right, e.g. inserting at 1 into [A,B,C] gives [A,new,B,C].
		/// </summary>
		public void Insert(int aIndex, GM_Layer_t aLayer)
		{
			if (aIndex >= _count || aIndex < 0)
			{
				return;
			}
			if (_count + 1 > _layerlist.Length)
			{
				GM_Layer_t[] oldList = _layerlist;
				_layerlist = new GM_Layer_t[_count + 4];
				oldList.CopyTo(_layerlist, 0);
			}
			_count++;
			for (int i = Count - 1; i > aIndex; i--)
			{
				_layerlist[i] = _layerlist[i - 1];
			}
			_layerlist[aIndex] = aLayer;
		}
		/// <summary>
		/// Reports the read-only flag, since a read-only list refuses Add.
		/// </summary>
		public bool IsFixedSize
		{
			get
			{
				return _isReadOnly;
			}
		}
		public bool IsReadOnly
		{
			get
			{
				return _isReadOnly;
			}
		}
		/// <summary>
		/// A layer that is not found gives index -1, which RemoveAt ignores, so removing an absent
		/// layer does nothing.
		/// </summary>
		public void Remove(GM_Layer_t aLayer)
		{
			RemoveAt(IndexOf(aLayer));
		}
		/// <summary>
		/// Shifts later entries left and clears the freed last slot, so the tail beyond Count holds
		/// no stale references.
		/// </summary>
		public void RemoveAt(int index)
		{
			if (index >= 0 && index < Count)
			{
				for (int i = index; i < Count - 1; i++)
				{
					_layerlist[i] = _layerlist[i + 1];
				}
				_count--;
				_layerlist[_count] = null;
			}
		}
		public int Count
		{
			get
			{
				return _count;
			}
		}
		/// <summary>
		/// Builds the unmanaged pointer array the native calls take: Count handles of IntPtr.Size
		/// each, e.g. 24 bytes for three layers in a 64-bit process. The caller owns the block and
		/// frees it with Marshal.FreeCoTaskMem.
		/// </summary>
		private IntPtr GetLayerListPtr()
		{
			IntPtr listPtr = Marshal.AllocCoTaskMem(IntPtr.Size * Count);
			for (int i = 0; i < Count; i++)
			{
				IntPtr pointer = GM_Constants.PointerAdd(listPtr, IntPtr.Size * i);
				Marshal.StructureToPtr(_layerlist[i].Handle, pointer, false);
			}
			return listPtr;
		}
	}
	/// <summary>
	/// Wraps one native package handle. GM_Utility does the loading and drawing, while this class
	/// supplies the handle and closes it.
	/// </summary>
	public class GM_Package_t : IDisposable
	{
		private bool disposed;
		internal IntPtr _Handle
		{
			get;
			set;
		}
		/// <summary>
		/// Not cached: every read calls GM_Utility again.
		/// </summary>
		public GM_LayerList_t Layers
		{
			get
			{
				return GM_Utility.GetPackageLayerList(this);
			}
		}
		public static GM_Package_t LoadPackage(string aFilename, GM_LoadFlags_t32 aLoadFlags)
		{
			return GM_Utility.LoadPackage(aFilename, aLoadFlags);
		}
		internal GM_Package_t(IntPtr aHandle)
		{
			_Handle = aHandle;
		}
		public void Dispose()
		{
			Close();
		}
		/// <summary>
		/// Closes the native package only once; later calls, including Dispose, return Error_None
		/// without touching native code. The handle is cleared even when the close reports an
		/// error.
		/// </summary>
		public GM_Error_t32 Close()
		{
			GM_Error_t32 error = GM_Error_t32.Error_None;
			if (!disposed)
			{
				error = GM_DLLImports.GM_ClosePackage(_Handle);
				_Handle = IntPtr.Zero;
				disposed = true;
			}
			return error;
		}
		public GM_Error_t32 Draw(IntPtr aDC, GM_DrawFlags_t32 aDrawFlags, GM_Rectangle_t aWorldBounds, int aLeftPixel, int aTopPixel, int aPixelWidth, int aPixelHeight)
		{
			// A single package is drawn through the list routine by wrapping this instance in a
			// one-element array.
			GM_Package_t[] packages = new GM_Package_t[1];
			packages[0] = this;
			return GM_Utility.DrawPackageList(aDC, packages, aDrawFlags, aWorldBounds, aLeftPixel, aTopPixel, aPixelWidth, aPixelHeight);
		}
		public static GM_Error_t32 DrawPackageList(IntPtr aDC, GM_Package_t[] aPackageList, GM_DrawFlags_t32 aDrawFlags, GM_Rectangle_t aWorldBounds, int aLeftPixel, int aTopPixel, int aPixelWidth, int aPixelHeight)
		{
			return GM_Utility.DrawPackageList(aDC, aPackageList, aDrawFlags, aWorldBounds, aLeftPixel, aTopPixel, aPixelWidth, aPixelHeight);
		}
	}
}
