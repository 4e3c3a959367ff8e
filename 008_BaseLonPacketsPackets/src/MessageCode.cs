namespace BaseLonPackets.Packets
{
    /// <summary>
    /// The numeric values are the command codes exchanged with field devices, so changing a value
    /// breaks communication even when the name stays the same.
    /// </summary>
    public enum MessageCode
    {
        FindKSG = 3,

        SetBigBuffer = 4,

        Reset = 8,

        /// <summary>
        /// Read and Write are separate codes from NM_write_memory, so choose the code by value, not
        /// by name.
        /// </summary>
        Read = 9,

        Write = 10,

        /// <summary>
        /// Wink and NM_wink are separate codes with their own values, and they are not
        /// interchangeable.
        /// </summary>
        Wink = 13,

        MemSet = 46,

        /// <summary>
        /// Queries the network management status of a LON device.
        /// </summary>
        NM_query_status = 81,

        /// <summary>
        /// Clears the network management status of the LON device.
        /// </summary>
        NM_clear_status = 83,

        NM_query_id = 97,

        NM_respond_to_query_id = 98,

        NM_update_domain = 99,

        /// <summary>
        /// Removes a LON device from its current domain.
        /// </summary>
        NM_leave_domain = 100,

        NM_update_address = 102,

        /// <summary>
        /// Retrieves a LON device's network variable (NV) configuration.
        /// </summary>
        NM_query_nv_cnfg = 104,

        /// <summary>
        /// Retrieves a LON device's domain configuration.
        /// </summary>
        NM_query_domain = 106,

        /// <summary>
        /// Updates the network variable (NV) configuration information of a LON device.
        /// </summary>
        NM_update_nv_cnfg = 107,

        /// <summary>
        /// Sets the network management mode of the LON device.
        /// </summary>
        NM_set_node_mode = 108,

        NM_query_cnfg = 109,

        /// <summary>
        /// Writes data to an area in the memory of a LON device.
        /// </summary>
        NM_write_memory = 110,

        NM_checksum_recalc_request = 111,

        NM_wink = 112,

        /// <summary>
        /// Reads SI data from one of its SI tables.
        /// </summary>
        NM_query_si = 114,

        NM_nv_fetch = 115,

        /// <summary>
        /// This is the highest value; new codes must not reuse an existing number.
        /// </summary>
        NM_service_pin = 127
    }
}
