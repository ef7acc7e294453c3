namespace LanvaVo.Device.Parameters
{
    public enum DeviceBrand
    {
        /// <summary>
        /// UNKNOWN is -1, so 0 is a real brand and not the default. Values are not contiguous.
        /// </summary>
        UNKNOWN = -1,
        UHEN25 = 0,
        ZHSN = 2,
        RZEN2000 = 3,

        // informacja o trybie (Devices/DeviceBasicParams.cs - ustalanie trybu pracy sterownika FRAM np. w ZMODEM)
        UHEN25_CNC_ST = 4,
        /// <summary>
        /// Numbers are fixed explicitly. Changing one breaks matching against stored or device
        /// values.
        /// </summary>
        ZEXN4000 = 50,
        ZEXN800 = 51,
        ZEXN_HT = 52,
        ZERN800 = 53,
        ZEXNv4 = 54,

        BASCOM = 100,
        ZMODEM = 150,

        SERVICE_DEVICE = 252,
    }
}
