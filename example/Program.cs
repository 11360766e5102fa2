using System;
using GlobalMapper;
using GlobalMapper.Types;

// Loads the file named on the command line and prints what the engine says it holds.
if (args.Length != 1)
{
    Console.Error.WriteLine("usage: Example.exe <file>");
    return 2;
}

try
{
    using (GM_Layer_t layer = GM_Layer_t.LoadLayer(args[0]))
    {
        GM_LayerInfo_t info = layer.GetLayerInfo();
        GM_Rectangle_t bounds = info.mNativeRect;
        Console.WriteLine("Description: " + info.mDescription);
        Console.WriteLine("Points:      " + info.mNumPoints);
        Console.WriteLine("Bounds:      " + bounds.mMinX + ", " + bounds.mMinY + " to " + bounds.mMaxX + ", " + bounds.mMaxY);
    }
    return 0;
}
catch (GM_Exception ex)
{
    Console.Error.WriteLine("Could not load " + args[0] + ": " + ex.ErrorCode);
    return 1;
}
