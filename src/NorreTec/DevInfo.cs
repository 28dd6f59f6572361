using System;
namespace NorreTec
{
    class DevInfo
    {
        /// <summary>
        /// The DllImport attributes in DllLoad name the native driver through this constant.
        /// </summary>
        public const String DllFileName = "AlvirioRpe1Api.dll";
    }
}
