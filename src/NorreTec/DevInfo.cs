using System;
namespace NorreTec
{
    class DevInfo
    {
        /// <summary>
        /// The DllImport attributes repeat this name as literals, so changing it here does not
        /// change which library is loaded.
        /// </summary>
        public const String DllFileName = "AlvirioRpe1Api.dll";
    }
}
