/*
 * Defines a callback type that takes an unsigned 32-bit status and returns an int.
 */
using System;

namespace NorreTec
{
    public delegate int FncCbStatus(UInt32 status);
}
