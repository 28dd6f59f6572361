namespace NorreTec
{
    /// <summary>
    /// Each value matches the same bit in the driver's raw status word, and SetReturnStatus copies
    /// bits one-to-one. A new flag needs both an entry here and a test there.
    /// </summary>
    [System.Flags]
    public enum ASB : uint
    {
        ASB_VP_ERR = 0x00000001, // Open of Vertical Positioning Unit
        ASB_HEAD_ERR = 0x00000002, // Print Head Failure (used for some printers)
        ASB_HEAD_TEMPERATUR_ERR = 0x00000004, // Print Head Overheat or Board Overheat (used for some printers)
        ASB_AUTOCUTTER_ERR = 0x00000008, // Auto Cutter Fail
        ASB_RECEIPT_END = 0x00000010, // Paper Sensor Value 1 (used for some printers)
        ASB_RECEIPT_NEAR_END = 0x00000020, // Paper Sensor Value 2 (used for some printers)
        ASB_MARK_PAPER_JAM_ERR = 0x00000040, // Mark Paper Failure
        ASB_COVER_OPEN = 0x00000080, // Enclosure Opened (used for some printers and return paper number)
        ASB_PAPER_FEED = 0x00000100, // Paper Feed Button
        ASB_NOW_PRINTING = 0x00000400, // Print Processing Status
        ASB_RETURN_WAITING = 0x00000800, // Print Pend Status
        ASB_DRAWER_KICK = 0x00008000, // Drawer Drive
        ASB_FLASH_MEMORY_REWRITING = 0x00010000, // Flash Memory Rewrite Status
        ASB_PERIPHERAL_EQUIPMENT = 0x00020000, // Peripheral Equipment Open
        // --- Error Series -----
        ASB_AUTORECOVER_ERR = 0x20000000, // Auto Recover Error
        /// <summary>
        /// Bits from 0x00040000 through 0x10000000, as well as 0x00000200 and 0x00001000 through
        /// 0x00004000, have no flag here and are dropped.
        /// </summary>
        ASB_UNRECOVER_ERR = 0x40000000, // Unrecoverable Error
        ASB_NO_RESPONSE = 0x80000000, // No Response
    }
}
