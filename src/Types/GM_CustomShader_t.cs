using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
  using UINT32 = System.UInt32;

    /// <summary>
    /// Shader used in custom elevation coloring
    /// </summary>
    public class GM_CustomShader_t
    {
      /// <summary>
      /// Shader name ("Grayscale" is default, will also be used if GM_CUSTOM_SHADER_IS_DEFAULT is set and this function is called from within the Global Mapper application).
      /// To restrict a shader to work with a specific vector layer type, you can start the name with V# where # is a number from 0 to 8
      /// corresponding to the numbers of the GM_Layer_t32 MULTI, POINT, LINE, and AREA flags. 
      /// For example, to restrict the shader to activate on areas and multi layers, use the name "V56my new shader".
      /// Leaving the shader name blank will recolor all selected features (triggered from the GM_GetElevShaderOptions() function).
      /// Additionally, to limit the change to only selected layers of certain layer types,
      /// add 'L_' underscore ('0' to '8' corresponding to the GM_Layer_t32 MULTI, POINT, LINE, and AREA flags, respectivly) followed
      /// by comma seperated names of layers to be colored that are of that type and fallowed by another '_' underscore.<br /><br />
      /// For example, to change the color of features in the the 'Roads' and 'Coastline' layer of type LINE and in 'Places' layer of type POINT use the shader name "L_Roads,Coastline_2_Places_1". <br /><br />
      /// Of course to be triggered from the GM_GetElevShaderOptions() the layers 'Roads' and 'Coastline' must all be line layers (flag GM_LAYERFLAG_LINE must be set) and 'Places' must be a point layer (flag GM_LAYERFLAG_POINT must be set).
      /// </summary>
      public string mShaderName;

      /// <summary>
      /// Combination of GM_CustomShaderFlags_t32 flags indicating or controlling features of the shader
      /// </summary>
      public GM_CustomShaderFlags_t32 mFlags;

      /// <summary>
      /// list of elevation and color definitions used to map elevations to colors
      /// </summary>
      public GM_ElevColor_t[] mElevColorList;

      /// <summary>
      /// Construct an empty GM_CustomShader_t structure
      /// </summary>
      public GM_CustomShader_t()
      {
        // Starts as an empty string, not null, so the default shader name goes to the native side
        // as an empty string.
        mShaderName = "";
        mFlags = 0;
        mElevColorList = null;
      }

      /// <summary>
      /// Converts an unmanaged custom shader structure to a managed object.
      /// </summary>
      /// <param name="umShader">Unmanaged custom shader structure</param>
      internal GM_CustomShader_t(GM_CustomShader_um umShader)
      {
        mShaderName = umShader.umShaderName;
        mFlags = umShader.umFlags;

        mElevColorList = null;

        // When the count is zero or the pointer is null, the list stays null rather than becoming
        // an empty array.
        if ((umShader.umNumElevs != 0) && (umShader.umElevColorList != IntPtr.Zero))
        {
          mElevColorList = new GM_ElevColor_t[umShader.umNumElevs];

          // Entries are read at a stride of the marshalled size of GM_ElevColor_t, so that size
          // must match the native element layout.
          for (int x = 0; x < umShader.umNumElevs; x++)
            mElevColorList[x] = (GM_ElevColor_t)Marshal.PtrToStructure(GM_Constants.PointerAdd(umShader.umElevColorList, x * Marshal.SizeOf(typeof(GM_ElevColor_t))), typeof(GM_ElevColor_t));
        }
      }

      /// <summary>
      /// Converts to an unmanaged custom shader structure.
      /// </summary>
      /// <returns>Unmanaged custom shader structure representing the object.</returns>
      internal GM_CustomShader_um ToUMShader()
      {
        GM_CustomShader_um umShader = new GM_CustomShader_um();

        umShader.umShaderName = mShaderName;
        umShader.umFlags = mFlags;
        // A null list is sent as a zero pointer with a count of 0.
        umShader.umElevColorList = IntPtr.Zero;
        umShader.umNumElevs = 0;

        if (mElevColorList != null)
        {
          // The caller owns this CoTaskMem block. It holds one marshalled GM_ElevColor_t per
          // entry.
          umShader.umElevColorList = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_ElevColor_t)) * mElevColorList.Length);

          for (int x = 0; x < mElevColorList.Length; x++)
            Marshal.StructureToPtr(mElevColorList[x], GM_Constants.PointerAdd(umShader.umElevColorList, x * Marshal.SizeOf(typeof(GM_ElevColor_t))), false);

          umShader.umNumElevs = Convert.ToUInt32(mElevColorList.Length);
        }

        return umShader;
      }
    }
}
